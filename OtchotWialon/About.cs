/*
 * Shows a fixed-size modal box with the program's product name and version; OK or Enter closes it.
 */
using System.Drawing;
using System.Windows.Forms;

namespace OtchotWialon
{
    public class About : Form
    {
        private Label titleLbl;
        private Label versionLbl;
        private Button okBtn;

        public About()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            titleLbl = new Label();
            versionLbl = new Label();
            okBtn = new Button();
            SuspendLayout();

            titleLbl.AutoSize = true;
            titleLbl.Location = new Point(12, 15);
            titleLbl.Name = "titleLbl";
            titleLbl.Text = Application.ProductName;

            versionLbl.AutoSize = true;
            versionLbl.Location = new Point(12, 40);
            versionLbl.Name = "versionLbl";
            versionLbl.Text = "Версия " + Application.ProductVersion;

            okBtn.DialogResult = DialogResult.OK;
            okBtn.Location = new Point(197, 70);
            okBtn.Name = "okBtn";
            okBtn.Size = new Size(75, 23);
            okBtn.Text = "OK";
            okBtn.UseVisualStyleBackColor = true;

            AcceptButton = okBtn;
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(284, 105);
            Controls.Add(titleLbl);
            Controls.Add(versionLbl);
            Controls.Add(okBtn);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "About";
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "О программе";
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
