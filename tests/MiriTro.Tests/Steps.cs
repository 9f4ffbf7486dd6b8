using System.Text.RegularExpressions;
using Xunit;

namespace MiriTro.Tests
{
    /// <summary>Steps that many job tests begin with.</summary>
    public static class Steps
    {
        /// <summary>A data folder in which the sample user has added the server and logged in.</summary>
        public static string LoggedIn(ServerRun server, string device = "none")
        {
            var data = AndroidHostRun.NewDataFolder();
            Assert.Contains("== Main Menu ==", AndroidHostRun.Run(data, device, FormTests.AddServer(server)));
            return data;
        }

        public static string[] Screens(string output) => Regex.Split(output, "^> ", RegexOptions.Multiline);
    }
}
