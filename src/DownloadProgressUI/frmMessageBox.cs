/*
 * A modal Yes/No dialog. Because each button carries a DialogResult, ShowDialog returns the one
 * that was clicked. setHeaderText and setLabelText set the title and message before the dialog is
 * shown, and it opens centered and on top of other windows.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace AutoUpdatePlugin
{
    public class frmMessageBox : Form
    {
        private IContainer components;
        private FlowLayoutPanel flowPanel;
        private Button btnClose;
        private Label lblMessage;
        private Button btnYes;

        public frmMessageBox()
        {
            InitializeComponent();
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void btnYes_Click(object sender, EventArgs e)
        {
            Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(frmMessageBox));
            lblMessage = new Label();
            btnClose = new Button();
            flowPanel = new FlowLayoutPanel();
            btnYes = new Button();
            flowPanel.SuspendLayout();
            SuspendLayout();
            lblMessage.AutoSize = true;
            lblMessage.Location = new Point(3, 0);
            lblMessage.Name = "lblMessage";
            lblMessage.Size = new Size(38, 17);
            lblMessage.TabIndex = 0;
            lblMessage.Text = "label";
            btnClose.AccessibleRole = AccessibleRole.PushButton;
            btnClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnClose.CausesValidation = false;
            btnClose.DialogResult = DialogResult.No;
            btnClose.FlatStyle = FlatStyle.Popup;
            btnClose.Location = new Point(254, 141);
            btnClose.Name = "btnClose";
            btnClose.Size = new Size(105, 30);
            btnClose.TabIndex = 0;
            btnClose.Text = "No";
            btnClose.UseVisualStyleBackColor = true;
            btnClose.Click += btnClose_Click;
            flowPanel.AutoSize = true;
            flowPanel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            flowPanel.Controls.Add(lblMessage);
            flowPanel.Location = new Point(12, 40);
            flowPanel.Name = "flowPanel";
            flowPanel.Size = new Size(44, 17);
            flowPanel.TabIndex = 0;
            btnYes.AccessibleRole = AccessibleRole.PushButton;
            btnYes.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnYes.DialogResult = DialogResult.Yes;
            btnYes.FlatStyle = FlatStyle.Popup;
            btnYes.Location = new Point(118, 141);
            btnYes.MaximumSize = new Size(105, 30);
            btnYes.MinimumSize = new Size(105, 30);
            btnYes.Name = "btnYes";
            btnYes.Size = new Size(105, 30);
            btnYes.TabIndex = 0;
            btnYes.Text = "Yes";
            btnYes.UseVisualStyleBackColor = true;
            btnYes.Click += btnYes_Click;
            AccessibleRole = AccessibleRole.Dialog;
            AutoScaleDimensions = new SizeF(8f, 16f);
            AutoScaleMode = AutoScaleMode.Font;
            AutoSize = true;
            AutoValidate = AutoValidate.Disable;
            BackColor = SystemColors.Control;
            ClientSize = new Size(372, 183);
            Controls.Add(btnYes);
            Controls.Add(btnClose);
            Controls.Add(flowPanel);
            ForeColor = Color.Black;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            Icon = (Icon)resources.GetObject("$this.Icon");
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "frmMessageBox";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Setup";
            TopMost = true;
            flowPanel.ResumeLayout(false);
            flowPanel.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }

        /// <summary>
        /// The label and its flow panel both auto-size, and so does the form, so a long message
        /// widens the dialog rather than being cut off.
        /// </summary>
        public void setLabelText(string text)
        {
            lblMessage.Text = text;
        }

        public void setHeaderText(string text)
        {
            Text = text;
        }
    }
}
