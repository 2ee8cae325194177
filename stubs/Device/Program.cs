// The device's start: boots the app, then reads one command a line and prints the screen after each.
using System;
using System.IO;

namespace LanreRix.Device
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var data = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "LanreRix", "device-data");
            for (int i = 0; i < args.Length - 1; i++)
            {
                if (args[i] == "--data")
                {
                    data = args[i + 1];
                }
            }
            var screen = Console.Out;
            using (var phone = new Phone(data))
            {
                Console.SetOut(phone.Log); // the app's Console output goes to the log, as to logcat
                screen.WriteLine(phone.Boot());
                screen.WriteLine();
                string line;
                while ((line = Console.In.ReadLine()) != null)
                {
                    line = line.Trim();
                    if (line.Length == 0 || line.StartsWith("#"))
                    {
                        continue;
                    }
                    if (Console.IsInputRedirected)
                    {
                        screen.WriteLine("> " + line);
                    }
                    if (line == "quit")
                    {
                        break;
                    }
                    screen.WriteLine(phone.Run(line));
                    screen.WriteLine();
                }
                Console.SetOut(screen);
            }
            return 0;
        }
    }
}
