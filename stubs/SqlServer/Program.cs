// The SQL Server stand-in as a program:
//   dotnet run --project stubs/SqlServer -- --port 14330 --db lanrero.db src/db/schema.sql [more.sql ...]
// The scripts run when the database file is new; then it serves on 127.0.0.1 until stopped.
using System;
using System.IO;
using System.Linq;
using System.Threading;

namespace SqlServer
{
    /// <summary>
    /// Runs the given scripts only when the database file is new, exits with 1 at the first failing
    /// script, then blocks forever while the server listens.
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            int port = 14330;
            string db_file = "lanrero.db";
            var scripts = new System.Collections.Generic.List<string>();
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--port") port = int.Parse(args[++i]);
                else if (args[i] == "--db") db_file = args[++i];
                else scripts.Add(args[i]);
            }
            bool is_new = !File.Exists(db_file);
            using var server = new tds_server(port, db_file);
            if (is_new)
            {
                foreach (var script in scripts)
                {
                    var error = server.run_script(File.ReadAllText(script)).FirstOrDefault(x => x.error != null);
                    if (error != null)
                    {
                        Console.Error.WriteLine($"{script}: {error.error}");
                        return 1;
                    }
                    Console.WriteLine($"ran {script}");
                }
            }
            else if (scripts.Count > 0)
            {
                Console.WriteLine($"{db_file} exists: scripts not run");
            }
            Console.WriteLine($"SQL Server stand-in listening on 127.0.0.1:{server.port}, data in {db_file}");
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
