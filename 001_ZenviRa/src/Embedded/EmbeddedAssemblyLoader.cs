/*
 * Makes an assembly and resources stored inside the executing assembly loadable at run time. The
 * static constructor hooks the AppDomain's resolve events and then loads the inner assembly by
 * name. When the runtime cannot find that name, OnAssemblyResolve supplies the assembly. It reads
 * the matching manifest resource and converts it to bytes with AssemblyStreamReader.
 */
using System;
using System.IO;
using System.Reflection;

namespace Embedded
{
    /// <summary>
    /// Loads the internal libraries embedded into the executable file automatically.
    /// </summary>
    internal class EmbeddedAssemblyLoader
    {
        private static readonly Assembly resourceAssembly;
        /// <summary>
        /// The handlers are registered before Assembly.Load, so the AssemblyResolve hook is already
        /// in place when that lookup needs it.
        /// </summary>
        static EmbeddedAssemblyLoader()
        {
            AppDomain.CurrentDomain.ResourceResolve += OnResourceResolve;
            AppDomain.CurrentDomain.AssemblyResolve += OnAssemblyResolve;
            Assembly executingAssembly = Assembly.GetExecutingAssembly();
            String resourceName = GetResourceName(executingAssembly);
            resourceAssembly = Assembly.Load(resourceName);
        }

        /// <summary>
        /// Has no body; the first call runs the static constructor, which registers the handlers.
        /// </summary>
        internal static void EnsureInitialized(){}

        private static Assembly OnAssemblyResolve(object sender, ResolveEventArgs args)
        {
            Assembly executingAssembly = Assembly.GetExecutingAssembly();
            String fullName = GetResourceName(executingAssembly);
            // StartsWith lets a requested full name with version or culture after the base name
            // still match.
            if (args.Name.StartsWith(fullName))
            {
                Stream manifestResourceStream = executingAssembly.GetManifestResourceStream(fullName);
                Byte[] bytes = AssemblyStreamReader.c4fb21b83bdce0144d0586b816a068a54(97L, manifestResourceStream);
                return Assembly.Load(bytes);
            }
            return null;
        }

        private static String GetResourceName(Assembly assembly)
        {
            String fullName = assembly.FullName;
            Int32 num = fullName.IndexOf(',');
            if (num >= 0)
            {
                fullName = fullName.Substring(0, num);
            }
            return fullName + '&';
        }
        private static Assembly OnResourceResolve(object sender, ResolveEventArgs args)
        {
            if (resourceAssembly == null) return resourceAssembly;
            // Only an exact name match counts; returning null lets other handlers or the runtime
            // continue.
            foreach (String manifestResourceName in resourceAssembly.GetManifestResourceNames())
            {
                if (manifestResourceName == args.Name)
                {
                    return resourceAssembly;
                }
            }
            return null;
        }
    }
}
