// Stand-in for the Real-Time Test Manager server, which drives test hardware and is not rebuilt
// here: it only answers COM registration, with exit code 0 for /RegServer and 1 for anything else.
namespace torneTec.RealTimeTesting.RealTimeTestManagerServer
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            return args.Length == 1 && args[0] == "/RegServer" ? 0 : 1;
        }
    }
}
