/*
 * Keeps a local working folder and a remote HTTP service in step. sync pulls the server's folder
 * index and then its file index, and downloads files that are missing or newer on the server;
 * startFilewatcher records the folder tree in Files and Folders and then watches it. Every watcher
 * event goes through requestCompare, which lets one thread at a time run compare. compare rescans,
 * diffs against the previous snapshot, and pushes deletions, new folders, new files and changed
 * files through the static network methods, whose bool results decide what stays in the snapshot
 * so that a failed call is retried next time. ControlerMain calls sync before startFilewatcher.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using DalriBex.Objects;
using DalriBex.Objects.constants;
using System.Net;
using System.Threading;

namespace DalriBex.Logic
{
    /// <summary>
    /// Die Kommunikation mit dem Server und der FileWatcher
    /// </summary>
    class ControlerData
    {
        #region Member
        /// <summary>
        /// Intern für den FileWatcher
        /// </summary>
        private FileSystemWatcher Watcher;

        // Ordner Collection
        private BBFileCollection Folders;

        // Dateien Collection
        private BBFileCollection Files;

        // Die Ereignisse, die auf einen Vergleich warten
        private int WaitingCompares = 0;
        #endregion

        #region Konstruktor
        /// <summary>
        /// Konstruktor
        /// Legt die Listen Objecte an
        /// </summary>
        public ControlerData()
        {
            // Both snapshot collections exist from construction; scan only appends to them, and
            // compare copies and clears them in place.
            this.Folders = new BBFileCollection();
            this.Files = new BBFileCollection();
        }
        #endregion

        #region Funktionen
        /// <summary>
        /// Startet den FileWatcher
        /// </summary>
        /// <param name="Folder">Der zu beobachtende Ordner</param>
        public void startFilewatcher(String Folder)
        {
            // Erstmal Scannen wie es ist
            scan(Folder);

            // Wenn man schon einen Watcher hat diser zuerst terminiert werden
            // Bevor er ersetzt wird
            if (Watcher != null)
            {
                // The old watcher is stopped and disposed before it is replaced, so its handlers
                // cannot start compares against the new snapshot.
                this.Watcher.EnableRaisingEvents = false;
                this.Watcher.Dispose();
            }

            // Erstellen des neuen Wachers
            this.Watcher = new System.IO.FileSystemWatcher();

            // Bennenen der Events
            this.Watcher.Changed += new System.IO.FileSystemEventHandler(OnChanged);
            // Every event kind, renames included, ends in the same full rescan, so the handlers
            // need no event details.
            this.Watcher.Created += new System.IO.FileSystemEventHandler(OnCreate);
            this.Watcher.Deleted += new System.IO.FileSystemEventHandler(OnDelete);
            this.Watcher.Renamed += new System.IO.RenamedEventHandler(OnRenamed);

            this.Watcher.Path = Folder;

            // Achtung Subordner einlesen
            this.Watcher.IncludeSubdirectories = true;

            // Name changes catch creates, deletes and renames; LastWrite catches content edits,
            // which compare sees as a changed timestamp.
            this.Watcher.NotifyFilter = NotifyFilters.FileName
                                        | NotifyFilters.DirectoryName
                                        | NotifyFilters.LastWrite;

            // Eventhadeln!
            Watcher.EnableRaisingEvents = true;
        }

        /// <summary>
        /// Scant den Ordner nach Objecten
        /// </summary>
        /// <param name="StartFolder">Der Ordner von dem aus gesucht wird</param>
        private void scan(String StartFolder)
        {
            // Walks the tree depth first and appends without clearing, so callers must clear Files
            // and Folders beforehand, as compare does.
            DirectoryInfo TheFolder = new DirectoryInfo(StartFolder);

            foreach (FileInfo File in TheFolder.GetFiles())
            {
                // Times are UTC file times and are only compared for equality, so any change of
                // the last write time counts as a change.
                Files.add(new BBFile(File.FullName, File.LastWriteTime.ToFileTimeUtc()));
            }

            foreach (DirectoryInfo Folder in TheFolder.GetDirectories())
            {
                // The entry is built before recursing but added after it, so subfolders land in
                // Folders ahead of their parent, e.g. C:\Sync\a\b before C:\Sync\a.
                BBFile SubFolder = new BBFile(Folder.FullName, Folder.LastWriteTime.ToFileTimeUtc());
                scan(Folder.FullName);
                Folders.add(SubFolder);
            }
        }

        /// <summary>
        /// Gibt eine Liste der veränderten, nicht gefundenen und neuen Objecte
        /// aus
        /// </summary>
        private void compare()
        {
            // The copies are needed because clear empties these same list objects before the
            // rescan.
            BBFileCollection OldFolders = Folders.copy();
            BBFileCollection OldFiles = Files.copy();

            this.Files.clear();
            this.Folders.clear();

            scan(ControlerMain.getInstance().getConfig().Folder);

            // Hier speichen wir uns die Ordner die nicht mehr existieren
            BBFileCollection NonExsistetFolder = OldFolders.getNoneExsistetFolders();
            // Und hier die Files
            BBFileCollection NonExsistetFiles = OldFiles.getNoneExsistetFiles();

            // Nchciht mehr Existent Ordner löschen
            foreach (BBFile Folder in NonExsistetFolder.getElemets())
            {
                // Existence is checked again because the folder may have reappeared since
                // getNoneExsistetFolders ran; a re-added entry is part of OldFolders next time and
                // is found missing again.
                if (!Directory.Exists(Folder.Path))
                {
                    // Schlaegt das Loeschen fehl, wird es beim naechsten Vergleich wiederholt
                    if (!ControlerData.deleteFolder(Folder.getRelativPath())) Folders.add(Folder);
                }
            }

            // Nicht mehr exitent Dateien löschen
            foreach (BBFile File in NonExsistetFiles.getElemets())
            {
                // For C:\Sync\docs\a.txt with working folder C:\Sync, the server gets folder
                // "/docs" and name "a.txt"; a file directly in the working folder gives an empty
                // folder.
                if (!System.IO.File.Exists(File.Path))
                {
                    // Schlaegt das Loeschen fehl, wird es beim naechsten Vergleich wiederholt
                    if (!ControlerData.deleteFile(File.getRelativFolder(), File.getFileName())) Files.add(File);
                }
            }

            // Neuen Ordner hinzufügen
            foreach (BBFile Folder in Folders.copy().getElemets())
            {
                // Loops over a copy because a failed addFolder removes the entry from the live
                // list; without it the next OldFolders lacks the path and the folder is new again.
                if (!OldFolders.isPathInCollection(Folder))
                {
                    // Schlaegt das Anlegen fehl, gilt der Ordner beim naechsten Vergleich wieder als neu
                    if (!ControlerData.addFolder(Folder.getRelativPath())) Folders.getElemets().RemoveAll(Known => Known.Path == Folder.Path);
                }
            }

            // Neue Datei hinzufügen
            foreach (BBFile File in Files.getElemets())
            {
                // A new file has no entry in OldFiles, so getChancedFiles below skips it and it is
                // uploaded only here; a LastChange of 0 makes the next compare see a timestamp
                // mismatch.
                if (!OldFiles.isPathInCollection(File))
                {
                    // Schlaegt das Senden fehl, gilt die Datei beim naechsten Vergleich als geaendert
                    if (!ControlerData.addFile(File.getRelativFolder(), File.Path)) File.LastChange = 0;
                }
            }

            // Geaenderte Dateien übertragen
            BBFileCollection ChangedFiles = Files.getChancedFiles(OldFiles);
            // Only paths present in both snapshots with different times are returned, e.g. a.txt
            // old 1000, new 2000. The entries are the live objects in Files, so setting LastChange
            // to 0 stays in the snapshot.
            foreach (BBFile File in ChangedFiles.getElemets())
            {
                if (!ControlerData.addFile(File.getRelativFolder(), File.Path)) File.LastChange = 0;
            }

        }

        /// <summary>
        /// Die Ereignisse des FileWatchers kommen parallel: es vergleicht immer nur ein Thread,
        /// und was waehrend seines Vergleichs geschah, vergleicht er danach noch einmal
        /// </summary>
        private void requestCompare()
        {
            // Trace: the first caller raises the counter 0→1 and runs compare; two events
            // meanwhile raise it to 3 and return at once. The decrement gives 2, so the loop
            // resets to 1 and runs once more; the final decrement to 0 ends it. Any number of
            // events during a run collapse into one further compare.
            if (Interlocked.Increment(ref WaitingCompares) > 1) return;
            do
            {
                Interlocked.Exchange(ref WaitingCompares, 1);
                // On an exception the counter returns to 0 so the next event can start a compare;
                // the exception still reaches the event handler.
                try { compare(); }
                catch { Interlocked.Exchange(ref WaitingCompares, 0); throw; }
            } while (Interlocked.Decrement(ref WaitingCompares) > 0);
        }

        /// <summary>
        /// Kopierter eine Liste
        /// </summary>
        /// <param name="List">Die Liste</param>
        /// <returns>Eine Lister der Objecte</returns>
        private List<BBFile> copyList(List<BBFile> List)
        {
            // Clones each entry so a later change to LastChange in one list does not show in the
            // other; an empty list gives an empty copy.
            List<BBFile> Acc = new List<BBFile>();
            foreach (BBFile Item in List)
            {
                Acc.Add(Item.clone());
            }
            return Acc;
        }

        /// <summary>
        /// Der Syncvorganngl
        /// </summary>
        /// <param name="Folder">Der zu synchronisierende Ordner</param>
        public void sync(String Folder)
        {
            // Only a WebException from either index download switches to Error and skips Idle.
            ControlerMain.getInstance().getGui().setTryIcon(TrayIconState.Working);
            // Ist der Server nicht erreichbar, zeigt das Tray Icon den Fehler
            try
            {
                // Folders come first so that files downloaded into subfolders have their
                // directory.
                syncFolder();
                syncFiles();
            }
            catch (WebException)
            {
                ControlerMain.getInstance().getGui().setTryIcon(TrayIconState.Error);
                return;
            }
            ControlerMain.getInstance().getGui().setTryIcon(TrayIconState.Idle);
        }

        /// <summary>
        /// Synchronisiert die Ordner
        /// </summary>
        public void syncFolder()
        {
            String SyncUrl = cfg.CONSTANTS.DOMAIN_PROTOKOLL + cfg.CONSTANTS.DOMAIN_NAME + cfg.CONSTANTS.DOMAIN_PAGE +
                "index.php?Section=GetFolderIndex&" +
                "UserName=" + ControlerMain.getInstance().getConfig().UserName +
                "&UserPass=" + ControlerMain.getInstance().getConfig().UserPass
                ;
            WebClient WebClient = new WebClient();
            WebClient.Encoding = System.Text.Encoding.UTF8;
            String Data = WebClient.DownloadString(SyncUrl);
            // Entries are separated by "<>" and empty ones are dropped, e.g. "a<>a/b<>" gives "a"
            // and "a/b".
            String[] Lines = Data.Split(new String[] { "<>" }, StringSplitOptions.RemoveEmptyEntries);
            Config cnf = ControlerMain.getInstance().getConfig();
            foreach (String Line in Lines)
            {
                // Entries that resolve outside the working folder are skipped.
                if (!isInsideFolder(cnf.folder, Line)) continue;
                if (!Directory.Exists(cnf.folder + "/" + Line))
                {
                    try
                    {
                        // Creation errors are swallowed so one bad entry does not stop the rest;
                        // CreateDirectory also creates missing parents.
                        Directory.CreateDirectory(cnf.folder + "/" + Line);
                    }
                    catch (Exception) { }
                }
            }
        }


        /// <summary>
        /// Synchronisiert die Dateien
        /// </summary>
        public void syncFiles()
        {
            if (ControlerMain.getInstance().getConfig() == null) return;
                String SyncUrl = cfg.CONSTANTS.DOMAIN_PROTOKOLL + cfg.CONSTANTS.DOMAIN_NAME + cfg.CONSTANTS.DOMAIN_PAGE +
                "index.php?Section=GetFileIndex&" +
                "UserName=" + ControlerMain.getInstance().getConfig().userName +
                "&UserPass=" + ControlerMain.getInstance().getConfig().UserPass
                ;
            WebClient WebClient = new WebClient();
            WebClient.Encoding = System.Text.Encoding.UTF8;
            String Data = WebClient.DownloadString(SyncUrl);
            // Each entry reads "path:time", e.g. "docs/a.txt:1300000000", with the time compared
            // as seconds since 1970.
            String[] Lines = Data.Split(new String[] { "<>" }, StringSplitOptions.RemoveEmptyEntries);
            Config cnf = ControlerMain.getInstance().getConfig();
            // Erst wenn der Index da ist, pausiert der Watcher fuer die eigenen Downloads
            if (Watcher != null)
            {
                // At startup sync runs before startFilewatcher, so there is no watcher yet and
                // this pause and the later re-enable are skipped.
                Watcher.EnableRaisingEvents = false;
            }
            foreach (String Line in Lines)
            {
                String[] pieces = Line.Split(':');
                String Time = pieces[1];
                String Path = pieces[0];
                if (!isInsideFolder(cnf.folder, Path)) continue;
                if (!File.Exists(cnf.folder + "/" + Path))
                {
                    String DownloadUrl = cfg.CONSTANTS.DOMAIN_PROTOKOLL + cfg.CONSTANTS.DOMAIN_NAME + cfg.CONSTANTS.DOMAIN_PAGE + "index.php?Section=Data&Action=GetFile&AD=" + Uri.EscapeDataString(Path) + "&UserName=" + cnf.UserName + "&UserPass=" + cnf.UserPass;
                    try
                    {
                        // Download failures are swallowed so the remaining entries are still
                        // processed.
                        WebClient.DownloadFile(DownloadUrl, cnf.folder + "/" + Path);
                    }
                    catch (Exception) { }
                }
                else
                {
                    DateTime Stamp = File.GetLastWriteTimeUtc(cnf.folder + "/" + Path);
                    // If the server time does not parse, webTime stays 0 and a local file dated
                    // after 1970 is never replaced.
                    int fileTime = conv_Date2Timestam(Stamp);
                    int webTime = 0;
                    int.TryParse(Time, out webTime);
                    // Only a strictly newer server copy is downloaded; equal times or a newer
                    // local file leave it alone.
                    if (fileTime < webTime)
                    {
                        String DownloadUrl = cfg.CONSTANTS.DOMAIN_PROTOKOLL + cfg.CONSTANTS.DOMAIN_NAME + cfg.CONSTANTS.DOMAIN_PAGE + "index.php?Section=Data&Action=GetFile&AD=" + Uri.EscapeDataString(Path) + "&UserName=" + cnf.UserName + "&UserPass=" + cnf.UserPass;
                        try
                        {
                            WebClient.DownloadFile(DownloadUrl, cnf.folder + "/" + Path);
                        }
                        catch (Exception) { }
                    }
                }
            }
            if (Watcher != null)
            {
                Watcher.EnableRaisingEvents = true;
            }
        }


        // Prueft ob der relative Pfad innerhalb des Arbeitsordners liegt
        private static bool isInsideFolder(String BaseFolder, String RelativePath)
        {
            try
            {
                // The trailing "/" makes the base end in a separator, so C:\Sync does not match
                // C:\SyncOld. GetFullPath resolves "..", e.g. base C:\Sync with "../x" gives C:\x,
                // which fails the prefix test.
                String Base = System.IO.Path.GetFullPath(BaseFolder + "/");
                String Target = System.IO.Path.GetFullPath(BaseFolder + "/" + RelativePath);
                return Target.StartsWith(Base, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                // Paths that GetFullPath rejects, such as ones with invalid characters, count as
                // outside.
                return false;
            }
        }

        // Wandelt ein DateTime Object in Sekunden seit 1970 (Unixzeit) um
        private int conv_Date2Timestam(DateTime Time)
        {
            // Subtracting raw ticks gives, e.g., 86400 for 1970-01-02 00:00; Convert.ToInt32
            // rounds fractional seconds to the nearest whole number.
            DateTime unixStart = new DateTime(1970, 1, 1);
            TimeSpan timeSpan = new TimeSpan(Time.Ticks - unixStart.Ticks);
            return Convert.ToInt32(timeSpan.TotalSeconds);
        }

        /// <summary>
        /// Wird von einem FileWatcher auegloest.
        /// </summary>
        private static void OnRenamed(object source, RenamedEventArgs e) {
            // The handlers are static and reach the instance through the singleton. They run on
            // watcher threads, and overlapping calls are serialised by requestCompare.
            Console.WriteLine("File: " + e.FullPath + " " + e.ChangeType);
            ControlerMain.getInstance().getControlerData().requestCompare();
        }

        /// <summary>
        /// Wird von einem FileWatcher ausgeloest.
        /// </summary>
        private static void OnDelete(object source, FileSystemEventArgs e) {
            Console.WriteLine("File: " + e.FullPath + " " + e.ChangeType);
            ControlerMain.getInstance().getControlerData().requestCompare();
        }

        /// <summary>
        /// Wird von einem FileWatcher ausgeloest.
        /// </summary>
        private static void OnCreate(object source, FileSystemEventArgs e)
        {
            ControlerMain.getInstance().getControlerData().requestCompare();
        }

        /// <summary>
        /// Wird von einem FileWatcher ausgeloest.
        /// </summary>
        private static void OnChanged(object source, FileSystemEventArgs e)
        {
            ControlerMain.getInstance().getControlerData().requestCompare();
        }
        #endregion

        #region Netzwerkkommuniskationsmodul
        /// <summary>
        /// Fügt einen neuen Ordner dem Cloud Konto zu
        /// </summary>
        public static bool addFolder(String newDir)
        {
            // Each network method sets Working, then returns false with Error on any exception, or
            // true with Idle on success. Backslashes become "/" and the path is escaped, e.g. "/a
            // b\c" is sent as %2Fa%20b%2Fc.
            ControlerMain.getInstance().getGui().setTryIcon(TrayIconState.Working);
            newDir = newDir.Replace("\\", "/");
            Config Config = ControlerMain.getInstance().getConfig();
            String Url = cfg.CONSTANTS.DOMAIN_PROTOKOLL + cfg.CONSTANTS.DOMAIN_NAME + cfg.CONSTANTS.DOMAIN_PAGE +
                "index.php?Section=Data&Action=AddFolder&" +
                "AD=" + Uri.EscapeDataString(newDir) +
                "&UserName=" + Config.UserName +
                "&UserPass=" + Config.UserPass
                ;
            WebClient WebClient = new WebClient();
            WebClient.Encoding = System.Text.Encoding.UTF8;
            try
            {
                WebClient.DownloadString(Url);
            }
            catch (Exception)
            {
                ControlerMain.getInstance().getGui().setTryIcon(TrayIconState.Error);
                return false;
            }
            ControlerMain.getInstance().getGui().setTryIcon(TrayIconState.Idle);
            return true;
        }

        /// <summary>
        /// Löscht einen Ordner im Cloud Konto
        /// </summary>
        public static bool deleteFolder(String oldDir)
        {
            ControlerMain.getInstance().getGui().setTryIcon(TrayIconState.Working);
            Config Config = ControlerMain.getInstance().getConfig();
            oldDir = oldDir.Replace("\\", "/");
            String Url = cfg.CONSTANTS.DOMAIN_PROTOKOLL + cfg.CONSTANTS.DOMAIN_NAME + cfg.CONSTANTS.DOMAIN_PAGE +
                "index.php?Section=Data&Action=DeleteFolder&" +
                "AD=" + Uri.EscapeDataString(oldDir) +
                "&UserName=" + Config.UserName +
                "&UserPass=" + Config.UserPass
                ;
            WebClient WebClient = new WebClient();
            WebClient.Encoding = System.Text.Encoding.UTF8;
            try
            {
                WebClient.DownloadString(Url);
            }
            catch (Exception)
            {
                ControlerMain.getInstance().getGui().setTryIcon(TrayIconState.Error);
                return false;
            }
            ControlerMain.getInstance().getGui().setTryIcon(TrayIconState.Idle);
            return true;
        }

        /// <summary>
        /// Löscht eine Datei im Cloud Konto
        /// </summary>
        public static bool deleteFile(String FileFolder, String FileName)
        {
            ControlerMain.getInstance().getGui().setTryIcon(TrayIconState.Working);
            Config Config = ControlerMain.getInstance().getConfig();
            // Name and folder go as separate escaped parameters; the folder already uses "/"
            // because getRelativFolder converts it.
            String Url = cfg.CONSTANTS.DOMAIN_PROTOKOLL + cfg.CONSTANTS.DOMAIN_NAME + cfg.CONSTANTS.DOMAIN_PAGE +
                "index.php?Section=Data&Action=DeleteFile&" +
                "FilePath=" + Uri.EscapeDataString(FileName) +
                "&AD=" + Uri.EscapeDataString(FileFolder) +
                "&UserName=" + Config.UserName +
                "&UserPass=" + Config.UserPass
                ;
            WebClient WebClient = new WebClient();
            WebClient.Encoding = System.Text.Encoding.UTF8;
            try
            {
                WebClient.DownloadString(Url);
            }
            catch (Exception)
            {
                ControlerMain.getInstance().getGui().setTryIcon(TrayIconState.Error);
                return false;
            }
            ControlerMain.getInstance().getGui().setTryIcon(TrayIconState.Idle);
            return true;
        }

        /// <summary>
        /// Fügt eine Datei den Cloud Konto zu
        /// </summary>
        public static bool addFile(String FilePath, String AbsolutePath)
        {
            ControlerMain.getInstance().getGui().setTryIcon(TrayIconState.Working);
            Config Config = ControlerMain.getInstance().getConfig();
            FilePath = FilePath.Replace("\\", "/");
            String Url = cfg.CONSTANTS.DOMAIN_PROTOKOLL + cfg.CONSTANTS.DOMAIN_NAME + cfg.CONSTANTS.DOMAIN_PAGE +
                "index.php?Section=Data&Action=AddFile&" +
                "AD=" + Uri.EscapeDataString(FilePath) +
                "&UserName=" + Config.UserName +
                "&UserPass=" + Config.UserPass
                ;
            WebClient WebClient = new WebClient();
            try
            {
                // UploadFile with POST sends the file's contents as multipart form data, read from
                // AbsolutePath at upload time.
                WebClient.UploadFile(Url, "POST", AbsolutePath);
            }
            catch (Exception)
            {
                ControlerMain.getInstance().getGui().setTryIcon(TrayIconState.Error);
                return false;
            }
            ControlerMain.getInstance().getGui().setTryIcon(TrayIconState.Idle);
            return true;
        }

        // Validiert den User
        public bool checkUser(String Name, String Pass)
        {
            // Only a body of exactly "false" means rejection; any other body counts as valid, and
            // a failed request throws to the caller.
            String Check = cfg.CONSTANTS.DOMAIN_PROTOKOLL + cfg.CONSTANTS.DOMAIN_NAME + cfg.CONSTANTS.DOMAIN_PAGE + "index.php?Section=CheckUser&" + "UserName=" + Name + "&UserPass=" + Pass;
            WebClient WebClient = new WebClient();
            String Result = WebClient.DownloadString(Check);
            if (Result == "false") return false;
            return true;            
        }
        #endregion
    } // Class Def
}
