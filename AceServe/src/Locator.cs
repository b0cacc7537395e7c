using System;
using System.Diagnostics;
using Autofac;

namespace AceServe;

public static class Locator
{
    private static IContainer? _current;
    private static readonly ContainerBuilder _builder = new ContainerBuilder();
    /// <summary>
    /// Once the container exists, any access throws, so every registration must happen before the
    /// first read of Current.
    /// </summary>
    public static ContainerBuilder Builder => _current is not null ? throw new Exception("Container created") : _builder;

    public static IContainer Current
    {
        get
        {
            if (_current is null)
            {
                try
                {
                    // Going through Builder rather than _builder keeps the same guard; a failed
                    // build leaves _current null, so the next read retries.
                    _current = Builder.Build();
                }
                catch (Exception e)
                {
                    Trace.TraceError(e.ToString());
                    Console.WriteLine(e.ToString());
                    throw;
                }
            }
            return _current;
        }
    }
}
