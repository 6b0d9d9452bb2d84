/*
 * Holds a static password that Program's PASSWORD command checks.
 */
using System.Windows.Forms;

namespace IXRORIO
{
    public class frmScheduler : Form
    {
        public static string WIN_PWD = string.Empty;
    }
}
