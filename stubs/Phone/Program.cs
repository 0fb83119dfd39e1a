// The phone stand-in's command line: starts the back-end stand-in (unless --server is given) and the app,
// then shows the screen and runs the user's commands from standard input, one a line, until quit.
using System;
using System.IO;
using System.Threading.Tasks;
using RalriZa.Stubs.Server;

namespace RalriZa.Stubs.Phone
{
    public static class Program
    {
        public static async Task Main(string[] args)
        {
            string server = null, user = "driver", data = Path.Combine(Path.GetTempPath(), "ralriza-phone"), network = "on";
            for (var i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--server": server = args[i + 1]; break;
                    case "--user": user = args[i + 1]; break;
                    case "--data": data = args[i + 1]; break;
                    case "--network": network = args[i + 1]; break;
                }
            }
            if (server == null)
            {
                var (_, baseUrl) = await BackEnd.StartAsync();
                server = baseUrl;
            }
            var phone = Phone.Start(data, server, user, network != "off");
            Console.WriteLine(phone.Do("show"));
            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                Console.WriteLine($"\n> {line}");
                Console.WriteLine(phone.Do(line));
            }
        }
    }
}
