using UnityEngine;
using System;
using System.Reflection;
using System.Security.Cryptography;

namespace Bootstrap
{
internal partial class AssemblyLoader
{
    static readonly Assembly LoadedAssembly;
    /// <summary>
    /// Resolve handlers are hooked before the embedded assembly is loaded so that its own
    /// dependencies can be resolved through them.
    /// </summary>
    static AssemblyLoader ()
    {
		AppDomain.CurrentDomain.ResourceResolve += ResourceResolve;
        AppDomain.CurrentDomain.AssemblyResolve += OnResolveAssembly;

		var executingAssembly = Assembly.GetExecutingAssembly ();
		var assemblyName = GetEmbeddedAssemblyName(executingAssembly);
		LoadedAssembly = Assembly.Load (assemblyName);
    }	
}
}
