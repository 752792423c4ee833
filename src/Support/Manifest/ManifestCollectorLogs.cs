/*
 * Supplies the support item that lists the *.log files lying directly in the folders under the
 * CollectorLogs node of the support information XML. The search and the display and XML text come
 * from the ManifestFileList base class; this class fixes the node, the pattern, the Other
 * category, its caption and documentation, and uses the general no-files text.
 */
using System;
using torneTec.SessionManagerInterfaces.Support;
using torneTec.RealTimeTesting.SessionManagerPlugin.Properties;

namespace torneTec.RealTimeTesting.SessionManagerPlugin.Support.Manifest
{
    /// <summary>
    /// Collects the manifest collector's log files from the folders named in the support information XML.
    /// </summary>
    internal class ManifestCollectorLogs : ManifestFileList
    {
        internal ManifestCollectorLogs(string informationXmlPath, string versionRootDir, string globalRootDir, IServiceProvider supportServices)
            : base(informationXmlPath, "/RttInstallationSettings/Manifests/CollectorLogs", "*.log", versionRootDir, globalRootDir, supportServices)
        {
        }

        public override SupportCategory Category
        {
            get { return SupportCategory.scOther; }
        }

        public override string DisplayName
        {
            get { return Resources.ManifestCollectorLogsCaption; }
        }

        public override string Documentation
        {
            get { return Resources.ManifestCollectorLogsDoc; }
        }

        protected override string NoFilesText
        {
            get { return Resources.NoFilesInfo; }
        }
    }
}
