using System.Collections.Generic;
using System.GACManagedAccess;
using System.Reflection;

namespace torneTec.RealTimeTesting.SessionManagerPlugin.Support.Misc
{
    /// <summary>
    /// Looks up global assembly cache entries by name and records the path of each one found.
    /// </summary>
    class GacFiles
    {
        /// <summary>
        /// Returns a list of assemblies in the gac used by the RT Testing
        /// </summary>
        /// <param name="interestingAssemblies">An array of pattern which are present in the RT Testing assembly names</param>
        internal static List<AssemblyName> GetAssemblies(string[] interestingAssemblies)
        {
            List<AssemblyName> gacAssemblyList = new List<AssemblyName>();
            foreach (string assemblyNameContent in interestingAssemblies)
            {
                // Each entry is an assembly name pattern for the cache enumerator; results from
                // different patterns are not deduplicated.
                AssemblyCacheEnum asmNameGAC = new AssemblyCacheEnum(assemblyNameContent);

                while (true)
                {
                    //Stop if no assemblies are left over
                    string assemblyName = asmNameGAC.GetNextAssembly();
                    // A null name marks the end of the enumeration for this pattern.
                    if (assemblyName == null)
                        break;

                    string assemblyPath = AssemblyCache.QueryAssemblyInfo(assemblyName);
                    AssemblyName assemblyNameInst = new AssemblyName(assemblyName);
                    // CodeBase carries the file location in the cache so callers can reach the
                    // assembly file, not only its identity.
                    assemblyNameInst.CodeBase = assemblyPath;
                    gacAssemblyList.Add(assemblyNameInst);
                }
            }
            return gacAssemblyList;
        }

        /// <summary>
        /// Returns a list of assemblies in the gac used by the RT Testing
        /// </summary>
        /// <param name="interestingAssemblies">An array of pattern which are present in the RT Testing assembly names</param>
        internal static List<AssemblyName> GetAssemblies(List<string> interestingAssemblies)
        {
            return GetAssemblies(interestingAssemblies.ToArray());
        }
    }
}
