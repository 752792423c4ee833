/*
 * Lists license configuration files for support information. The constructor reads the
 * installation settings XML and gathers root folders from two kinds of LicenseConfigFiles
 * children: RegKey elements, whose child Name attributes select registry values holding folder
 * paths, and Folder elements, whose text is a path. It then gets an IFileListService from the
 * given provider and sets it to find License.dsp directly in those folders; Files,
 * XMLRepresentation and DisplayRepresentation all read from that service.
 */
using System;
using System.Collections.Generic;
using torneTec.SessionManagerInterfaces.Support;
using torneTec.SessionManagerInterfaces.Support.Services;
using System.IO;
using torneTec.RealTimeTesting.SessionManagerPlugin.Properties;

namespace torneTec.RealTimeTesting.SessionManagerPlugin.Support.License
{
    internal class LicenseConfigFile : ISupportInformation
    {
        private IFileListService fileService = null;
        private string supportInformationXmlPath;
        private string versionRootDirectory;
        private string globalRootDirectory;

        internal LicenseConfigFile(string informationXmlPath, string versionRootDir, string globalRootDir, IServiceProvider supportServices)
        {
            supportInformationXmlPath = informationXmlPath;
            versionRootDirectory = versionRootDir;
            globalRootDirectory = globalRootDir;
            List<String> rootDirs = new List<string>();
            // Any failure while reading the XML, such as a missing LicenseConfigFiles node, is
            // swallowed; folders gathered before it are kept and the file service is still
            // configured below.
            try
            {
                if (File.Exists(supportInformationXmlPath))
                {
                    System.Xml.XmlDocument xmlDocument = new System.Xml.XmlDocument();
                    // Clearing the resolver stops the loader from fetching external resources the
                    // document refers to, such as a DTD.
                    xmlDocument.XmlResolver = null;
                    xmlDocument.Load(supportInformationXmlPath);
                    System.Xml.XmlNode nodeLicense = xmlDocument.SelectSingleNode("/RttInstallationSettings/Licenses/LicenseConfigFiles");
                    foreach (System.Xml.XmlNode childNode in nodeLicense.ChildNodes)
                    {
                        if (childNode.Name == "RegKey")
                        {
                            if (childNode.Attributes["BaseKey"] != null && childNode.Attributes["Name"] != null)
                            {
                                // Example: BaseKey HKEY_LOCAL_MACHINE and Name SOFTWARE\X give
                                // HKEY_LOCAL_MACHINE\SOFTWARE\X, the form Registry.GetValue
                                // expects.
                                string fullKey = string.Format("{0}\\{1}", childNode.Attributes["BaseKey"].Value, childNode.Attributes["Name"].Value);
                                foreach (System.Xml.XmlNode childRegistryNode in childNode.ChildNodes)
                                {
                                    if (childRegistryNode.Attributes["Name"] != null)
                                    {
                                        // GetValue returns the empty-string default when the value
                                        // is missing and null when the key is missing;
                                        // Convert.ToString turns null into an empty string, so the
                                        // check below drops both cases.
                                        string rootPath = Convert.ToString(Microsoft.Win32.Registry.GetValue(fullKey, childRegistryNode.Attributes["Name"].Value, string.Empty));
                                        if (!string.IsNullOrEmpty(rootPath))
                                        {
                                            rootDirs.Add(rootPath);
                                        }
                                    }
                                }
                            }
                        }
                        else if (childNode.Name == "Folder")
                        {
                            rootDirs.Add(childNode.InnerText);
                        }

                    }
                }
            }
            catch (Exception)
            {
            }
            fileService = (IFileListService)supportServices.GetService(typeof(IFileListService));
            fileService.RootFolders = rootDirs.ToArray();
            fileService.SearchPatterns = new string[] { "License.dsp" } ;
            fileService.SearchRecursively = false;
        }

        #region ISupportInformation Members

        public SupportCategory Category
        {
            get { return SupportCategory.scLicense; }
        }

        public string DisplayName
        {
            get { return Properties.Resources.LicenseConfigFileCaption; }
        }

        public string Documentation
        {
            get { return Properties.Resources.LicenseConfigFileDoc; }
        }

        public string DisplayRepresentation
        {
            get 
            {
                string displayString = fileService.DisplayRepresentation;
                // A null or empty representation from the service is replaced by the NoFilesInfo
                // resource text.
                if (string.IsNullOrEmpty(displayString))
                {
                    displayString = Properties.Resources.NoFilesInfo;
                }
                return displayString; 
            }
        }

        public IEnumerable<string> Files
        {
            get { return fileService.Files; }
        }

        public string XMLRepresentation
        {
            get { return fileService.XMLRepresentation; }
        }
        #endregion
    }
}
