using System;
using System.Diagnostics;
using Autofac;

namespace AceServe;

public static class Locator
{
    private static IContainer? _сurrent;
    private static readonly ContainerBuilder _builder = new ContainerBuilder();
    /// <summary>
    /// Once the container exists, any access throws, so every registration must happen before the
    /// first read of Current.
    /// </summary>
    public static ContainerBuilder Builder => _сurrent is not null ? throw new Exception("Container created") : _builder;

    public static IContainer Current
    {
        get
        {
            if (_сurrent is null)
            {
                try
                {
                    // Going through Builder rather than _builder keeps the same guard; a failed
                    // build leaves _сurrent null, so the next read retries.
                    _сurrent = Builder.Build();
                }
                catch (Exception e)
                {
                    Trace.TraceError(e.ToString());
                    Console.WriteLine(e.ToString());
                    throw;
                }
            }
            return _сurrent;
        }
    }
}
