/*
 * Each test starts a ServerRun, drives the Android host through AndroidHostRun.Run with one
 * command per line, and checks what the host printed. The output is split at every line-start "> "
 * prompt. That makes screens[0] what came before the first command and screens[n] what the nth
 * command left. A data folder passed to several runs carries the added server and any saved data
 * from one host process to the next.
 */
using System.IO;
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

        /// <summary>
        /// The first run only adds the server, so screens[6] is what the sixth command, tap Add
        /// Server, left. The later runs reuse the folder and reach the list without logging in. The
        /// last run shows that the new name was stored.
        /// </summary>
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
            // Disposing the first server kills it. The replacement takes the same port with a
            // fresh data folder, so it does not know the session the host kept, and the host must
            // log in exactly once.
            using (var server = new ServerRun())
            {
                data = AndroidHostRun.NewDataFolder();
                AndroidHostRun.Run(data, "none", AddServer(server));
                port = server.Port;
            }

            using var replacement = new ServerRun(port);
            var output = AndroidHostRun.Run(data, "none", "tap Customers");

            Assert.Contains("tile Acme Ltd +49 30 1234", output);
            // A background reader in ServerRun appends to Console, so it is read under the same
            // lock.
            lock (replacement.Console)
                Assert.Single(replacement.Console, l => l.EndsWith("/api/App/Auth/v1/Login"));
        }

        /// <summary>
        /// Commands 3 to 8 change an editor, a picker (element 10, then Hamburg), a date and a
        /// switch. screens[10], after Acme is reopened, shows all four saved: the switch is OFF
        /// where screens[2] had ON, and 2020-05-06 is printed as 5/6/2020.
        /// </summary>
        [Fact]
        public void CustomerFieldsOfEachKindAreEditedAndSaved()
        {
            using var server = new ServerRun();
            var screens = Steps.Screens(AndroidHostRun.Run(Steps.LoggedIn(server), "none", "tap Customers", "tap Acme",
                "type 14 Pays early", "tap 10", "tap Hamburg", "date 11 2020-05-06", "tap Active", "tap Save", "back", "tap Acme"));

            Assert.Contains("editor \"Pays on time\"", screens[2]);
            Assert.Contains("tile Active (ON)", screens[2]);
            Assert.Contains("tile Hamburg", screens[4]);
            Assert.Contains("toast: Saved", screens[8]);
            Assert.Contains("editor \"Pays early\"", screens[10]);
            Assert.Contains("entry \"Hamburg\" (read-only)", screens[10]);
            Assert.Contains("date 5/6/2020", screens[10]);
            Assert.Contains("tile Active (OFF)", screens[10]);
        }

        /// <summary>
        /// 12.5 is typed into Amount and entered, which gives the toast. Typing 1x2 into the box
        /// then leaves 12.5 in place.
        /// </summary>
        [Fact]
        public void ANumericBoxTakesWhatItsDecimalMaskAllows()
        {
            using var server = new ServerRun();
            var screens = Steps.Screens(AndroidHostRun.Run(Steps.LoggedIn(server), "none", "tap Tools", "type Amount 12.5", "enter 12.5", "type 12.5 1x2"));

            Assert.Contains("toast: Amount 12.5", screens[3]);
            Assert.Contains("entry \"12.5\"", screens[4]);
        }

        /// <summary>
        /// Element 12 is the row's cell button, and it turns SO-0041 from Open to Shipped. The
        /// quantity edit from 3 to 8 is kept after back and Yes. The ".*" in these patterns does
        /// not cross a line break, so each field must stand on the next line.
        /// </summary>
        [Fact]
        public void AGridShipsARowFromItsCellButtonAndSavesAnInlineEdit()
        {
            using var server = new ServerRun();
            var screens = Steps.Screens(AndroidHostRun.Run(Steps.LoggedIn(server), "none", "tap Customers", "tap Acme", "tap Orders",
                "tap 12", "type 10 8", "back", "answer Yes", "tap Acme", "tap Orders"));

            Assert.Matches("label SO-0041\\n.*entry \"3\"\\n.*label Open\\n.*tile Ship this order", screens[3]);
            Assert.Matches("label SO-0041\\n.*entry \"3\"\\n.*label Shipped", screens[4]);
            Assert.Contains("alert: Save? | Do you want to save?", screens[6]);
            Assert.Matches("label SO-0041\\n.*entry \"8\"\\n.*label Shipped", screens[9]);
        }

        /// <summary>
        /// 20 SC- tiles show at first and 25 after scrolling. Tapping SC-0025 makes element 5 read
        /// seen, and Refresh row puts SC-0025 back there.
        /// </summary>
        [Fact]
        public void TheScansGridPagesAndSetsAndRefreshesARowsCell()
        {
            using var server = new ServerRun();
            var screens = Steps.Screens(AndroidHostRun.Run(Steps.LoggedIn(server), "none", "tap Tools", "tap 25 Scans", "scroll SC-0006", "tap SC-0025", "tap Refresh row"));

            Assert.Equal(20, Regex.Matches(screens[2], "tile SC-").Count);
            Assert.Equal(25, Regex.Matches(screens[3], "tile SC-").Count);
            Assert.Contains("5 tile seen", screens[4]);
            Assert.Contains("5 tile SC-0025", screens[5]);
        }

        /// <summary>
        /// Element 12, which follows the SC-0025 label, is that row's Options button, and Forget
        /// scan removes only SC-0025.
        /// </summary>
        [Fact]
        public void AListRowsMenuRunsForThatRow()
        {
            using var server = new ServerRun();
            var screens = Steps.Screens(AndroidHostRun.Run(Steps.LoggedIn(server), "none", "tap Tools", "tap 12", "answer Forget scan"));

            Assert.Matches("label SC-0025\\n\\s*12 tile Options", screens[1]);
            Assert.Contains("action sheet: Options | [Forget scan] [Cancel]", screens[2]);
            Assert.Contains("label SC-0022", screens[3]);
            Assert.DoesNotContain("SC-0025", screens[3]);
        }

        /// <summary>
        /// After pause and resume the form is still open. Answering No returns to the list and
        /// drops the change.
        /// </summary>
        [Fact]
        public void APausedFormStaysAndLeavingItChangedAsksToSave()
        {
            using var server = new ServerRun();
            var screens = Steps.Screens(AndroidHostRun.Run(Steps.LoggedIn(server), "none", "tap Customers", "tap Acme", "pause", "resume",
                "type 4 Changed", "back", "answer No", "tap Acme"));

            Assert.Contains("== Customer ==", screens[4]);
            Assert.Contains("alert: Save? | Do you want to save?", screens[6]);
            Assert.Contains("== Customers ==", screens[7]);
            Assert.Contains("entry \"Acme Ltd\"", screens[8]);
        }

        /// <summary>
        /// The camera command supplies the PNG as the photo. It first shows as a stream image, and
        /// after reopening as Picture_Customers_1, at any size.
        /// </summary>
        [Fact]
        public void APictureFromTheCameraIsShownAndSaved()
        {
            using var server = new ServerRun();
            var picture = Path.Combine(AndroidHostRun.RepositoryRoot(), "tests", "MiriTro.Tests", "Data", "barcode.png");
            var screens = Steps.Screens(AndroidHostRun.Run(Steps.LoggedIn(server), "none", "tap Customers", "tap Acme",
                "tap 1", "answer Set photo", "answer Take Photo", "camera " + picture, "back", "tap Acme"));

            Assert.Matches("image Xamarin.Forms.StreamImageSource \\(\\d+x\\d+\\)", screens[6]);
            Assert.Matches("image Picture_Customers_1 \\(\\d+x\\d+\\)", screens[8]);
        }
    }
}
