/*
 * Runs the app end to end against a live test server. Each test starts a ServerRun and usually
 * gets a logged-in data folder from Steps.LoggedIn. It then passes a device kind and a list of
 * scripted steps to AndroidHostRun.Run and checks the text that comes back. As every assertion
 * here reads Steps.Screens, screens[0] is the screen before any step and screens[n] is the screen
 * after the n-th step. Running the same data folder again shows what the app kept, and the
 * server's Console and DataFolder show what reached the server.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace MiriTro.Tests
{
    /// <summary>The jobs that start on the device: RFID tags, barcodes and push messages.</summary>
    public class DeviceJobTests
    {
        [Fact]
        public void RfidTagsReadOnTheScanFormAreListedAndStored()
        {
            using var server = new ServerRun();
            var data = Steps.LoggedIn(server, "alien");

            // The steps are tap (1), F9 down (2), two reads (3, 4) and F9 up (5). So screens[3]
            // shows the first read, with -57.46 rounded to one decimal. screens[4] must still hold
            // a single tile after the same tag is read again.
            var screens = Steps.Screens(AndroidHostRun.Run(data, "alien", "tap RFID Scan", "key F9 down", "rfid E200001722110144 -57.46", "rfid E200001722110144 -57.46", "key F9 up"));
            Assert.Contains("tile E200001722110144 RSSI -57.5", screens[3]);
            Assert.Single(Regex.Matches(screens[4], "tile E200001722110144"));

            // A second run on the same data folder must list the tag again, so the read was stored
            // and not only shown.
            Assert.Contains("tile E200001722110144 RSSI -57.5", AndroidHostRun.Run(data, "alien", "tap RFID Scan"));
        }

        [Fact]
        public void RfidTagsReadThroughAZebraSledAreListed()
        {
            using var server = new ServerRun();
            // There is no key step here, so the single read is step 2 and appears in screens[2].
            // This device shows the same -57.46 as -57, where the alien shows -57.5.
            var screens = Steps.Screens(AndroidHostRun.Run(Steps.LoggedIn(server, "zebra"), "zebra", "tap RFID Scan", "rfid E200001722110144 -57.46"));

            Assert.Contains("tile E200001722110144 RSSI -57", screens[2]);
        }

        [Fact]
        public void AScannedBarcodeFillsTheScanFieldAndIsStored()
        {
            using var server = new ServerRun();
            // Key 10036 goes down and up around the scan. screens[3], right after the scan, must
            // already show the code in the field along with a toast and a beep. Scans at step 5
            // must list the code and no longer show the empty-list text.
            var screens = Steps.Screens(AndroidHostRun.Run(Steps.LoggedIn(server, "zebra"), "zebra", "tap Tools", "key 10036 down", "scan 4006381333931", "key 10036 up", "tap Scans"));

            Assert.Contains("entry \"4006381333931\"", screens[3]);
            Assert.Contains("toast: Scanned 4006381333931", screens[3]);
            Assert.Contains("sound: beep", screens[3]);
            Assert.Contains("tile 4006381333931", screens[5]);
            Assert.DoesNotContain("Scan a barcode", screens[5]);
        }

        [Fact]
        public void ABarcodePhotographedWithTheCameraIsDecoded()
        {
            using var server = new ServerRun();
            var picture = Path.Combine(AndroidHostRun.RepositoryRoot(), "tests", "MiriTro.Tests", "Data", "barcode.png");
            // The first Camera scan is left with back at step 3, which must return to Tools. Only
            // the second one, fed a picture at step 5, must show the decoded label.
            var screens = Steps.Screens(AndroidHostRun.Run(Steps.LoggedIn(server), "none", "tap Tools", "tap Camera scan", "back", "tap Camera scan", "camera " + picture));

            Assert.Contains("camera: waiting for a picture", screens[2]);
            Assert.Contains("== Tools ==", screens[3]);
            Assert.Contains("label CAM-4711", screens[5]);
        }

        [Fact]
        public void APushMessageShowsAndSetsTheNotificationBadge()
        {
            using var server = new ServerRun();
            // The push carries an unread count of 3, which must show at once on the Notifications
            // tile, with the body shown as a toast. After reading an item, the back at step 4 must
            // leave the tile without the count.
            var screens = Steps.Screens(AndroidHostRun.Run(Steps.LoggedIn(server), "none",
                "push lanverix_id=1 lanverix_serverid=LANVERIX-STUB-1 lanverix_unreadcount=3 title=Hello body=World", "tap Notifications", "tap Welcome", "back"));

            Assert.Contains("tile 3 Notifications", screens[1]);
            Assert.Contains("toast: World", screens[1]);
            Assert.Contains("tile Welcome Your account is ready", screens[2]);
            Assert.Contains("tile Notifications", screens[4]);
            Assert.DoesNotContain("tile 3 Notifications", screens[4]);
        }

        [Fact]
        public void APushWhileAwayGoesToTheTrayAndItsTapOpensTheItem()
        {
            using var server = new ServerRun();
            var data = Steps.LoggedIn(server);
            // After pause the push must go to the tray as a notification and not as a toast. The
            // notification step then opens it on the Notifications form with the item listed.
            var screens = Steps.Screens(AndroidHostRun.Run(data, "none", "pause", "push lanverix_id=1 lanverix_serverid=LANVERIX-STUB-1 title=Hello body=World", "notification"));

            Assert.Contains("notification: Hello | World", screens[2]);
            Assert.DoesNotContain("toast: World", screens[2]);
            Assert.Contains("== Notifications ==", screens[3]);
            Assert.Contains("tile Welcome Your account is ready", screens[3]);

            // Tapped while the app is not running: the notification's data comes with the launch.
            Assert.Contains("== Notifications ==", AndroidHostRun.Run(data, "none --extras \"lanverix_id=1 lanverix_serverid=LANVERIX-STUB-1\""));
        }

        [Fact]
        public void TheZebraReaderCanBeTurnedOffInTheSettings()
        {
            using var server = new ServerRun();
            // Steps 1 and 2 open Settings, and Disable Zebra at step 3 must show its check box ON.
            // After back, the same key-and-scan sequence as the barcode test must leave the field
            // empty at screens[8], with no toast.
            var screens = Steps.Screens(AndroidHostRun.Run(Steps.LoggedIn(server, "zebra"), "zebra", "tap MenuMeatballs_White.png", "answer Settings",
                "tap Disable Zebra", "back", "tap Tools", "key 10036 down", "scan 4006381333931", "key 10036 up"));

            Assert.Matches("label Disable Zebra Native Reader\\n\\d+ tile Check Box, ON", screens[3]);
            Assert.Contains("entry (Scan a barcode)", screens[8]);
            Assert.DoesNotContain("toast: Scanned", screens[8]);
        }
    }

    /// <summary>Jobs driven by server handlers and procedures.</summary>
    public class HandlerJobTests
    {
        [Fact]
        public void MenuHandlerAsksThenReportsTheCountFromTheDatabase()
        {
            using var server = new ServerRun();
            // Step 1 asks before anything runs. Yes at step 2 reports the count of 3, while No at
            // step 4 must produce no toast at all.
            var screens = Steps.Screens(AndroidHostRun.Run(Steps.LoggedIn(server), "none", "tap Recount", "answer Yes", "tap Recount", "answer No"));

            Assert.Contains("alert: Recount | Recount the Open orders now? | [Yes] [No]", screens[1]);
            Assert.Contains("toast: 3 Open orders", screens[2]);
            Assert.DoesNotContain("toast:", screens[4]);
        }

        [Fact]
        public void ServerProceduresAnswerFromTheDatabase()
        {
            using var server = new ServerRun();
            // Each pair of Menu and answer runs another procedure: Setting gives Main at
            // screens[4], and Row gives the Acme row as JSON at screens[6]. Pick customer lists
            // customers at step 7, and choosing Globex at step 8 fills a read-only entry.
            var screens = Steps.Screens(AndroidHostRun.Run(Steps.LoggedIn(server), "none",
                "tap Tools", "tap Count open orders", "tap Menu", "answer Setting", "tap Menu", "answer Row", "tap Pick customer", "tap Globex"));

            Assert.Contains("label 3 open", screens[2]);
            Assert.Contains("label Main", screens[4]);
            Assert.Contains("label {\"Name\":\"Acme Ltd\",\"Phone\":\"+49 30 1234\"}", screens[6]);
            Assert.Contains("tile Initech AG", screens[7]);
            Assert.Contains("entry \"Globex GmbH\" (read-only)", screens[8]);
        }

        [Fact]
        public void AnOrderWithoutDeliveryTimeHasItsQuantityAdjustedOrLeftOnCancel()
        {
            using var server = new ServerRun();
            // The quantity prompt from step 5 is cancelled at step 6, which must raise no alert
            // and keep the quantity at 1. The second prompt gets 7 typed into its field 8, and OK
            // at step 9 sets the quantity to 7.
            var screens = Steps.Screens(AndroidHostRun.Run(Steps.LoggedIn(server), "none", "tap Customers", "tap Acme", "tap Orders", "tap SO-0044",
                "tap Adjust qty", "tap Cancel", "tap Adjust qty", "type 8 7", "tap OK"));

            Assert.Contains("== Order ==", screens[4]);
            Assert.Contains("label Quantity", screens[5]);
            Assert.DoesNotContain("alert:", screens[6]);
            Assert.Contains("entry \"1\"", screens[6]);
            Assert.Contains("entry \"7\"", screens[9]);
        }

        [Fact]
        public void TheCustomersScriptsGreetThroughAVariableAndCopyThePhone()
        {
            using var server = new ServerRun();
            // screens[2] shows the label set on init, and step 3 greets with the customer's name.
            // Item 1's menu, opened at step 5, offers Copy phone, and screens[6] must show the
            // phone on the clipboard.
            var screens = Steps.Screens(AndroidHostRun.Run(Steps.LoggedIn(server), "none", "tap Customers", "tap Acme", "tap Greet and save", "answer OK", "tap 1", "answer Copy phone"));

            Assert.Contains("label Company", screens[2]); // set by the form's after-init script
            Assert.Contains("alert: Greeting | Hello Acme Ltd | [OK]", screens[3]);
            Assert.Contains("clipboard: +49 30 1234", screens[6]);
        }

        [Fact]
        public void APopupMenuTakesEachBranchOfItsScript()
        {
            using var server = new ServerRun();
            // Table at step 3 shows the rows as indented JSON. The second menu is answered Cancel,
            // and screens[5] must still hold that JSON, so Cancel leaves the label as it was.
            var screens = Steps.Screens(AndroidHostRun.Run(Steps.LoggedIn(server), "none", "tap Tools", "tap Menu", "answer Table", "tap Menu", "answer Cancel"));

            Assert.Contains("action sheet: Choose | [Setting] [Row] [Table] [Cancel]", screens[2]);
            Assert.Matches("label \\[\\n\\s*\\{\\n\\s*\"ID\": 1,\\n\\s*\"Name\": \"Acme Ltd\"", screens[3]);
            Assert.Matches("label \\[\\n\\s*\\{\\n\\s*\"ID\": 1,", screens[5]);
        }

        [Fact]
        public void InputBoxesAndThePickerAnswerOrAreCancelledAndAFailedAssertStops()
        {
            using var server = new ServerRun();
            // The checks by step: OK at 4 sets Hello Zed, Cancel at 6 must keep it, and Read label
            // at 7 toasts it. Ask number with 3 gives Count 3 at 10, while 0 fails the assert at
            // 13, and Raise event at 15 must still read Count 3. Cancelling the picker at 17 keeps
            // Acme Ltd and shows no alert.
            var screens = Steps.Screens(AndroidHostRun.Run(Steps.LoggedIn(server), "none", "tap Tools",
                "tap Ask name", "type Name Zed", "tap OK", "tap Ask name", "tap Cancel", "tap Read label",
                "tap Ask number", "type 42 3", "tap OK", "tap Ask number", "type 42 0", "tap OK", "answer OK", "tap Raise event",
                "tap Pick customer", "tap Cancel"));

            Assert.Contains("label Hello Zed", screens[4]);
            Assert.Contains("label Hello Zed", screens[6]);
            Assert.Contains("toast: Label: Hello Zed", screens[7]);
            Assert.Contains("label Count 3", screens[10]);
            Assert.Contains("alert: Error | Failed: 0 > 0", screens[13]);
            Assert.Contains("toast: Label: Count 3", screens[15]);
            Assert.Contains("tile Globex GmbH", screens[16]);
            Assert.DoesNotContain("alert:", screens[17]);
            Assert.Contains("entry \"Acme Ltd\" (read-only)", screens[17]);
        }

        [Fact]
        public void ListItemsAreAddedRemovedClearedAndReloadedAndPanelsRefreshed()
        {
            using var server = new ServerRun();
            // Steps 2 to 8 are List, Remove added, Clear list, Reload list, Clear list, Refresh
            // and the Tools tab. The added row goes at 3, the clear empties the list at 4, and the
            // reload brings SC-0025 back at 5. After the second clear, the tab at 8 must show it
            // again.
            var screens = Steps.Screens(AndroidHostRun.Run(Steps.LoggedIn(server), "none", "tap Tools",
                "tap List", "tap Remove added", "tap Clear list", "tap Reload list", "tap Clear list", "tap Refresh", "tap Tools (Tab)"));

            Assert.Contains("label Added", screens[2]);
            Assert.DoesNotContain("label Added", screens[3]);
            Assert.DoesNotContain("label SC-", screens[4]);
            Assert.Contains("label SC-0025", screens[5]);
            Assert.Contains("tile Refresh row", screens[7]);
            Assert.Contains("label SC-0025", screens[8]);
        }

        [Fact]
        public void ScriptsOpenAndCloseFormsAndAVetoedFormLetsTheCallerGoOn()
        {
            using var server = new ServerRun();
            // Opening the locked form at step 4 is refused with a version alert. Once that alert
            // is answered at step 5, the calling script must go on, back on Tools with its own
            // toast. Close at step 7 must return to the Main Menu.
            var screens = Steps.Screens(AndroidHostRun.Run(Steps.LoggedIn(server), "none", "tap Tools",
                "tap Open customers", "back", "tap Open locked", "answer OK", "tap Read customer", "tap Close"));

            Assert.Contains("== Customers ==", screens[2]);
            Assert.Contains("alert: Invalid Versions | Invalid App Version", screens[4]);
            Assert.Contains("== Tools ==", screens[5]);
            Assert.Contains("toast: Locked form closed", screens[5]);
            Assert.Contains("toast: Customer 1", screens[6]);
            Assert.Contains("== Main Menu ==", screens[7]);
        }

        [Fact]
        public void AFieldIsEncryptedAndDecryptedAndTheSessionIsOpenedAgain()
        {
            using var server = new ServerRun();
            // Step 2 types a text into field 3, and Encrypt at step 3 must give that same text
            // back. Reconnect at step 4 opens the session again.
            var screens = Steps.Screens(AndroidHostRun.Run(Steps.LoggedIn(server), "none", "tap Tools",
                "type 3 Hello World 12345", "tap Encrypt", "tap Reconnect"));

            Assert.Contains("entry \"Hello World 12345\"", screens[3]);
            // The server's console is counted under its lock, as at 732. Exactly two calls in it
            // must end with the Login path.
            lock (server.Console)
                Assert.Equal(2, server.Console.Count(l => l.EndsWith("/api/App/Auth/v1/Login")));
        }

        [Fact]
        public void EveryMessageBoxButtonSetAndACustomDialogAnswerTheHandler()
        {
            using var server = new ServerRun();
            // Each button set is shown in turn. The first four are alerts, answered at steps 3 to
            // 6. The next two, and a custom set, come as pages answered by tapping a tile at steps
            // 7 to 9.
            var screens = Steps.Screens(AndroidHostRun.Run(Steps.LoggedIn(server), "none", "tap Tools", "tap Dialogs",
                "answer OK", "answer Cancel", "answer Retry", "answer Yes", "tap No", "tap Ignore", "tap Skip"));

            Assert.Contains("alert: Dialogs | OK only | [OK]", screens[2]);
            Assert.Contains("alert: Dialogs | OK or Cancel? | [OK] [Cancel]", screens[3]);
            Assert.Contains("alert: Dialogs | Retry or Cancel? | [Retry] [Cancel]", screens[4]);
            Assert.Contains("alert: Dialogs | Yes or No? | [Yes] [No]", screens[5]);
            Assert.Matches("label Yes, No or Cancel\\?\\n.*tile Yes\\n.*tile No\\n.*tile Cancel", screens[6]);
            Assert.Matches("label Abort, Retry or Ignore\\?\\n.*tile Abort\\n.*tile Retry\\n.*tile Ignore", screens[7]);
            Assert.Matches("label Pick a custom button\\n.*tile Go\\n.*tile Skip\\n.*tile Halt", screens[8]);
            // The codes come back in the order the answers were given: OK 1, Cancel 2, Retry 4,
            // Yes 6, No 7, Ignore 5, and the custom Skip also 7.
            Assert.Contains("toast: Answers 1 2 4 6 7 5 7", screens[9]);
        }

        [Fact]
        public void NotificationActionsOpenAFormShowAMessageAndRaiseAHandler()
        {
            using var server = new ServerRun();
            // Item 1's menu is opened at steps 2, 5 and 8. Show message gives an alert, Run
            // confirm gives a page whose Carry on answers 1, and Open customer opens Acme's form.
            var screens = Steps.Screens(AndroidHostRun.Run(Steps.LoggedIn(server), "none", "tap Notifications",
                "tap 1", "answer Show message", "answer OK", "tap 1", "answer Run confirm", "tap Carry on", "tap 1", "answer Open customer"));

            Assert.Contains("action sheet: Options | [Open customer] [Show message] [Run confirm] [Cancel]", screens[2]);
            Assert.Contains("alert: Notice | The warehouse closes at 6 pm", screens[3]);
            Assert.Matches("label Carry on\\?\\n.*label Carry on with the next step\\?", screens[6]);
            Assert.Contains("toast: Answer 1", screens[7]);
            Assert.Contains("== Customer ==", screens[9]);
            Assert.Contains("entry \"Acme Ltd\"", screens[9]);
        }

        [Fact]
        public void HandlerDialogueAddsACustomerAndOpensIt()
        {
            using var server = new ServerRun();
            // New customer at step 3 asks for a name. Typing Hooli into field 7 and tapping OK
            // opens the new customer's form, and back at step 6 must list Hooli.
            var screens = Steps.Screens(AndroidHostRun.Run(Steps.LoggedIn(server), "none", "tap Customers", "tap 1", "answer New customer", "type 7 Hooli", "tap OK", "back"));

            Assert.Contains("label New customer", screens[3]);
            Assert.Contains("== Customer ==", screens[5]);
            Assert.Contains("entry \"Hooli\"", screens[5]);
            Assert.Contains("tile Hooli", screens[6]);
        }

        [Fact]
        public void AHandlerRunsANestedHandlerAndUsesItsResult()
        {
            using var server = new ServerRun();
            // Ping server at step 5 runs the handler. Its nested call must answer pong with the 42
            // scanned at step 3, together with a beep.
            var screens = Steps.Screens(AndroidHostRun.Run(Steps.LoggedIn(server, "alien"), "alien", "tap Tools", "key F9 down", "scan 42", "key F9 up", "tap Ping server"));

            Assert.Contains("label pong 42", screens[5]);
            Assert.Contains("sound: beep", screens[5]);
        }

        [Fact]
        public void ShippingAnOrderAsksUpdatesTheDatabaseAndClosesTheForm()
        {
            using var server = new ServerRun();
            // No at step 6 must leave the order unshipped, with a toast. Yes at step 8 must close
            // the Order form back to the Customer form, where SO-0041 is now followed by Shipped.
            var screens = Steps.Screens(AndroidHostRun.Run(Steps.LoggedIn(server), "none", "tap Customers", "tap Acme", "tap Orders", "tap SO-0041",
                "tap Ship", "answer No", "tap Ship", "answer Yes"));

            Assert.Contains("== Order ==", screens[4]);
            Assert.Contains("alert: Ship | Ship order SO-0041? | [Yes] [No]", screens[5]);
            Assert.Contains("toast: Not shipped", screens[6]);
            Assert.Contains("toast: Shipped", screens[8]);
            Assert.Contains("== Customer ==", screens[8]);
            Assert.Matches("SO-0041\\n.*\\n\\s*\\d+ label Shipped", screens[8]);
        }
    }

    /// <summary>Account, document and navigation jobs.</summary>
    public class AccountAndDocumentJobTests
    {
        [Fact]
        public void AForgottenPasswordIsResetWithTheMailedPin()
        {
            using var server = new ServerRun();
            var data = Steps.LoggedIn(server);
            // Log Out at step 2 returns to the Servers list. A long press on item 4 offers Forgot
            // Password, and Request PIN at step 5 sends the mail that the test then reads from the
            // server console.
            var screens = Steps.Screens(AndroidHostRun.Run(data, "none", "tap 2", "answer Log Out", "longpress 4", "answer Forgot Password", "tap Request PIN"));
            Assert.Contains("== Servers ==", screens[2]);
            Assert.Contains("== Forgot Password ==", screens[4]);
            string mail;
            lock (server.Console)
            {
                // Exactly one Logout call must have reached the server. The console is joined into
                // one text so that the mail's PIN and link can be matched.
                Assert.Single(server.Console, l => l.EndsWith("/api/App/Auth/v1/Logout"));
                mail = string.Join("\n", server.Console);
            }
            // Group 1 is the six-digit PIN, and group 2 is the link, which later fills the PIN
            // field.
            var pin = Regex.Match(mail, "your PIN is (\\d{6}) \\(link: (\\S+)\\)");

            // A wrong PIN of 000000 is tried first and must be refused at step 6. After OK,
            // opening the mailed link at step 8 must fill in the real PIN, and the second Change
            // Password at step 9 must succeed.
            screens = Steps.Screens(AndroidHostRun.Run(data, "none", "longpress 4", "answer Forgot Password",
                "type 4 000000", "type 5 fresh1", "type 6 fresh1", "tap Change Password", "answer OK",
                "link " + pin.Groups[2].Value, "tap Change Password", "answer OK"));
            Assert.Contains("alert: Reset password | The PIN is wrong or has expired", screens[6]);
            Assert.Contains($"entry \"{pin.Groups[1].Value}\"", screens[8]);
            Assert.Contains("alert: Password Changed", screens[9]);
            Assert.Contains("== Main Menu ==", screens[10]);

            // A fresh data folder that logs in with the new password must reach the Main Menu,
            // which shows the change held on the server.
            Assert.Contains("== Main Menu ==", AndroidHostRun.Run(AndroidHostRun.NewDataFolder(), "none", FormTests.AddServer(server, "alice", "fresh1")));
        }

        [Fact]
        public void AUserWhoseServerRequiresANewPasswordChangesItAtLogin()
        {
            using var server = new ServerRun();
            // AddServer supplies the first six steps, so screens[6] is the server's demand for a
            // new password. The later steps fill in the current password and the new one twice,
            // then tap item 5. The change must succeed at screens[11], and screens[12] must show
            // the user label.
            var screens = Steps.Screens(AndroidHostRun.Run(AndroidHostRun.NewDataFolder(), "none", FormTests.AddServer(server, "carol", "carol")
                .Concat(new[] { "answer OK", "type 2 carol", "type 3 better1", "type 4 better1", "tap 5", "answer OK" }).ToArray()));

            Assert.Contains("alert: Change Password | Password change required", screens[6]);
            Assert.Contains("== Change Password ==", screens[7]);
            Assert.Contains("alert: Password Changed | Password changed successfully", screens[11]);
            Assert.Contains("label carol@LanveRix stand-in", screens[12]);
        }

        [Fact]
        public void AUserOnTheSecondLanguageSeesItsTextsAndCulture()
        {
            using var server = new ServerRun();
            // After the six AddServer steps, screens[6] must show the menu in the second language.
            // Acme's date at step 8 must use day.month.year, and Globex's amount at step 10 a
            // decimal comma.
            var screens = Steps.Screens(AndroidHostRun.Run(AndroidHostRun.NewDataFolder(), "none", FormTests.AddServer(server, "bob", "bob")
                .Concat(new[] { "tap Customers", "tap Acme", "back", "tap Globex" }).ToArray()));

            Assert.Contains("== Hauptmenü ==", screens[6]);
            Assert.Contains("date 01.04.2019", screens[8]);
            Assert.Contains("entry \"2500,75\" (disabled)", screens[10]);
        }

        [Fact]
        public void TheAppsErrorLogReachesTheServer()
        {
            using var server = new ServerRun();
            var data = Steps.LoggedIn(server);
            var failedAsk = new[] { "tap Ask number", "type 42 0", "tap OK", "answer OK" };
            // The assert fails at step 4 and is dismissed at step 5. The steps after that leave
            // Tools and open Customers, and the server's log for the user must then hold the
            // failure text.
            AndroidHostRun.Run(data, "none", new[] { "tap Tools" }.Concat(failedAsk).Concat(new[] { "back", "tap Customers" }).ToArray());

            Assert.Contains("Failed: 0 > 0", File.ReadAllText(Path.Combine(server.DataFolder, "logs", "alice.jsonl")));

            // More entries than one upload takes: those left behind stay whole lines of the app's log.
            AndroidHostRun.Run(data, "none", new[] { "tap Tools" }.Concat(Enumerable.Repeat(failedAsk, 6).SelectMany(steps => steps)).Concat(new[] { "back", "tap Folders", "back", "tap Tools" }).Concat(failedAsk).ToArray());
            // The second run fails seven asserts in 33 steps, which is 1 + 6×4 + 4 + 4. Every line
            // left in the local log file must still parse as JSON on its own.
            Assert.All(File.ReadAllLines(Path.Combine(data, "Documents", "logs", "logEntries.json")), line => System.Text.Json.JsonDocument.Parse(line));
        }

        [Fact]
        public void ThePasswordIsChangedFromTheSettingsWithinTheServersPolicy()
        {
            using var server = new ServerRun();
            var data = Steps.LoggedIn(server);
            // Step 4 types the current password into field 2. A three-letter new password is
            // refused at step 7 by the minimum of 4, and after OK the longer one is accepted at
            // step 11.
            var screens = Steps.Screens(AndroidHostRun.Run(data, "none", "tap MenuMeatballs_White.png", "answer Settings", "tap Change Password",
                "type 2 secret", "type 3 abc", "type 4 abc", "tap 5", "answer OK", "type 3 better1", "type 4 better1", "tap 5", "answer OK"));

            Assert.Contains("alert: Change password | A password needs at least 4 characters", screens[7]);
            Assert.Contains("alert: Password Changed | Password changed successfully", screens[11]);
            // A new data folder must then be able to log in with the new password.
            Assert.Contains("== Main Menu ==", AndroidHostRun.Run(AndroidHostRun.NewDataFolder(), "none", FormTests.AddServer(server, "alice", "better1")));
        }

        [Fact]
        public void APhotoIsUploadedAndDocumentsAndReportsOpenInAViewer()
        {
            using var server = new ServerRun();
            var picture = Path.Combine(AndroidHostRun.RepositoryRoot(), "ZalreBex.Android", "Resources", "drawable", "icon.png");
            var data = Steps.LoggedIn(server);
            // The document needs storage permission, asked at step 4 and allowed at step 5, before
            // a viewer is started on a file-provider content URI. The photo fed at step 9 must
            // upload and leave exactly one camera capture in the server's edocs folder.
            var screens = Steps.Screens(AndroidHostRun.Run(data, "none", "tap Customers", "tap Acme",
                "tap 1", "answer Open document", "answer Allow", "tap 1", "answer Take photo", "answer Take Photo", "camera " + picture,
                "tap 1", "answer Report", "tap 1", "answer Save document"));

            Assert.Contains("permission: allow pelnolix.zalrebex WRITE_EXTERNAL_STORAGE", screens[4]);
            Assert.Matches("started: android.intent.action.VIEW content://pelnolix.zalrebex.fileprovider/.*/Documents/EDoc/Acme-terms.txt text/plain", screens[5]);
            Assert.Contains("camera: waiting for a picture", screens[8]);
            Assert.Contains("toast: Photo uploaded", screens[9]);
            Assert.Single(Directory.GetFiles(Path.Combine(server.DataFolder, "edocs"), "*_CameraCapture_*.jpg"));
            Assert.Matches("started: .*/Documents/LanveRixReportOutput.pdf application/pdf", screens[11]);
            Assert.Matches("toast: Saved: .*/Documents/Acme-terms.txt", screens[13]);
            // The report saved under the data folder must start with the PDF signature.
            Assert.StartsWith("%PDF", File.ReadAllText(Directory.GetFiles(data, "LanveRixReportOutput.pdf", SearchOption.AllDirectories).Single()));
        }

        [Fact]
        public void TheTreeOpensALevelAtATime()
        {
            using var server = new ServerRun();
            // Folders at step 1 shows only a sub-item count for Documents, not its children.
            // Tapping Documents at step 2 loads the next level.
            var screens = Steps.Screens(AndroidHostRun.Run(Steps.LoggedIn(server), "none", "tap Folders", "tap Documents"));

            Assert.Contains("label 2 sub-item(s)", screens[1]);
            Assert.DoesNotContain("Contracts", screens[1]);
            Assert.Contains("label Contracts", screens[2]);
            Assert.Contains("label Invoices", screens[2]);
        }
    }
}

