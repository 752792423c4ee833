using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using torneTec.SessionManagerInterfaces.Support;
using torneTec.SessionManagerInterfaces.Support.Services;

namespace torneTec.RealTimeTesting.SessionManagerPlugin.Support.Manifest
{
    /// <summary>
    /// Collects the files that match one pattern directly in the folders listed under one node of
    /// the support information XML.
    /// </summary>
    internal abstract class ManifestFileList : ISupportInformation
    {
        private IFileListService fileService;

        /// <summary>
        /// "Version" and "Global" Path values prefix the root directory, any other Path value drops
        /// the folder, and no Path attribute uses the text as given. A missing XML file or node
        /// gives no folders.
        /// </summary>
        protected ManifestFileList(string informationXmlPath, string folderListNode, string searchPattern, string versionRootDir, string globalRootDir, IServiceProvider supportServices)
        {
            List<string> rootDirs = new List<string>();
            try
            {
                if (File.Exists(informationXmlPath))
                {
                    XmlDocument xmlDocument = new XmlDocument();
                    xmlDocument.XmlResolver = null;
                    xmlDocument.Load(informationXmlPath);
                    XmlNode nodeFolders = xmlDocument.SelectSingleNode(folderListNode);
                    foreach (XmlNode childNode in nodeFolders.ChildNodes)
                    {
                        if (childNode.Name == "Folder")
                        {
                            if (childNode.Attributes["Path"] == null)
                            {
                                rootDirs.Add(childNode.InnerXml);
                            }
                            else if (childNode.Attributes["Path"].Value.Equals("Version"))
                            {
                                rootDirs.Add(string.Format("{0}{1}", versionRootDir, childNode.InnerXml));
                            }
                            else if (childNode.Attributes["Path"].Value.Equals("Global"))
                            {
                                rootDirs.Add(string.Format("{0}{1}", globalRootDir, childNode.InnerXml));
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            fileService = (IFileListService)supportServices.GetService(typeof(IFileListService));
            fileService.RootFolders = rootDirs.ToArray();
            fileService.SearchPatterns = new string[] { searchPattern };
            fileService.SearchRecursively = false;
        }

        #region ISupportInformation Members

        public abstract SupportCategory Category { get; }

        public abstract string DisplayName { get; }

        public abstract string Documentation { get; }

        /// <summary>
        /// The text shown when no file is found.
        /// </summary>
        protected abstract string NoFilesText { get; }

        public string DisplayRepresentation
        {
            get
            {
                string displayString = fileService.DisplayRepresentation;
                if (string.IsNullOrEmpty(displayString))
                {
                    displayString = NoFilesText;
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
