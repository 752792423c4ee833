using System;
using System.Collections.Generic;
using torneTec.SessionManagerInterfaces;
using System.IO;
using torneTec.RealTimeTesting.SessionManagerPlugin.Support.InstallationSettings;
using torneTec.RealTimeTesting.SessionManagerPlugin.Support.Manifest;
using torneTec.RealTimeTesting.SessionManagerPlugin.Support.Misc;
using torneTec.RealTimeTesting.SessionManagerPlugin.Support.License;
using torneTec.RealTimeTesting.SessionManagerPlugin.Support.Dependencies;
using torneTec.SessionManagerInterfaces.Support;
using Microsoft.Win32;

namespace torneTec.RealTimeTesting.SessionManagerPlugin
{
	/// <summary>
	/// This class is used by the support tool to collect all necessarily information for the RealTimeTesting software.
	/// The support tool then uses the information to create a ZIP-File which can then be send to the torneTec support team.
	/// </summary>
    public class SupportPlugin : ISupportPlugin
    {
        /// <summary>
        /// Must equal the product's UniqueName exactly; relevance and product lookup both compare
        /// against it with ordinal equality.
        /// </summary>
        private const string SupportProductName = "RealTimeTesting";
        //contains informations about the Products which should be checked by the support tool
        private IInstallationSet installationSet;
        //used to get services from the support tool which are necessary to collect information
        //during the InformationCollection procedure
        private IServiceProvider supportServices = null;

		///<summary>
		///Indicates if the collection of the information can be done (or only partially) even if the current product is not running.
		///</summary>
        public bool CollectableWhenInactive
        {
            get { return true; }
        }

        ///<summary>
        ///This functions doesn't support any explicit category to be excluded.
        ///</summary>
        public IEnumerable<SupportCategory> ExcludedCategories
        {
            get { return new List<SupportCategory>(); }
        }

        /// <summary>
        /// This function is called to check if the Product should provide support information for the given product
		/// This function returns true, if the unique product name is RealTimeTesting.
        /// </summary>
        /// <param name="product">Information about the product may be used and stored to the currently collected support information</param>
        /// <returns>Specifies if the product should be a part of the collection</returns>
        public bool GetSupportRelevance(IProduct product)
        {
            return SupportProductName == product.UniqueName;
        }

		/// <summary>
		/// This function specifies the installationset in which the Product was installed and a ISupportService.
		/// Note that the ISSUpportService provides the access to the logging functions via which the relevance information
		/// is collected.
		/// (based on IServiceProvider which provides a mechanism for retrieving an object that provides custom support for other object)
		/// </summary>
		public void Initialize(IInstallationSet installationSet, IServiceProvider supportServices)
        {
            // Both are needed later: the set for finding the product, the provider for every
            // collector's services.
            if (null == installationSet || null == supportServices)
            {
                throw new ArgumentNullException();
            }
            this.installationSet = installationSet;
            this.supportServices = supportServices;
        }

		/// <summary>
		/// This function returns a list of all Support information which will be collected when this SupportPlugin has been chosen.
		/// </summary>
        public IEnumerable<ISupportInformation> SupportInformationList
        {
            get
            {
                List<ISupportInformation> supportInformationList = new List<ISupportInformation>();

                // No matching product yields an empty list rather than an error.
                IProduct supportProduct = GetSupportProduct();
                if (supportProduct != null)
                {
                    string versionRootDir = supportProduct.RootDirectory;
                    // Cuts the root directory at its last "Main", keeping the trailing separator,
                    // so a root without "Main" makes Substring throw on -1.
                    versionRootDir = versionRootDir.Substring(0, versionRootDir.LastIndexOf("Main"));

                    // The global root sits beside the version folder: the version string is cut
                    // off and "Global\" appended. If the version text is not in the path,
                    // Substring throws.
                    string globalRootDirectory = string.Format(@"{0}Global\", versionRootDir.Substring(0, versionRootDir.LastIndexOf(supportProduct.Version)));
                    string TorneTecProgramFilesDirectory = Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles) + "\\torneTec\\";
                    // Settings file for this version, shared by most collectors below as their
                    // source of file and folder lists.
                    string path = string.Format(@"{0}InstallationSet\SessionManagerPlugins\RealTimeTesting_{1}.xml", versionRootDir, supportProduct.Version);
                    supportInformationList.Add(new RegistryInfo(path, supportServices));
                    // The installation set GUID selects the product's folder under common
                    // application data.
                    supportInformationList.Add(new SetupConfigFiles(versionRootDir, globalRootDirectory, TorneTecProgramFilesDirectory, supportProduct.InstallationSet.GUID, supportServices));
                    supportInformationList.Add(new DependencyInfo(path, versionRootDir, globalRootDirectory, TorneTecProgramFilesDirectory, supportServices));

                    supportInformationList.Add(new ManifestCollectorLogs(path, versionRootDir, globalRootDirectory, supportServices));
                    supportInformationList.Add(new ExecutableManifests(path, versionRootDir, globalRootDirectory, supportServices));
                    supportInformationList.Add(new LicenseConfigFile(path, versionRootDir, globalRootDirectory, supportServices));
                    supportInformationList.Add(new InstallationCheck(path, versionRootDir, globalRootDirectory, TorneTecProgramFilesDirectory));

                    supportInformationList.Add(new PreviousVersionCheck(path, versionRootDir, globalRootDirectory));
                }

                return supportInformationList;
            }
        }

        // Returns the first product of the installation set whose unique name matches the support product name
        private IProduct GetSupportProduct()
        {
            IProduct supportProduct = null;

            foreach (IProduct product in installationSet.Products)
            {
                if (SupportProductName == product.UniqueName)
                {
                    supportProduct = product;
                    break;
                }
            }

            return supportProduct;
        }
    }
}
