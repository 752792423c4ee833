/*
 * Reports a fixed set of setup and configuration files by configuring an IFileListService in the
 * constructor and passing its results straight through. The service gets six root folders and five
 * exact file names and searches them without recursion, so a file is reported only where it sits
 * directly in one of those folders.
 */
using System;
using System.Collections.Generic;
using torneTec.SessionManagerInterfaces.Support;
using torneTec.RealTimeTesting.SessionManagerPlugin.Properties;
using torneTec.SessionManagerInterfaces.Support.Services;
using torneTec.RealTimeTesting.SessionManagerPlugin.Support.Dependencies;

namespace torneTec.RealTimeTesting.SessionManagerPlugin.Support.InstallationSettings
{
	internal class SetupConfigFiles : ISupportInformation
	{
		private IFileListService fileService;

		internal SetupConfigFiles(string versionRootDirectory, string globalRootDirectory, string torneTecProgramFilesDirectory, string GUID, IServiceProvider supportServices)
		{
            // The provider must supply an IFileListService; all members below only read from it.
            fileService = (IFileListService)supportServices.GetService(typeof(IFileListService));
            // If TORNETEC_PYTHON25 is undefined, ExpandEnvironmentVariables leaves the %...% text
            // in the path unchanged. The last root combines CommonApplicationData with the
            // installation-set GUID, giving each installation set its own folder.
            fileService.RootFolders = new string[] {
                string.Format(@"{0}\InstallationSet\Info", versionRootDirectory),
                string.Format(@"{0}\GAC", versionRootDirectory),
                globalRootDirectory,
                System.Environment.ExpandEnvironmentVariables(@"%TORNETEC_PYTHON25%\lib\site-packages"),
                string.Format(@"{0}\MessageHandlerResources", torneTecProgramFilesDirectory),
                string.Format(@"{0}\torneTec\{1}\RealTimeTesting", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), GUID)
            };

            // These are exact file names, not wildcards, so only these files are matched in each
            // root folder.
            fileService.SearchPatterns = new string[] {
                "InstallationSetInstance.xml",
                "Gac.txt",
                "realtimetesting.pth",
                "torneTec.RealTimeTesting.RealTimeTestManagerServer.Messages.eng-us.msgres",
                "RealTimeTestManager.ucd"
            };



			fileService.SearchRecursively = false;
		}

		#region ISupportInformation Members

		public SupportCategory Category
		{
			get { return SupportCategory.scLicense; }
		}

		public string DisplayName
		{
			get { return Resources.SetupConfigFileCaption; }
		}

		public string Documentation
		{
			get { return Resources.SetupConfigFileDoc; }
		}

		public string DisplayRepresentation
		{
            get
            {
                string FileList = fileService.DisplayRepresentation;

                // A null or empty list from the service is replaced by the localized no-files
                // message.
                if (string.IsNullOrEmpty(FileList))
                {
                    FileList = Resources.NoFilesInfo;
                }

                return FileList;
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
