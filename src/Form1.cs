using System.Windows.Forms;

namespace DalriBex
{
    /// <summary>
    /// Leeres Standardfenster
    /// </summary>
    public partial class Form1 : Form
    {
        /// <summary>
        /// Konstruktor
        /// </summary>
        public Form1()
        {
            // Creates the designer components; the form has no other setup.
            InitializeComponent();
        }
    }
}
