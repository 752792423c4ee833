// Example host: stands in for the Session Manager and its support tool, the two programs that load
// the plug-in, and does their part and no more.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using torneTec.SessionManagerInterfaces;
using torneTec.SessionManagerInterfaces.Plugins;
using torneTec.SessionManagerInterfaces.Support;
using torneTec.SessionManagerInterfaces.Support.Services;
using PluginInstallationSet = torneTec.SessionManagerInterfaces.Plugins.IInstallationSet;

namespace torneTec.RealTimeTesting.ExampleHost
{
    internal static class Program
    {
        /// <summary>
        /// Instantiates the first concrete type in the plug-in assembly that implements T, through
        /// its public parameterless constructor. If several types match, the order from GetTypes
        /// decides which one is used. If none matches, First throws InvalidOperationException,
        /// which Main's catch reports with exit code 1.
        /// </summary>
        private static T Create<T>(Assembly plugin)
        {
            return (T)Activator.CreateInstance(plugin.GetTypes().First(type => typeof(T).IsAssignableFrom(type) && !type.IsAbstract));
        }

        /// <summary>
        /// Arguments: the path of the plug-in's dll in an installation, and the installation set's GUID.
        /// </summary>
        private static int Main(string[] args)
        {
            // Any argument count other than two prints the usage and exits with 2, which keeps it
            // apart from exit code 1 for a failure while running.
            if (args.Length != 2)
            {
                Console.Error.WriteLine("Usage: ExampleHost.exe <plug-in dll> <installation set GUID>");
                return 2;
            }
            try
            {
                Assembly plugin = Assembly.LoadFrom(args[0]);

                // The Session Manager's part.
                PluginInstallationSet sessionPlugin = Create<PluginInstallationSet>(plugin);
                // The plug-in is initialised with null for the session manager, since this host
                // has no session manager object to give.
                sessionPlugin.InitPlugin(null);
                // Both casts need the same plug-in object to implement IActivate and
                // IActivateDynamic; otherwise the InvalidCastException ends in the catch below.
                IActivate activate = (IActivate)sessionPlugin;
                // Activate is called only when CanActivate allows it, so the IsActive printed next
                // shows whichever state resulted.
                if (((IActivateDynamic)sessionPlugin).CanActivate())
                {
                    activate.Activate();
                }
                Console.WriteLine("IsActive: {0}", activate.IsActive);
                Console.WriteLine("DefaultAutomationServer: {0}", string.Join(", ", activate.DefaultAutomationServer));
                // The cast requires the returned product to be a Product or null. The product is
                // filled in below, because the support tool's part needs its name, root, version
                // and set.
                Product product = (Product)sessionPlugin.GetProduct("RealTimeTesting");
                Console.WriteLine("GetProduct(\"RealTimeTesting\"): {0}", product == null ? "none" : product.GetType().FullName);

                // The support tool's part, on the product filled with what the host knows of it.
                DirectoryInfo versionRoot = new FileInfo(args[0]).Directory.Parent.Parent;
                // The dll is expected two folders below the version root. For example,
                // D:\Rtt\Ver\Main\Bin\P.dll gives version root D:\Rtt\Ver, RootDirectory
                // "D:\Rtt\Ver\Main\" and Version "Ver".
                product.UniqueName = "RealTimeTesting";
                product.RootDirectory = versionRoot.FullName + "\\Main\\";
                product.Version = versionRoot.Name;
                // The installation set holds only this one product, and the GUID argument is
                // passed on as given, without any check.
                product.InstallationSet = new InstallationSet { GUID = args[1], Products = new IProduct[] { product } };
                // The support plug-in is a second object, built separately from the session
                // plug-in; it learns about the product only through Initialize and
                // GetSupportRelevance.
                ISupportPlugin supportPlugin = Create<ISupportPlugin>(plugin);
                supportPlugin.Initialize(product.InstallationSet, new SupportServiceProvider());
                // If the plug-in reports the product as not relevant, nothing is collected or
                // printed, and the exit code is still 0.
                if (supportPlugin.GetSupportRelevance(product))
                {
                    foreach (ISupportInformation information in supportPlugin.SupportInformationList)
                    {
                        // Only items that implement ICollectSupportInformation are collected
                        // before their text is read; the other items are read as they are.
                        ICollectSupportInformation collect = information as ICollectSupportInformation;
                        if (collect != null)
                        {
                            collect.CollectNow();
                        }
                        Console.WriteLine();
                        Console.WriteLine("== {0} ({1}), {2} file(s)", information.DisplayName, information.Category, information.Files.Count());
                        Console.WriteLine(information.DisplayRepresentation);
                    }
                }
                return 0;
            }
            catch (Exception error)
            {
                // A FileNotFoundException, for instance for the dll or for an assembly it needs,
                // also prints the name of the missing file; every error exits with 1.
                FileNotFoundException notFound = error as FileNotFoundException;
                Console.Error.WriteLine("Error: {0}{1}", error.Message, notFound == null ? string.Empty : " " + notFound.FileName);
                return 1;
            }
        }
    }
}
