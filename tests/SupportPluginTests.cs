/*
 * Tests the support plug-in: its product check, its argument checks and the list of collectors it
 * builds for a product. Each collector is tested through its category, Files and
 * DisplayRepresentation after Installation.Collector has initialised the plug-in for a
 * RealTimeTesting set and called CollectNow. Settings are written as sections of
 * RealTimeTesting_2.0.xml in the plug-in folder, and paths marked Path="Version" are resolved
 * against VersionRoot. The registry tests create a key under HKEY_CURRENT_USER and delete its tree
 * in finally, so a failed assertion leaves no key behind.
 */
using System;
using System.Linq;
using Microsoft.Win32;
using torneTec.SessionManagerInterfaces;
using torneTec.SessionManagerInterfaces.Support;
using torneTec.SessionManagerInterfaces.Support.Services;
using Xunit;

namespace torneTec.RealTimeTesting.Tests
{
    /// <summary>
    /// The support plug-in and its collectors as the support tool calls them.
    /// </summary>
    public class SupportPluginTests
    {
        /// <summary>
        /// Two tests create and delete this same key, which relies on the assembly-wide setting
        /// that disables parallel test runs.
        /// </summary>
        private const string TestKey = @"SOFTWARE\torneTec\RealTimeTestingTests";

        [Fact]
        public void GetSupportRelevanceIsTrueForRealTimeTestingOnly()
        {
            SessionManagerPlugin.SupportPlugin plugin = new SessionManagerPlugin.SupportPlugin();

            Assert.True(plugin.GetSupportRelevance(new Product { UniqueName = "RealTimeTesting" }));
            // The name comparison is case-sensitive, so a lower-case product name is not relevant.
            Assert.False(plugin.GetSupportRelevance(new Product { UniqueName = "realtimetesting" }));
        }

        [Fact]
        public void InitializeRejectsANullSetOrServiceProvider()
        {
            SessionManagerPlugin.SupportPlugin plugin = new SessionManagerPlugin.SupportPlugin();

            Assert.Throws<ArgumentNullException>(() => plugin.Initialize(null, new SupportServiceProvider()));
            // An empty but non-null set is passed, so only the null service provider can cause
            // this exception.
            Assert.Throws<ArgumentNullException>(() => plugin.Initialize(new InstallationSet(), null));
        }

        [Fact]
        public void SupportInformationListHasTheEightCollectorsOfTheRealTimeTestingProductOnly()
        {
            using (Installation installation = new Installation())
            {
                SessionManagerPlugin.SupportPlugin plugin = new SessionManagerPlugin.SupportPlugin();
                plugin.Initialize(installation.Set("RealTimeTesting"), new SupportServiceProvider());
                // Assert.Equal compares the sequences in order, so the collectors must appear
                // exactly in this order.
                Assert.Equal(new[] { "RegistryInfo", "SetupConfigFiles", "DependencyInfo", "ManifestCollectorLogs", "ExecutableManifests", "LicenseConfigFile", "InstallationCheck", "PreviousVersionCheck" },
                    plugin.SupportInformationList.Select(info => info.GetType().Name));

                // Initialising the same instance again for another product must leave an empty
                // list, not the eight collectors from before.
                plugin.Initialize(installation.Set("OtherProduct"), new SupportServiceProvider());
                Assert.Empty(plugin.SupportInformationList);
            }
        }

