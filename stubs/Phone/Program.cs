// Stand-in for the phone: the start command. It starts QuaviVik's MainActivity, prints the screen, then runs each
// line of standard input as a command (see Phone.Commands) and prints the screen after it. Not a device.
using System;
using QuaviVik.Stubs.Android;

namespace QuaviVik.Phone
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            AndroidDevice.LogEcho = Console.Error;
            using (var phone = Phone.FromArgs(args))
            {
                phone.CrashLog = Console.Error;
                phone.RunConsole(typeof(QuaviVik.Droid.MainActivity), Console.In, Console.Out);
            }
            return 0;
        }
    }
}
