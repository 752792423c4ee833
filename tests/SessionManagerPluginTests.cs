/*
 * Tests the Session Manager plug-in as the Session Manager would see it. Each test copies the
 * plug-in into a temporary Installation, creates the single type that implements IInstallationSet
 * and initialises it with a null argument. The tests then drive it through IActivate,
 * IActivateDynamic and GetProduct. Activation is observed through the realtimetesting.pth file in
 * the site-packages folder under TORNETEC_PYTHON25. Each Installation sits in a using block, so
 * its folders and that variable are removed even when an assertion fails.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using torneTec.SessionManagerInterfaces.Plugins;
using Xunit;

namespace torneTec.RealTimeTesting.Tests
{
    /// <summary>
    /// The plug-in as the Session Manager loads it: a copy in an installation, created and initialised.
    /// </summary>
    public class SessionManagerPluginTests
    {
        /// <summary>
        /// LoadPlugin copies the plug-in, server and type library and loads the copy. Single fails
        /// the test unless exactly one type in the assembly implements IInstallationSet.
        /// </summary>
        private static IInstallationSet Load(Installation installation)
        {
            Assembly plugin = installation.LoadPlugin();
            IInstallationSet set = (IInstallationSet)Activator.CreateInstance(plugin.GetTypes().Single(type => typeof(IInstallationSet).IsAssignableFrom(type)));
            set.InitPlugin(null);
            return set;
        }

        /// <summary>
        /// The file that Activate is expected to write, inside the site-packages folder of this
        /// installation.
        /// </summary>
        private static string PthFile(Installation installation)
        {
            return Path.Combine(installation.SitePackages, "realtimetesting.pth");
        }

        [Fact]
        public void ActivateWritesThePythonFolderSoThatOnlyTheLastActivatedInstallationIsActive()
        {
            using (Installation first = new Installation())
            using (Installation second = new Installation())
            {
                IInstallationSet firstPlugin = Load(first);
                IInstallationSet secondPlugin = Load(second);
                // Both Installation constructors set TORNETEC_PYTHON25, the second one last. The
                // variable is pointed back at the first installation so that both plug-ins share
                // one Python folder.
                Environment.SetEnvironmentVariable("TORNETEC_PYTHON25", Path.Combine(first.Root, "Python25"));
                Assert.False(((IActivate)firstPlugin).IsActive);

                ((IActivate)firstPlugin).Activate();

                // Forward slashes from VersionRoot are joined to a backslash suffix, e.g.
                // /tmp/rtt-x/RealTimeTesting/2.0/ gives /tmp/rtt-x/RealTimeTesting/2.0\Main\Python
                // as the .pth content.
                Assert.Equal(first.VersionRoot.TrimEnd('/') + "\\Main\\Python", File.ReadAllText(PthFile(first)).Trim());
                Assert.True(((IActivate)firstPlugin).IsActive);
                ((IActivate)secondPlugin).Activate();
                // The second activation rewrites the same .pth file with its own folder, so the
                // first plug-in is expected to report itself inactive.
                Assert.False(((IActivate)firstPlugin).IsActive);
                Assert.True(((IActivate)secondPlugin).IsActive);
            }
        }

        [Fact]
        public void ActivateThrowsForAMissingServerOrTypeLibraryAndWritesNoPthFile()
        {
            using (Installation installation = new Installation())
            {
                IActivate plugin = (IActivate)Load(installation);
                string server = installation.VersionRoot + "Main/bin/RealTimeTestManagerServer.exe";
                string typeLibrary = installation.GlobalRoot + "CmnDsRTTMServerInterfaces.tlb";

                // Only the type library is missing here, so the type library error is expected
                // first.
                File.Delete(typeLibrary);
                FileNotFoundException error = Assert.Throws<FileNotFoundException>(() => plugin.Activate());
                Assert.Equal(Installation.Text("RttmTlbNotFoundError"), error.Message);
                Assert.EndsWith("CmnDsRTTMServerInterfaces.tlb", error.FileName);

                File.Delete(server);
                // Now both files are missing, yet the server error is expected, so the server must
                // be checked before the type library.
                error = Assert.Throws<FileNotFoundException>(() => plugin.Activate());
                Assert.Equal(Installation.Text("RttmsExeNotFoundError"), error.Message);
                Assert.EndsWith("RealTimeTestManagerServer.exe", error.FileName);
                // Neither failed activation may leave a .pth file behind.
                Assert.False(File.Exists(PthFile(installation)));
            }
        }

        [Fact]
        public void GetProductKnowsOnlyRealTimeTesting()
        {
            using (Installation installation = new Installation())
            {
                IInstallationSet plugin = Load(installation);

                Assert.NotNull(plugin.GetProduct("RealTimeTesting"));
                // Any name other than RealTimeTesting yields null.
                Assert.Null(plugin.GetProduct("OtherProduct"));
            }
        }

        [Fact]
        public void ThePluginTellsTheSessionManagerItsServerAndThatItCannotBeDeactivated()
        {
            using (Installation installation = new Installation())
            {
                IInstallationSet plugin = Load(installation);
                IActivate activate = (IActivate)plugin;
                IActivateDynamic dynamic = (IActivateDynamic)plugin;

                Assert.Equal(new[] { Utils.RttmServerInformation.DefaultProgID }, activate.DefaultAutomationServer);
                Assert.True(dynamic.CanActivate());
                Assert.False(dynamic.CanDeactivate());
                Assert.False(activate.CanUserDeactivate);
                // CanDeactivate is false, but Deactivate must still return without throwing.
                activate.Deactivate();
                Assert.Empty(activate.FileAssociations);
                Assert.False(activate.StartMenuEntry);
                Assert.Empty(plugin.CustomConfigurations);
                Assert.Null(plugin.GetInformation("query"));
            }
        }
    }
}
