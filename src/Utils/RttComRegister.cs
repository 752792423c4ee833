using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace torneTec.RealTimeTesting.Utils
{
    /// <summary>
    /// Registers a COM type library (.tlb) or a COM server executable.
    /// </summary>
    public class RttComRegister
    {
        private const int REGKIND_REGISTER = 1;

        private readonly string fileName;

        [DllImport("oleaut32.dll", CharSet = CharSet.Unicode)]
        private static extern int LoadTypeLibEx(string szFile, int regKind, out ITypeLib typeLib);

        public RttComRegister(string fileName)
        {
            this.fileName = fileName;
        }

        /// <summary>
        /// A type library is registered through oleaut32; any other file is started with
        /// /RegServer. A failure throws.
        /// </summary>
        public void Register()
        {
            if (string.Equals(Path.GetExtension(fileName), ".tlb", StringComparison.OrdinalIgnoreCase))
            {
                ITypeLib typeLib;
                Marshal.ThrowExceptionForHR(LoadTypeLibEx(fileName, REGKIND_REGISTER, out typeLib));
            }
            else
            {
                using (Process process = Process.Start(new ProcessStartInfo(fileName, "/RegServer") { UseShellExecute = false }))
                {
                    process.WaitForExit();
                    if (process.ExitCode != 0)
                    {
                        throw new InvalidOperationException(string.Format("{0} /RegServer failed with exit code {1}.", fileName, process.ExitCode));
                    }
                }
            }
        }
    }
}
