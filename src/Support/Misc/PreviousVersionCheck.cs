/*
 * Produces a text report on previous Real-Time Testing installations listed in the settings XML.
 * GenerateInstallationCheckInfo reads PreviousVersionFile entries, resolves each to a file,
 * derives a version from the file name, and looks up that version's installation GUID in the file
 * to confirm an instance key exists under HKEY_LOCAL_MACHINE; only then does it append the results
 * of GetRegistryCheckInfo and GetDependencyCheckInfo, which load the same file again. Each of the
 * three builds its detail text, then prefixes an OK or INCORRECT heading, or returns the
 * NoInformation resource if any exception was thrown. Both representation properties rebuild the
 * report on every read, while CollectNow only sets the flag IsCollected returns.
 */
using System;
using System.Collections.Generic;
using torneTec.SessionManagerInterfaces.Support;
using System.IO;
using System.Xml;

namespace torneTec.RealTimeTesting.SessionManagerPlugin.Support.Misc
{
    internal class PreviousVersionCheck : ISupportInformation, ICollectSupportInformation
    {
        private string supportInformationXmlPath;
        private string versionRootDirectory;
        private string globalRootDirectory;
        /// <summary>
        /// Set by CollectNow and returned by IsCollected; the report does not depend on it.
        /// </summary>
        private bool isCollected;

        internal PreviousVersionCheck(string informationXmlPath, string versionRootDir, string globalRootDir)
        {
            supportInformationXmlPath = informationXmlPath;
            versionRootDirectory = versionRootDir;
            globalRootDirectory = globalRootDir;
        }

        #region ISupportInformation Members

        public SupportCategory Category
        {
            get { return SupportCategory.scOther; }
        }

        public string DisplayName
        {
            get { return Properties.Resources.PreviousVersionCheckCaption; }
        }

        public string Documentation
        {
            get { return Properties.Resources.PreviousVersionCheckDoc; }
        }

        /// <summary>
        /// The file system and registry are queried again on each read.
        /// </summary>
        public string DisplayRepresentation
        {
            get { return GenerateInstallationCheckInfo(SupportInfoType.sitDisplayRepresentation); }
        }

