// The start of the program here: plays Android for the app, one command a line on standard input
// (see Host.Execute), printing the screen after each.
using System;
using System.Linq;

namespace Stubs.AndroidHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string Option(string name, string fallback) =>
                args.SkipWhile(a => a != name).Skip(1).FirstOrDefault() ?? fallback;

            using var host = new Host(Option("--data", System.IO.Path.Combine(System.IO.Path.GetTempPath(), "zalrebex-data")), Option("--device", "none"),
                Host.Values(Option("--extras", "")));
            Console.Write(host.Start());
            string line;
            while (!host.Ended && (line = Console.ReadLine()) != null)
            {
                if (string.IsNullOrWhiteSpace(line))
                    continue;
                Console.WriteLine("> " + line);
                Console.Write(host.Execute(line));
            }
            return 0;
        }
    }
}
