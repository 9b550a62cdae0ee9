using System.Windows.Forms;

namespace UpdaterV4
{
    /// <summary>
    /// The updater's main window.
    /// </summary>
    public partial class frmUpdaterv3 : Form
    {
        public frmUpdaterv3()
        {
            InitializeComponent();
        }
    }
}
