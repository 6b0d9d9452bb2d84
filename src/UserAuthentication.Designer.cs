namespace IXRORIO
{
    partial class UserAuthentication
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.lblWinUID = new System.Windows.Forms.Label();
            this.txtWinPWD = new System.Windows.Forms.TextBox();
            this.btnWinUidOK = new System.Windows.Forms.Button();
            this.btnWinPwdCancel = new System.Windows.Forms.Button();
            this.btnShowPwdAuth = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(68, 28);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(205, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Enter the password for windows account: ";
            // 
            // lblWinUID
            // 
            this.lblWinUID.AutoSize = true;
            this.lblWinUID.Location = new System.Drawing.Point(68, 51);
            this.lblWinUID.Name = "lblWinUID";
            this.lblWinUID.Size = new System.Drawing.Size(0, 13);
            this.lblWinUID.TabIndex = 1;
            // 
            // txtWinPWD
            // 
            this.txtWinPWD.Location = new System.Drawing.Point(71, 78);
            this.txtWinPWD.Name = "txtWinPWD";
            this.txtWinPWD.Size = new System.Drawing.Size(121, 20);
            this.txtWinPWD.TabIndex = 2;
            this.txtWinPWD.UseSystemPasswordChar = true;
            this.txtWinPWD.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txtWinPWD_KeyDown);
            // 
            // btnWinUidOK
            // 
            this.btnWinUidOK.Location = new System.Drawing.Point(118, 126);
            this.btnWinUidOK.Name = "btnWinUidOK";
            this.btnWinUidOK.Size = new System.Drawing.Size(75, 23);
            this.btnWinUidOK.TabIndex = 3;
            this.btnWinUidOK.Text = "OK";
            this.btnWinUidOK.UseVisualStyleBackColor = true;
            this.btnWinUidOK.Click += new System.EventHandler(this.btnWinUidOK_Click);
            // 
            // btnWinPwdCancel
            // 
            this.btnWinPwdCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnWinPwdCancel.Location = new System.Drawing.Point(199, 126);
            this.btnWinPwdCancel.Name = "btnWinPwdCancel";
            this.btnWinPwdCancel.Size = new System.Drawing.Size(75, 23);
            this.btnWinPwdCancel.TabIndex = 4;
            this.btnWinPwdCancel.Text = "Cancel";
            this.btnWinPwdCancel.UseVisualStyleBackColor = true;
            // 
            // btnShowPwdAuth
            // 
            this.btnShowPwdAuth.Location = new System.Drawing.Point(198, 78);
            this.btnShowPwdAuth.Name = "btnShowPwdAuth";
            this.btnShowPwdAuth.Size = new System.Drawing.Size(75, 23);
            this.btnShowPwdAuth.TabIndex = 34;
            this.btnShowPwdAuth.Text = "Show";
            this.btnShowPwdAuth.UseVisualStyleBackColor = true;
            this.btnShowPwdAuth.Click += new System.EventHandler(this.btnShowPwdAuth_Click);
            // 
            // UserAuthentication
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(334, 175);
            this.Controls.Add(this.btnShowPwdAuth);
            this.Controls.Add(this.btnWinPwdCancel);
            this.Controls.Add(this.btnWinUidOK);
            this.Controls.Add(this.txtWinPWD);
            this.Controls.Add(this.lblWinUID);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "UserAuthentication";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "User Task Authentication";
            this.Load += new System.EventHandler(this.UserAuthentication_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label lblWinUID;
        private System.Windows.Forms.TextBox txtWinPWD;
        private System.Windows.Forms.Button btnWinUidOK;
        private System.Windows.Forms.Button btnWinPwdCancel;
        private System.Windows.Forms.Button btnShowPwdAuth;
    }
}
