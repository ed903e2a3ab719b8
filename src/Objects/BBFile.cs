using System;
using DalriBex.Logic;
using System.IO;

namespace DalriBex.Objects
{
    /// <summary>
    /// BBFile Objekt
    /// </summary>
    class BBFile
    {
        #region Member
        /// <summary>
        /// Der Pfad zur Datei
        /// </summary>
        public String Path;

        /// <summary>
        /// Der Zeitstempel des letztenen aenderns
        /// </summary>
        public long LastChange;
        #endregion

        #region Konstruktor
        /// <summary>
        /// Default Konstruktor
        /// </summary>
        public BBFile(String Path, long LastChange)
        {
            this.Path = Path;
            this.LastChange = LastChange;
        }
        #endregion

        #region Fuktionen
        /// <summary>
        /// Erstellt einen neuen Clon
        /// </summary>
        /// <returns>DalriBex.Ojects.BBFile</returns>
        public BBFile clone()
        {
            return new BBFile(this.Path, this.LastChange);
        }

        /// <summary>
        /// Gibt den relativen Pfad der Datei zurueck
        /// </summary>
        public String getRelativPath()
        {
            // Precondition: Path starts with the configured folder. Example: Folder "C:\Sync\" and
            // Path "C:\Sync\a\b.txt" give "/a/b.txt".
            Config Config = ControlerMain.getInstance().getConfig();
            // Ein Trenner am Ende des Ordners gehoert zum relativen Pfad
            return this.Path.Substring(Config.Folder.TrimEnd('\\', '/').Length).Replace("\\", "/");
        }

        public String getRelativFolder()
        {
            String acc = this.getRelativPath();
            // Example: "/a/b.txt" gives "/a", and a file at the top level gives "". A path without
            // '/' throws ArgumentOutOfRangeException.
            return acc.Substring(0, acc.LastIndexOf("/")).Replace("\\", "/");
        }

        public String getFileName()
        {
            // Splits at the platform separator, which is '\' on Windows; a path without one is
            // returned whole.
            return this.Path.Substring(Path.LastIndexOf(System.IO.Path.DirectorySeparatorChar)+1).Replace("\\", "/");
        }
        #endregion
    }
}
