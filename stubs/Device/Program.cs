// Stand-in for the phone: `dotnet run --project stubs/Device -- [--data DIR]`, one command a line.
using System;

namespace StandIn.Device
{
    static class Program
    {
        static void Main(string[] args)
        {
            string data = "device-data";
            for (int i = 0; i + 1 < args.Length; i++) if (args[i] == "--data") data = args[i + 1];
            var phone = new Phone(data);
            Console.WriteLine(phone.Boot());
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (line.Trim() == "quit") break;
                if (line.Trim() == "" || line.TrimStart().StartsWith("#")) continue;
                Console.WriteLine("> " + line);
                Console.WriteLine(phone.Run(line));
            }
        }
    }
}