        [Fact]
        public void RegistryInfoShowsTheValuesOfTheListedKeys()
        {
            using (Installation installation = new Installation())
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(TestKey))
            {
                try
                {
                    // This value should appear in the report as "name = value".
                    key.SetValue("InstallationRoot", installation.VersionRoot);
                    installation.WriteSettings(@"<InstallationSettings><RegistrySettings><RegKey BaseKey=""HKEY_CURRENT_USER"" Name=""" + TestKey + @""" /></RegistrySettings></InstallationSettings>");

                    ISupportInformation collector = installation.Collector("RegistryInfo");

                    Assert.Equal(SupportCategory.scConfiguration, collector.Category);
                    Assert.Contains(@"HKEY_CURRENT_USER\" + TestKey, collector.DisplayRepresentation);
                    Assert.Contains("InstallationRoot = " + installation.VersionRoot, collector.DisplayRepresentation);
                }
                finally
                {
                    Registry.CurrentUser.DeleteSubKeyTree(TestKey);
                }
            }
        }

        [Fact]
        public void RegistryInfoWithoutSettingsShowsTheNoSettingsText()
        {
            using (Installation installation = new Installation())
            {
                // No settings file is written here. Text asserts that the resource is non-empty,
                // so an empty report cannot match by accident.
                Assert.Equal(Installation.Text("NoSettingsInfo"), installation.Collector("RegistryInfo").DisplayRepresentation);
            }
        }

        [Fact]
        public void SetupConfigFilesFindsThePthFileOfThePythonFolder()
        {
            using (Installation installation = new Installation())
            {
                // The file goes into the site-packages folder that TORNETEC_PYTHON25 points to.
                string pth = installation.Write(installation.SitePackages + "/realtimetesting.pth", "x");

                ISupportInformation collector = installation.Collector("SetupConfigFiles");

                Assert.Equal(SupportCategory.scLicense, collector.Category);
                // Backslashes are turned into slashes before comparing, because the collector may
                // join paths with backslashes.
                Assert.Contains(pth, collector.Files.Select(file => file.Replace('\\', '/')));
            }
        }

        [Fact]
        public void DependencyInfoPutsInTheRevisionOfPythonFiles()
        {
            using (Installation installation = new Installation())
            {
                // The only version information in this file is the $Revision: 42 $ keyword. The
                // report must show 42 and must not fall back to 0.0.0.0.
                string script = installation.Write(installation.VersionRoot + "rtt.py", "# $Revision: 42 $\n");

                ISupportInformation collector = installation.Collector("DependencyInfo");

                Assert.Equal(SupportCategory.scConfiguration, collector.Category);
                Assert.Contains("File: " + script + ", File version: 42,", collector.DisplayRepresentation);
                Assert.DoesNotContain("0.0.0.0", collector.DisplayRepresentation);
            }
        }

        [Theory]
        [InlineData("ExecutableManifests", "ExecutableManifests", "app.exe.manifest", "NoManifestsInfo")]
        [InlineData("ManifestCollectorLogs", "CollectorLogs", "collector.log", "NoFilesInfo")]
        public void ManifestCollectorsListTheFilesOfTheirFolders(string typeName, string node, string fileName, string noFilesText)
        {
            using (Installation installation = new Installation())
            {
                // Each collector reads a Folder element under its own node in Manifests. The
                // folder is still empty, so only the resource text for no files is expected.
                installation.WriteSettings("<Manifests><" + node + @"><Folder Path=""Version"">Main/bin</Folder></" + node + "></Manifests>");
                Assert.Equal(Installation.Text(noFilesText), installation.Collector(typeName).DisplayRepresentation);

                string file = installation.Write(installation.VersionRoot + "Main/bin/" + fileName, "x");
                installation.Write(installation.VersionRoot + "Main/bin/other.txt", "x");

                // Of the two files in the folder, only the one with the collector's file name is
                // expected. With one file, the display is that single path.
                ISupportInformation collector = installation.Collector(typeName);
                Assert.Equal(new[] { file }, collector.Files);
                Assert.Equal(file, collector.DisplayRepresentation);
            }
        }

        [Fact]
        public void LicenseConfigFileFindsLicenseFilesInFoldersAndRegistryFolders()
        {
            using (Installation installation = new Installation())
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(TestKey))
            {
                try
                {
                    string inFolder = installation.Write(installation.Root + "/Licenses/License.dsp", "x");
                    string inRegistryFolder = installation.Write(installation.Root + "/Registered/License.dsp", "x");
                    // The second folder is named only through this registry value, not in the
                    // settings.
                    key.SetValue("LicenseFolder", installation.Root + "/Registered");
                    installation.WriteSettings(@"<Licenses><LicenseConfigFiles>
                        <RegKey BaseKey=""HKEY_CURRENT_USER"" Name=""" + TestKey + @"""><Value Name=""LicenseFolder"" /></RegKey>
                        <Folder>" + installation.Root + "/Licenses</Folder></LicenseConfigFiles></Licenses>");

                    // The order is compared, so the file found via the registry folder, whose
                    // RegKey comes first in the settings, must precede the plain Folder's file.
                    Assert.Equal(new[] { inRegistryFolder, inFolder }, installation.Collector("LicenseConfigFile").Files);
                }
                finally
                {
                    Registry.CurrentUser.DeleteSubKeyTree(TestKey);
                }
            }
        }

        [Fact]
        public void InstallationCheckReportsAMissingListedFile()
        {
            using (Installation installation = new Installation())
            {
                installation.Write(installation.VersionRoot + "Main/bin/present.exe", "x");
                // An empty RegistrySettings element is expected to report OK. Of the two checked
                // files, only missing.exe does not exist.
                installation.WriteSettings(@"<InstallationSettings><RegistrySettings /></InstallationSettings><Dependencies><Files>
                    <File Path=""Version"" Check=""true"">Main/bin/present.exe</File>
                    <File Path=""Version"" Check=""true"">Main/bin/missing.exe</File></Files></Dependencies>");

                ISupportInformation collector = installation.Collector("InstallationCheck");

                // The whole report is compared exactly, including the tab indentation and the
                // blank line after each entry.
                Assert.Equal("\tRegistry settings: OK\n\n\tDependencies: INCORRECT\n\n\t\tFile '" + installation.VersionRoot + "Main/bin/missing.exe' not found.\n\n", collector.DisplayRepresentation);
            }
        }

        [Fact]
        public void PreviousVersionCheckReportsAMissingSettingsFileAndAVersionWithoutInstallation()
        {
            using (Installation installation = new Installation())
            {
                // This settings file exists but points at an HKEY_LOCAL_MACHINE key that the test
                // never creates, which is the case for "no installation found".
                string present = installation.Write(installation.Root + "/1.9/RealTimeTesting_1.9.xml", @"<RttInstallationSettings><InstallationSettings><RegistrySettings>
                    <RegKey BaseKey=""HKEY_LOCAL_MACHINE"" Name=""SOFTWARE\torneTec\RealTimeTesting\Installations\1.9""><Value Name=""GUID"">{00000000-0000-0000-0000-000000000019}</Value></RegKey>
                    </RegistrySettings></InstallationSettings></RttInstallationSettings>");
                // This path is never written, which gives the "file not found" case.
                string missing = installation.Root + "/1.8/RealTimeTesting_1.8.xml";
                installation.WriteSettings(@"<PreviousVersionCheck>
                    <PreviousVersionFile Path=""Absolute"" Check=""true"">" + present + @"</PreviousVersionFile>
                    <PreviousVersionFile Path=""Absolute"" Check=""true"">" + missing + "</PreviousVersionFile></PreviousVersionCheck>");

                string report = installation.Collector("PreviousVersionCheck").DisplayRepresentation;

                // Either problem alone makes the summary INCORRECT.
                Assert.StartsWith("Previous version check: INCORRECT", report);
                Assert.Contains("No Real-Time Testing 1.9 installation found.", report);
                Assert.Contains("File '" + missing + "' not found.", report);
            }
        }
    }
}