namespace MiriTro.Tests
{
    /// <summary>The settings page and the main menu's own jobs.</summary>
    public class SettingsJobTests
    {
        /// <summary>
        /// These two steps open the Settings page from the menu image. Any run that starts with
        /// them has its later screens shifted by two.
        /// </summary>
        private static readonly string[] OpenSettings = { "tap MenuMeatballs_White.png", "answer Settings" };

        [Fact]
        public void ClearingTheCacheShowsItsSizeAsksAndRemovesTheCachedForms()
        {
            using var server = new ServerRun();
            var data = Steps.LoggedIn(server);
            // A first run opens Tools, so its form is cached on disk under the file checked next
            // before the cache is cleared.
            AndroidHostRun.Run(data, "none", "tap Tools");
            var cachedForm = Path.Combine(data, "cache", "WebCache", "GetFormByName_Tools.json");
            Assert.True(File.Exists(cachedForm));

            // screens[2] is the Settings page, whose Clear Cache tile must show a size in MB with
            // two decimals. Yes at step 4 must delete the cached form file.
            var screens = Steps.Screens(AndroidHostRun.Run(data, "none", OpenSettings.Concat(new[] { "tap Clear Cache", "answer Yes" }).ToArray()));
            Assert.Matches("tile Clear Cache \\(\\d+\\.\\d\\dMB\\)", screens[2]);
            Assert.Contains("alert: Clear Cache? | Do you want to clear the caches", screens[3]);
            Assert.False(File.Exists(cachedForm));
        }

