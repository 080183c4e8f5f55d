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

    /// <summary>
    /// Name (without ".dll") of the first manifest resource ending in ".dll", else the assembly's own full name.
    /// </summary>
    static string GetEmbeddedAssemblyName (Assembly executing)
    {
		foreach (string sName in executing.GetManifestResourceNames ())
			if (sName.EndsWith (".dll"))
				return sName.Substring (0, sName.Length - 4);
		return executing.FullName;
    }

    /// <summary>
    /// Loads the bytes of the manifest resource "&lt;simple name&gt;.dll" of the executing assembly, else null.
    /// </summary>
    static Assembly OnResolveAssembly (object sender, ResolveEventArgs args)
    {
		using (var kStream = Assembly.GetExecutingAssembly ().GetManifestResourceStream (new AssemblyName (args.Name).Name + ".dll"))
		{
			if (kStream == null)
				return null;
			var aBytes = new byte[kStream.Length];
			kStream.ReadExactly (aBytes, 0, aBytes.Length);
			return Assembly.Load (aBytes);
		}
    }

    /// <summary>
    /// The executing assembly when it holds a manifest resource of the requested name, else null.
    /// </summary>
    static Assembly ResourceResolve (object sender, ResolveEventArgs args)
    {
		var executingAssembly = Assembly.GetExecutingAssembly ();
		return Array.IndexOf (executingAssembly.GetManifestResourceNames (), args.Name) >= 0 ? executingAssembly : null;
    }
}
}
