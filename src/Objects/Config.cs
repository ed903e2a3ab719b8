using System;
using System.Xml.Serialization;

namespace DalriBex.Objects
{
    /// <summary>
    /// Die Konfigurations
    /// </summary>
    [Serializable]
    class Config
    {
        #region Membet
        // Der Name
        [XmlElement("UserName", DataType = "string")]
        public String UserName;

        // Das Passwort
        [XmlElement("UserPass", DataType = "string")]
        public String UserPass;

        // Der Arbeitsroodner
        [XmlElement("Folder", DataType = "string")]
        public String Folder;
        #endregion

        #region Konstruktor
        /// <summary>
        /// Stellt den Defaultkonstruktor bereit
        /// </summary>
        public Config(String UserName, String UserPass, String Folder)
        {
            // The field names are part of the binary config.bin format; renaming UserName,
            // UserPass or Folder makes existing files fail to load.
            this.UserName = UserName;
            this.UserPass = UserPass;
            this.Folder = Folder;
        }

        /// <summary>
        /// Der Default konstruktor
        /// </summary>
        public Config()
        {
        }
        #endregion

        #region Eigenschaften

        /// <summary>
        /// Gibt den Namen des Benutzers aus
        /// </summary>
        public String userName
        {
            // These lowercase properties have no storage of their own and read and write the
            // public fields.
            get { return UserName; }
            set { UserName = value; }
        }

        /// <summary>
        /// Gibt das Passwort aus
        /// </summary>
        public String userPass
        {
            get { return UserPass; }
            set { UserPass = value; }
        }

        /// <summary>
        /// Gibt den Arbeitsordner aus
        /// </summary>
        public String folder
        {
            get { return Folder; }
            set { Folder = value; }
        }
        #endregion
    }
}
