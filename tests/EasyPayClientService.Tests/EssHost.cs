/*
 * Hosts the Web API server in-process on a loopback port and builds engines that point at it and
 * at the test database. Tests share this one static server and clear the maps they use.
 */
using System.Net;
using System.Net.Sockets;
using EssWebApi;
using WebApiViewModels.ViewModels;

namespace EasyPayClientService.Tests
{
    /// <summary>
    /// The Web API stand-in, hosted in-process on a free loopback port, and the program's engine
    /// pointed at it and at the test database.
    /// </summary>
    public static class EssHost
    {
        public const string User = "testuser";
        public const string Password = "testpass";
        public const string ApiKey = "testkey";
        /// <summary>
        /// Url is declared before Server on purpose. Static field initializers run in text order,
        /// and Start reads Url.
        /// </summary>
        public static readonly string Url = "http://127.0.0.1:" + FreePort() + "/";
        public static readonly EssServer Server = Start();

        private static int FreePort()
        {
            // Binding port 0 makes the OS pick a free port. Stopping the listener releases the
            // port so the server can bind it. Another process could take the port in between.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static EssServer Start()
        {
            var server = new EssServer(Url, User, Password, ApiKey, null);
            server.Start();
            return server;
        }

        /// <summary>
        /// Employees 1 and 2 as SendEmployees would have left them on the portal.
        /// </summary>
        public static void HoldSentEmployees()
        {
            Server.Employees["1"] = new EmployeeView { IdEmployee = 1, EmpCode = "E001", EmployeeName = "Ann Lee" };
            Server.Employees["2"] = new EmployeeView { IdEmployee = 2, EmpCode = "E002", EmployeeName = "Bob Day" };
        }

        /// <summary>
        /// refId becomes BatchRefId. A null refId leaves the engine to choose its own batch ref id.
        /// The leave tests expect that to be "".
        /// </summary>
        public static EpeStandaloneParameters Parameters(string refId, string apiPassword = Password)
        {
            return new EpeStandaloneParameters
            {
                DbName = TestDb.Settings["EPE_DSN"],
                DbUserName = TestDb.Settings["EPE_DB_USER"],
                DbPassword = TestDb.Settings["EPE_DB_PASS"],
                ApiUser = User,
                ApiPassword = apiPassword,
                ApiKey = ApiKey,
                ApiUrl = Url,
                BatchRefId = refId
            };
        }

        public static EpeStandalone Engine(string refId = null)
        {
            return new EpeStandalone(Parameters(refId));
        }
    }
}
