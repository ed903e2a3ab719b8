using System;
using System.Collections.Generic;
using System.IO;

namespace DalriBex.Objects
{
    /// <summary>
    /// Dieses Objekt das zum Benutzen u.S.W der BBFile Liste
    /// </summary>
    class BBFileCollection
    {
        /// <summary>
        /// The list may hold duplicate paths, since add checks nothing.
        /// </summary>
        private List<BBFile> Elements;

        /// <summary>
        /// Defaultkontruktor, initialisiert die Liste
        /// </summary>
        public BBFileCollection()
        {
            this.Elements = new List<BBFile>();
        }
        /// <summary>
        /// Fügt der Verwaltung ein Element hinzu
        /// </summary>
        /// <param name="BBFile">Das Element</param>
        public void add(BBFile BBFile)
        {
            this.Elements.Add(BBFile);
        }

        /// <summary>
        /// Gibt eine Lister zurück, die die geänderten Elemente im vergleich
        /// zum übergebenen zurück.
        /// Dabei wird nur der Zeitstempel geprüft
        /// </summary>
        public BBFileCollection getChancedFiles(BBFileCollection BBFileCollection)
        {
            BBFileCollection acc = new BBFileCollection();
            for (int I = 0; I < this.Elements.Count; I++)
            {
                // Kam eine Datei dazu oder fiel eine weg, stimmen die Indizes nicht mehr: verglichen wird ueber den Pfad
                BBFile localFile = this.Elements[I];
                // Only paths present in both collections are compared; files new in this
                // collection are not listed.
                BBFile File = BBFileCollection.getElemets().Find(Old => Old.Path == localFile.Path);
                if (File != null && File.LastChange != localFile.LastChange)
                {
                    // The element of this collection itself is added, not a clone, so callers
                    // change it in place.
                    acc.add(localFile);
                }
            }
            return acc;
        }

        /// <summary>
        /// Prüft ob der Pfad in der Collection enthalten ist
        /// </summary>
        /// <param name="BBFile">Das Item</param>
        /// <returns>Boolean</returns>
        public bool isPathInCollection(BBFile BBFile)
        {
            // The path comparison is exact and case-sensitive, unlike isInsideFolder.
            foreach (BBFile File in this.Elements)
            {
                if (File.Path == BBFile.Path) return true;
            }
            return false;
        }

        /// <summary>
        /// Erstellt eine kopie der Objecte in der Collection
        /// Da Objecte immer by Referece übergeben werden, braucht man dazu eine Kopie
        /// </summary>
        /// <returns>BBFile</returns>
        public BBFileCollection copy()
        {
            BBFileCollection acc = new BBFileCollection();
            foreach (BBFile BBFile in this.Elements)
            {
                // Each element is cloned, so later changes to LastChange do not reach the source.
                acc.add(BBFile.clone());
            }
            return acc;
        }

        /// <summary>
        /// Löscht alle elemente in der Liste
        /// </summary>
        public void clear()
        {
            this.Elements.Clear();
        }

        /// <summary>
        /// Gibt eine Collection zurück in der die nicht mehr existierenden Files liegen
        /// </summary>
        public BBFileCollection getNoneExsistetFiles()
        {
            BBFileCollection acc = new BBFileCollection();
            foreach (BBFile File in this.Elements)
            {
                // File.Exists is also false for a directory, so this suits only file collections.
                if (!System.IO.File.Exists(File.Path))
                {
                    acc.add(File);
                }
            }
            return acc;
        }

        /// <summary>
        /// Gibt eine Collection zurück in der die nicht mehr existierenden Ordner liegen
        /// </summary>
        public BBFileCollection getNoneExsistetFolders()
        {
            BBFileCollection acc = new BBFileCollection();
            foreach (BBFile File in this.Elements)
            {
                // Directory.Exists is false for a file path, so this suits only folder
                // collections.
                if (!System.IO.Directory.Exists(File.Path))
                {
                    acc.add(File);
                }
            }
            return acc;
        }

        /// <summary>
        /// Gibt die Menge der Elemente in der Liste aus
        /// </summary>
        public int getCount()
        {
            return this.Elements.Count;
        }

        /// <summary>
        /// Gibt das angegebene Index element aus der Liste zurück
        /// </summary>
        public BBFile getByIndex(int Index)
        {
            return this.Elements[Index];
        }

        /// <summary>
        /// Gibt die Liste der BBFiles zurück
        /// </summary>
        public List<BBFile> getElemets()
        {
            // The live list is returned; callers that change it, such as RemoveAll in compare,
            // change this collection.
            return Elements;
        }
    }
}