        [Fact]
        public void VersionHistoryAndAboutShowFromTheSettingsAndTheInfoBar()
        {
            using var server = new ServerRun();
            var screens = Steps.Screens(AndroidHostRun.Run(Steps.LoggedIn(server), "none",
                OpenSettings.Concat(new[] { "tap Version History", "back", "tap About", "back", "back", "tap alice@LanveRix" }).ToArray()));

            Assert.Matches("label Version History\\n.*label 1.0\\n.*label First version of the app.", screens[3]);
            Assert.Matches("label About\\n(.*\\n)*.*label URL\\n.*label http://127.0.0.1:\\d+\\n.*label User Name\\n.*label alice", screens[5]);
            Assert.Matches("label Server Description\\n.*label LanveRix stand-in", screens[8]);
        }

        [Fact]
        public void AnUpdateTheServerPublishesIsDownloadedAndHandedToTheInstaller()
        {
            using var server = new ServerRun();
            var data = Steps.LoggedIn(server);
            Directory.CreateDirectory(Path.Combine(server.DataFolder, "MobileApp"));
            // An empty version file must not offer an update on a run that only quits.
            File.WriteAllText(Path.Combine(server.DataFolder, "MobileApp", "Version.txt"), "");
            Assert.DoesNotContain("Update Available", AndroidHostRun.Run(data, "none", "quit"));
            // Publishing 2.0 with a package makes the next run open with the update alert,
            // answered No at step 1. Check for update at step 4 then shows 2.0, and after Yes and
            // Allow the download starts. The installer start is therefore searched for in every
            // screen from 6 on, after the wait.
            File.WriteAllText(Path.Combine(server.DataFolder, "MobileApp", "Version.txt"), "2.0");
            File.WriteAllBytes(Path.Combine(server.DataFolder, "MobileApp", "pelnolix.zalrebex.apk"), new byte[] { 0x50, 0x4B, 3, 4 });

            var screens = Steps.Screens(AndroidHostRun.Run(data, "none",
                new[] { "answer No" }.Concat(OpenSettings).Concat(new[] { "tap Check for update", "answer Yes", "answer Allow", "wait 1000", "screen" }).ToArray()));

            Assert.Contains("alert: Update Available | An update is available", screens[0]);
            Assert.Contains("Available Version: 2.0", screens[4]);
            Assert.Contains("label Downloading update", screens[5]);
            Assert.Contains("started: android.intent.action.VIEW content://pelnolix.zalrebex.fileprovider/", string.Concat(screens.Skip(6)));
            Assert.Contains("Updates/pelnolix.zalrebex.apk application/vnd.android.package-archive", string.Concat(screens.Skip(6)));
        }

