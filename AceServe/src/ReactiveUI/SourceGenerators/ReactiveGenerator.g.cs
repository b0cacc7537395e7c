#pragma warning disable
using System;
namespace ReactiveUI.SourceGenerators;
/// <summary>Automatically generate a ReactiveObject.</summary>
[global::System.CodeDom.Compiler.GeneratedCodeAttribute("ReactiveUI.SourceGenerators.ReactiveGenerator", "2.5.0.0")]
        [global::System.AttributeUsageAttribute(global::System.AttributeTargets.Property | global::System.AttributeTargets.Field, AllowMultiple = false, Inherited = false)]
internal sealed class ReactiveAttribute
    : global::System.Attribute
{
    public ReactiveAttribute()
    {
    }
}
