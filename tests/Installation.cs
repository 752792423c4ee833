using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using torneTec.SessionManagerInterfaces;
using torneTec.SessionManagerInterfaces.Support;
using torneTec.SessionManagerInterfaces.Support.Services;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace torneTec.RealTimeTesting.Tests
{
    /// <summary>
    /// A temporary installation laid out as the setup lays it out:
    /// &lt;tmp&gt;/RealTimeTesting/2.0/{InstallationSet/SessionManagerPlugins, Main/bin},
    /// &lt;tmp&gt;/RealTimeTesting/Global and a Python folder that TORNETEC_PYTHON25 names.
    /// </summary>
    internal sealed class Installation : IDisposable
    {
        internal static readonly string BuildFolder = AppDomain.CurrentDomain.BaseDirectory;

        internal readonly string Root = Path.Combine(Path.GetTempPath(), "rtt-" + Guid.NewGuid().ToString("N"));
        internal string VersionRoot { get { return Path.Combine(Root, "RealTimeTesting", "2.0") + "/"; } }
        internal string GlobalRoot { get { return Path.Combine(Root, "RealTimeTesting", "Global") + "/"; } }
        internal string PluginFolder { get { return VersionRoot + "InstallationSet/SessionManagerPlugins/"; } }
        internal string SitePackages { get { return Path.Combine(Root, "Python25", "lib", "site-packages"); } }

        internal Installation()
        {
            Directory.CreateDirectory(PluginFolder);
            Directory.CreateDirectory(VersionRoot + "Main/bin");
            Directory.CreateDirectory(GlobalRoot);
            Directory.CreateDirectory(SitePackages);
            Environment.SetEnvironmentVariable("TORNETEC_PYTHON25", Path.Combine(Root, "Python25"));
        }

        internal string Write(string path, string content)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, content);
            return path;
        }

        /// <summary>
        /// Writes this version's settings file with the given sections.
        /// </summary>
        internal void WriteSettings(string sections)
        {
            Write(PluginFolder + "RealTimeTesting_2.0.xml", "<RttInstallationSettings>" + sections + "</RttInstallationSettings>");
        }

        /// <summary>
        /// Lays out the plug-in, the server stand-in and the type library, and loads the plug-in's
        /// copy as the Session Manager loads it.
        /// </summary>
        internal Assembly LoadPlugin()
        {
            foreach (string file in new[] { "torneTec.RealTimeTesting.SessionManagerPlugin.dll", "liboleaut32.so" })
                File.Copy(Path.Combine(BuildFolder, file), PluginFolder + file);
            File.Copy(Path.Combine(BuildFolder, "RealTimeTestManagerServer.exe"), VersionRoot + "Main/bin/RealTimeTestManagerServer.exe");
            Write(GlobalRoot + "CmnDsRTTMServerInterfaces.tlb", string.Empty);
            return Assembly.LoadFile(PluginFolder + "torneTec.RealTimeTesting.SessionManagerPlugin.dll");
        }

        /// <summary>
        /// The installed set of a product named productName in this installation.
        /// </summary>
        internal InstallationSet Set(string productName)
        {
            InstallationSet set = new InstallationSet { GUID = Guid.NewGuid().ToString("B") };
            set.Products = new IProduct[] { new Product { UniqueName = productName, RootDirectory = VersionRoot + "Main/", Version = "2.0", InstallationSet = set } };
            return set;
        }

        /// <summary>
        /// The collector of the given type from the support plug-in, collected as the support tool does.
        /// </summary>
        internal ISupportInformation Collector(string typeName)
        {
            SessionManagerPlugin.SupportPlugin plugin = new SessionManagerPlugin.SupportPlugin();
            plugin.Initialize(Set("RealTimeTesting"), new SupportServiceProvider());
            ISupportInformation collector = plugin.SupportInformationList.Single(info => info.GetType().Name == typeName);
            (collector as ICollectSupportInformation)?.CollectNow();
            return collector;
        }

        internal static string Text(string name)
        {
            string text = new ResourceManager("torneTec.RealTimeTesting.SessionManagerPlugin.Properties.Resources",
                typeof(SessionManagerPlugin.SupportPlugin).Assembly).GetString(name);
            Assert.False(string.IsNullOrEmpty(text));
            return text;
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("TORNETEC_PYTHON25", null);
            Directory.Delete(Root, true);
        }
    }
}
