/*
 * Prompt dialog that shows a caller-given title and description and, on OK, raises OnOK with the
 * typed text when it is non-empty.
 */
using System;
using System.Windows.Forms;

namespace Core.Setting
{
    public partial class InputBox : Form
    {
        public delegate void OK(string ModeName);
        public event OK OnOK;

        public InputBox(string title, string description)
        {
            InitializeComponent();
            SetText(title, description);
        }

        public void SetText(string title, string description)
        {
            this.Text = title;
            lbPrompt.Text = description;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            if (String.IsNullOrEmpty(edText.Text))
            {
                MessageBox.Show("請輸入有效的字串（不可為空白或空字串）");
                // Clearing DialogResult stops the OK button from closing the dialog, so the user
                // can retry.
                this.DialogResult = DialogResult.None;
                return;
            }
            OnOK?.Invoke(edText.Text);
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {

        }
    }
}
