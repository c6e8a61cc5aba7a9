/*
 * A Windows Forms window for sending a .tfu firmware file to a device over a serial port, plus the
 * two status enums it reads. The window does no port I/O itself. Choosing a port or pressing
 * update adds an input record to source_code.main.List_Man.TBootManInputL. A timer polls
 * TBootManOutputL and shows the first record in the status label, progress bar and window title.
 * The serial line is always set up at 115200 baud.
 */
using System;
using System.IO.Ports;
using System.Windows.Forms;
using System.Drawing;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace T_Boot{
    public class T_Boot_Wnd : Form{
        private ToolStripMenuItem MenuItem_About;
        private Button Button_LoadFile;
        private TextBox TxtBox_FileInfo;
        private ComboBox ComBo_SerialChoose;
        private Button Button_FirmwareUpdate;
        private RichTextBox RichTxt_SysLog;
        private OpenFileDialog Dialog_LoadFile;
        /// <summary>
        /// The timer is created in the components container, so Dispose also releases it. It is
        /// enabled during initialization, so polling starts as soon as the form is built.
        /// </summary>
        private Timer StatusUpTimer;
        private ProgressBar FmUpdateProgress;
        private Label Lab_UpdateStats;
        private System.ComponentModel.IContainer components = null;
        public T_Boot_Wnd()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// The chosen path is kept in the read-only text box, which the update button later reads.
        /// The string that TfuT.GetFmInfo returns for the file is appended to the log.
        /// </summary>
        private void Button_LoadFile_Click(object sender, EventArgs e)
        {
            TfuT TFU = new TfuT();
            if (Dialog_LoadFile.ShowDialog() == DialogResult.OK)
            {
                this.TxtBox_FileInfo.Text = Dialog_LoadFile.FileName;
                this.RichTxt_SysLog.AppendText(TFU.GetFmInfo(Dialog_LoadFile.FileName));
            }
        }

        /// <summary>
        /// A record is queued only when a file path and a port are both present; otherwise the
        /// click does nothing and shows nothing.
        /// </summary>
        private void Button_FirmwareUpdate_Click(object sender, EventArgs e)
        {
            source_code.TBoot_Manager.TBootManInputT TBootMInput = new source_code.TBoot_Manager.TBootManInputT();
            TfuT TFU = new TfuT();
            if (this.TxtBox_FileInfo.Text != "")
            {
                if (this.ComBo_SerialChoose.Text != "")
                {
                    TBootMInput.usart_name = this.ComBo_SerialChoose.Text;
                    TBootMInput.usart_baud_rate = 115200;
                    // The size returned for the file becomes fm_size. The record's own fm_encode
                    // field is passed in alongside the path.
                    TBootMInput.fm_size = TFU.GetFmEncode(TxtBox_FileInfo.Text, TBootMInput.fm_encode);
                    //Start to update thought I/O Port ComBo Select
                    source_code.main.List_Man.TBootManInputL.Add(TBootMInput);
                }
            }                        
        }

        private void MenuItem_About_Click(object sender, EventArgs e)
        {
            About tBoot_About = new About();
            tBoot_About.ShowDialog();
        }

        /// <summary>
        /// The port list is rebuilt every time the drop-down opens, so ports attached after startup
        /// appear. Clearing it also removes the blank item added during initialization.
        /// </summary>
        private void ComBo_DropDown(object sender, EventArgs e)
        {
            //Find valuable I/O ,then refresh I/O port items
            string[] serial_list = SerialPort.GetPortNames();
            this.ComBo_SerialChoose.Items.Clear();
            for (int i = 0; i < serial_list.GetLength(0); i++)   //set IO port options for user to choose.
            {
                this.ComBo_SerialChoose.Items.Add(serial_list[i]);
            }
        }

        /// <summary>
        /// Unlike the update button, this queues a record with fm_size 0 and no file. It runs on
        /// every close with a port selected, so picking the same port again adds another record.
        /// </summary>
        private void ComBo_DropClose(object sender, EventArgs e)
        {
            //Link to IO port who selected by user
            source_code.TBoot_Manager.TBootManInputT TBootMInput = new source_code.TBoot_Manager.TBootManInputT();
            if (this.ComBo_SerialChoose.Text != "")
            {
                TBootMInput.usart_name = this.ComBo_SerialChoose.Text;
                TBootMInput.usart_baud_rate = 115200;
                TBootMInput.fm_size = 0;
                source_code.main.List_Man.TBootManInputL.Add(TBootMInput);
            }
        }

        private void StatusTimer_Event(object sender, EventArgs e)
        {
            source_code.TBoot_Manager.TBootManOutputT TBootMOutput = new source_code.TBoot_Manager.TBootManOutputT();
            if (source_code.main.List_Man.TBootManOutputL.Count != 0)
            {
                // First() reads without removing, so the same record is shown on every tick until
                // the list changes elsewhere.
                TBootMOutput = source_code.main.List_Man.TBootManOutputL.First();
                switch (TBootMOutput.status)
                {
                    case source_code.TBoot_Manager.TBootStatusT.idle:
                        this.Lab_UpdateStats.Text = "Ready to Update";
                        break;
                    case source_code.TBoot_Manager.TBootStatusT.boot_failed:
                        this.Lab_UpdateStats.Text = "Update Failed";
                        break;
                    case source_code.TBoot_Manager.TBootStatusT.boot_ok:
                        // For boot_ok the label changes only at progress 100. At, say, 60 it keeps
                        // its previous text.
                        if (TBootMOutput.progress == 100)
                        {
                            this.Lab_UpdateStats.Text = "Update Successful";
                        }
                        break;
                    case source_code.TBoot_Manager.TBootStatusT.booting:
                        this.Lab_UpdateStats.Text = "Updateing...";
                        break;
                }
                // Values above 100 are skipped, so the bar keeps its last value; 100 is the bar's
                // default maximum.
                if(TBootMOutput.progress <= 100)
                {
                    FmUpdateProgress.Value = TBootMOutput.progress;
                }
                if (TBootMOutput.salver_status == source_code.TBoot_Manager.TBootSalverStatusT.disconnect)
                {
                    this.Text = "Selvivan Boot Tool (Disconnect)";
                }
                else if (TBootMOutput.salver_status == source_code.TBoot_Manager.TBootSalverStatusT.connected)
                {
                    this.Text = "Selvivan Boot Tool (Connected)";
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        //窗口代码块
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.MenuItem_About = new System.Windows.Forms.ToolStripMenuItem();
            this.Button_LoadFile = new System.Windows.Forms.Button();
            this.TxtBox_FileInfo = new System.Windows.Forms.TextBox();
            this.ComBo_SerialChoose = new System.Windows.Forms.ComboBox();
            this.Button_FirmwareUpdate = new System.Windows.Forms.Button();
            this.RichTxt_SysLog = new System.Windows.Forms.RichTextBox();
            this.Dialog_LoadFile = new System.Windows.Forms.OpenFileDialog();
            this.StatusUpTimer = new System.Windows.Forms.Timer(this.components);
            this.FmUpdateProgress = new System.Windows.Forms.ProgressBar();
            this.Lab_UpdateStats = new System.Windows.Forms.Label();
            System.Windows.Forms.MenuStrip Menu = new System.Windows.Forms.MenuStrip();
            System.Windows.Forms.ToolStripMenuItem MenuItem_Help = new System.Windows.Forms.ToolStripMenuItem();
            System.Windows.Forms.GroupBox FirmwareBox = new System.Windows.Forms.GroupBox();
            System.Windows.Forms.Label ComPortSelectLabel = new System.Windows.Forms.Label();
            System.Windows.Forms.Label FileSelectLabel = new System.Windows.Forms.Label();
            System.Windows.Forms.GroupBox StatusBox = new System.Windows.Forms.GroupBox();
            Menu.SuspendLayout();
            FirmwareBox.SuspendLayout();
            StatusBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // Menu
            // 
            Menu.BackColor = System.Drawing.SystemColors.Menu;
            Menu.Font = new System.Drawing.Font("微软雅黑", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            Menu.GripMargin = new System.Windows.Forms.Padding(2, 5, 0, 10);
            Menu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            MenuItem_Help});
            Menu.LayoutStyle = System.Windows.Forms.ToolStripLayoutStyle.HorizontalStackWithOverflow;
            Menu.Location = new System.Drawing.Point(0, 0);
            Menu.Name = "Menu";
            Menu.Size = new System.Drawing.Size(584, 25);
            Menu.TabIndex = 34;
            // 
            // MenuItem_Help
            // 
            MenuItem_Help.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.MenuItem_About});
            MenuItem_Help.Name = "MenuItem_Help";
            MenuItem_Help.Size = new System.Drawing.Size(47, 21);
            MenuItem_Help.Text = "Help";
            // 
            // MenuItem_About
            // 
            this.MenuItem_About.BackColor = System.Drawing.SystemColors.Control;
            this.MenuItem_About.Name = "MenuItem_About";
            this.MenuItem_About.Size = new System.Drawing.Size(111, 22);
            this.MenuItem_About.Text = "About";
            this.MenuItem_About.Click += new System.EventHandler(this.MenuItem_About_Click);
            // 
            // FirmwareBox
            // 
            FirmwareBox.BackColor = System.Drawing.Color.WhiteSmoke;
            FirmwareBox.Controls.Add(this.Button_LoadFile);
            FirmwareBox.Controls.Add(this.TxtBox_FileInfo);
            FirmwareBox.Controls.Add(ComPortSelectLabel);
            FirmwareBox.Controls.Add(FileSelectLabel);
            FirmwareBox.Controls.Add(this.ComBo_SerialChoose);
            FirmwareBox.Controls.Add(this.Button_FirmwareUpdate);
            FirmwareBox.Font = new System.Drawing.Font("微软雅黑", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            FirmwareBox.ForeColor = System.Drawing.Color.Black;
            FirmwareBox.Location = new System.Drawing.Point(12, 34);
            FirmwareBox.Name = "FirmwareBox";
            FirmwareBox.Size = new System.Drawing.Size(560, 110);
            FirmwareBox.TabIndex = 36;
            FirmwareBox.TabStop = false;
            FirmwareBox.Text = "Firmware";
            // 
            // Button_LoadFile
            // 
            this.Button_LoadFile.Font = new System.Drawing.Font("微软雅黑", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.Button_LoadFile.ForeColor = System.Drawing.Color.Black;
            this.Button_LoadFile.Location = new System.Drawing.Point(361, 33);
            this.Button_LoadFile.Name = "Button_LoadFile";
            this.Button_LoadFile.Size = new System.Drawing.Size(91, 24);
            this.Button_LoadFile.TabIndex = 27;
            this.Button_LoadFile.Text = "Browse...";
            this.Button_LoadFile.UseVisualStyleBackColor = true;
            this.Button_LoadFile.Click += new System.EventHandler(this.Button_LoadFile_Click);
            // 
            // TxtBox_FileInfo
            // 
            this.TxtBox_FileInfo.BackColor = System.Drawing.Color.White;
            this.TxtBox_FileInfo.Font = new System.Drawing.Font("微软雅黑", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.TxtBox_FileInfo.ForeColor = System.Drawing.Color.Black;
            this.TxtBox_FileInfo.HideSelection = false;
            this.TxtBox_FileInfo.Location = new System.Drawing.Point(74, 34);
            this.TxtBox_FileInfo.Name = "TxtBox_FileInfo";
            this.TxtBox_FileInfo.ReadOnly = true;
            this.TxtBox_FileInfo.Size = new System.Drawing.Size(287, 23);
            this.TxtBox_FileInfo.TabIndex = 26;
            // 
            // ComPortSelectLabel
            // 
            ComPortSelectLabel.AutoSize = true;
            ComPortSelectLabel.Font = new System.Drawing.Font("微软雅黑", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            ComPortSelectLabel.ForeColor = System.Drawing.Color.Red;
            ComPortSelectLabel.Location = new System.Drawing.Point(461, 14);
            ComPortSelectLabel.Name = "ComPortSelectLabel";
            ComPortSelectLabel.Size = new System.Drawing.Size(63, 16);
            ComPortSelectLabel.TabIndex = 22;
            ComPortSelectLabel.Text = "Hw Linker";
            // 
            // FileSelectLabel
            // 
            FileSelectLabel.AutoSize = true;
            FileSelectLabel.Font = new System.Drawing.Font("微软雅黑", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            FileSelectLabel.ForeColor = System.Drawing.Color.Black;
            FileSelectLabel.Location = new System.Drawing.Point(8, 37);
            FileSelectLabel.Name = "FileSelectLabel";
            FileSelectLabel.Size = new System.Drawing.Size(60, 17);
            FileSelectLabel.TabIndex = 24;
            FileSelectLabel.Text = "Location:";
            // 
            // ComBo_SerialChoose
            // 
            this.ComBo_SerialChoose.BackColor = System.Drawing.Color.White;
            this.ComBo_SerialChoose.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.ComBo_SerialChoose.Font = new System.Drawing.Font("Consolas", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ComBo_SerialChoose.FormattingEnabled = true;
            this.ComBo_SerialChoose.Items.AddRange(new object[] {
            ""});
            this.ComBo_SerialChoose.Location = new System.Drawing.Point(464, 33);
            this.ComBo_SerialChoose.MaxDropDownItems = 10;
            this.ComBo_SerialChoose.Name = "ComBo_SerialChoose";
            this.ComBo_SerialChoose.Size = new System.Drawing.Size(89, 22);
            this.ComBo_SerialChoose.TabIndex = 21;
            this.ComBo_SerialChoose.DropDown += new System.EventHandler(this.ComBo_DropDown);
            this.ComBo_SerialChoose.DropDownClosed += new System.EventHandler(this.ComBo_DropClose);
            // 
            // Button_FirmwareUpdate
            // 
            this.Button_FirmwareUpdate.BackColor = System.Drawing.SystemColors.GrayText;
            this.Button_FirmwareUpdate.Cursor = System.Windows.Forms.Cursors.Default;
            this.Button_FirmwareUpdate.Font = new System.Drawing.Font("微软雅黑", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Button_FirmwareUpdate.ForeColor = System.Drawing.Color.DarkOrange;
            this.Button_FirmwareUpdate.Location = new System.Drawing.Point(8, 70);
            this.Button_FirmwareUpdate.Name = "Button_FirmwareUpdate";
            this.Button_FirmwareUpdate.Size = new System.Drawing.Size(545, 30);
            this.Button_FirmwareUpdate.TabIndex = 25;
            this.Button_FirmwareUpdate.Text = "Firmware Update";
            this.Button_FirmwareUpdate.UseVisualStyleBackColor = false;
            this.Button_FirmwareUpdate.Click += new System.EventHandler(this.Button_FirmwareUpdate_Click);
            // 
            // StatusBox
            // 
            StatusBox.Controls.Add(this.Lab_UpdateStats);
            StatusBox.Controls.Add(this.FmUpdateProgress);
            StatusBox.Controls.Add(this.RichTxt_SysLog);
            StatusBox.Font = new System.Drawing.Font("微软雅黑", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            StatusBox.ForeColor = System.Drawing.Color.Black;
            StatusBox.Location = new System.Drawing.Point(12, 153);
            StatusBox.Name = "StatusBox";
            StatusBox.Size = new System.Drawing.Size(560, 147);
            StatusBox.TabIndex = 35;
            StatusBox.TabStop = false;
            StatusBox.Text = "System Status";
            // 
            // RichTxt_SysLog
            // 
            this.RichTxt_SysLog.BackColor = System.Drawing.Color.White;
            this.RichTxt_SysLog.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.RichTxt_SysLog.HideSelection = false;
            this.RichTxt_SysLog.Location = new System.Drawing.Point(8, 20);
            this.RichTxt_SysLog.Name = "RichTxt_SysLog";
            this.RichTxt_SysLog.ReadOnly = true;
            this.RichTxt_SysLog.Size = new System.Drawing.Size(545, 89);
            this.RichTxt_SysLog.TabIndex = 0;
            this.RichTxt_SysLog.Text = "";
            // 
            // Dialog_LoadFile
            // 
            this.Dialog_LoadFile.Filter = "|*.tfu";
            // 
            // StatusUpTimer
            // 
            this.StatusUpTimer.Enabled = true;
            this.StatusUpTimer.Tick += new System.EventHandler(this.StatusTimer_Event);
            // 
            // FmUpdateProgress
            // 
            this.FmUpdateProgress.ForeColor = System.Drawing.SystemColors.HotTrack;
            this.FmUpdateProgress.Location = new System.Drawing.Point(8, 121);
            this.FmUpdateProgress.Name = "FmUpdateProgress";
            this.FmUpdateProgress.Size = new System.Drawing.Size(410, 15);
            this.FmUpdateProgress.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
            this.FmUpdateProgress.TabIndex = 1;
            // 
            // Lab_UpdateStats
            // 
            this.Lab_UpdateStats.Font = new System.Drawing.Font("微软雅黑", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.Lab_UpdateStats.ForeColor = System.Drawing.Color.RoyalBlue;
            this.Lab_UpdateStats.Location = new System.Drawing.Point(424, 121);
            this.Lab_UpdateStats.Name = "Lab_UpdateStats";
            this.Lab_UpdateStats.Size = new System.Drawing.Size(140, 17);
            this.Lab_UpdateStats.TabIndex = 0;
            this.Lab_UpdateStats.Text = "Ready to Update";
            // 
            // T_Boot_Wnd
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.BackColor = System.Drawing.Color.WhiteSmoke;
            this.ClientSize = new System.Drawing.Size(584, 312);
            this.Controls.Add(Menu);
            this.Controls.Add(FirmwareBox);
            this.Controls.Add(StatusBox);
            this.ForeColor = System.Drawing.Color.Black;
            this.MaximizeBox = false;
            this.Name = "T_Boot_Wnd";
            this.Text = "Selvivan Boot Tool (Disconnect)";
            Menu.ResumeLayout(false);
            Menu.PerformLayout();
            FirmwareBox.ResumeLayout(false);
            FirmwareBox.PerformLayout();
            StatusBox.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

    }
}

//=====================================RAW Data======================================
namespace T_Boot.source_code.TBoot_Manager
{
    //Salver status
    public enum TBootSalverStatusT
    {
        /// <summary>
        /// The form starts with the disconnected title before any output record arrives.
        /// </summary>
        disconnect,
        connected,
    }

    //T_Boot status
    public enum TBootStatusT
    {
        /// <summary>
        /// idle maps to "Ready to Update", which is also the label's initial text.
        /// </summary>
        idle,
        booting,
        boot_failed,
        boot_ok,
    }
}
