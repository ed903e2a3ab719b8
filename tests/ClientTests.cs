/*
 * Integration tests that drive the DalriBex client singleton through its config window, tray menu
 * and controller calls against a Python sync server stub. ClientFixture runs once for the class
 * and moves the process into a fresh temporary working folder holding the icons, so the relative
 * "config.bin" used by the tests and the client lands there. Each test starts its own SyncServer,
 * which points the process-wide default web proxy at the stub; after disposal the proxy still
 * points at the killed port, so the client sees an unreachable server. The singleton, its window
 * and the proxy carry over from test to test, so ByName runs the tests in ordinal name order and
 * Job9, which stops the client, comes last.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DalriBex.Logic;
using DalriBex.Objects;
using DalriBex.View;
using Microsoft.Win32;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

namespace DalriBex.Tests
{
    /// <summary>
    /// Der Client ist ein Singleton, das config.bin und seine Icons im Arbeitsordner sucht:
    /// alle Tests laufen nacheinander in einem temporaeren Arbeitsordner, in einer Zeitzone abseits von UTC
    /// </summary>
    public class ClientFixture
    {
        public ClientFixture()
        {
            // Job4 mixes local and UTC file times, so a zone away from UTC makes a mix-up between
            // the two show up as a wrong sync decision.
            Environment.SetEnvironmentVariable("TZ", "Europe/Berlin");
            // Drops cached zone data so the local zone is looked up again after TZ has changed;
            // otherwise a zone cached earlier could stay in effect.
            TimeZoneInfo.ClearCachedData();
            String Work = ClientTests.NewFolder();
            // Only the *.ico files directly in the build output folder are copied; the target
            // folder is new, so File.Copy never meets an existing file.
            foreach (String Icon in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.ico"))
            {
                File.Copy(Icon, Path.Combine(Work, Path.GetFileName(Icon)));
            }
            // From here on every relative path, including "config.bin" in the tests, resolves
            // inside this folder.
            Directory.SetCurrentDirectory(Work);
        }
    }

    /// <summary>
    /// Der Sync-Server-Stand-in aus stubs/ auf einem freien Port mit frischem Datenordner;
    /// der Client erreicht ihn ueber den Proxy
    /// </summary>
    public sealed class SyncServer : IDisposable
    {
        // Der Ordner des Kontos demouser
        public readonly String Data;

        /// <summary>
        /// The stub process, kept so that Dispose can kill it; its standard output stays redirected
        /// for reading the port.
        /// </summary>
        private readonly Process Server;

        public SyncServer()
        {
            // Root is what the stub receives, and the account folder is a subfolder of it named
            // after User, so files put into Data are what the server serves for that account.
            String Root = ClientTests.NewFolder();
            Data = Directory.CreateDirectory(Path.Combine(Root, ClientTests.User)).FullName;
            String Script = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "stubs", "sync_server.py");
            // Both paths are quoted so temp paths with spaces stay single arguments.
            Server = Process.Start(new ProcessStartInfo("python3", "\"" + Script + "\" 0 \"" + Root + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            // Blocks until the stub writes its first line and takes the text after the last colon
            // as the port, so a line ending in ":54321" gives 54321.
            int Port = int.Parse(Server.StandardOutput.ReadLine().Split(':').Last());
            // The client reaches the stub only through this process-wide proxy; it stays set after
            // Dispose until the next SyncServer replaces it.
            WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", Port);
        }

        public void Dispose()
        {
            // Only the process is killed; Root and Data stay on disk.
            Server.Kill();
        }
    }

    /// <summary>
    /// Ordnet die Tests nach Namen, damit Job9 (Beenden) zuletzt laeuft
    /// </summary>
    public class ByName : ITestCaseOrderer
    {
        /// <summary>
        /// Ordinal comparison sorts Job1 to Job9 by their single digit, and within Job2
        /// "Job2_AccountSetup_R..." comes before "Job2_AccountSetup_S...".
        /// </summary>
        public IEnumerable<T> OrderTestCases<T>(IEnumerable<T> TestCases) where T : ITestCase
        {
            return TestCases.OrderBy(Case => Case.TestMethod.Method.Name, StringComparer.Ordinal);
        }
    }

    /// <summary>
    /// xUnit finds the orderer by its full type name and assembly name, so renaming ByName or its
    /// namespace silently drops the ordering.
    /// </summary>
    [TestCaseOrderer("DalriBex.Tests.ByName", "DalriBex.Tests")]
    public class ClientTests : IClassFixture<ClientFixture>
    {
        // Das Konto aus stubs/accounts.txt und der MD5 Hash seines Passworts
        public const String User = "demouser";
        /// <summary>
        /// Used only where the config window is filled in; StartWithAccount writes Hash directly
        /// instead.
        /// </summary>
        private const String Pass = "geheim";
        /// <summary>
        /// Job2 checks that the saved config holds this value and not Pass.
        /// </summary>
        private const String Hash = "e8636ea013e682faf61f56ce1cb1ab5c";

        // Ein Name mit Zeichen, die in einer URL etwas bedeuten
        private const String Special = "a+b & c#d";

        public static String NewFolder()
        {
            // The "N" format gives 32 hex digits without hyphens, so each call returns a new empty
            // folder under the temp path.
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "dalribex-" + Guid.NewGuid().ToString("N"))).FullName;
        }

        private static frm_Config ConfigWindow()
        {
            // Single throws unless exactly one config window is open, so any test that opens a
            // second one fails here.
            return Application.OpenForms.OfType<frm_Config>().Single();
        }

        // Gibt den Knopf des Konfigurationsfensters aus
        private static Button ConfigButton(String Name)
        {
            // Controls[Name] looks the control up by its Name among the window's direct children.
            return (Button)ConfigWindow().Controls[Name];
        }

        // Der Eintrag im Menue des Tray Icons
        private static MenuItem TrayMenu(String Text)
        {
            // The tray icon sits in a private static field, so it is read by reflection with a
            // null target.
            NotifyIcon Tray = (NotifyIcon)typeof(ControlerGUI).GetField("notico", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            // Matches the exact menu text, including the "&" mnemonic marker.
            return Tray.ContextMenu.MenuItems.Cast<MenuItem>().Single(Item => Item.Text == Text);
        }

        // Traegt das Konto ins Konfigurationsfenster ein und drueckt OK
        private static void EnterAccount(String Name, String Password, String Folder)
        {
            // showConfig comes first so that the window exists and is visible before its fields
            // are set.
            ControlerMain.getInstance().getGui().showConfig();
            frm_Config Window = ConfigWindow();
            // Clearing the label makes the following assertion see only the message produced by
            // this click, not one left over from an earlier case.
            Window.l_Error.Text = "";
            Window.tb_Name.Text = Name;
            Window.tb_Pass.Text = Password;
            Window.tb_Folder.Text = Folder;
            ConfigButton("btn_OK").PerformClick();
        }

        // Speichert das Konto mit dem lokalen Ordner und startet den Client
        private static String StartWithAccount(String Local)
        {
            // Writes the config directly, skipping the window's checks and the server login, then
            // starts the client with it.
            ControlerMain.getInstance().wirteConfig(new Config(User, Hash, Local));
            ControlerMain.getInstance().start();
            // Returns the folder so callers can pass NewFolder() inline and still keep the path.
            return Local;
        }

        private static void Put(String Folder, String RelativePath, String Text)
        {
            String Target = Path.Combine(Folder, RelativePath);
            // Creates any missing parent folders; nothing happens if they exist.
            Directory.CreateDirectory(Path.GetDirectoryName(Target));
            File.WriteAllText(Target, Text);
        }

        // Speichert wie ein Editor, der atomar speichert (mit Sicherungskopie): der Client sieht nur die fertige Datei
        private static void Save(String Target, String Text, String Backup = null)
        {
            // GetTempFileName creates an empty file in the temp folder, so the text is complete
            // before the target is touched.
            String Temp = Path.GetTempFileName();
            File.WriteAllText(Temp, Text);
            // File.Replace swaps the new content in and, if Backup is given, keeps the previous
            // file under that name; a target that does not exist yet is simply moved into place.
            if (File.Exists(Target)) File.Replace(Temp, Target, Backup);
            else File.Move(Temp, Target);
        }

        // Wartet bis zu zehn Sekunden auf die Bedingung
        private static void Eventually(Func<bool> Condition, String What)
        {
            // At most 100 checks with 100 ms between them, about ten seconds; the condition is
            // checked once more for the assertion so a late success still passes.
            for (int I = 0; I < 100 && !Condition(); I++) Thread.Sleep(100);
            Assert.True(Condition(), What);
        }

        [Fact]
        public void Job1_FirstStart_OpensConfigAndRegistersAutoStart()
        {
            // File.Delete does nothing if the file is missing, so this holds whatever earlier runs
            // left behind.
            File.Delete("config.bin");
            ControlerMain.getInstance().start();

            Assert.True(ConfigWindow().Visible);
            // The client must have added itself to the current user's Run key under the name
            // DalriBex with the executable path.
            using (RegistryKey Key = Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Run"))
            {
                Assert.Equal(Application.ExecutablePath, Key.GetValue("DalriBex"));
            }
        }

        [Fact]
        public void Job2_AccountSetup_RejectsBadInputAndSavesNothing()
        {
            // With the server running, every rejection below comes from the client's checks or the
            // server's login answer, not from a missing server.
            using (new SyncServer())
            {
                File.Delete("config.bin");
                String Local = NewFolder();
                // Each row is name, password, folder and expected error: a wrong user name, a too
                // short password, a folder that does not exist and a password the server rejects.
                var Cases = new[]
                {
                    new[] { "demo", Pass, Local, "Bitte geben Sie einen Gültigen Benutzername an." },
                    new[] { User, "ge", Local, "Bitte geben Sie einen Gültiges Passwort an." },
                    new[] { User, Pass, Path.Combine(Local, "fehlt"), "Bitte geben Sie einen Gültigen Ordner an." },
                    new[] { User, "falsch", Local, "Die Account daten Stimmen nicht" },
                };
                foreach (String[] Case in Cases)
                {
                    EnterAccount(Case[0], Case[1], Case[2]);
                    Assert.Equal(Case[3], ConfigWindow().l_Error.Text);
                    Assert.True(ConfigWindow().Visible);
                    Assert.False(File.Exists("config.bin"));
                }

                // config.bin laesst sich nicht schreiben
                Directory.CreateDirectory("config.bin");
                // A folder named config.bin in the working folder makes writing the file fail.
                EnterAccount(User, Pass, Local);
                // The folder is removed before the assertion so that a failing assertion does not
                // leave it blocking later tests.
                Directory.Delete("config.bin");
                Assert.Equal("Die Konfiguration konnte nicht gespeichert werden.", ConfigWindow().l_Error.Text);
            }

            // After disposal the proxy still points at the killed stub, so the login attempt
            // cannot reach any server.
            EnterAccount(User, Pass, NewFolder());
            Assert.Equal("Der Server ist nicht erreichbar.", ConfigWindow().l_Error.Text);
            Assert.True(ConfigWindow().Visible);
        }

        [Fact]
        public void Job2_AccountSetup_SavesAccountAndStartsSync()
        {
            using (SyncServer Server = new SyncServer())
            {
                // A server file that must show up locally right after OK.
                Put(Server.Data, "docs/a.txt", "hallo");
                String Local = NewFolder();

                EnterAccount(User, Pass, Local);

                // A valid account hides the window.
                Assert.False(ConfigWindow().Visible);
                // readConfig reloads config.bin from disk, so the comparison below checks what was
                // written rather than what is still in memory.
                Assert.True(ControlerMain.getInstance().readConfig());
                Config Saved = ControlerMain.getInstance().getConfig();
                Assert.Equal(new[] { User, Hash, Local }, new[] { Saved.UserName, Saved.UserPass, Saved.Folder });
                // Read right after the click with no waiting, so the first sync has to finish
                // before OK returns.
                Assert.Equal("hallo", File.ReadAllText(Path.Combine(Local, "docs/a.txt")));
            }
        }

        [Fact]
        public void Job3_ChooseFolder_FillsFolderField()
        {
            ControlerMain.getInstance().getGui().showConfig();
            ConfigWindow().tb_Folder.Text = "";
            // The folder dialog is modal, so PerformClick below does not return until it closes;
            // this WinForms timer ticks on the UI thread inside the dialog's message loop and
            // answers it.
            System.Windows.Forms.Timer Timer = new System.Windows.Forms.Timer { Interval = 200 };
            Timer.Tick += (Sender, Args) =>
            {
                // Any open form other than the config window is taken to be the dialog; until it
                // appears the tick returns and the timer keeps running.
                Form Dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(Open => !(Open is frm_Config));
                if (Dialog == null) return;
                // Stopped first so the next tick cannot act on the dialog while it is closing.
                Timer.Stop();
                TreeView Tree = Dialog.Controls.OfType<TreeView>().Single();
                // Picks the first child of the first root node; the assertion below expects that
                // to be the user's Personal folder.
                Tree.SelectedNode = Tree.Nodes[0].Nodes[0];
                ((Button)Dialog.AcceptButton).PerformClick();
            };
            Timer.Start();

            ConfigButton("btn_Folder").PerformClick();

            // The chosen path must have been written into the folder field.
            Assert.Equal(Environment.GetFolderPath(Environment.SpecialFolder.Personal), ConfigWindow().tb_Folder.Text);
        }

        [Fact]
        public void Job4_StartWithSavedAccount_DownloadsFoldersAndNewerFiles()
        {
            using (SyncServer Server = new SyncServer())
            {
                // An empty nested folder must be created locally as well.
                Directory.CreateDirectory(Path.Combine(Server.Data, "leer/unter"));
                Put(Server.Data, "oben.txt", "oben");
                // The name contains URL-special characters, so the download must encode it
                // correctly.
                Put(Server.Data, Special + ".txt", "besonders");
                Put(Server.Data, "docs/neu.txt", "vom Server");
                Put(Server.Data, "docs/eigen.txt", "vom Server");
                // The server copy gets an old date, so the newer local eigen.txt must be kept.
                File.SetLastWriteTime(Path.Combine(Server.Data, "docs/eigen.txt"), new DateTime(2000, 1, 1));
                String Local = NewFolder();
                Put(Local, "docs/neu.txt", "alt");
                // The local neu.txt is 30 minutes older than the server copy written just now, so
                // the server version must win; UTC here and local time above check that both are
                // compared on the same clock.
                File.SetLastWriteTimeUtc(Path.Combine(Local, "docs/neu.txt"), DateTime.UtcNow.AddMinutes(-30));
                Put(Local, "docs/eigen.txt", "lokal");

                // All assertions below run right after start returns, so the initial sync happens
                // before start returns.
                StartWithAccount(Local);

                Assert.True(Directory.Exists(Path.Combine(Local, "leer/unter")));
                Assert.Equal("oben", File.ReadAllText(Path.Combine(Local, "oben.txt")));
                Assert.Equal("besonders", File.ReadAllText(Path.Combine(Local, Special + ".txt")));
                Assert.Equal("vom Server", File.ReadAllText(Path.Combine(Local, "docs/neu.txt")));
                Assert.Equal("lokal", File.ReadAllText(Path.Combine(Local, "docs/eigen.txt")));
            }

            // Ohne Server startet der Client trotzdem und beobachtet den Ordner
            String Offline = StartWithAccount(NewFolder());
            // The server appears only after the start, so the folder must already have been
            // watched while it was missing.
            using (SyncServer Server = new SyncServer())
            {
                Save(Path.Combine(Offline, "neu.txt"), "neu");
                Eventually(() => File.Exists(Path.Combine(Server.Data, "neu.txt")), "Aenderung nach dem Start ohne Server");
            }
        }

        [Fact]
        public void Job5_WatchAndUpload_SendsLocalChanges()
        {
            String Local;
            using (SyncServer Server = new SyncServer())
            {
                // All three names contain URL-special characters, so the upload and delete
                // requests must encode them.
                String Neu = "neu " + Special, Weg = "docs/weg " + Special + ".txt", Alt = "alt " + Special;
                // This file arrives locally through the initial sync and is then deleted there to
                // check that the deletion is sent.
                Put(Server.Data, Weg, "weg");
                Directory.CreateDirectory(Path.Combine(Server.Data, Alt));
                // Der Ordner ist mit einem Trenner am Ende eingetragen
                Local = StartWithAccount(NewFolder() + Path.DirectorySeparatorChar);
                // Each step below waits for its own result before the next change, so a failure
                // names the exact kind of change.
                String Remote = Server.Data;

                Directory.CreateDirectory(Path.Combine(Local, Neu));
                Eventually(() => Directory.Exists(Path.Combine(Remote, Neu)), "neuer Ordner");
                Save(Path.Combine(Local, Neu, "b.txt"), "eins");
                Eventually(() => File.Exists(Path.Combine(Remote, Neu, "b.txt")) && File.ReadAllText(Path.Combine(Remote, Neu, "b.txt")) == "eins", "neue Datei");
                Save(Path.Combine(Local, Neu, "b.txt"), "zwei");
                Eventually(() => File.ReadAllText(Path.Combine(Remote, Neu, "b.txt")) == "zwei", "geaenderte Datei");
                // With a backup name the save leaves an extra b.txt~ next to the file; only the
                // new content on the server is checked.
                Save(Path.Combine(Local, Neu, "b.txt"), "drei", Path.Combine(Local, Neu, "b.txt~"));
                Eventually(() => File.ReadAllText(Path.Combine(Remote, Neu, "b.txt")) == "drei", "geaenderte Datei mit Sicherungskopie");
                Save(Path.Combine(Local, "oben.txt"), "oben");
                Eventually(() => File.Exists(Path.Combine(Remote, "oben.txt")), "neue Datei direkt im Ordner");
                File.Delete(Path.Combine(Local, Weg));
                Eventually(() => !File.Exists(Path.Combine(Remote, Weg)), "geloeschte Datei");
                Directory.Delete(Path.Combine(Local, Alt));
                Eventually(() => !Directory.Exists(Path.Combine(Remote, Alt)), "geloeschter Ordner");

                // Viele Dateien auf einmal loesen parallele Ereignisse aus
                for (int I = 0; I < 20; I++) Put(Local, "viele" + I + ".txt", "" + I);
                // Twenty files written in a burst must all arrive, even though their change events
                // overlap.
                Eventually(() => Enumerable.Range(0, 20).All(I => File.Exists(Path.Combine(Remote, "viele" + I + ".txt"))), "viele Dateien");
            }

            // Ohne Server scheitert das Senden; es geht beim naechsten Vergleich mit
            Directory.CreateDirectory(Path.Combine(Local, "offline"));
            // The pauses keep the offline changes apart so each one causes its own failed send.
            Thread.Sleep(500);
            Save(Path.Combine(Local, "spaeter.txt"), "spaeter");
            Thread.Sleep(500);
            File.Delete(Path.Combine(Local, "viele0.txt"));
            Thread.Sleep(1000);
            // The new stub starts with an empty account folder, so the offline folder and file
            // must be resent in full.
            using (SyncServer Server = new SyncServer())
            {
                // Recreated on the server so that the earlier local deletion has something to
                // remove.
                Put(Server.Data, "viele0.txt", "0");
                // This new change sets off the next comparison, which must also carry the changes
                // that failed while the server was down.
                Save(Path.Combine(Local, "oben.txt"), "wieder");
                Eventually(() => Directory.Exists(Path.Combine(Server.Data, "offline")) && File.Exists(Path.Combine(Server.Data, "spaeter.txt")), "nachgereichter Ordner und Datei");
                Eventually(() => !File.Exists(Path.Combine(Server.Data, "viele0.txt")), "nachgereichtes Loeschen");
            }
        }

        [Fact]
        public void Job6_Refresh_FetchesNewServerFiles()
        {
            String Local;
            using (SyncServer Server = new SyncServer())
            {
                Local = StartWithAccount(NewFolder());
                Put(Server.Data, "spaeter.txt", "nachgereicht");

                // The assertion runs without waiting, so Refresh syncs before the click returns.
                TrayMenu("&Refresh").PerformClick();

                Assert.Equal("nachgereicht", File.ReadAllText(Path.Combine(Local, "spaeter.txt")));
            }

            // Ohne Server scheitert Refresh, der Ordner bleibt beobachtet
            TrayMenu("&Refresh").PerformClick();
            // A later local change still reaching the new server shows that the failed Refresh
            // left the watcher running.
            using (SyncServer Server = new SyncServer())
            {
                Save(Path.Combine(Local, "danach.txt"), "danach");
                Eventually(() => File.Exists(Path.Combine(Server.Data, "danach.txt")), "Aenderung nach dem Ausfall");
            }
        }

        [Fact]
        public void Job7_Config_ShowsSavedAccount()
        {
            using (new SyncServer())
            {
                String Local = StartWithAccount(NewFolder());
                // Fields are cleared first so the assertions prove that showConfig fills them from
                // the saved config.
                ConfigWindow().tb_Name.Text = "";
                ConfigWindow().tb_Folder.Text = "";

                ControlerMain.getInstance().getGui().showConfig();

                Assert.True(ConfigWindow().Visible);
                Assert.Equal(User, ConfigWindow().tb_Name.Text);
                Assert.Equal(Local, ConfigWindow().tb_Folder.Text);
            }
        }

        [Fact]
        public void Job8_Cancel_HidesConfigWindow()
        {
            ControlerMain.getInstance().getGui().showConfig();

            // The button is looked up under its name as it stands, btn_cancle.
            ConfigButton("btn_cancle").PerformClick();

            Assert.False(ConfigWindow().Visible);
        }

        [Fact]
        public void Job9_Beenden_ClosesTheProgram()
        {
            // Captured before Stop, because ConfigWindow() would throw once no config window is
            // open.
            frm_Config Window = ConfigWindow();

            ControlerMain.getInstance().Stop();

            // Stop must dispose the config window and leave no form open.
            Assert.True(Window.IsDisposed);
            Assert.Empty(Application.OpenForms);
        }
    }
}
