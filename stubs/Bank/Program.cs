// The bank stand-in as a program: dotnet run --project stubs/Bank -- --port 8090
// It declines every payment.
using System;
using System.Threading;

namespace Bank
{
    class Program
    {
        static void Main(string[] args)
        {
            int port = 8090;
            for (int i = 0; i < args.Length; i++)
                if (args[i] == "--port") port = int.Parse(args[++i]);
            using var bank = new bank_server(port);
            Console.WriteLine($"Bank stand-in listening on 127.0.0.1:{bank.port} (/3d, /prov); it declines every payment");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
