// Stand-in for SYS/WinPcap_4_1_2.exe, the WinPcap driver installer that the start window runs
// when OK is clicked. It installs nothing: it says so and exits 0, so the main window opens.
using System;

namespace WinPcap_4_1_2
{
    internal static class Program
    {
        private static int Main()
        {
            Console.WriteLine("WinPcap installer stand-in: nothing was installed.");
            return 0;
        }
    }
}
