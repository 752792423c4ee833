using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using torneTec.SessionManagerInterfaces.Support;
using torneTec.RealTimeTesting.SessionManagerPlugin.Properties;
using torneTec.SessionManagerInterfaces.Support.Services;
using System.Text.RegularExpressions;

namespace torneTec.RealTimeTesting.SessionManagerPlugin.Support.Dependencies
{
    class DependencyInfo : ISupportInformation, ICollectSupportInformation
    {
        /// <summary>
        /// Obtained once in the constructor; every collection and representation member reads or
        /// drives this one instance.
        /// </summary>
        private IDependencyInfoService dependencyService;
        private string supportInformationXmlPath;
        private string versionRootDirectory;
        private string globalRootDirectory;
        private string torneTecProgrammFilesDirectory;

        internal DependencyInfo(string informationXmlPath, string versionRootDir, string globalRootDir, string torneTecProgramFilesDir, IServiceProvider supportServices)
        {
            // The cast expects the provider to hand back an IDependencyInfoService; a null result
            // is stored as is and would only fail when a member first uses the service.
            dependencyService = (IDependencyInfoService)supportServices.GetService(typeof(IDependencyInfoService));
            supportInformationXmlPath = informationXmlPath;
            versionRootDirectory = versionRootDir;
            globalRootDirectory = globalRootDir;
            torneTecProgrammFilesDirectory = torneTecProgramFilesDir;
        }

        #region ISupportInformation Members

        public SupportCategory Category
        {
            get { return SupportCategory.scConfiguration; }
        }

        public string DisplayName
        {
            get { return Resources.DependencyInfoCaption; }
        }

        public string Documentation
        {
            get { return Resources.DependencyInfoDoc; }
        }

        public string DisplayRepresentation
        {
            get
            {
                string XMLList = dependencyService.DisplayRepresentation;

                string backupOfXMLList = XMLList;

                //set version information
                if (string.IsNullOrEmpty(XMLList))
                {
                    XMLList = Resources.NoFilesInfo;
                }
                else
                {
                    try
                    {
                        string regexPath = "File: (.+\\.py[c]?), File version: 0.0.0.0";
                        // The template ends with a comma, so only occurrences in the service text
                        // that are followed by a comma get rewritten, although the regex matches
                        // without it.
                        string xmlStringFileInfo = "File: {0}, File version: {1},";

                        MatchCollection matches = Regex.Matches(XMLList, regexPath);

                        System.IO.FileInfo fileInf;
                        System.IO.StreamReader pycFile;
                        string content;
                        int pos;
                        int length;

                        foreach (Match match in matches)
                        {
                            fileInf = new System.IO.FileInfo(match.Groups[1].Captures[0].Value);
                            if (fileInf.Exists)
                            {
                                pycFile = fileInf.OpenText();
                                content = pycFile.ReadToEnd();
                                pycFile.Dispose();
                                // The version is the text between the '$Revision: ' keyword and
                                // the next ' $'; for content '$Revision: 1.7 $', pos moves past
                                // the 11-character keyword to '1', the closing ' $' follows 3
                                // characters later, and versionInfo becomes '1.7'.
                                pos = content.IndexOf("$Revision: ");
                                if (pos >= 0)
                                {
                                    pos += 11;
                                    length = content.IndexOf(" $", pos) - pos;
                                    if (length > 0)
                                    {
                                        string versionInfo = content.Substring(pos, length);
                                        string oldFileString = string.Format(xmlStringFileInfo, match.Groups[1].Captures[0].Value, "0.0.0.0");
                                        string newFileString = string.Format(xmlStringFileInfo, match.Groups[1].Captures[0].Value, versionInfo);

                                        // Replace rewrites every occurrence of this file's entry
                                        // at once, so a path matched twice is patched on its first
                                        // match and later matches change nothing.
                                        XMLList = XMLList.Replace(oldFileString, newFileString);
                                    }
                                }

                            }
                        }
                    }
                    catch (Exception)
                    {
                        // Any failure, such as an unreadable file, discards every substitution
                        // made so far and returns the service text unchanged.
                        XMLList = backupOfXMLList;
                    }

                }

                return XMLList;
            }
        }

        public IEnumerable<string> Files
        {
            get
            {
                // A new empty list on each call: collected files are reported only through the
                // service's representations.
                return new List<string>();
            }
        }

        public string XMLRepresentation
        {
            get { return dependencyService.XMLRepresentation; }
        }

        public void CollectNow()
        {
            List<string> filePathPatterns = new List<string>();
            List<string> folderPaths = new List<string>();

            XmlDocument mainXMLDoc;
            XmlNode fileOverview;
            // An exception part way through keeps the patterns already added, and the folder
            // gathering below still runs with them.
            try
            {
                //reading xml file
                if (System.IO.File.Exists(supportInformationXmlPath))
                {
                    mainXMLDoc = new XmlDocument();
                    mainXMLDoc.Load(supportInformationXmlPath);
                    // If the Files node is absent, SelectSingleNode returns null and the loop
                    // below throws, which the catch swallows, leaving no patterns.
                    fileOverview = mainXMLDoc.SelectSingleNode("/RttInstallationSettings/Dependencies/Files");

                    //adding included files to list
                    foreach (XmlNode childNode in fileOverview.ChildNodes)
                    {
                        if (childNode.Name == "File")
                        {
                            // Path 'Version' or 'Global' prefixes the element text with the
                            // matching root directory; any other Path value drops the entry, and a
                            // missing Path uses the text as a complete path.
                            if (childNode.Attributes["Path"] != null)
                            {
                                if (childNode.Attributes["Path"].Value.Equals("Version"))
                                {
                                    filePathPatterns.Add(string.Format("{0}{1}", versionRootDirectory, childNode.InnerXml));
                                }
                                else if (childNode.Attributes["Path"].Value.Equals("Global"))
                                {
                                    filePathPatterns.Add(string.Format("{0}{1}", globalRootDirectory, childNode.InnerXml));
                                }
                            }
                            else
                            {
                                filePathPatterns.Add(childNode.InnerXml);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                //if some read access error will occur don't do anything
            }


            //adding default folders

            folderPaths.Add(Path.GetDirectoryName(versionRootDirectory));
            // The version and global root folders are searched whatever the XML contains and
            // whether or not it could be read.
            folderPaths.Add(Path.GetDirectoryName(globalRootDirectory));

            //adding folders from XML list

            foreach (string filePattern in filePathPatterns)
            {
                bool addFolder = true;
                // Only the folder of each pattern matters; its file-name part is ignored, because
                // the service is later asked for every file in the folder.
                string testFolder = Path.GetDirectoryName(filePattern);

                foreach (string folderPath in folderPaths)
                {
                    // A folder is skipped if it does not exist or is already listed, so each
                    // folder is handed to the service once.
                    if (folderPath == testFolder || !Directory.Exists(testFolder))
                    {
                        addFolder = false;
                    }
                }

                if (addFolder)
                {
                    folderPaths.Add(testFolder);
                }
            }

            dependencyService.RootFolders = folderPaths.ToArray();
            // '*.*' with SearchRecursively false lists every file directly inside each root folder
            // and nothing in subfolders.
            dependencyService.SearchPatterns = new string[] { "*.*" };
            dependencyService.SearchRecursively = false;
            dependencyService.CollectNow();
        }

        public bool IsCollected
        {
            get { return dependencyService.IsCollected; }
        }

        #endregion

    }
}
