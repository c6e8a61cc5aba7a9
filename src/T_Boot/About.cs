/*
 * Shows a fixed-size dialog with the tool's name and the protocol version taken from
 * TBootConfigT._T_BOOT_VER. OK, which is also the accept button for Enter, closes it.
 */
using System;
using System.Windows.Forms;

namespace T_Boot{
    /// <summary>
    /// Help → About: the tool's name and the protocol version it speaks.
    /// </summary>
    public class About : Form{
        private Label Lab_ToolName;
        private Label Lab_Version;
        private Button Button_Ok;

        public About()
        {
            this.InitializeComponent();
        }

        private void Button_Ok_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        //窗口代码块
        private void InitializeComponent()
        {
            this.Lab_ToolName = new System.Windows.Forms.Label();
            this.Lab_Version = new System.Windows.Forms.Label();
            this.Button_Ok = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // Lab_ToolName
            // 
            this.Lab_ToolName.AutoSize = true;
            this.Lab_ToolName.Font = new System.Drawing.Font("微软雅黑", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Lab_ToolName.Location = new System.Drawing.Point(20, 20);
            this.Lab_ToolName.Name = "Lab_ToolName";
            this.Lab_ToolName.Text = "Selvivan Boot Tool";
            // 
            // Lab_Version
            // 
            this.Lab_Version.AutoSize = true;
            this.Lab_Version.Location = new System.Drawing.Point(20, 50);
            this.Lab_Version.Name = "Lab_Version";
            this.Lab_Version.Text = "Protocol version: " + source_code.TBoot_Manager.TBootConfigT._T_BOOT_VER;
            // 
            // Button_Ok
            // 
            this.Button_Ok.Location = new System.Drawing.Point(180, 80);
            this.Button_Ok.Name = "Button_Ok";
            this.Button_Ok.Size = new System.Drawing.Size(75, 24);
            this.Button_Ok.Text = "OK";
            this.Button_Ok.UseVisualStyleBackColor = true;
            this.Button_Ok.Click += new System.EventHandler(this.Button_Ok_Click);
            // 
            // About
            // 
            this.AcceptButton = this.Button_Ok;
            this.ClientSize = new System.Drawing.Size(270, 116);
            this.Controls.Add(this.Lab_ToolName);
            this.Controls.Add(this.Lab_Version);
            this.Controls.Add(this.Button_Ok);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "About";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "About";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
