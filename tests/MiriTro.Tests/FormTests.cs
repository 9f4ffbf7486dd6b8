using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace MiriTro.Tests
{
    public class FormTests
    {
        /// <summary>The commands that add the server replacement and log in as the sample user.</summary>
        public static string[] AddServer(ServerRun server, string user = "alice", string password = "secret") => new[]
        {
            "tap New Server", "answer On Premise Server", $"type 3 {server.Url}", $"type 4 {user}", $"type 5 {password}", "tap Add Server"
        };

        [Fact]
        public void LoggedInUserEditsACustomerAndTheSaveOutlivesARestart()
        {
            using var server = new ServerRun();
            var data = AndroidHostRun.NewDataFolder();

            var output = AndroidHostRun.Run(data, "none", AddServer(server, "alice", "secret"));
            var screens = Regex.Split(output, "^> ", RegexOptions.Multiline);
            Assert.Contains("== Main Menu ==", screens[6]);
            Assert.Contains("label Sales", screens[6]);
            Assert.Contains("Customers", screens[6]);

            output = AndroidHostRun.Run(data, "none", "tap Customers", "tap Acme", "type 4 Acme Limited", "tap Save", "quit");
            screens = Regex.Split(output, "^> ", RegexOptions.Multiline);
            Assert.Contains("tile Acme Ltd +49 30 1234", screens[1]);
            Assert.Contains("tile Globex GmbH +49 40 5678", screens[1]);
            Assert.Contains("== Customer ==", screens[2]);
            Assert.Contains("entry \"Acme Ltd\"", screens[2]);

            output = AndroidHostRun.Run(data, "none", "tap Customers", "quit");
            Assert.Contains("tile Acme Limited +49 30 1234", output);
            Assert.DoesNotContain("alert:", output);
        }
    
        [Fact]
        public void ASessionTheServerNoLongerKnowsIsOpenedAgain()
        {
            string data;
            int port;
            using (var server = new ServerRun())
            {
                data = AndroidHostRun.NewDataFolder();
                AndroidHostRun.Run(data, "none", AddServer(server));
                port = server.Port;
            }

            using var replacement = new ServerRun(port);
            var output = AndroidHostRun.Run(data, "none", "tap Customers");

            Assert.Contains("tile Acme Ltd +49 30 1234", output);
            lock (replacement.Console)
                Assert.Single(replacement.Console, l => l.EndsWith("/api/App/Auth/v1/Login"));
        }
    }
}
