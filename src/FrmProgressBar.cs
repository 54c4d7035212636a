/*
 * Lays out the dialog: a bordered top panel holding the progress bar and a bottom-docked message
 * label, in a fixed window without a close box.
 */
using Gizmox.WebGUI.Forms;
using System.ComponentModel;
using System.Drawing;

namespace TaskBarEx
{
    public partial class FrmProgressBar : Form
    {
        private Gizmox.WebGUI.Forms.ProgressBar progressBar1;
        private Gizmox.WebGUI.Forms.Label lblMessage;
        private Gizmox.WebGUI.Forms.Panel panel1;
        private System.ComponentModel.IContainer components = null;

        private void InitializeComponent()
        {
            this.progressBar1 = new Gizmox.WebGUI.Forms.ProgressBar();
            this.lblMessage = new Gizmox.WebGUI.Forms.Label();
            this.panel1 = new Gizmox.WebGUI.Forms.Panel();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new System.Drawing.Point(8, 35);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(401, 23);
            this.progressBar1.TabIndex = 0;
            // 
            // lblMessage
            // 
            this.lblMessage.Dock = Gizmox.WebGUI.Forms.DockStyle.Bottom;
            this.lblMessage.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblMessage.Location = new System.Drawing.Point(0, 0);
            this.lblMessage.Name = "lblMessage";
            this.lblMessage.Padding = new Gizmox.WebGUI.Forms.Padding(15, 0, 15, 0);
            this.lblMessage.Size = new System.Drawing.Size(419, 30);
            this.lblMessage.TabIndex = 2;
            this.lblMessage.Text = "Msg";
            this.lblMessage.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // panel1
            // 
            this.panel1.BorderColor = new Gizmox.WebGUI.Forms.BorderColor(System.Drawing.SystemColors.ControlDark);
            this.panel1.BorderWidth = new Gizmox.WebGUI.Forms.BorderWidth(2);
            this.panel1.Controls.Add(this.lblMessage);
            this.panel1.Controls.Add(this.progressBar1);
            this.panel1.Dock = Gizmox.WebGUI.Forms.DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(419, 70);
            this.panel1.TabIndex = 4;
            // 
            // FrmProgressBar
            // 
            this.BackColor = System.Drawing.Color.White;
            this.CloseBox = false;
            this.Controls.Add(this.panel1);
            this.FormBorderStyle = Gizmox.WebGUI.Forms.FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Size = new System.Drawing.Size(419, 70);
            this.Text = "FrmProgressBar";
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);

        }
    }
}
