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

            var screens = Steps.Screens(AndroidHostRun.Run(data, "alien", "tap RFID Scan", "key F9 down", "rfid E200001722110144 -57.46", "rfid E200001722110144 -57.46", "key F9 up"));
            Assert.Contains("tile E200001722110144 RSSI -57.5", screens[3]);
            Assert.Single(Regex.Matches(screens[4], "tile E200001722110144"));

            Assert.Contains("tile E200001722110144 RSSI -57.5", AndroidHostRun.Run(data, "alien", "tap RFID Scan"));
        }

        [Fact]
        public void AScannedBarcodeFillsTheScanFieldAndIsStored()
        {
            using var server = new ServerRun();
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
            var screens = Steps.Screens(AndroidHostRun.Run(Steps.LoggedIn(server), "none", "tap Tools", "tap Camera scan", "camera " + picture));

            Assert.Contains("camera: waiting for a picture", screens[2]);
            Assert.Contains("label CAM-4711", screens[3]);
        }

        [Fact]
        public void APushMessageShowsAndSetsTheNotificationBadge()
        {
            using var server = new ServerRun();
            var screens = Steps.Screens(AndroidHostRun.Run(Steps.LoggedIn(server), "none",
                "push lanverix_id=1 lanverix_serverid=LANVERIX-STUB-1 lanverix_unreadcount=3 title=Hello body=World", "tap Notifications", "tap Welcome", "back"));

            Assert.Contains("tile 3 Notifications", screens[1]);
            Assert.Contains("toast: World", screens[1]);
            Assert.Contains("tile Welcome Your account is ready", screens[2]);
            Assert.Contains("tile Notifications", screens[4]);
            Assert.DoesNotContain("tile 3 Notifications", screens[4]);
        }
    }

    /// <summary>Jobs driven by server handlers and procedures.</summary>
    public class HandlerJobTests
    {
        [Fact]
        public void MenuHandlerAsksThenReportsTheCountFromTheDatabase()
        {
            using var server = new ServerRun();
            var screens = Steps.Screens(AndroidHostRun.Run(Steps.LoggedIn(server), "none", "tap Recount", "answer Yes", "tap Recount", "answer No"));

            Assert.Contains("alert: Recount | Recount the Open orders now? | [Yes] [No]", screens[1]);
            Assert.Contains("toast: 3 Open orders", screens[2]);
            Assert.DoesNotContain("toast:", screens[4]);
        }

        [Fact]
        public void ServerProceduresAnswerFromTheDatabase()
        {
            using var server = new ServerRun();
            var screens = Steps.Screens(AndroidHostRun.Run(Steps.LoggedIn(server), "none",
                "tap Tools", "tap Count open orders", "tap Menu", "answer Setting", "tap Menu", "answer Row", "tap Pick customer", "tap Globex"));

            Assert.Contains("label 3 open", screens[2]);
            Assert.Contains("label Main", screens[4]);
            Assert.Contains("label {\"Name\":\"Acme Ltd\",\"Phone\":\"+49 30 1234\"}", screens[6]);
            Assert.Contains("tile Initech AG", screens[7]);
            Assert.Contains("entry \"Globex GmbH\" (read-only)", screens[8]);
        }

        [Fact]
        public void HandlerDialogueAddsACustomerAndOpensIt()
        {
            using var server = new ServerRun();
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
            var screens = Steps.Screens(AndroidHostRun.Run(Steps.LoggedIn(server, "alien"), "alien", "tap Tools", "key F9 down", "scan 42", "key F9 up", "tap Ping server"));

            Assert.Contains("label pong 42", screens[5]);
            Assert.Contains("sound: beep", screens[5]);
        }

        [Fact]
        public void ShippingAnOrderAsksUpdatesTheDatabaseAndClosesTheForm()
        {
            using var server = new ServerRun();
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
            var screens = Steps.Screens(AndroidHostRun.Run(data, "none", "tap 2", "answer Log Out", "longpress 4", "answer Forgot Password", "tap Request PIN"));
            Assert.Contains("== Forgot Password ==", screens[4]);
            var pin = Regex.Match(string.Join("\n", server.Console), "your PIN is (\\d{6})").Groups[1].Value;

            screens = Steps.Screens(AndroidHostRun.Run(data, "none", "longpress 4", "answer Forgot Password",
                "type 4 000000", "type 5 fresh1", "type 6 fresh1", "tap Change Password", "answer OK",
                "type 4 " + pin, "tap Change Password", "answer OK"));
            Assert.Contains("alert: Reset password | The PIN is wrong or has expired", screens[6]);
            Assert.Contains("alert: Password Changed", screens[9]);
            Assert.Contains("== Main Menu ==", screens[10]);

            Assert.Contains("== Main Menu ==", AndroidHostRun.Run(AndroidHostRun.NewDataFolder(), "none", FormTests.AddServer(server, "alice", "fresh1")));
        }

        [Fact]
        public void ThePasswordIsChangedFromTheSettingsWithinTheServersPolicy()
        {
            using var server = new ServerRun();
            var data = Steps.LoggedIn(server);
            var screens = Steps.Screens(AndroidHostRun.Run(data, "none", "tap MenuMeatballs_White.png", "answer Settings", "tap Change Password",
                "type 2 secret", "type 3 abc", "type 4 abc", "tap 5", "answer OK", "type 3 better1", "type 4 better1", "tap 5", "answer OK"));

            Assert.Contains("alert: Change password | A password needs at least 4 characters", screens[7]);
            Assert.Contains("alert: Password Changed | Password changed successfully", screens[11]);
            Assert.Contains("== Main Menu ==", AndroidHostRun.Run(AndroidHostRun.NewDataFolder(), "none", FormTests.AddServer(server, "alice", "better1")));
        }

        [Fact]
        public void APhotoIsUploadedAndDocumentsAndReportsOpenInAViewer()
        {
            using var server = new ServerRun();
            var picture = Path.Combine(AndroidHostRun.RepositoryRoot(), "002_ZalreBex", "Resources", "drawable", "icon.png");
            var data = Steps.LoggedIn(server);
            var screens = Steps.Screens(AndroidHostRun.Run(data, "none", "tap Customers", "tap Acme",
                "tap 1", "answer Take photo", "answer Take Photo", "camera " + picture,
                "tap 1", "answer Open document", "answer Allow", "tap 1", "answer Report", "tap 1", "answer Save document"));

            Assert.Contains("camera: waiting for a picture", screens[5]);
            Assert.Contains("toast: Photo uploaded", screens[6]);
            Assert.Contains("permission: allow pelnolix.zalrebex WRITE_EXTERNAL_STORAGE", screens[8]);
            Assert.Matches("started: android.intent.action.VIEW content://pelnolix.zalrebex.fileprovider/.*/Documents/EDoc/CameraCapture_.*\\.jpg image/jpeg", screens[9]);
            Assert.Matches("started: .*/Documents/LanveRixReportOutput.pdf application/pdf", screens[11]);
            Assert.Matches("toast: Saved: .*/Documents/CameraCapture_.*\\.jpg", screens[13]);
            Assert.StartsWith("%PDF", File.ReadAllText(Directory.GetFiles(data, "LanveRixReportOutput.pdf", SearchOption.AllDirectories).Single()));
        }

        [Fact]
        public void TheTreeOpensALevelAtATime()
        {
            using var server = new ServerRun();
            var screens = Steps.Screens(AndroidHostRun.Run(Steps.LoggedIn(server), "none", "tap Folders", "tap Documents"));

            Assert.Contains("label 2 sub-item(s)", screens[1]);
            Assert.DoesNotContain("Contracts", screens[1]);
            Assert.Contains("label Contracts", screens[2]);
            Assert.Contains("label Invoices", screens[2]);
        }
    }
}
