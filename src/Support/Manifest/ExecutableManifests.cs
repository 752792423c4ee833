/*
 * Supplies the support item that lists the *.manifest files lying directly in the folders under
 * the ExecutableManifests node of the support information XML. The search and the display and XML
 * text come from the ManifestFileList base class; this class fixes only the node, the pattern, the
 * configuration category, the caption, the documentation and the text shown when nothing is found.
 */
using System;
using torneTec.SessionManagerInterfaces.Support;
using torneTec.RealTimeTesting.SessionManagerPlugin.Properties;

namespace torneTec.RealTimeTesting.SessionManagerPlugin.Support.Manifest
{
    /// <summary>
    /// Collects the executables' manifest files from the folders named in the support information XML.
    /// </summary>
    internal class ExecutableManifests : ManifestFileList
    {
        internal ExecutableManifests(string informationXmlPath, string versionRootDir, string globalRootDir, IServiceProvider supportServices)
            : base(informationXmlPath, "/RttInstallationSettings/Manifests/ExecutableManifests", "*.manifest", versionRootDir, globalRootDir, supportServices)
        {
        }

        public override SupportCategory Category
        {
            get { return SupportCategory.scConfiguration; }
        }

        public override string DisplayName
        {
            get { return Resources.ExecutableManifestsCaption; }
        }

        public override string Documentation
        {
            get { return Resources.ExecutableManifestsDoc; }
        }

        protected override string NoFilesText
        {
            get { return Resources.NoManifestsInfo; }
        }
    }
}
