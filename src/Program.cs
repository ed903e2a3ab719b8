/*
 * Enables visual styles, creates the singleton controller, starts syncing and watching, then runs
 * a message loop with no main form until Application.Exit ends it.
 */
using System;
using System.Windows.Forms;
using DalriBex.Logic;

namespace DalriBex
{
    /// <summary>
    /// Entrypoint
    /// </summary>
    static class Program
    {
        #region Methoden
        /// <summary>
        /// Hauptmethode
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            ControlerMain.getInstance();

            // Starten des Systems
            ControlerMain.getInstance().start();
            Application.Run();
            
        }
        #endregion
    }
}
