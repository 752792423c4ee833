// Stand-in for the Session Manager's plug-in contract: the host program is not available here, so
// this file holds only the members that the plug-in implements.
using System.Collections.Generic;

namespace torneTec.SessionManagerInterfaces.Plugins
{
    public interface IInstallationSet
    {
        IEnumerable<ICustomConfigurator> CustomConfigurations { get; }
        object GetInformation(object query);
        IProduct GetProduct(string uniqueProductName);
        void InitPlugin(ISessionManager sessionManager);
    }

    public interface IActivate
    {
        void Activate();
        bool CanUserDeactivate { get; }
        void Deactivate();
        IEnumerable<string> DefaultAutomationServer { get; }
        IEnumerable<string> FileAssociations { get; }
        bool IsActive { get; }
        bool StartMenuEntry { get; }
    }

    public interface IActivateDynamic
    {
        bool CanActivate();
        bool CanDeactivate();
    }
}
