using System;
using System.IO;

namespace torneTec.RealTimeTesting.Utils
{
    /// <summary>
    /// Names of the Real-Time Testing product and of its Real-Time Test Manager server.
    /// </summary>
    public static class RttmServerInformation
    {
        /// <summary>
        /// The product's unique name.
        /// </summary>
        public const string ProduktName = "RealTimeTesting";

        /// <summary>
        /// The ProgID of the server's automation object.
        /// </summary>
        public const string DefaultProgID = "RealTimeTestManagerServer.Application";

        /// <summary>
        /// The .pth file through which Python finds the Python folder of the active installation.
        /// </summary>
        public static string RealTimeTestingPthFileName
        {
            get { return Environment.ExpandEnvironmentVariables(@"%TORNETEC_PYTHON25%\lib\site-packages\realtimetesting.pth"); }
        }

        /// <summary>
        /// True when the .pth file names the Python folder of the installation in productRootDirectory.
        /// </summary>
        public static bool IsInstallationSetActive(string productRootDirectory)
        {
            if (!File.Exists(RealTimeTestingPthFileName))
            {
                return false;
            }
            return File.ReadAllText(RealTimeTestingPthFileName).Trim() == productRootDirectory + "\\Main\\Python";
        }
    }
}
