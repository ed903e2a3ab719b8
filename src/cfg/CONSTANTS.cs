using System;

namespace DalriBex.cfg
{
    /// <summary>
    /// Konstanten
    /// </summary>
    class CONSTANTS
    {
        /// <summary>
        /// Der Domainname
        /// </summary>
        public const string DOMAIN_NAME = "sync.example";

        /// <summary>
        /// Der Domainpfad
        /// </summary>
        public const string DOMAIN_PAGE = "/";

        /// <summary>
        /// Der Protokolltyp
        /// </summary>
        public const string DOMAIN_PROTOKOLL = "http://";

        /// <summary>
        /// Anwendungsname
        /// </summary>
        public const string APPLICATION_NAME = "DalriBex Client";

        /// <summary>
        /// Konstante fuer die Version
        /// </summary>
        public const string VERSION = "1.0.0.0";

        /// <summary>
        /// Das Protokoll
        /// </summary>
        public const string LOG_FILE_PATH = "DalriBex.log";

        /// <summary>
        /// Das Error Protokoll
        /// </summary>
        public const string ERROR_LOG_FILE_PATH = "Error.log";
    }
}
