/*
 * Puts the app in the system tray and runs the configuration form behind it. The constructor
 * builds the tray icon with its Refresh, Config and Exit menu, then creates the form. Forcing the
 * form's handle into existence lets setTryIcon hand calls from other threads to the GUI thread.
 * checkConfig validates the form input locally, checks the account on the server, stores the
 * config and only then starts the main controller. Event handlers are static and reach this
 * instance through ControlerMain.
 */
using System;
using System.Drawing;
using System.Net;
using System.Windows.Forms;
using DalriBex.Objects;
using DalriBex.View;
using DalriBex.Objects.constants;

namespace DalriBex.Logic {
    class ControlerGUI {

        /// <summary>
        /// Static, so one tray icon is held for the class; setTryIcon swaps its image and
        /// removeTrayIcon disposes it.
        /// </summary>
        private static NotifyIcon notico;
        private frm_Config frm_Config;

        public ControlerGUI() {
            addTryIcon();
            frm_Config = new frm_Config();
            // Mit dem Handle des Fensters kann setTryIcon an den GUI Thread weiterreichen
            IntPtr Handle = frm_Config.Handle;
        }

        private void addTryIcon() {

            ContextMenu notiMenu = new ContextMenu();
            int counter = 0;

            MenuItem refreshItem = new MenuItem();
            // Indexes follow add order, so Refresh, Config and Exit become 0, 1 and 2.
            refreshItem.Index = counter++;
            refreshItem.Text = "&Refresh";
            refreshItem.Click += new EventHandler(RefreshClick);
            notiMenu.MenuItems.Add(refreshItem);

            MenuItem configItem = new MenuItem();
            configItem.Index = counter++;
            configItem.Text = "&Config";
            configItem.Click += new EventHandler(ConfigClick);
            notiMenu.MenuItems.Add(configItem);

            MenuItem exitItem = new MenuItem();
            exitItem.Index = counter++;
            exitItem.Text = "&Beenden";
            exitItem.Click += new EventHandler(ExitClick);
            notiMenu.MenuItems.Add(exitItem);

            notico = new NotifyIcon();
            // The relative file name is resolved against the current working directory, as are the
            // icon files in setTryIcon.
            notico.Icon = new Icon("dalribex.ico");
            notico.Text = "DalriBex";
            notico.Visible = true;
            notico.ContextMenu = notiMenu;
            notico.DoubleClick += new EventHandler(NotifyIconDoubleClick);
        }

        public void showConfig() {
            frm_Config.Show();
            Config Config = ControlerMain.getInstance().getConfig();
            // Without a stored config the text boxes keep whatever they already hold.
            if (Config != null) {
                frm_Config.tb_Folder.Text = Config.Folder;
                frm_Config.tb_Name.Text = Config.UserName;
                
            }
            frm_Config.tb_Name.Focus();
        }

        public void hideConfig() {
            frm_Config.Hide();
        }

        public void setTryIcon(TrayIconState TrayIconState) {
            // Der FileWatcher ruft aus anderen Threads, das Tray Icon darf nur der GUI Thread aendern
            if (frm_Config.InvokeRequired) {
                // BeginInvoke returns at once; the queued call re-enters this method on the GUI
                // thread, where InvokeRequired is false.
                frm_Config.BeginInvoke(new Action<TrayIconState>(setTryIcon), TrayIconState);
                return;
            }
            Icon icon = null;
            switch(TrayIconState){
                case TrayIconState.Working:
                    icon = new Icon("work.ico");
                    break;
                case TrayIconState.Idle:
                    icon = new Icon("dalribex.ico");
                    break;
                case TrayIconState.Error:
                    icon = new Icon("fail.ico");
                    break;
            }
            // The previous icon is disposed only after the new one is assigned, so each state
            // change frees the old image.
            Icon oldIcon = notico.Icon;
            notico.Icon = icon;
            oldIcon.Dispose();
        }

        public void removeTrayIcon() {
            notico.Dispose();
        }


        public void checkConfig() {
            String szuserName = frm_Config.tb_Name.Text;
            String szPass = frm_Config.tb_Pass.Text;
            String szPath = frm_Config.tb_Folder.Text;

            // Checks run in order and stop at the first failure, so a 4-character name like "anna"
            // shows only the name error.
            if (szuserName.Length < 5) {
                frm_Config.l_Error.Text = "Bitte geben Sie einen Gültigen Benutzername an.";
                return;
            }
            if (szPass.Length < 3) {
                frm_Config.l_Error.Text = "Bitte geben Sie einen Gültiges Passwort an.";
                return;
            }
            if (!System.IO.Directory.Exists(szPath)) {
                frm_Config.l_Error.Text = "Bitte geben Sie einen Gültigen Ordner an.";
                return;
            }

            bool UserValid;
            try {
                // The password goes to the server only as its MD5 hash, and any WebException is
                // reported as an unreachable server.
                UserValid = ControlerMain.getInstance().getControlerData().checkUser(szuserName,Crypt.GetMD5Hash(szPass));
            } catch (WebException) {
                frm_Config.l_Error.Text = "Der Server ist nicht erreichbar.";
                return;
            }
            if (!UserValid) {
                frm_Config.l_Error.Text = "Die Account daten Stimmen nicht";
                return;
            }
            
            // The config stores the hash rather than the plain password, and the controller starts
            // only after saving succeeds.
            Config Config = new Config(szuserName,Crypt.GetMD5Hash(szPass), szPath);
            if (!ControlerMain.getInstance().wirteConfig(Config)) {
                frm_Config.l_Error.Text = "Die Konfiguration konnte nicht gespeichert werden.";
                return;
            }
            ControlerMain.getInstance().start();
            frm_Config.Hide();
        }


        //-------------------------------------------------
        // EventHändler

        private static void ExitClick(Object sender, EventArgs e) {
            ControlerMain.getInstance().Stop();
        }

        private static void RefreshClick(Object sender, EventArgs e) {
            try {
                // The sync runs on the GUI thread, and a network failure turns the tray icon into
                // the error icon.
                ControlerMain.getInstance().getControlerData().syncFiles();
            } catch (WebException) {
                ControlerMain.getInstance().getGui().setTryIcon(TrayIconState.Error);
            }
        }

        private static void ConfigClick(Object sender, EventArgs e) {
            ControlerMain.getInstance().getGui().showConfig();
        }

        private static void NotifyIconDoubleClick(Object sender, EventArgs e) {
        }



    }
}
