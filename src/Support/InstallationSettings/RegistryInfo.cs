/*
 * Gathers registry key names from the RegistrySettings node of the support information XML and
 * hands them to the support tool's registry service, which then supplies this item's display and
 * XML text. The keys are fixed in the constructor, so the XML is read only once; later reads of
 * DisplayRepresentation and XMLRepresentation go straight to the service. An empty display text is
 * replaced with a fixed resource message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using torneTec.SessionManagerInterfaces.Support;
using torneTec.SessionManagerInterfaces.Support.Services;
using torneTec.RealTimeTesting.SessionManagerPlugin.Properties;

namespace torneTec.RealTimeTesting.SessionManagerPlugin.Support.InstallationSettings
{
    /// <summary>
    /// Collects the registry keys named in the RegistrySettings of the support information XML,
    /// with their values.
    /// </summary>
    internal class RegistryInfo : ISupportInformation
    {
        /// <summary>
        /// The service object taken from the provider is kept for the item's whole life, and its
        /// key list is set once, in the constructor.
        /// </summary>
        private IRegistryInfoService registryService;

        /// <summary>
        /// A missing XML file or node gives no keys.
        /// </summary>
        internal RegistryInfo(string informationXmlPath, IServiceProvider supportServices)
        {
            List<string> registryKeys = new List<string>();
            try
            {
                if (File.Exists(informationXmlPath))
                {
                    XmlDocument xmlDocument = new XmlDocument();
                    // With no resolver, any DTD or external entity named in the XML is not
                    // fetched.
                    xmlDocument.XmlResolver = null;
                    xmlDocument.Load(informationXmlPath);
                    XmlNode nodeRegistry = xmlDocument.SelectSingleNode("/RttInstallationSettings/InstallationSettings/RegistrySettings");
                    // A missing node gives null here, so the loop throws and the empty catch
                    // leaves the list empty. If an exception comes part way through, the keys
                    // added before it are kept.
                    foreach (XmlNode childNode in nodeRegistry.ChildNodes)
                    {
                        // Children that lack either attribute are skipped. For example, BaseKey
                        // "HKEY_LOCAL_MACHINE" and Name "SOFTWARE\X" give the key
                        // "HKEY_LOCAL_MACHINE\SOFTWARE\X".
                        if (childNode.Attributes["BaseKey"] != null && childNode.Attributes["Name"] != null)
                        {
                            registryKeys.Add(string.Format("{0}\\{1}", childNode.Attributes["BaseKey"].Value, childNode.Attributes["Name"].Value));
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            // This runs even when reading the XML failed, so the service always gets a key list,
            // which may be empty.
            registryService = (IRegistryInfoService)supportServices.GetService(typeof(IRegistryInfoService));
            registryService.RegistryKeys = registryKeys.ToArray();
        }

        #region ISupportInformation Members

        public SupportCategory Category
        {
            get { return SupportCategory.scConfiguration; }
        }

        public string DisplayName
        {
            get { return Resources.RegistryInfoCaption; }
        }

        public string Documentation
        {
            get { return Resources.RegistryInfoDoc; }
        }

        public string DisplayRepresentation
        {
            get
            {
                string displayString = registryService.DisplayRepresentation;
                if (string.IsNullOrEmpty(displayString))
                {
                    displayString = Resources.NoSettingsInfo;
                }
                return displayString;
            }
        }

        public IEnumerable<string> Files
        {
            // A new empty list on each read: this item contributes text only, never files.
            get { return new List<string>(); }
        }

        public string XMLRepresentation
        {
            get { return registryService.XMLRepresentation; }
        }
        #endregion
    }
}