        [Fact]
        public void DeveloperModeOpensTheTestFormWithTheSessionsValues()
        {
            using var server = new ServerRun();
            // Five taps on General Settings, at steps 3 to 7, must reveal Developer Mode, and back
            // at step 8 returns to the Main Menu. Five taps on the Developer entry that now shows
            // must open the Test form at step 15 with the session's values.
            var screens = Steps.Screens(AndroidHostRun.Run(Steps.LoggedIn(server), "none",
                OpenSettings.Concat(Enumerable.Repeat("tap General Settings", 5)).Append("back").Concat(OpenSettings)
                    .Concat(Enumerable.Repeat("tap Developer", 5)).ToArray()));

            Assert.DoesNotContain("Developer", screens[2]);
            Assert.Contains("label Developer Mode", screens[7]);
            Assert.Contains("== Main Menu ==", screens[8]);
            Assert.Contains("== Test ==", screens[15]);
            Assert.Contains("label Employee 1, user 1, language 1 English, time zone 35, centres 10/20, shop 30", screens[15]);
        }

        [Fact]
        public void WifiOnlyKeepsTheAppOffMobileData()
        {
            using var server = new ServerRun();
            // Item 3 is switched ON at step 3. On mobile data the Tools form must fail as
            // unreachable at step 7, and back on wifi it must open at step 11. Each network change
            // is followed by a wait of 1100.
            var screens = Steps.Screens(AndroidHostRun.Run(Steps.LoggedIn(server), "none",
                OpenSettings.Concat(new[] { "tap 3", "back", "network mobile", "wait 1100", "tap Tools", "answer OK", "network wifi", "wait 1100", "tap Tools" }).ToArray()));

            Assert.Contains("3 tile Check Box, ON", screens[3]);
            Assert.Contains("alert: Server Error | Server unreachable", screens[7]);
            Assert.Contains("== Tools ==", screens[11]);
        }

