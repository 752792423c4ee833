// Stand-in for the Windows global assembly cache access that the plug-in's GacFiles uses: it walks
// Mono's own GAC folder (<gac>\<name>\<version>_<culture>_<token>\<name>.dll).
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace System.GACManagedAccess
{
    /// <summary>
    /// Enumerates the display names of the cached assemblies whose simple name is the given one,
    /// or of all cached assemblies for a null name.
    /// </summary>
    public class AssemblyCacheEnum
    {
        private readonly IEnumerator<string> displayNames;

        public AssemblyCacheEnum(string assemblyName)
        {
            string simpleName = assemblyName == null ? null : new AssemblyName(assemblyName).Name;
            displayNames = Directory.GetDirectories(AssemblyCache.GacFolder)
                .Where(folder => simpleName == null || string.Equals(Path.GetFileName(folder), simpleName, StringComparison.OrdinalIgnoreCase))
                .SelectMany(folder => Directory.GetDirectories(folder).Select(entry => DisplayName(Path.GetFileName(folder), Path.GetFileName(entry))))
                .GetEnumerator();
        }

        private static string DisplayName(string name, string entry)
        {
            string[] parts = entry.Split('_');
            return string.Format("{0}, Version={1}, Culture={2}, PublicKeyToken={3}",
                name, parts[0], parts[1] == string.Empty ? "neutral" : parts[1], parts[2] == string.Empty ? "null" : parts[2]);
        }

        /// <summary>
        /// Returns the next display name, or null at the end.
        /// </summary>
        public string GetNextAssembly()
        {
            return displayNames.MoveNext() ? displayNames.Current : null;
        }
    }

    public static class AssemblyCache
    {
        internal static string GacFolder
        {
            get { return Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(typeof(object).Assembly.Location)), "gac"); }
        }

        /// <summary>
        /// Returns the path of the cached file of an assembly given by its display name.
        /// </summary>
        public static string QueryAssemblyInfo(string assemblyName)
        {
            AssemblyName name = new AssemblyName(assemblyName);
            string token = string.Concat((name.GetPublicKeyToken() ?? new byte[0]).Select(b => b.ToString("x2")));
            return Path.Combine(GacFolder, name.Name, string.Format("{0}_{1}_{2}", name.Version, name.CultureName, token), name.Name + ".dll");
        }
    }
}
