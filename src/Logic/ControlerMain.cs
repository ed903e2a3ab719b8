using System;
using DalriBex.Objects;
using DalriBex.Logic;
using DalriBex.Objects.constants;
using System.Windows.Forms;
using System.Threading;
using Microsoft.Win32;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using System.Reflection;

namespace DalriBex.Logic
{
    /// <summary>
    /// Der haupt Controller
    /// </summary>
    class ControlerMain
    {
        #region Member

        // Der Gui Controller
        private ControlerGUI ControlerGUI;

        // Die Singleton Instance der ControlClasse
        private static ControlerMain Instance = null;

        // Der Data Controller
        private ControlerData ControlerData;

        // Die Aktuelle Konfiguration
        private Config Config = null;

        // Für die Schleife
        bool Run = true;
        #endregion

        #region Konstruktor
        /// <summary>
        /// Kostruktor
        /// Bereitet die Subcontroller vor
        /// </summary>
        private ControlerMain()
        {
            // This runs inside getInstance before Instance is set, so nothing called here may use
            // getInstance, or a second controller would be built.
            ControlerGUI = new ControlerGUI();
            ControlerData = new ControlerData();
            checkAutoStart();
        }
        #endregion

        #region Funktionen
        public void checkAutoStart()
        {
            // CreateSubKey opens the key or creates it; every start rewrites the Run entry with
            // the current executable path.
            RegistryKey key = Registry.CurrentUser.CreateSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Run\\");
            key.SetValue("DalriBex", System.Windows.Forms.Application.ExecutablePath);
            key.Close();
        }
        /// <summary>
        /// Startet das System.
        /// Wird in der Entry Point abgerufen
        /// </summary>
        public void start()
        {
            readConfig();
            // Without a readable configuration, only the config window is shown; neither sync nor
            // watcher starts.
            if (!readConfig())
            {
                ControlerGUI.showConfig();
                ControlerGUI.setTryIcon(TrayIconState.Error);
                return;
            }
            // Sync runs before the watcher, so downloaded files are part of its first scan and not
            // uploaded again as new.
            ControlerData.sync(Config.folder);
            ControlerData.startFilewatcher(Config.folder);
        }

        /// <summary>
        /// Gibt die Aktuelle Konfigureation aus
        /// </summary>
        public Config getConfig()
        {
            return this.Config;
        }

        /// <summary>
        /// Gibt den GUI Controller aus
        /// </summary>
        public ControlerGUI getGui()
        {
            return this.ControlerGUI;
        }

        /// <summary>
        /// Gibt den Datencontroller aus
        /// </summary>
        public ControlerData getControlerData()
        {
            return this.ControlerData;
        }

        /// <summary>
        /// Läd die Konfiguration
        /// </summary>
        public bool readConfig()
        {
            #region Binary Serialize
            try
            {
                // config.bin is resolved against the current working directory, not the
                // executable's folder.
                using (Stream stream = File.Open("config.bin", FileMode.Open))
                {
                    BinaryFormatter bin = new BinaryFormatter();
                    // The binder limits deserialization to the Config type.
                    bin.Binder = new ConfigBinder();
                    Config = (Config)bin.Deserialize(stream);
                }
            }
            catch
            {
                // A missing, damaged or foreign file sets Config to null and returns false.
                Config = null;
                return false;
            }
            #endregion
            return true;
        }

        /// <summary>
        /// Schreibt die Konfuguration
        /// </summary>
        /// <param name="Config">Die Configuration</param>
        /// <returns>false, wenn die Datei nicht geschrieben werden konnte</returns>
        public bool wirteConfig(Config Config)
        {
            #region Binary Serialize
            try
            {
                // FileMode.Create truncates an existing file before writing.
                using (Stream stream = File.Open("config.bin", FileMode.Create))
                {
                    BinaryFormatter bin = new BinaryFormatter();
                    bin.Serialize(stream, Config);
                }
            }
            catch{ return false; }
            #endregion

            return true;
        }

        /// <summary>
        /// Gibt die Singleton Instance aus
        /// </summary>
        /// <returns></returns>
        public static ControlerMain getInstance()
        {
            // The first call is made in Main on the UI thread, before any watcher thread exists.
            if (Instance == null) Instance = new ControlerMain();
            return Instance;
        }

        /// <summary>
        /// Intern für die Main Schleife
        /// </summary>
        public void run()
        {
            while (Run)
            {
                // The loop checks Run every 601 ms; Stop ends it.
                Thread.Sleep(601);
            }
        }

        /// <summary>
        /// Beendet das Programm.
        /// Für "beenden" in Menüs und Alt+F4 Abfanging
        /// </summary>
        public void Stop()
        {
            // The tray icon is removed before exiting so it does not remain in the notification
            // area.
            ControlerGUI.removeTrayIcon();
            Run = false;
            Application.Exit();
        }
        #endregion

        #region Hilfsklassen
        /// <summary>
        /// Laesst beim Einlesen der Konfiguration nur den Konfigurationstyp zu
        /// </summary>
        private sealed class ConfigBinder : SerializationBinder
        {
            /// <summary>
            /// Only the full type name is compared and the assembly name is ignored. Any other type
            /// throws, so readConfig returns false.
            /// </summary>
            public override Type BindToType(String assemblyName, String typeName)
            {
                if (typeName == typeof(Config).FullName) return typeof(Config);
                throw new SerializationException("Unerwarteter Typ: " + typeName);
            }
        }
        #endregion
    }
}
