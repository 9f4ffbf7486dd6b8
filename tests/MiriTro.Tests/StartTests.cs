/*
 * Runs the app through AndroidHostRun with scripted steps and checks the text of the screens it
 * prints. Each test starts either from a fresh data folder or from one prepared by Steps.LoggedIn
 * against a ServerRun, which is disposed when the test ends. The assertions read screen n as the
 * output after the nth step. The tests cover adding a server, the tile's long-press menu, app
 * links, OAuth sign-in and a failed start.
 */
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace MiriTro.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartsToTheServersPageAndOpensTheServerPage()
        {
            var output = AndroidHostRun.Run(AndroidHostRun.NewDataFolder(), "none",
                "tap New Server", "answer On Premise Server", "tap Add Server", "answer OK", "back", "quit");

            // Splitting at each line that starts with "> " leaves screens[0] as the output before
            // the first step. So screens[3] is what "tap Add Server" printed while the URL was
            // still empty, and screens[5] follows "back".
            var screens = Regex.Split(output, "^> ", RegexOptions.Multiline);
            Assert.Contains("== Servers ==", screens[0]);
            Assert.Contains("tile New Server", screens[0]);
            Assert.Contains("action sheet: Server Type | [On Premise Server] [On Premise OAuth] [Cancel]", screens[1]);
            Assert.Contains("== New Server ==", screens[2]);
            Assert.Contains("entry (URL)", screens[2]);
            Assert.Contains("alert: Error | Must specify a URL", screens[3]);
            Assert.Contains("== Servers ==", screens[5]);
            // Checked across the whole output, so a crash after any step fails the test.
            Assert.DoesNotContain("crash", output);
        }

        [Fact]
        public void AServerIsEditedFromTheMenuOfItsTilesLongPress()
        {
            using var server = new ServerRun();
            var screens = Steps.Screens(AndroidHostRun.Run(Steps.LoggedIn(server), "none",
                "tap 2", "answer Log Out", "longpress 4", "answer Edit Server", "type 3 Office", "tap Update Server"));

            // Index 3 is the output after the third step, the long press on tile 4 once logged
            // out.
            Assert.Contains("action sheet: Options | [Delete Server] [Duplicate Server] [Edit Server] [Forgot Password] [Cancel]", screens[3]);
            Assert.Contains("tile alice@Office", screens[6]);
        }

        [Fact]
        public void AServerIsDuplicatedAndDeletedFromTheTilesMenu()
        {
            using var server = new ServerRun();
            var screens = Steps.Screens(AndroidHostRun.Run(Steps.LoggedIn(server), "none",
                "tap 2", "answer Log Out", "longpress 4", "answer Duplicate Server", "back", "longpress 4", "answer Delete Server"));

            // The duplicate opens a New Server page filled with the server's URL and user name.
            // "back" then returns to a list that still shows the alice@ tile, and after the
            // deletion none remains.
            Assert.Contains("== New Server ==", screens[4]);
            Assert.Contains($"entry \"{server.Url}\"", screens[4]);
            Assert.Contains("entry \"alice\"", screens[4]);
            Assert.Contains("tile alice@", screens[5]);
            Assert.DoesNotContain("tile alice@", screens[7]);
        }

        [Fact]
        public void AnAppLinkFillsTheNewServerPage()
        {
            // The link carries the URL and user name as query parameters, and "wait 700" comes
            // before "screen", whose output is screens[3].
            var screens = Steps.Screens(AndroidHostRun.Run(AndroidHostRun.NewDataFolder(), "none",
                "link zalrebex://app/newserver?url=http://lanverix.example&username=bob", "wait 700", "screen"));

            Assert.Contains("== New Server ==", screens[3]);
            Assert.Contains("entry \"http://lanverix.example\"", screens[3]);
            Assert.Contains("entry \"bob\"", screens[3]);

            // A logged-in user is logged out first; the activity resumes while that is awaited.
            using var server = new ServerRun();
            screens = Steps.Screens(AndroidHostRun.Run(Steps.LoggedIn(server), "none",
                "link zalrebex://app/newserver?url=http://lanverix.example&username=bob", "wait 700"));

            // Only the user name is checked here, after the logout and the wait.
            Assert.Contains("entry \"bob\"", screens[2]);
        }

        [Fact]
        public void AnOAuthServerSignsItsUserInOnTheSignInPage()
        {
            using var server = new ServerRun();
            var screens = Steps.Screens(AndroidHostRun.Run(AndroidHostRun.NewDataFolder(), "none",
                "tap New Server", "answer On Premise OAuth", $"type 3 {server.Url}", "tap Add Server", "signin alice wrong", "answer OK", "tap Add Server", "signin alice secret"));

            // A wrong password at step 5 raises an alert, and the second try with the right one
            // reaches the main menu at step 8.
            Assert.Contains($"sign-in page: {server.Url}/adfs/oauth2/authorize", screens[4]);
            Assert.Contains("alert: Error | Invalid user name or password", screens[5]);
            Assert.Contains("== Main Menu ==", screens[8]);
        }

        [Fact]
        public void AFailedStartShowsTheAppsAlert()
        {
            var data = AndroidHostRun.NewDataFolder();
            // Text that is not valid JSON in the storage file makes loading fail, and the test
            // expects the app to report that in an alert.
            Directory.CreateDirectory(Path.Combine(data, "Documents"));
            File.WriteAllText(Path.Combine(data, "Documents", ".securestorage.json"), "{ not json");

            var output = AndroidHostRun.Run(data, "none", "quit");

            Assert.Contains("alert: Error | Failed to load application:", output);
        }
    }
}