        private String GenerateInstallationCheckInfo(SupportInfoType infoType)
        {
            // errorOccurred outranks checkSuccessful: any exception replaces the whole report with
            // NoInformation and discards the text gathered so far.
            bool errorOccurred = false;
            bool checkSuccessful = true;
            string checkInfo = string.Empty;
            try
            {
                // If the settings file is missing, the loop never runs and the result is just the
                // OK heading with an empty body.
                if (File.Exists(supportInformationXmlPath))
                {
                    XmlDocument xmlDocument = new XmlDocument();
                    xmlDocument.XmlResolver = null;
                    xmlDocument.Load(supportInformationXmlPath);
                    XmlNode nodeCheckInstallation = xmlDocument.SelectSingleNode("/RttInstallationSettings/PreviousVersionCheck");
                    // A missing PreviousVersionCheck node makes SelectSingleNode return null, so
                    // iterating it throws and the report becomes NoInformation.
                    foreach (XmlNode childNode in nodeCheckInstallation.ChildNodes)
                    {
                        // Only PreviousVersionFile elements with a Path attribute and Check equal
                        // to the exact string true are examined; all others are ignored.
                        if (childNode.Name == "PreviousVersionFile" && childNode.Attributes["Path"] != null && childNode.Attributes["Check"] != null && childNode.Attributes["Check"].Value == "true")
                        {
                            string filePath = string.Empty;
                            // Path Version or Global prefixes the inner XML with that root by
                            // plain concatenation, so the root must end with a separator; any
                            // other Path value takes the inner XML as the full path.
                            if (childNode.Attributes["Path"].Value.Equals("Version"))
                            {
                                filePath = string.Format("{0}{1}", versionRootDirectory, childNode.InnerXml);
                            }
                            else if (childNode.Attributes["Path"].Value.Equals("Global"))
                            {
                                filePath = string.Format("{0}{1}", globalRootDirectory, childNode.InnerXml);
                            }
                            else
                            {
                                filePath = childNode.InnerXml;
                            }

                            // An empty resolved path is skipped and does not affect the result.
                            if (!string.IsNullOrEmpty(filePath))
                            {
                                if (File.Exists(filePath))
                                {
                                    checkInfo = string.Format("{0}Previous version check file: {1}\n\n", checkInfo, filePath);
                                    string versionPath = Path.GetFileNameWithoutExtension(filePath);
                                    // Keeps the text after the last underscore of the file name:
                                    // Settings_2.1.xml gives 2.1. Without an underscore
                                    // LastIndexOf returns -1, nothing is removed and the whole
                                    // name is kept.
                                    versionPath = versionPath.Remove(0, versionPath.LastIndexOf("_") + 1);
                                    string versionRootPath = string.Empty;
                                    string globalRootPath = string.Empty;
                                    string torneTecProductFilesRootPath = string.Empty;
                                    string registryKey = string.Empty;
                                    Microsoft.Win32.RegistryKey instanceKey = null;

                                    if (!string.IsNullOrEmpty(versionPath))
                                    {
                                        // These rebuild that version's expected folders under the
                                        // common program files folder, each ending in a backslash
                                        // so names from the XML can be appended directly.
                                        versionRootPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles) + string.Format("\\torneTec\\RealTimeTesting\\{0}\\", versionPath);
                                        globalRootPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles) + "\\torneTec\\RealTimeTesting\\Global\\";
                                        torneTecProductFilesRootPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles) + "\\torneTec\\";
                                        if (File.Exists(filePath))
                                        {
                                            XmlDocument document = new XmlDocument();
                                            document.XmlResolver = null;
                                            document.Load(filePath);
                                            // The file's RegistrySettings are searched for the
                                            // entry whose Name is that version's Installations
                                            // key, and its child value named GUID supplies the
                                            // instance key name. A missing node, or a child
                                            // without a Name attribute, throws and yields
                                            // NoInformation.
                                            XmlNode nodeRegistry = document.SelectSingleNode("/RttInstallationSettings/InstallationSettings/RegistrySettings");
                                            foreach (XmlNode childRegistryNode in nodeRegistry.ChildNodes)
                                            {
                                                if (childRegistryNode.Attributes["Name"].Value == string.Format("{0}{1}", "SOFTWARE\\torneTec\\RealTimeTesting\\Installations\\", versionPath))
                                                {
                                                    foreach (XmlNode childRegistryValueNode in childRegistryNode.ChildNodes)
                                                    {
                                                        if (childRegistryValueNode.Attributes["Name"].Value == "GUID")
                                                        {
                                                            registryKey = string.Format("{0}{1}", "SOFTWARE\\torneTec\\InstallationInformation\\InstallationInstances\\", childRegistryValueNode.InnerXml);
                                                            // The inner break stops at the first GUID value; the
                                                            // outer break stops after the first matching
                                                            // installation entry even if it held no GUID.
                                                            break;
                                                        }
                                                    }
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Reached when the file name ends in an underscore; the
                                        // break also abandons every remaining PreviousVersionFile
                                        // entry.
                                        checkInfo = string.Format("{0}\tVersion path '{1}' not found.\n\n", checkInfo, versionPath);
                                        checkSuccessful = false;
                                        break;
                                    }

                                    // The instance key is opened only to confirm it exists and is
                                    // closed at once. Without a GUID or without that key, a
                                    // no-installation line is added but checkSuccessful stays
                                    // true.
                                    if ((!string.IsNullOrEmpty(registryKey)) && ((instanceKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(registryKey)) != null))
                                    {
                                        instanceKey.Close();
                                        // Parsing throws for text that is not a version with at
                                        // least major and minor parts, such as a single number,
                                        // which turns the whole report into NoInformation.
                                        Version version = new Version(versionPath);
                                        // Each sub-check returns its own heading line, appended
                                        // under this file's line.
                                        checkInfo = string.Format("{0}{1}", checkInfo, GetRegistryCheckInfo(filePath, version, versionRootPath, globalRootPath, infoType));
                                        checkInfo = string.Format("{0}{1}", checkInfo, GetDependencyCheckInfo(filePath, version, versionRootPath, globalRootPath, torneTecProductFilesRootPath, infoType));
                                    }
                                    else
                                    {
                                        checkInfo = string.Format("{0}\tNo Real-Time Testing {1} installation found.\n\n", checkInfo, versionPath);
                                    }
                                }
                                else
                                {
                                    // A listed file that does not exist marks the overall check
                                    // INCORRECT, but the loop goes on with the next entry.
                                    checkInfo = string.Format("{0}\tFile '{1}' not found.\n\n", checkInfo, filePath);
                                    checkSuccessful = false;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                errorOccurred = true;
            }

            if (errorOccurred)
            {
                checkInfo = Properties.Resources.NoInformation;
            }
            else if (checkSuccessful)
            {
                // Example: one valid entry whose sub-checks pass gives the OK heading, a blank
                // line, the file line, then the Registry settings and Dependencies OK lines.
                checkInfo = string.Format("Previous version check: OK\n\n{0}", checkInfo);
            }
            else
            {
                checkInfo = string.Format("Previous version check: INCORRECT\n\n{0}", checkInfo);
            }

            return checkInfo;
        }

        /// <summary>
        /// Checks the registry keys and values listed under RegistrySettings in the given file
        /// against this machine; versionPath is the version root used to resolve the
        /// RTT_INSTALLATION_PATH placeholder.
        /// </summary>
        internal static string GetRegistryCheckInfo(string xmlPath, Version version, string versionPath, string globalPath, SupportInfoType infoType)
        {
            bool errorOccurred = false;
            bool checkSuccessful = true;
            string checkInfo = string.Empty;
            // Set from each child's BaseKey attribute and kept across iterations, so a child
            // without a recognised BaseKey uses the previous child's hive; if none was set yet,
            // opening the key throws and the result is NoInformation.
            Microsoft.Win32.RegistryKey baseKey = null;
            try
            {
                if (File.Exists(xmlPath))
                {
                    XmlDocument document = new XmlDocument();
                    document.XmlResolver = null;
                    document.Load(xmlPath);
                    XmlNode nodeRegistry = document.SelectSingleNode("/RttInstallationSettings/InstallationSettings/RegistrySettings");
                    foreach (XmlNode childNode in nodeRegistry.ChildNodes)
                    {
                        if (childNode.Attributes["BaseKey"] != null)
                        {
                            if (childNode.Attributes["BaseKey"].Value.Equals("HKEY_CLASSES_ROOT"))
                            {
                                baseKey = Microsoft.Win32.Registry.ClassesRoot;
                            }
                            else if (childNode.Attributes["BaseKey"].Value.Equals("HKEY_CURRENT_USER"))
                            {
                                baseKey = Microsoft.Win32.Registry.CurrentUser;
                            }
                            else if (childNode.Attributes["BaseKey"].Value.Equals("HKEY_LOCAL_MACHINE"))
                            {
                                baseKey = Microsoft.Win32.Registry.LocalMachine;
                            }
                            else if (childNode.Attributes["BaseKey"].Value.Equals("HKEY_USERS"))
                            {
                                baseKey = Microsoft.Win32.Registry.Users;
                            }
                            else if (childNode.Attributes["BaseKey"].Value.Equals("HKEY_CURRENT_CONFIG"))
                            {
                                baseKey = Microsoft.Win32.Registry.CurrentConfig;
                            }
                        }

                        // Only children with a Name and CheckExist equal to true are looked up;
                        // the others can still change baseKey.
                        if (childNode.Attributes["Name"] != null && childNode.Attributes["CheckExist"] != null && childNode.Attributes["CheckExist"].Value == "true")
                        {
                            string registryPath = childNode.Attributes["Name"].Value;
                            Microsoft.Win32.RegistryKey regKey = baseKey.OpenSubKey(registryPath);
                            if (regKey != null)
                            {
                                foreach (XmlNode childRegistryNode in childNode.ChildNodes)
                                {
                                    // In an existing key, each value marked CheckExist true must
                                    // be present, and its content is compared only when CheckValue
                                    // is also true.
                                    if (childRegistryNode.Attributes["Name"] != null && childRegistryNode.Attributes["CheckExist"] != null && childRegistryNode.Attributes["CheckExist"].Value == "true")
                                    {
                                        Object value = regKey.GetValue(childRegistryNode.Attributes["Name"].Value);
                                        if (value != null)
                                        {
                                            string actualValueString = value.ToString();
                                            string nominalValueString = childRegistryNode.InnerXml;

                                            // The placeholder stands for the expected install
                                            // folder; from version 1.9 on, every value except
                                            // InstallationRoot expects the Main subfolder.
                                            // Example: versionPath C:\P\RTT\2.0\ gives
                                            // C:\P\RTT\2.0\Main for other values, and
                                            // GetDirectoryName trims the trailing backslash to
                                            // C:\P\RTT\2.0 for InstallationRoot or versions below
                                            // 1.9.
                                            if (nominalValueString == "RTT_INSTALLATION_PATH")
                                            {
                                                Version checkVersion = new Version("1.9");
                                                if ((childRegistryNode.Attributes["Name"].Value != "InstallationRoot") && (version >= checkVersion))
                                                {
                                                    nominalValueString = versionPath + "Main\\";
                                                }
                                                else
                                                {
                                                    nominalValueString = versionPath;
                                                }
                                                nominalValueString = Path.GetDirectoryName(nominalValueString);
                                            }


                                            // The match is exact and case-sensitive against the
                                            // value's ToString text.
                                            if (childRegistryNode.Attributes["CheckValue"] != null && childRegistryNode.Attributes["CheckValue"].Value == "true" && actualValueString != nominalValueString)
                                            {
                                                checkInfo = string.Format("{0}\t\tRegistry value '{1}\\{2}\\{3}' is incorrect:\n\t\t\tactual value: {4}\n\t\t\tnominal value: {5}\n\n", checkInfo, baseKey.Name, registryPath, childRegistryNode.Attributes["Name"].Value, actualValueString, nominalValueString);
                                                checkSuccessful = false;
                                            }
                                        }
                                        else
                                        {
                                            checkInfo = string.Format("{0}\t\tRegistry value '{1}\\{2}\\{3}' not found.\n\n", checkInfo, baseKey.Name, registryPath, childRegistryNode.Attributes["Name"].Value);
                                            checkSuccessful = false;
                                        }
                                    }
                                }
                                regKey.Close();
                            }
                            else
                            {
                                checkInfo = string.Format("{0}\t\tRegistry key '{1}\\{2}' not found.\n\n", checkInfo, baseKey.Name, registryPath);
                                checkSuccessful = false;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                errorOccurred = true;
            }

            if (errorOccurred)
            {
                checkInfo = Properties.Resources.NoInformation;
            }
            else if (checkSuccessful)
            {
                // On success the body is empty, because only failures add lines, so just the OK
                // line is returned.
                checkInfo = "\tRegistry settings: OK\n\n";
            }
            else
            {
                checkInfo = string.Format("\tRegistry settings: INCORRECT\n\n{0}", checkInfo);
            }

            return checkInfo;
        }

        /// <summary>
        /// Path may also be "torneTecProgramFiles" here. A missing Dependencies/Files node throws,
        /// giving NoInformation.
        /// </summary>
        internal static string GetDependencyCheckInfo(string xmlPath, Version version, string versionPath, string globalPath, string torneTecProgrammFilesDirectory, SupportInfoType infoType)
        {
            bool errorOccurred = false;
            bool checkSuccessful = true;
            string checkInfo = string.Empty;
            try
            {
                if (File.Exists(xmlPath))
                {
                    XmlDocument document = new XmlDocument();
                    document.XmlResolver = null;
                    document.Load(xmlPath);
                    XmlNode nodeDependency = document.SelectSingleNode("/RttInstallationSettings/Dependencies/Files");
                    foreach (XmlNode childNode in nodeDependency.ChildNodes)
                    {
                        // Only File elements with a Path attribute and Check equal to true are
                        // tested; each is resolved like the previous-version entries and only its
                        // existence is checked.
                        if (childNode.Name == "File" && childNode.Attributes["Path"] != null && childNode.Attributes["Check"] != null && childNode.Attributes["Check"].Value == "true")
                        {
                            string filePath = string.Empty;
                            if (childNode.Attributes["Path"].Value.Equals("Version"))
                            {
                                filePath = string.Format("{0}{1}", versionPath, childNode.InnerXml);
                            }
                            else if (childNode.Attributes["Path"].Value.Equals("Global"))
                            {
                                filePath = string.Format("{0}{1}", globalPath, childNode.InnerXml);
                            }
                            else if (childNode.Attributes["Path"].Value.Equals("torneTecProgramFiles"))
                            {
                                filePath = string.Format("{0}{1}", torneTecProgrammFilesDirectory, childNode.InnerXml);
                            }
                            else
                            {
                                filePath = childNode.InnerXml;
                            }

                            // An empty resolved path is skipped and counts as passing.
                            if (!string.IsNullOrEmpty(filePath))
                            {
                                if (!File.Exists(filePath))
                                {
                                    checkInfo = string.Format("{0}\t\tFile '{1}' not found.\n\n", checkInfo, filePath);
                                    checkSuccessful = false;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                errorOccurred = true;
            }

            if (errorOccurred)
            {
                checkInfo = Properties.Resources.NoInformation;
            }
            else if (checkSuccessful)
            {
                checkInfo = "\tDependencies: OK\n\n";
            }
            else
            {
                checkInfo = string.Format("\tDependencies: INCORRECT\n\n{0}", checkInfo);
            }

            return checkInfo;
        }

        /// <summary>
        /// No files are attached to this entry; a new empty list is returned on each read.
        /// </summary>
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

        /// <summary>
        /// Only marks the entry as collected; the report itself is produced when a representation
        /// property is read.
        /// </summary>
        public void CollectNow()
        {
            isCollected = true;
        }

        #endregion

        #region IHasStatus Members

        public bool IsCollected
        {
            get { return isCollected; }
        }
        #endregion
    }
}
