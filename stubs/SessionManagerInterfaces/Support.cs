// Stand-in for the support tool's plug-in interfaces: the host program is not available here, so
// this file holds only the members that the plug-in and the example host use.
using System;
using System.Collections.Generic;

namespace torneTec.SessionManagerInterfaces.Support
{
    /// <summary>
    /// The installed set that the support tool hands to a support plug-in.
    /// </summary>
    public interface IInstallationSet
    {
        IEnumerable<IProduct> Products { get; }
        string GUID { get; }
    }

    /// <summary>
    /// The host's plain installed set.
    /// </summary>
    public class InstallationSet : IInstallationSet
    {
        public IEnumerable<IProduct> Products { get; set; }
        public string GUID { get; set; }
    }

    public enum SupportCategory
    {
        scConfiguration,
        scLicense,
        scOther
    }

    public enum SupportInfoType
    {
        sitDisplayRepresentation,
        sitXMLRepresentation
    }

    public interface ISupportPlugin
    {
        bool CollectableWhenInactive { get; }
        IEnumerable<SupportCategory> ExcludedCategories { get; }
        bool GetSupportRelevance(IProduct product);
        void Initialize(IInstallationSet installationSet, IServiceProvider supportServices);
        IEnumerable<ISupportInformation> SupportInformationList { get; }
    }

    public interface ISupportInformation
    {
        SupportCategory Category { get; }
        string DisplayName { get; }
        string Documentation { get; }
        string DisplayRepresentation { get; }
        IEnumerable<string> Files { get; }
        string XMLRepresentation { get; }
    }

    public interface ICollectSupportInformation
    {
        void CollectNow();
        bool IsCollected { get; }
    }
}
