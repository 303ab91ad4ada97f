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
        private Label label1;
        private Button button1;

        public frmMessageBox()
        {
            InitializeComponent();
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void Button1_Click(object sender, EventArgs e)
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
            label1 = new Label();
            btnClose = new Button();
            flowPanel = new FlowLayoutPanel();
            button1 = new Button();
            flowPanel.SuspendLayout();
            SuspendLayout();
            label1.AutoSize = true;
            label1.Location = new Point(3, 0);
            label1.Name = "label1";
            label1.Size = new Size(38, 17);
            label1.TabIndex = 0;
            label1.Text = "label";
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
            flowPanel.Controls.Add(label1);
            flowPanel.Location = new Point(12, 40);
            flowPanel.Name = "flowPanel";
            flowPanel.Size = new Size(44, 17);
            flowPanel.TabIndex = 0;
            button1.AccessibleRole = AccessibleRole.PushButton;
            button1.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            button1.DialogResult = DialogResult.Yes;
            button1.FlatStyle = FlatStyle.Popup;
            button1.Location = new Point(118, 141);
            button1.MaximumSize = new Size(105, 30);
            button1.MinimumSize = new Size(105, 30);
            button1.Name = "button1";
            button1.Size = new Size(105, 30);
            button1.TabIndex = 0;
            button1.Text = "Yes";
            button1.UseVisualStyleBackColor = true;
            button1.Click += Button1_Click;
            AccessibleRole = AccessibleRole.Dialog;
            AutoScaleDimensions = new SizeF(8f, 16f);
            AutoScaleMode = AutoScaleMode.Font;
            AutoSize = true;
            AutoValidate = AutoValidate.Disable;
            BackColor = SystemColors.Control;
            ClientSize = new Size(372, 183);
            Controls.Add(button1);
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

        public void setLabelText(string text)
        {
            label1.Text = text;
        }

        public void setHeaderText(string text)
        {
            Text = text;
        }
    }
}
