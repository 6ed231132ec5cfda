// Stand-in for the Silverlight browser plug-in: loads an application assembly, starts its
// Application subclass with the host engine of stubs/Silverlight and plays the user from the
// commands typed on standard input, one a line (see shared/DESIGN.md). The application runs
// between the commands; at the end of input, or quit, it raises Exit and stops.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using Silverlight.Hosting;

namespace SilverlightHost
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: SilverlightHost path/to/Application.dll");
                return 2;
            }
            Assembly assembly = Assembly.LoadFrom(Path.GetFullPath(args[0]));
            Type applicationType = assembly.GetTypes().First(t => t.IsSubclassOf(typeof(Application)));
            BlockingCollection<string> lines = new BlockingCollection<string>();
            Thread reader = new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    lines.Add(line);
                }
                lines.CompleteAdding();
            });
            reader.IsBackground = true;
            using (HostEngine host = new HostEngine())
            {
                host.Echo = Console.WriteLine;
                host.Start(applicationType);
                reader.Start();
                string command = null;
                while (host.RunUntil(() => lines.TryTake(out command) || lines.IsCompleted, int.MaxValue) && command != null && host.Execute(command))
                {
                    command = null;
                }
            }
            return 0;
        }
    }
}
