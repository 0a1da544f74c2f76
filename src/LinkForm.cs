using System;
using System.Windows.Forms;

namespace SimServerApp
{
    /// <summary>
    /// The link form: sends the wholesaler's ID, password and server name to the server.
    /// </summary>
    public partial class LinkForm : Form
    {
        public LinkForm()
        {
            InitializeComponent();
            // LogOutResponse shows this form from the network thread, so its handle belongs to
            // the UI thread from the start.
            CreateHandle();
        }

        private void linkButton_Click(object sender, EventArgs e)
        {
            int id;
            if (!int.TryParse(wholesalerIdTextBox.Text, out id))
            {
                UniversalScript.SendMessagebox("The wholesaler ID must be a whole number");
                return;
            }
            UniversalScript.LinkThisSimServer(id, passwordTextBox.Text, serverNameTextBox.Text);
            Hide();
        }

        protected override void SetVisibleCore(bool value)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action<bool>(SetVisibleCore), value);
            }
            else
            {
                base.SetVisibleCore(value);
            }
        }

        /// <summary>
        /// Closing only hides the form, so LogOutResponse can show it again.
        /// </summary>
        private void LinkForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                Hide();
            }
        }
    }
}
