/*
 * Shows the account name passed in WIN_UID and asks for a password. A non-blank entry is trimmed
 * and handed to frmScheduler.WIN_PWD, and then the form closes. Pressing Enter in the box acts as
 * OK, and a toggle button reveals or masks the typed text.
 */
using System;
using System.Windows.Forms;

namespace IXRORIO
{
    public partial class UserAuthentication : Form
    {
        public string WIN_UID;
        public string WIN_PWD;

        public UserAuthentication()
        {
            InitializeComponent();
        }

        private void UserAuthentication_Load(object sender, EventArgs e)
        {
            lblWinUID.Text = WIN_UID;
            txtWinPWD.UseSystemPasswordChar = true;
        }

        private void btnWinUidOK_Click(object sender, EventArgs e)
        {
            // A blank or whitespace-only entry leaves the form open, and nothing is passed on.
            if (txtWinPWD.Text.Trim().Length > 0)
            {
                WIN_PWD = txtWinPWD.Text.Trim();

                // The password is also written to the static frmScheduler.WIN_PWD, which stays
                // readable after this form closes.
                frmScheduler.WIN_PWD = WIN_PWD;
                
                this.Close();
            }
        }

        private void txtWinPWD_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyData == Keys.Return)
            {
                // Enter goes through the same OK handler, including its blank check.
                btnWinUidOK_Click(sender, e);
            }
        }

        private void btnShowPwdAuth_Click(object sender, EventArgs e)
        {
            if (btnShowPwdAuth.Text == "Show")
            {
                btnShowPwdAuth.Text = "Hide";
                txtWinPWD.UseSystemPasswordChar = false;
            }
            else
            {
                btnShowPwdAuth.Text = "Show";
                txtWinPWD.UseSystemPasswordChar = true;
            }
        }
    }
}
