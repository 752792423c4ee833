/*
 * Supplies a support item whose display and XML text compare this installation with its support
 * information XML. It does this by passing the XML path, a version taken from the XML file's name
 * and the stored directories to PreviousVersionCheck's registry and dependency checks, then
 * joining their two results. Nothing is cached, so each read of DisplayRepresentation or
 * XMLRepresentation runs the checks again. CollectNow only sets a flag, so the text is the same
 * whether or not it was called.
 */
using System;
using System.Collections.Generic;
using System.IO;
using torneTec.SessionManagerInterfaces.Support;

namespace torneTec.RealTimeTesting.SessionManagerPlugin.Support.Misc
{
    /// <summary>
    /// Checks this installation's registry settings and file dependencies against its own support
    /// information XML, with the checks of PreviousVersionCheck.
    /// </summary>
    internal class InstallationCheck : ISupportInformation, ICollectSupportInformation
    {
        private string supportInformationXmlPath;
        private string versionRootDirectory;
        private string globalRootDirectory;
        private string torneTecProgrammFilesDirectory;
        /// <summary>
        /// Set by CollectNow and never cleared. The text properties don't read it.
        /// </summary>
        private bool isCollected;

        internal InstallationCheck(string informationXmlPath, string versionRootDir, string globalRootDir, string torneTecProgramFilesDir)
        {
            supportInformationXmlPath = informationXmlPath;
            versionRootDirectory = versionRootDir;
            globalRootDirectory = globalRootDir;
            torneTecProgrammFilesDirectory = torneTecProgramFilesDir;
        }

        #region ISupportInformation Members

        public SupportCategory Category
        {
            get { return SupportCategory.scOther; }
        }

        public string DisplayName
        {
            get { return Properties.Resources.InstallationCheckCaption; }
        }

        public string Documentation
        {
            get { return Properties.Resources.InstallationCheckDoc; }
        }

        public string DisplayRepresentation
        {
            get { return GenerateInstallationCheckInfo(SupportInfoType.sitDisplayRepresentation); }
        }

        /// <summary>
        /// The version is the text after the last underscore of the XML file's name; a name that is
        /// no version gives the NoInformation text.
        /// </summary>
        private string GenerateInstallationCheckInfo(SupportInfoType infoType)
        {
            Version version;
            try
            {
                string versionPath = Path.GetFileNameWithoutExtension(supportInformationXmlPath);
                // For example, "Info_3.1.2.xml" gives "Info_3.1.2", and the text after the last
                // underscore is "3.1.2". With no underscore, LastIndexOf gives -1 and nothing is
                // removed, so the whole name must parse. A name such as "Info_latest" throws in
                // the Version constructor, and NoInformation is returned.
                version = new Version(versionPath.Remove(0, versionPath.LastIndexOf("_") + 1));
            }
            catch (Exception)
            {
                return Properties.Resources.NoInformation;
            }
            // The registry result comes first and the dependency result second, joined with no
            // separator between them.
            return string.Format("{0}{1}",
                PreviousVersionCheck.GetRegistryCheckInfo(supportInformationXmlPath, version, versionRootDirectory, globalRootDirectory, infoType),
                PreviousVersionCheck.GetDependencyCheckInfo(supportInformationXmlPath, version, versionRootDirectory, globalRootDirectory, torneTecProgrammFilesDirectory, infoType));
        }

        public IEnumerable<string> Files
        {
            get { return new List<string>(); }
        }

        public string XMLRepresentation
        {
            get { return GenerateInstallationCheckInfo(SupportInfoType.sitXMLRepresentation); }
        }
        #endregion

        #region ICollectSupportInformation Members

        public void CollectNow()
        {
            isCollected = true;
        }

        public bool IsCollected
        {
            get { return isCollected; }
        }
        #endregion
    }
}
