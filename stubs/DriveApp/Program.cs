// Stand-in for the app that the installer puts on the drive, copied there as EncryptUSB.exe and
// USB-to-Cloud.exe: it appends the arguments it was started with to launched-args.txt beside
// itself, then copies each line of its input to its output until the input ends.
using System;
using System.IO;

namespace DriveApp
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            var exePath = typeof(Program).Assembly.Location;
            var argsFile = Path.Combine(Path.GetDirectoryName(exePath), "launched-args.txt");
            File.AppendAllText(argsFile, Path.GetFileName(exePath) + ": " + string.Join(" ", args) + Environment.NewLine);

            string line;
            while ((line = Console.In.ReadLine()) != null)
            {
                Console.Out.WriteLine(line);
                Console.Out.Flush();
            }
        }
    }
}
