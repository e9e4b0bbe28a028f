// Starts the stand-in for the employee self-service Web API (see EssServer.cs):
//   mono EssWebApi.exe URLPREFIX USER PASSWORD APIKEY [LEAVEAPPLICATIONS.json]
using System;
using System.Threading;

namespace EssWebApi
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            using (var server = new EssServer(args[0], args[1], args[2], args[3], args.Length > 4 ? args[4] : null))
            {
                server.Start();
                Console.WriteLine("ESS Web API stand-in listening on " + args[0]);
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
