/*
 * Configuration window for user name, password and working folder. The folder button fills the
 * folder box from a folder picker starting at C:\, OK hands checking to the GUI controller, and
 * Cancel only hides the window so the same instance can be shown again. The text boxes and error
 * label are public fields.
 */
using System;
using System.Windows.Forms;
using DalriBex.Logic;

namespace DalriBex.View
{
    /// <summary>
    /// Das Konfigurationsfenster
    /// </summary>
    public partial class frm_Config : Form
    {
        /// <summary>
        /// Konstruktor
        /// </summary>
        public frm_Config()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Oeffnet die Ordnerauswahl
        /// </summary>
        private void btn_Folder_Click(object sender, EventArgs e)
        {
            FolderBrowserDialog Dialog = new FolderBrowserDialog();
            Dialog.Description = "Den zuüberwachenden Ordner angeben";
            Dialog.SelectedPath = "C:\\";
            DialogResult Result = Dialog.ShowDialog(this);
            if (Result == DialogResult.OK)
            {
                tb_Folder.Text = Dialog.SelectedPath;
            }
        }

        /// <summary>
        /// Prueft die eingegebene Konfiguration
        /// </summary>
        private void btn_OK_Click(object sender, EventArgs e)
        {
            ControlerMain.getInstance().getGui().checkConfig();
        }

        /// <summary>
        /// Blendet das Fenster aus
        /// </summary>
        private void btn_cancle_Click(object sender, EventArgs e)
        {
            this.Hide();
        }
    }
}
