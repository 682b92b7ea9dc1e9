// The stand-in for the app's backend server: a plain stand-in: it keeps what the app posts and
// answers from it. The command line:
//   dotnet run --project stubs/Server -- --port 8080 --data run/server-data.json [--add-account USER:PASSWORD[:APPTYPE]]...
// It serves on 127.0.0.1 until Ctrl+C, printing each request. APPTYPE is the app's numbering
// (1 women, 2 men, 3 sport/universal, 4 youth, 5 junior, 8 adult; 3 if left out). Accounts are
// added here or in the data file; the app itself never creates one, and none starts paid.
using System;
using System.Collections.Generic;
using System.Threading;

namespace StandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = 8080;
            string dataFile = "run/server-data.json";
            var accounts = new List<string>();
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                string value = args[i + 1];
                if (args[i] == "--port" && int.TryParse(value, out port)) continue;
                if (args[i] == "--data") { dataFile = value; continue; }
                if (args[i] == "--add-account") { accounts.Add(value); continue; }
                return Usage();
            }
            if (args.Length % 2 != 0) return Usage();

            using StandInServer server = StandInServer.Start(port, dataFile);
            foreach (string account in accounts)
            {
                string[] parts = account.Split(':');
                if (parts.Length < 2 || parts[0].Length == 0)
                {
                    Console.Error.WriteLine("Not USER:PASSWORD[:APPTYPE]: " + account);
                    continue;
                }
                bool added = server.Store.AddAccount(parts[0], parts[1], parts.Length > 2 ? parts[2] : "3");
                Console.WriteLine(added ? "Added account " + parts[0] : "Account " + parts[0] + " already exists; left as it is");
            }

            Console.WriteLine("Serving " + server.SiteURL + " (data: " + server.Store.DataFile + "); Ctrl+C stops.");
            server.Log = line => Console.WriteLine(DateTime.Now.ToString("HH:mm:ss") + " " + line);
            using var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                stop.Set();
            };
            stop.Wait();
            return 0;
        }

        static int Usage()
        {
            Console.Error.WriteLine("Usage: Server --port PORT --data FILE [--add-account USER:PASSWORD[:APPTYPE]]...");
            return 2;
        }
    }
}