        [Fact]
        public void AutoFocusFocusesTheFormsScanBox()
        {
            using var server = new ServerRun();
            // With item 6 switched ON at step 3, the Tools form must open at step 5 with its scan
            // entry focused.
            var screens = Steps.Screens(AndroidHostRun.Run(Steps.LoggedIn(server), "none",
                OpenSettings.Concat(new[] { "tap 6", "back", "tap Tools" }).ToArray()));

            Assert.Contains("6 tile Check Box, ON", screens[3]);
            Assert.Contains("entry (Scan a barcode) (focused)", screens[5]);
        }

        [Fact]
        public void WhatsNewShowsAfterAnUpgrade()
        {
            using var server = new ServerRun();
            var data = Steps.LoggedIn(server);
            var settings = Path.Combine(data, "Documents", "settings.json");
            // Setting the last shown notes back to 0.9 makes version 1.0 new to the app. What's
            // New must therefore show at start and be gone after the back.
            File.WriteAllText(settings, File.ReadAllText(settings).Replace("\"LastShownVersionNotes\":\"1.0\"", "\"LastShownVersionNotes\":\"0.9\""));

            var screens = Steps.Screens(AndroidHostRun.Run(data, "none", "back", "screen"));

            Assert.Matches("label What's New\\n.*label Version 1.0\\n.*label First version of the app.", screens[0]);
            Assert.DoesNotContain("What's New", screens[2]);
        }

        [Fact]
        public void TheMainMenuIsPulledToRefreshAndAFormsBottomStripRunsItsItems()
        {
            using var server = new ServerRun();
            // Pull to refresh at step 1 must update the Customers count to 2 and leave no busy
            // marker. On Tools the bottom strip lists Scans and Count: Count toasts at step 3, and
            // Scans shows its rows at step 4.
            var screens = Steps.Screens(AndroidHostRun.Run(Steps.LoggedIn(server), "none", "refresh Customers", "tap Tools", "tap Count", "tap Scans"));

            Assert.Contains("tile 2 Customers", screens[1]);
            Assert.DoesNotContain("busy", screens[1]);
            Assert.Matches("tile Scans\\n\\d+ tile Count", screens[2]);
            Assert.Contains("toast: 3 open orders", screens[3]);
            Assert.Contains("tile Refresh row", screens[4]);
        }
    }
}
