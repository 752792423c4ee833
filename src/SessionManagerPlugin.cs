/*
 * Lets the session manager find and activate the Real-Time Testing product. InitPlugin must run
 * first: it keeps the session manager and derives the product root from the executing assembly's
 * location, and Activate and IsActive build all their paths from that root. Activation checks that
 * the server executable and a shared type library exist, registers both through RttComRegister,
 * then writes the product's Python folder into the .pth file named by RttmServerInformation.
 * Deactivation is refused and Deactivate does nothing.
 */
using System.Collections.Generic;
using System.IO;
using torneTec.SessionManagerInterfaces;
using System.Reflection;
using torneTec.SessionManagerInterfaces.Plugins;
using torneTec.RealTimeTesting.Utils;
using torneTec.RealTimeTesting.SessionManagerPlugin.Properties;
using torneTec.RealTimeTesting.SessionManagerPlugin.Support.License;
using torneTec.RealTimeTesting.SessionManagerPlugin.Support.Misc;

namespace torneTec.RealTimeTesting.SessionManagerPlugin
{
    /// <summary>
    /// Plugin for the Real-Time Testing product
    /// </summary>
    public class SessionManagerPlugin : IInstallationSet, IActivate, IActivateDynamic
    {
        private ISessionManager SessionManager { get; set; }

        /// <summary>
        /// Null until InitPlugin runs, so Activate and IsActive throw if called before it.
        /// </summary>
        private DirectoryInfo ProduktRootDirectoryInfo { get; set; }

        #region IInstallationSet Members

        public IEnumerable<ICustomConfigurator> CustomConfigurations
        {
            get { return new List<ICustomConfigurator>(); } 
        }

        public object GetInformation(object query)
        {
            return null;
        }

        public IProduct GetProduct(string uniqueProductName)
        {
            Product product = null;
            // Only the exact server product name yields a Product; any other name, including null,
            // returns null.
            if (uniqueProductName == RttmServerInformation.ProduktName)
            {
                product = new Product();
            }
            return product;
        }

        public void InitPlugin(ISessionManager sessionManager)
        {
            SessionManager = sessionManager;
            // For an assembly at R\A\B\plugin.dll, Directory is B and the two Parent steps give R
            // as the product root.
            ProduktRootDirectoryInfo = new FileInfo(Assembly.GetExecutingAssembly().Location).Directory.Parent.Parent;
        }

        #endregion

        #region IActivate Members

        public void Activate()
        {
            // The executable lies under the product root, while the type library lies one level
            // higher, in a Global folder beside the root.
            string rttmServerExe = ProduktRootDirectoryInfo.FullName + "\\Main\\bin\\RealTimeTestManagerServer.exe";
            string rttmCmnTlb = ProduktRootDirectoryInfo.Parent.FullName + "\\Global\\CmnDsRTTMServerInterfaces.tlb";

            // Both files are checked before anything is registered, so a missing one throws
            // FileNotFoundException with its path and no registration happens.
            if (!File.Exists(rttmServerExe))
            {
                throw new FileNotFoundException(
                    Resources.RttmsExeNotFoundError,
                    rttmServerExe);
            }
            if (!File.Exists(rttmCmnTlb))
            {
                throw new FileNotFoundException(
                    Resources.RttmTlbNotFoundError,
                    rttmCmnTlb);
            }

            RttComRegister rttComRegister = new RttComRegister(rttmServerExe);
            rttComRegister.Register();
            RttComRegister rttInterfacesRegister = new RttComRegister(rttmCmnTlb);
            rttInterfacesRegister.Register();
            //add python path
            string rttPythonPath = ProduktRootDirectoryInfo.FullName + "\\Main\\Python";
            // Passing false overwrites any existing file rather than appending, so it holds only
            // this path line.
            using (StreamWriter sw = new StreamWriter(RttmServerInformation.RealTimeTestingPthFileName, false))
            {
                sw.WriteLine(rttPythonPath);
            };
        }

        public bool CanUserDeactivate
        {
            get { return false; }
        }

        public void Deactivate()
        {
            // cannot deactivate
        }

        public IEnumerable<string> DefaultAutomationServer
        {
            get {
                List<string> defaultAutomationServers = new List<string>();
                defaultAutomationServers.Add(RttmServerInformation.DefaultProgID);
                return defaultAutomationServers;
            }
        }

        public IEnumerable<string> FileAssociations
        {
            get
            {
                return new List<string>();
            }
        }

        public bool IsActive
        {
            get => RttmServerInformation.IsInstallationSetActive(this.ProduktRootDirectoryInfo.FullName);
        }

        public bool StartMenuEntry
        {
            get { return false; }
        }

        #endregion

        private bool IsRTTInstallationStandard()
        {
            // Check the integrity of a standard installation
            if (File.Exists(ProduktRootDirectoryInfo.FullName + "\\Main\\bin\\RealTimeTestManager.exe"))
                return true;
            else
                return false;
        }

        #region IActivateDynamic Members


        public bool CanActivate()
        {
            return true;
        }

        public bool CanDeactivate()
        {
            return false;
        }

        #endregion IActivateDynamic Members


    }
}
