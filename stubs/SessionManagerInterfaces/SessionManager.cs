// Stand-in for the Session Manager's interfaces: the host program is not available here, so this
// file holds only the members that the plug-in and the example host use.
using torneTec.SessionManagerInterfaces.Support;

namespace torneTec.SessionManagerInterfaces
{
    public interface ISessionManager
    {
    }

    public interface ICustomConfigurator
    {
    }

    public interface IProduct
    {
        string UniqueName { get; }
        string RootDirectory { get; }
        string Version { get; }
        IInstallationSet InstallationSet { get; }
    }

    /// <summary>
    /// The host's plain description of a product.
    /// </summary>
    public class Product : IProduct
    {
        public string UniqueName { get; set; }
        public string RootDirectory { get; set; }
        public string Version { get; set; }
        public IInstallationSet InstallationSet { get; set; }
    }
}
