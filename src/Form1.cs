/*
 * Collects support diagnostics from an installed server or workstation into timestamped folders
 * beside the working directory. The constructor finds the product's registry key and stores its
 * full path in ccInstallRegKey. It also syncs the trace checkbox with that key's TraceOn value,
 * and every later registry read or write uses that path. Clicking Collect launches the newest
 * support tool elevated and starts the background worker, which gathers installed programs, the
 * SQL Server error log, and application, dump, user and middleware logs. Meanwhile the UI thread
 * can ping and probe a controller and download its diagnostic pages. The worker ends by waiting
 * for the tool to exit and moving its output in, and completion re-enables the button.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Diagnostics;
using System.IO;  
using System.Data.SqlClient;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading;
using System.Security.Principal;
using System.Net.Sockets;
using System.Text.RegularExpressions;

namespace SupportLogTool
{
    /// <summary>
    /// A single window holds both the option controls and all the collection logic. The public
    /// ccInstallRegKey field holds the full registry path chosen in the constructor. It stays null
    /// when no key was found, and trace handling, the listen port, the SQL server name and the
    /// elevation check all depend on it.
    /// </summary>
    public class Form1 : Form
    { public string ccInstallRegKey;

        /// <summary>
        /// Set only after a full controller pass. Together with controllerIP, it makes a repeat
        /// click for the same address ask before collecting again.
        /// </summary>
        private bool controllerLogComplete = false;
        /// <summary>
        /// The address used by the last controller pass, compared with the text box on the next
        /// click.
        /// </summary>
        private string controllerIP;
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Runs in a fixed order: build the controls, attach the worker handlers, find the registry
        /// key, check elevation when the key is under HKLM, then mirror TraceOn into the checkbox.
        /// Each stage has its own try, so a failure in one still lets the later ones run.
        /// </summary>
        public Form1()
        {
            InitializeComponent();

            // DoWork is wired in InitializeComponent. These two handlers run on the UI thread, so
            // they may touch controls directly.
            backgroundWorker1.ProgressChanged += backgroundWorker1_ProgressChanged;
            backgroundWorker1.WorkerReportsProgress = true;
            backgroundWorker1.RunWorkerCompleted += backgroundWorker1_RunWorkerCompleted;

            String debugString = null;
            string[] arrayTmp;
    
            string[] arrayTmp2;
             

            // Get the Command Centre registry path used for trace logging
            try
            {
                // Two HKLM locations are probed. A key counts only if it holds a
                // DatabaseServerMachine value, and when both do, the second wins because it is
                // checked later.
                RegistryKey regKeyTmp = Registry.LocalMachine.OpenSubKey(@"Software\Seltenor\Command Centre FT");
                RegistryKey regKeyTmp2 = Registry.LocalMachine.OpenSubKey(@"Software\Zalmelin\Command Centre");


                if (regKeyTmp != null)
                {
                    arrayTmp = regKeyTmp.GetValueNames();

                    for (int i = 0; i < arrayTmp.Length; i++)
                    {
                        if (arrayTmp[i] == "DatabaseServerMachine")
                        {
                            // RegistryKey.ToString returns the key's full name, starting with
                            // HKEY_LOCAL_MACHINE. The static Registry.GetValue and
                            // Registry.SetValue calls used later need that string form.
                            ccInstallRegKey = Convert.ToString(regKeyTmp);


                        }
                    }

                }
                if (regKeyTmp2 != null)
                {
                    arrayTmp2 = regKeyTmp2.GetValueNames();


                 
                    for (int i = 0; i < arrayTmp2.Length; i++)
                    {
                        if(arrayTmp2[i]== "DatabaseServerMachine")
                        {

                            ccInstallRegKey = Convert.ToString(regKeyTmp2);

                        }
                        
                    }

                }

                // This fallback applies to the first key only: a ServerMachine value also
                // qualifies it.
                if (ccInstallRegKey == null)
                {
                    if (regKeyTmp != null)
                    {
                        string[] arrayTmp3 = regKeyTmp.GetValueNames();

                         

                        for (int i = 0; i < arrayTmp3.Length; i++)
                        {
                            if (arrayTmp3[i] == "ServerMachine")
                            {
                                ccInstallRegKey = Convert.ToString(regKeyTmp);
                                 

                            }
                        }

                    }
                }

                // The last resort is the per-user key, accepted without checking any value. Its
                // path starts with HKEY_CURRENT_USER, so the elevation check below is skipped for
                // it.
                if (ccInstallRegKey == null)
                {
                    RegistryKey regKeyTmp3 = Registry.CurrentUser.OpenSubKey(@"Software\Zalmelin\Command Centre");

                    if (regKeyTmp3 != null)
                    {
                        ccInstallRegKey = Convert.ToString(regKeyTmp3);
                    }
                }
                // if the reg keys could not be found the show the error
                if (ccInstallRegKey == null)
                {
                    // With no key, trace logging cannot be toggled, so the checkbox is disabled.
                    // The later steps still run and fail individually.
                    MessageBox.Show( "Unable to find or access the Command Centre server or workstation registry.\r\nIf this is a workstation make sure the utility is run as the Windows user that uses Command Centre.");

                    debugString = debugString + "Unable to find or access the Command Centre server or workstation registry "+ "\r\n";
                    traceCheckBox.Enabled = false;
                }
                debugString = debugString + "Trace registry path used: " + ccInstallRegKey + "\r\n";
                 
                 
            }
            catch (Exception z)
            {

                debugString = debugString + Convert.ToString(z);
            }
            // Elevation is checked only for an HKLM path, because writing TraceOn there needs it.
            // If ccInstallRegKey is still null, Contains throws and the catch records that instead
            // of prompting.
            try
            {
                if(ccInstallRegKey.Contains("HKEY_LOCAL_MACHINE"))
                {
                    WindowsIdentity identifier = WindowsIdentity.GetCurrent();

                    WindowsPrincipal principal = new WindowsPrincipal(identifier);

                    // Check to see if the user in the principal is in the 
                    // Administrator role on the local computer. 
                    bool isAdministrator = principal.IsInRole(WindowsBuiltInRole.Administrator);
                    if(!isAdministrator)
                    {
                        MessageBox.Show("Please run the utility as an administrator as this is required to collect all the relevant information and enable trace logging.");
                        traceCheckBox.Enabled = false;

                    }
                    debugString = debugString + "Run as admin = " + Convert.ToString(isAdministrator) + "\r\n";
                }


            }
            catch(Exception x)
            {

                debugString = debugString + "Exception checking if HKEY_LOCAL_MACHINE path used: " + Convert.ToString(x) + "\r\n";
            }




            // The value 2 means unknown. Registry.GetValue returns it as the default when the key
            // exists but has no TraceOn value, and the switch then leaves the checkbox as
            // designed, unchecked.
            int traceOn;
            traceOn = 2;


            try
            {
                if (ccInstallRegKey != null)
                {
                   

                    // Convert.ToInt16 accepts the boxed DWORD int returned by Registry.GetValue.
                    traceOn = Convert.ToInt16(Registry.GetValue(ccInstallRegKey, "TraceOn", 2));

                    switch (traceOn)
                    {
                        case 0:

                            traceCheckBox.Checked = false;

                            break;

                        case 1:
                             

                            // Setting Checked to true raises traceCheckBox_CheckedChanged, which
                            // writes the same 1 back to the registry.
                            traceCheckBox.Checked = true;
                            break;

                        default:
                            debugString = debugString + "TraceOn DWORD not found preset \r\n";

                            break;
                    }
                }
            }
            catch (Exception e)
            {
                debugString = debugString + Convert.ToString(e);
            }
        }


         


        /// <summary>
        /// Disposes the designer's component container along with the form.
        /// </summary>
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
            this.Collectbutton = new System.Windows.Forms.Button();
            this.listBox1 = new System.Windows.Forms.ListBox();
            this.traceCheckBox = new System.Windows.Forms.CheckBox();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.backgroundWorker1 = new System.ComponentModel.BackgroundWorker();
            this.controllerIPTextBox = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.controllerPasswordBox = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.checkBox1 = new System.Windows.Forms.CheckBox();
            this.getControllerLogCheckBox = new System.Windows.Forms.CheckBox();
            this.tabPage2 = new System.Windows.Forms.TabPage();
            this.label5 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.changesetsFlagCheckBox = new System.Windows.Forms.CheckBox();
            this.pendingChangesetCheckBox = new System.Windows.Forms.CheckBox();
            this.pivFlagCheckBox = new System.Windows.Forms.CheckBox();
            this.sqlFlagCheckBox = new System.Windows.Forms.CheckBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.label3 = new System.Windows.Forms.Label();
            this.tabControl1.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.tabPage2.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // Collectbutton
            // 
            this.Collectbutton.Location = new System.Drawing.Point(6, 8);
            this.Collectbutton.Name = "Collectbutton";
            this.Collectbutton.Size = new System.Drawing.Size(144, 30);
            this.Collectbutton.TabIndex = 0;
            this.Collectbutton.Text = "Collect Logs";
            this.Collectbutton.UseVisualStyleBackColor = true;
            this.Collectbutton.Click += new System.EventHandler(this.Collectbutton_Click);
            // 
            // listBox1
            // 
            this.listBox1.FormattingEnabled = true;
            this.listBox1.HorizontalScrollbar = true;
            this.listBox1.Location = new System.Drawing.Point(156, 8);
            this.listBox1.Name = "listBox1";
            this.listBox1.Size = new System.Drawing.Size(436, 121);
            this.listBox1.TabIndex = 1;
            this.listBox1.SelectedIndexChanged += new System.EventHandler(this.listBox1_SelectedIndexChanged);
            // 
            // traceCheckBox
            // 
            this.traceCheckBox.AutoSize = true;
            this.traceCheckBox.Location = new System.Drawing.Point(6, 44);
            this.traceCheckBox.Name = "traceCheckBox";
            this.traceCheckBox.Size = new System.Drawing.Size(123, 17);
            this.traceCheckBox.TabIndex = 2;
            this.traceCheckBox.Text = "Enable trace logging";
            this.traceCheckBox.UseVisualStyleBackColor = true;
            this.traceCheckBox.CheckedChanged += new System.EventHandler(this.traceCheckBox_CheckedChanged);
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new System.Drawing.Point(6, 118);
            this.progressBar1.Maximum = 1000;
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.progressBar1.Size = new System.Drawing.Size(144, 10);
            this.progressBar1.TabIndex = 3;
            this.progressBar1.Click += new System.EventHandler(this.progressBar1_Click);
            // 
            // backgroundWorker1
            // 
            this.backgroundWorker1.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorker1_DoWork);
            // 
            // controllerIPTextBox
            // 
            this.controllerIPTextBox.Location = new System.Drawing.Point(136, 108);
            this.controllerIPTextBox.Name = "controllerIPTextBox";
            this.controllerIPTextBox.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.controllerIPTextBox.Size = new System.Drawing.Size(100, 20);
            this.controllerIPTextBox.TabIndex = 0;
            this.controllerIPTextBox.Visible = false;
            this.controllerIPTextBox.TextChanged += new System.EventHandler(this.controllerIPTextBox_TextChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 111);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(64, 13);
            this.label1.TabIndex = 3;
            this.label1.Text = "Controller IP";
            this.label1.Visible = false;
            // 
            // controllerPasswordBox
            // 
            this.controllerPasswordBox.Location = new System.Drawing.Point(117, 13);
            this.controllerPasswordBox.Name = "controllerPasswordBox";
            this.controllerPasswordBox.PasswordChar = '*';
            this.controllerPasswordBox.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.controllerPasswordBox.Size = new System.Drawing.Size(100, 20);
            this.controllerPasswordBox.TabIndex = 1;
            this.controllerPasswordBox.UseSystemPasswordChar = true;
            this.controllerPasswordBox.TextChanged += new System.EventHandler(this.controllerPasswordBox_TextChanged);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(6, 16);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(105, 13);
            this.label2.TabIndex = 4;
            this.label2.Text = "Diagnostic password";
            this.label2.Click += new System.EventHandler(this.label2_Click);
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabPage1);
            this.tabControl1.Controls.Add(this.tabPage2);
            this.tabControl1.Location = new System.Drawing.Point(2, 2);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(606, 160);
            this.tabControl1.TabIndex = 4;
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.checkBox1);
            this.tabPage1.Controls.Add(this.getControllerLogCheckBox);
            this.tabPage1.Controls.Add(this.Collectbutton);
            this.tabPage1.Controls.Add(this.listBox1);
            this.tabPage1.Controls.Add(this.progressBar1);
            this.tabPage1.Controls.Add(this.traceCheckBox);
            this.tabPage1.Location = new System.Drawing.Point(4, 22);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage1.Size = new System.Drawing.Size(598, 134);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = "Command Centre logs";
            this.tabPage1.UseVisualStyleBackColor = true;
            // 
            // checkBox1
            // 
            this.checkBox1.AutoSize = true;
            this.checkBox1.Location = new System.Drawing.Point(6, 67);
            this.checkBox1.Name = "checkBox1";
            this.checkBox1.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.checkBox1.Size = new System.Drawing.Size(139, 17);
            this.checkBox1.TabIndex = 7;
            this.checkBox1.Text = "Include Minidump files   ";
            this.checkBox1.UseVisualStyleBackColor = true;
            this.checkBox1.CheckedChanged += new System.EventHandler(this.checkBox1_CheckedChanged_1);
            // 
            // getControllerLogCheckBox
            // 
            this.getControllerLogCheckBox.AutoSize = true;
            this.getControllerLogCheckBox.Location = new System.Drawing.Point(6, 90);
            this.getControllerLogCheckBox.Name = "getControllerLogCheckBox";
            this.getControllerLogCheckBox.Size = new System.Drawing.Size(134, 17);
            this.getControllerLogCheckBox.TabIndex = 4;
            this.getControllerLogCheckBox.Text = "Include Controller Logs";
            this.getControllerLogCheckBox.UseVisualStyleBackColor = true;
            this.getControllerLogCheckBox.CheckedChanged += new System.EventHandler(this.getControllerLogCheckBox_CheckedChanged);
            // 
            // tabPage2
            // 
            this.tabPage2.Controls.Add(this.label5);
            this.tabPage2.Controls.Add(this.label4);
            this.tabPage2.Controls.Add(this.label1);
            this.tabPage2.Controls.Add(this.controllerIPTextBox);
            this.tabPage2.Controls.Add(this.changesetsFlagCheckBox);
            this.tabPage2.Controls.Add(this.pendingChangesetCheckBox);
            this.tabPage2.Controls.Add(this.pivFlagCheckBox);
            this.tabPage2.Controls.Add(this.sqlFlagCheckBox);
            this.tabPage2.Controls.Add(this.groupBox1);
            this.tabPage2.Location = new System.Drawing.Point(4, 22);
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage2.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.tabPage2.Size = new System.Drawing.Size(598, 134);
            this.tabPage2.TabIndex = 1;
            this.tabPage2.Text = "Additional Config";
            this.tabPage2.UseVisualStyleBackColor = true;
            this.tabPage2.Click += new System.EventHandler(this.tabPage2_Click);
            // 
            // label5
            // 
            this.label5.Location = new System.Drawing.Point(3, 89);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(505, 42);
            this.label5.TabIndex = 14;
            this.label5.Text = "WARNING\r\nUsing the Changesets option can collect a large amount of data. Check wi" +
    "th tech support before using\r\n\r\n\r\n";
            this.label5.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label4.Location = new System.Drawing.Point(257, 11);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(129, 13);
            this.label4.TabIndex = 13;
            this.label4.Text = "Additional information\r\n";
            // 
            // changesetsFlagCheckBox
            // 
            this.changesetsFlagCheckBox.AutoSize = true;
            this.changesetsFlagCheckBox.Location = new System.Drawing.Point(483, 53);
            this.changesetsFlagCheckBox.Name = "changesetsFlagCheckBox";
            this.changesetsFlagCheckBox.Size = new System.Drawing.Size(82, 17);
            this.changesetsFlagCheckBox.TabIndex = 12;
            this.changesetsFlagCheckBox.Text = "Changesets";
            this.changesetsFlagCheckBox.UseVisualStyleBackColor = true;
            this.changesetsFlagCheckBox.CheckedChanged += new System.EventHandler(this.changesetsFlagCheckBox_CheckedChanged);
            // 
            // pendingChangesetCheckBox
            // 
            this.pendingChangesetCheckBox.AutoSize = true;
            this.pendingChangesetCheckBox.Location = new System.Drawing.Point(441, 30);
            this.pendingChangesetCheckBox.Name = "pendingChangesetCheckBox";
            this.pendingChangesetCheckBox.Size = new System.Drawing.Size(124, 17);
            this.pendingChangesetCheckBox.TabIndex = 11;
            this.pendingChangesetCheckBox.Text = "Pending Changesets";
            this.pendingChangesetCheckBox.UseVisualStyleBackColor = true;
            this.pendingChangesetCheckBox.CheckedChanged += new System.EventHandler(this.pendingChangesetCheckBox_CheckedChanged);
            // 
            // pivFlagCheckBox
            // 
            this.pivFlagCheckBox.AutoSize = true;
            this.pivFlagCheckBox.Location = new System.Drawing.Point(322, 53);
            this.pivFlagCheckBox.Name = "pivFlagCheckBox";
            this.pivFlagCheckBox.Size = new System.Drawing.Size(98, 17);
            this.pivFlagCheckBox.TabIndex = 10;
            this.pivFlagCheckBox.Text = "PIV Information";
            this.pivFlagCheckBox.UseVisualStyleBackColor = true;
            this.pivFlagCheckBox.CheckedChanged += new System.EventHandler(this.pivFlagCheckBox_CheckedChanged);
            // 
            // sqlFlagCheckBox
            // 
            this.sqlFlagCheckBox.AutoSize = true;
            this.sqlFlagCheckBox.Location = new System.Drawing.Point(257, 30);
            this.sqlFlagCheckBox.Name = "sqlFlagCheckBox";
            this.sqlFlagCheckBox.Size = new System.Drawing.Size(163, 17);
            this.sqlFlagCheckBox.TabIndex = 9;
            this.sqlFlagCheckBox.Text = "SQL Server performance info";
            this.sqlFlagCheckBox.UseVisualStyleBackColor = true;
            this.sqlFlagCheckBox.CheckedChanged += new System.EventHandler(this.sqlFlagCheckBox_CheckedChanged);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.label3);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.controllerPasswordBox);
            this.groupBox1.Location = new System.Drawing.Point(3, 0);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(248, 84);
            this.groupBox1.TabIndex = 8;
            this.groupBox1.TabStop = false;
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(6, 44);
            this.label3.Name = "label3";
            this.label3.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.label3.Size = new System.Drawing.Size(227, 33);
            this.label3.TabIndex = 5;
            this.label3.Text = "-Only required from 8.40 if the diagnostic password is changed from the default\r\n" +
    " in Server Properties";
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(612, 169);
            this.Controls.Add(this.tabControl1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "Form1";
            this.Text = "Support Log Collection Utility";
            this.tabControl1.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.tabPage1.PerformLayout();
            this.tabPage2.ResumeLayout(false);
            this.tabPage2.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion
        private Button Collectbutton;
        private ListBox listBox1;
        private CheckBox traceCheckBox;
        private ProgressBar progressBar1;
        /// <summary>
        /// Runs backgroundWorker1_DoWork. RunWorkerAsync throws while the worker is busy, so
        /// Collectbutton stays disabled from start until RunWorkerCompleted.
        /// </summary>
        private System.ComponentModel.BackgroundWorker backgroundWorker1;
        private TabControl tabControl1;
        private TabPage tabPage1;
        private TabPage tabPage2;
        /// <summary>
        /// Controller address. The controller part of Collectbutton_Click runs only when this box
        /// holds text.
        /// </summary>
        private TextBox controllerIPTextBox;
        /// <summary>
        /// The diagnostic password is used twice: it is passed to the support tool in the
        /// controllerlog switch and used as the web credential for the controller pages.
        /// </summary>
        private TextBox controllerPasswordBox;
        private Label label2;
        private Label label1;
        private GroupBox groupBox1;
        private Label label5;
        private Label label4;
        private CheckBox changesetsFlagCheckBox;
        private CheckBox pendingChangesetCheckBox;
        private CheckBox pivFlagCheckBox;
        private CheckBox sqlFlagCheckBox;
        private CheckBox getControllerLogCheckBox;
        /// <summary>
        /// The minidump option. DoWork reads it to add the dump folder and the per-user .dmp files.
        /// </summary>
        private CheckBox checkBox1;
        private Label label3;
 

        /// <summary>
        /// Builds a switch list from the checkboxes and starts the newest support tool elevated. It
        /// then starts the background worker and, when an address is entered, runs the controller
        /// checks synchronously on the UI thread. The worker and the controller pass write to
        /// separate folders, and only the worker's completion re-enables the button.
        /// </summary>
        private void Collectbutton_Click(object sender, EventArgs e)
        {
            // run the most recently created support tool if multiple exist
            string supporttoolname = "";
            try
            {

                // The path is built from the process's current directory, not the executable's
                // location. DoWork later looks in the same place for the tool's output file.
                string current = Directory.GetCurrentDirectory()+ "\\bin\\";
                string[] files = Directory.GetFiles(current, "FTSupportTool*");

                int count = files.Length;



                DateTime creationTime = DateTime.MinValue;
               
                // Keeps the file with the latest creation time. Because the comparison is strict,
                // ties go to the file visited first, which is the highest index. With no match the
                // name stays empty, Process.Start below throws and the catch shows the copy
                // instruction.
                for (int i = count - 1; i >= 0; --i)
                {
                    if (File.GetCreationTime(files[i]) > creationTime)
                    {
                        supporttoolname = files[i];
                        creationTime = File.GetCreationTime(files[i]);
                    }

                }

                string arguments = "";


                // Each checked option appends a switch with a leading space. For example, SQL plus
                // PIV gives " /sql /piv".
                if (sqlFlagCheckBox.Checked)
                {
                    arguments += " /sql";
                }

                if (pivFlagCheckBox.Checked)
                {
                    arguments += " /piv";
                }
                if (pendingChangesetCheckBox.Checked)
                {
                    arguments += " /pendingchangesets";
                }

                if (changesetsFlagCheckBox.Checked)
                {
                    arguments += " /changesets";

                }

                if(getControllerLogCheckBox.Checked)
                {
                    // With a password, the switch becomes one quoted argument. The inner Replace
                    // puts a backslash before every double quote and doubles any backslashes just
                    // before it. The outer Replace doubles trailing backslashes so they cannot
                    // escape the closing quote. For example, a\"b becomes a\\\"b and pass\ becomes
                    // pass\\.
                    if (controllerPasswordBox.TextLength > 0)
                    {
                        // quoted, so a password with spaces or quotes reaches the tool as one argument
                        arguments += " \"/controllerlog:" + Regex.Replace(Regex.Replace(controllerPasswordBox.Text, @"(\\*)""", @"$1$1\"""), @"(\\+)$", @"$1$1") + "\"";
                    }
                    else
                    {
                        // Without a password, the tool gets the bare switch.
                        arguments += " /controllerlog";

                    }
                   
                }                 

                // The runas verb asks Windows for elevation. Declining the prompt makes
                // Process.Start throw, which lands in the catch below.
                ProcessStartInfo info = new ProcessStartInfo(supporttoolname, arguments);
                //for elevation 
                info.Verb = "runas";

                Process supportTool = Process.Start(info);


                string supporttoolProcessname = Path.GetFileNameWithoutExtension(supporttoolname);

                // Polls every 200 ms until a process with the tool's file name is visible or the
                // started process has exited. Because this runs on the UI thread, the form does
                // not process messages meanwhile.
                Process[] supportToolRunning = Process.GetProcessesByName(supporttoolProcessname);
                while(supportToolRunning.Length == 0 && !supportTool.HasExited)
                {
                    Thread.Sleep(200);
                    supportToolRunning = null;
                    supportToolRunning = Process.GetProcessesByName(supporttoolProcessname);
                }
                 
                
                
                    listBox1.Items.Add("Running FTSupport Tool...");

                listBox1.Items.Add("Waiting for the FTSupport Tool to complete...");

            }
            catch (Exception z) 
            {
                // Any launch failure is reported here, and execution then continues to the worker
                // start, so the logs are still collected without the tool.
                MessageBox.Show("Unable to run support tool. \r\nCopy the FTSupportTool.exe to the Support Log Collection utility location \\bin folder to run as part of the log collection" + "\r\n\r\n" + z.ToString());
                         
            }

            // The worker starts whether or not the tool launched. It later waits for the tool by
            // process name on its own.
            backgroundWorker1.RunWorkerAsync();
            this.Collectbutton.Enabled = false;
            

            // The controller pass runs on the UI thread while the worker runs in parallel, so the
            // list box fills from both.
            if (controllerIPTextBox.TextLength > 0)
            {


                listBox1.Items.Add("Getting controller logs...");

                // The new address is stored before the comparison, so a declined repeat still
                // leaves controllerIP updated.
                String  oldControllerIP = controllerIP;
                controllerIP = controllerIPTextBox.Text;
                bool areEqual = string.Equals(controllerIP, oldControllerIP);



                if((controllerLogComplete)&&(areEqual))
                {
                    DialogResult result = MessageBox.Show("The controller logs have already collected for " + controllerIP + "\r\n Do you want to run again?", "", MessageBoxButtons.YesNo);

                    
                    if(result == DialogResult.No)
                    {

                        // Returning here skips only the controller pass. The worker is already
                        // running and re-enables the button when it finishes.
                        return;
                    }
                }

            
                        String userfolder = Directory.GetCurrentDirectory()+"\\";

                        // The folder name uses the local date text with "/" and ":" removed,
                        // because Windows forbids them in folder names. Spaces are kept.
                        String currentLocation = "Controller Logs " + Convert.ToString(DateTime.Now);

                        currentLocation = currentLocation.Replace("/", "");
                        currentLocation = currentLocation.Replace(":", "");

                        
                            currentLocation = userfolder + currentLocation + "\\";
                        


                        int port;
                        // The fallback port is used when the ListenPort value is absent.
                        port = 1072;


                Directory.CreateDirectory(currentLocation);

                StreamWriter sw = new StreamWriter(currentLocation+"\\ControllerSupportLog.txt");

                 

                Ping pingSender = new Ping();

                PingOptions options = new PingOptions();
                // DontFragment makes larger echo payloads fail rather than travel in pieces, so
                // the rising sizes below test the path's packet size limit.
                options.DontFragment = true;

                listBox1.Items.Add("Pinging "+controllerIP +"\r\n");


                string data = ""; // long string to try to break up every controller ping

                int pingTimeout = 0;

                int pingSucess = 0;

                int pingFail = 0;

                try

                { sw.Write(Convert.ToString(DateTime.Now) + " Pinging controller" + "\r\n");

                    // Payloads step from 0 to 1440 bytes in 32-byte increments. That is 46 rounds
                    // of 4 echoes, 184 at most. Each round sends the ASCII bytes of data, which
                    // grows by 32 characters after the round.
                    for (int j=0;j<1472; j=j+32)
                    {

                        byte[] buffer = Encoding.ASCII.GetBytes(data);
                        // Each echo waits at most 100 ms.
                        int timeout = 100;

                        for(int i=0;i<4;i++)
                        {
                            PingReply reply = pingSender.Send(controllerIP, timeout, buffer, options);

                            if (reply.Status == IPStatus.Success)
                            {

                                pingSucess = pingSucess + 1;
                                sw.WriteLine("Reply from " + controllerIP + ": time = " + Convert.ToString(reply.RoundtripTime) + "ms : bytes = " + Convert.ToString(buffer.Length));
                            }
                            else

                            {

                                // A failed echo line starts with the IPStatus name, for example
                                // TimedOut.
                                sw.WriteLine(Convert.ToString(reply.Status) + controllerIP + ": time = " + Convert.ToString(reply.RoundtripTime) + "ms : bytes = " + Convert.ToString(buffer.Length));

                                pingFail = pingFail + 1;
                            }
                            // Timeouts were already counted as failures above, so pingTimeout
                            // counts a subset of pingFail.
                            if (reply.Status == IPStatus.TimedOut)
                            {
                                pingTimeout = pingTimeout + 1;
                            }


                               
                        }
                        data = data + "aaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaa";

                        // The check runs after each round of 4, so pinging stops after the round
                        // in which the 26th timeout occurs.
                        if((pingTimeout>25))
                        {
                            sw.Write(Convert.ToString(DateTime.Now) + " Giving up on pinging, "+ Convert.ToString(pingTimeout)+ " timeouts");
                            listBox1.Items.Add("Giving up on pinging, " + Convert.ToString(pingTimeout) + " timeouts");
                            break;
                        }



                    }
                    // The rate is a percentage of all echoes sent. For example, 150 replies out of
                    // 184 gives 81.52, which rounds to 82.
                    double pingRate = ((double)pingSucess / (pingSucess + pingFail))*100;

                    int pingRatePercent = Convert.ToInt32(Math.Round(pingRate, 0));
                   
                    listBox1.Items.Add(Convert.ToString(pingRatePercent)+"% ping success rate");

                    

                }
                catch(System.Exception ex)

                {
                    // Send throws, rather than returning a status, for problems such as an
                    // unresolvable host. The log then gets the exception text.
                    MessageBox.Show("check the IP address is valid");
                    sw.Write("Ping failed for "+ controllerIP + "\r\n"+ Convert.ToString(ex));

                    listBox1.Items.Add("Ping failed for " + controllerIP + "\r\n");
                }

                listBox1.Items.Add("Checking port connection");
                // The port test is skipped when 25 or more echoes timed out.
                if (pingTimeout < 25)
                {
                    try
                    {
                        sw.Write(Convert.ToString(DateTime.Now) + " Checking port connection");
                        // ListenPort is read from the same key the trace settings use. The int
                        // 1072 stands in when it is absent.
                        object listenPort = Registry.GetValue(ccInstallRegKey, "ListenPort", null);

                        if (listenPort == null)
                        {
                            listenPort = Registry.GetValue(ccInstallRegKey, "ListenPort", null);
                        }

                        if (listenPort == null)
                        {
                            sw.Write("\r\n    ListenPort registry entry not configured, using default port 1072");
                            listenPort = 1072;
                        }
                       

                            // Convert.ToInt32 handles both the boxed DWORD and the int fallback.
                            port = Convert.ToInt32(listenPort);

                    try
                    {
                        // TcpClient's constructor connects at once, so constructing it proves the
                        // port accepts connections. A refusal or timeout arrives as a
                        // SocketException.
                        TcpClient client = new TcpClient(controllerIP, port);
                         
                        sw.Write("\r\n"+Convert.ToString(DateTime.Now) + " Port open to controller"+ "\r\n");
                            listBox1.Items.Add("\r\nPort " + Convert.ToString(port) + " open to controller" + "\r\n");
                            client.Close();

                    }

                    catch (SocketException E)
                    {
                    
                            sw.Write("\r\n" +Convert.ToString(DateTime.Now) + " Failed to open port "+ Convert.ToString(port) + " to controller ");
                            listBox1.Items.Add("\r\nFailed to open port " + Convert.ToString(port) + " to controller" + "\r\n");
                            sw.Write(Convert.ToString(E));
                        }
                }
                    catch (System.Exception)
                    {
                        sw.Write(Convert.ToString(DateTime.Now) + " Checking listen port failed... " +"\r\n");
                    }


                    // Records whether the password from the box worked. If not, a second attempt
                    // with a built-in password follows.
                    bool pagesDownloaded = false;

                     

                    // Slashes are stripped to form file names. For example, "/exchange/" becomes
                    // exchange.htm and "//YAFFS/FT/except.log" becomes YAFFSFTexcept.log. Only the
                    // first five entries get .htm, so the repeated firewallmanager and partmanager
                    // entries later in the list save as separate files with no extension.
                    string[] names = { "/exchange/", "/tcpsender/", "/database/memory.htm", "/partmanager/", "/firewallmanager/", "/errlog.txt", "/errback.txt", "/messages-app.txt", "/messages-app-prev.txt", "/messages-sys.txt", "/messages-boot.txt", "/firewallmanager/", "//upload//data/bert/main.ini", "/partmanager/", "//YAFFS/FT/MAIN.INI", "//YAFFS/FT/except.log" };
                    try
                    {
                        string password = controllerPasswordBox.Text;
                        WebClient client = new WebClient();
                        // Every page uses the fixed user name "diagnostic" with the password from
                        // the box.
                        client.Credentials = new NetworkCredential("diagnostic", password);
                        String uri = "http://" + controllerIP + "/debug.";
                        client.DownloadString(uri);

                        // Any failed page aborts the rest of the list and triggers the fallback,
                        // which fetches every page again.
                        for (int i = 0; i < names.Length; i++)
                        {
                            string b = client.DownloadString(uri + names[i]);
                            if (i < 5)
                            {
                                StreamWriter w = new StreamWriter(currentLocation + "\\" + names[i].Replace("/", "") + ".htm");

                                w.Write("http://" + controllerIP + names[i]);

                                w.Write("\r\n" + b);

                                w.Close();
                            }
                            else
                            {
                                StreamWriter w = new StreamWriter(currentLocation + "\\" + names[i].Replace("/", ""));

                                w.Write("http://" + controllerIP + names[i]);

                                w.Write("\r\n" + b);

                                w.Close();
                            }

                        }

 
                        listBox1.Items.Add("\r\nWeb pages dowloaded");
                        sw.Write("\r\n" + Convert.ToString(DateTime.Now) + " Web pages dowloaded using site password");
                        pagesDownloaded = true;

                    }
                    catch (System.Exception q)

                    {
                        sw.Write("\r\n" + Convert.ToString(DateTime.Now) + " Failed getting web page with SeltenorFTxxxxx password");

                        sw.Write(Convert.ToString(q));

                        listBox1.Items.Add("\r\nFailed getting web pages with site password\r\n  -Check web browsing enabled and password correct");

                        pagesDownloaded = false;

                    }

                    // The fallback repeats the download with a built-in password. It skips the
                    // bare-prefix probe and saves every page without the .htm extension.
                    if (!pagesDownloaded)

                    {
                        try

                        {
                            // The built-in password for the fallback attempt.
                            string password = "<DEFAULT_DIAGNOSTIC_PASSWORD>";
                            WebClient client = new WebClient();
                            client.Credentials = new NetworkCredential("diagnostic", password);
                             
                            for (int i = 0; i < names.Length; i++)
                            {

                                string uri = "http://" + controllerIP + "/debug."+names[i];
                                string b = client.DownloadString(uri);


                                StreamWriter w = new StreamWriter(currentLocation + "\\" + names[i].Replace("/", ""));

                                w.Write("http://" + controllerIP + names[i]);

                                w.Write("\r\n" + b);

                                w.Close();
                            
                            }


                            listBox1.Items.Add("\r\nWeb pages dowloaded using default password");
                            sw.Write("\r\n" + Convert.ToString(DateTime.Now) + " Web pages dowloaded using default password");
                            pagesDownloaded = true;



                        }
                        catch (System.Exception q)

                        {

                            sw.Write("\r\n" + Convert.ToString(DateTime.Now) + " Failed getting web page with default password");
                         
                            sw.Write(Convert.ToString(q));
                            listBox1.Items.Add("\r\nFailed getting web pages with default password");

                            // Reached only when both passwords failed. pagesDownloaded stays
                            // false.
                            MessageBox.Show("Unable to retrive controller logs: \r\n Make sure dip switch 1 is on or Enable WWW Connections is overriden on in the Controller Status and Overrides tab");
                            pagesDownloaded = false;

                        }
                    }





 
                }


                listBox1.Items.Add("\r\nController log collection complete");
                // Blocks the UI thread for 3 s before the log is closed and the pass marked
                // complete.
                System.Threading.Thread.Sleep(3000);
                    



                sw.Close();
                 

                // Marks the pass complete, so the next click for the same address asks before
                // collecting again. This also happens when the ping, port or page steps failed.
                controllerLogComplete = true;

            }




             

        }

        /// <summary>
        /// Designer-wired handlers with no body. Selecting a line or clicking the progress bar does
        /// nothing.
        /// </summary>
        private void listBox1_SelectedIndexChanged(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Writes TraceOn under ccInstallRegKey: 1 when checked and 0 when cleared. The
        /// constructor's checkbox sync also fires this handler.
        /// </summary>
        private void traceCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                if (traceCheckBox.Checked)
                {

                    // An int value is stored as a DWORD.
                    Registry.SetValue(ccInstallRegKey, "TraceOn", 1);

                }

                if (!traceCheckBox.Checked)
                {

                    Registry.SetValue(ccInstallRegKey, "TraceOn", 0);

                }


            }
            catch (Exception t)
            {

                MessageBox.Show("Unable to change trace registry value, you may not have access to the registry: \r\n\r\nSet the TraceOn DWORD to 1 to enable trace \r\n \r\n"+ Convert.ToString(t));

                // After one failure the checkbox is disabled, so no further writes are attempted
                // this session.
                traceCheckBox.Enabled = false;
            }
        }

        private void progressBar1_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Runs on the worker thread and collects into one timestamped folder, in order: installed
        /// programs, the SQL error log, application logs, minidumps, per-user logs and middleware
        /// logs. It finishes by waiting for the support tool and moving its output file in. Most
        /// steps catch their own failures and append them to errorlog.txt. The installed-programs
        /// step has no catch, so a failure there ends DoWork and reaches RunWorkerCompleted as
        /// e.Error.
        /// </summary>
        private void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
        {

            // Uses the same current directory that Collectbutton_Click searched, so the tool's
            // output is found in this same place.
            string current = Directory.GetCurrentDirectory()+"\\";


            // The same date clean-up as the controller folder is applied, with "/" and ":"
            // removed.
            String userfolder = "CCFT Log " + Convert.ToString(DateTime.Now);
                    userfolder = userfolder.Replace("/", "");
                    userfolder = userfolder.Replace(":", "");


            userfolder = current + userfolder + "\\";

            Directory.CreateDirectory(userfolder);



            string winUserFolder = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);

 

            String SQLerrorlogLocation = userfolder + "SQLErrorlog.txt";


            string registry_key = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";

            // Create Installed Programs Log file
            StreamWriter installedProgramsWriter = new StreamWriter(userfolder + "\\InstalledPrograms.txt");


            string buffer = "";
            // The registry view is that of the running process. Subkeys without a DisplayName are
            // skipped. Each line reads DisplayName,InstallDate,Version.VersionMajor.VersionMinor,
            // with missing values left empty. For example, a key with only DisplayName Foo gives
            // "Foo,,..".
            using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(registry_key))
            {
                foreach (String keyName in key.GetSubKeyNames())
                {
                    using (Microsoft.Win32.RegistryKey subkey = key.OpenSubKey(keyName))
                    {
                        if (subkey.GetValue("DisplayName") != null)
                        {
                            buffer = buffer + (subkey.GetValue("DisplayName")) + ",";
                            buffer = buffer + (subkey.GetValue("InstallDate")) + ",";
                            buffer = buffer + (subkey.GetValue("Version")) + ".";
                            buffer = buffer + (subkey.GetValue("VersionMajor")) + ".";
                            buffer = buffer + (subkey.GetValue("VersionMinor")) + "\r\n";
                             


                        }
                    }

                }
            }

            installedProgramsWriter.Write(buffer);


            // Recursively lists version details for every file under this fixed folder. If the
            // folder is missing, GetFiles throws and the catch writes "not found" instead.
            string folderB = "c:\\program files\\bosch\\vms\\bin\\";
            installedProgramsWriter.Write("\r\nFileVersions in " + folderB + ":\r\n");

            try
            {

                // FileVersionInfo.ToString gives a multi-line block of version fields for each
                // file.
                foreach (string item in Directory.GetFiles(folderB, "*", SearchOption.AllDirectories))
                    installedProgramsWriter.Write(FileVersionInfo.GetVersionInfo(item) + "\r\n");
                 

            }
            catch
            {
                installedProgramsWriter.Write(folderB+" not found");
            }

            installedProgramsWriter.Close();


            SqlConnection conn = null;
            try
            {

                string SQLInst;
                // The server name comes from the DatabaseServerMachine value of the chosen key. A
                // missing value becomes an empty Data Source, which fails at Open and is logged by
                // the catch.
                SQLInst = Convert.ToString(Registry.GetValue(ccInstallRegKey, "DatabaseServerMachine", null));
                conn = new SqlConnection(@"Data Source="+SQLInst+ ";Integrated Security=SSPI;");



                // The connection text is written first, so the log shows which server was tried.
                File.AppendAllText(SQLerrorlogLocation, @"Data Source=" + SQLInst + ";Integrated Security=SSPI;Connection Timeout=5");

                SqlCommand cmd = new SqlCommand();
                    cmd.CommandText = "exec sp_readerrorlog";
                    cmd.CommandType = CommandType.Text;
                conn.Open();



                cmd.Connection = conn;

                // sp_readerrorlog returns the current SQL Server error log. The first column is
                // read as a date and the rest as strings.
                SqlDataReader reader = cmd.ExecuteReader();
                var numberOfColumns = reader.FieldCount;

                if (reader.HasRows)
                {
                    while (reader.Read())
                    {
                        // Each row starts on a new line, with its fields joined by ", ", for
                        // example "<timestamp>, spid7s, Recovery is complete.".
                        File.AppendAllText(SQLerrorlogLocation, "\r\n");



                        for (int i = 0; i < numberOfColumns; i++)
                        {


                            if (i == 0)
                            {
                                File.AppendAllText(SQLerrorlogLocation, Convert.ToString(reader.GetDateTime(i)));
                            }
                            else
                            {


                                File.AppendAllText(SQLerrorlogLocation, ", " + reader.GetString(i));
                            }
                        }





                    }
                }
                conn.Close();
            }



            catch (Exception ex)
            {
                
                File.AppendAllText(SQLerrorlogLocation, "\r\n"+Convert.ToString(DateTime.Now) + " " + Convert.ToString(ex));
                // The box is shown from the worker thread, and collection continues after it is
                // dismissed.
                MessageBox.Show("Failed to get the SQL error logs:\r\nThe user running the utility may not have SQL access or SQL may not be accessable.\r\n\r\n" + ex.Message);
               


            }
            finally
            {
                // Closes the connection on both the success and the failure path.
                if (conn != null)
                {
                    conn.Close();
                }
            }
    

            // Get the zalmelin log files


            string logLocationTmp = userfolder + "LOG\\";
            // Application logs go into the LOG subfolder.
            Directory.CreateDirectory(logLocationTmp);
            

            String errorlog = userfolder + "\\errorlog.txt";
            // The form's ProductVersion is recorded first, so every error log names the utility
            // build.
            File.AppendAllText(errorlog, "Support log utility version: " + ProductVersion);





            String commonappdataLoc = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            String logLocation = commonappdataLoc + @"\Zalmelin\Command Centre\";




            try
            {
                String[] logFileArray;
                String fileTmp;
                String copytmp;
                int count2;

                // Copies only top-level *.log files. Each name is made relative by cutting the
                // source folder prefix, and copies do not overwrite because the target folder is
                // new.
                logFileArray = System.IO.Directory.GetFiles(logLocation, "*.log");

                count2 = logFileArray.Length;

                for (int i = 0; i < count2; i++)
                {
                    copytmp = logFileArray[i];
                    fileTmp = copytmp.Replace(logLocation, "");

                    File.Copy(logFileArray[i], logLocationTmp + fileTmp);
                }


                // These two files are removed from the collection folder if present.
                if (System.IO.File.Exists(logLocationTmp + "CommandCentre.lic"))
                {
                    System.IO.File.Delete(logLocationTmp + "CommandCentre.lic");
                }
                if(System.IO.File.Exists(logLocationTmp + "CommandCentre.bak"))
                {
                    System.IO.File.Delete(logLocationTmp + "CommandCentre.bak");
                }



            }
            catch (Exception ex)
            {
                 
                File.AppendAllText(errorlog, "\r\n" + Convert.ToString(DateTime.Now) + " Retrieving " + logLocation);
                File.AppendAllText(errorlog, "\r\n" + Convert.ToString(DateTime.Now) + " " + Convert.ToString(ex));
            }

            // Get the minidump files
            if (checkBox1.Checked)
            {
                // The dump folder is the MiniDump subfolder of the application log folder. It is
                // mirrored into LOG\MiniDump.
                File.AppendAllText(errorlog, Convert.ToString(DateTime.Now) + " Copying dumps to log collection folder");
                string logMDLocation = logLocationTmp + "MiniDump\\";
                Directory.CreateDirectory(logMDLocation);
                string logMDLocationTmp = logLocation + "MiniDump\\";

                try
                {
                    //Get the size of the Dumps folder
                    string[] filesTmp = Directory.GetFiles(logMDLocationTmp, "*.*", SearchOption.AllDirectories);

                    long size = 0;
                    // Adds up the byte size of every file in the tree before deciding whether to
                    // ask.
                    for (int i = 0; i < filesTmp.Length; i++)
                    {
                        long len = new FileInfo(filesTmp[i]).Length;

                        size = size + len;
                    }

                    // 104857600 bytes is 100 × 1024 × 1024. The prompt shows whole megabytes, so
                    // for example 157286400 bytes reads as 150MB.
                    if (size > 104857600)   //more than 100Mb
                    {
                        //Ask if user wants to copy large files
                        DialogResult result = MessageBox.Show($"The MiniDump folder is {Convert.ToString(size / (1024 * 1024))}MB, do you want to include these?", "", MessageBoxButtons.YesNo);

                        if (result == DialogResult.Yes)
                        {
                            // Subfolders are recreated by swapping the source prefix for the
                            // destination prefix. Files are then copied the same way without
                            // overwriting.
                            foreach (string dirPath in Directory.GetDirectories(logMDLocationTmp, "*", SearchOption.AllDirectories))
                                Directory.CreateDirectory(dirPath.Replace(logMDLocationTmp, logMDLocation));

                            //Copy all the files
                            foreach (string newPath in Directory.GetFiles(logMDLocationTmp, "*.*", SearchOption.AllDirectories))
                                File.Copy(newPath, newPath.Replace(logMDLocationTmp, logMDLocation), false);

                            File.AppendAllText(errorlog, Convert.ToString(DateTime.Now) + " Finished copying dumps to log collection folder");
                        }
                    }
                    else
                    {
                        foreach (string dirPath in Directory.GetDirectories(logMDLocationTmp, "*", SearchOption.AllDirectories))
                            Directory.CreateDirectory(dirPath.Replace(logMDLocationTmp, logMDLocation));

                        //Copy all the files
                        foreach (string newPath in Directory.GetFiles(logMDLocationTmp, "*.*", SearchOption.AllDirectories))
                            File.Copy(newPath, newPath.Replace(logMDLocationTmp, logMDLocation), false);

                        File.AppendAllText(errorlog, Convert.ToString(DateTime.Now) + " Finished copying dumps to log collection folder");

                    }



                }
                catch (Exception ex)
                {
                    File.AppendAllText(errorlog, "\r\n" + Convert.ToString(DateTime.Now) + " Retrieveing " + logLocation);
                    File.AppendAllText(errorlog, "\r\n" + Convert.ToString(DateTime.Now) + " " + Convert.ToString(ex));
                }

            }




            // Get the client machines log files
            String usrAppLocation = winUserFolder + @"\AppData\Local\Zalmelin\Command Centre\";


            try
            {

                string loguserprofilelocation = userfolder + "USER LOG\\";
                Directory.CreateDirectory(loguserprofilelocation);

                String[] logFileArray;

                int  count;
                // This throws if the per-user folder is missing, which sends the whole user
                // section to the catch.
                logFileArray = Directory.GetFiles(winUserFolder + @"\AppData\Local\Zalmelin\Command Centre\");
                count = logFileArray.Length;





                foreach (string dirPath in Directory.GetDirectories(usrAppLocation, "*", SearchOption.AllDirectories))
                    Directory.CreateDirectory(dirPath.Replace(usrAppLocation, loguserprofilelocation));

                //Copy all the log files
                foreach (string newPath in Directory.GetFiles(usrAppLocation, "*.log", SearchOption.AllDirectories))
                    File.Copy(newPath, newPath.Replace(usrAppLocation, loguserprofilelocation), false);

                // The same mirrored tree gets .dmp files only when the minidump option is checked.
                if(checkBox1.Checked)
                {
                    foreach (string dirPath in Directory.GetDirectories(usrAppLocation, "*", SearchOption.AllDirectories))
                        Directory.CreateDirectory(dirPath.Replace(usrAppLocation, loguserprofilelocation));

                    //Copy all the dump files
                    foreach (string newPath in Directory.GetFiles(usrAppLocation, "*.dmp", SearchOption.AllDirectories))
                        File.Copy(newPath, newPath.Replace(usrAppLocation, loguserprofilelocation), false);



                }



            }


            catch (Exception ex)
            {

                File.AppendAllText(errorlog, "\r\n" + Convert.ToString(DateTime.Now) + " Retrieving User logs folder: " + usrAppLocation + " logs");
                File.AppendAllText(errorlog, "\r\n" + Convert.ToString(DateTime.Now) + " " + Convert.ToString(ex));
            }



            // Retrives FMF logs location

            String zalmelinregloc = null;
            // The middleware install path is looked up in two 32-bit registry locations, and its
            // Log folder is copied into "FMF Logs".
            String cardaxregloc = null;
            string mwInstallPath = null;
            String FMFlocTmp = null;
            

            try
            {
                // Convert.ToString of a missing key is the empty string, so the checks below skip
                // it. A found key yields its full name for Registry.GetValue.
                zalmelinregloc = Convert.ToString(Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\WOW6432Node\Seltenor\Command Centre FT"));
                cardaxregloc = Convert.ToString(Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\WOW6432Node\Zalmelin\Middleware Framework"));

               if (zalmelinregloc != "")
               {
                        mwInstallPath = Convert.ToString(Registry.GetValue(zalmelinregloc, "FMF Install Path", null));
                        FMFlocTmp = userfolder + "FMF Logs\\";

                }

                // Checked after the first, so when both keys exist, this one's Install Path is
                // used.
                if (cardaxregloc != "")
                {
                        mwInstallPath = Convert.ToString(Registry.GetValue(cardaxregloc, "Install Path", null));
                        FMFlocTmp = userfolder + "FMF Logs\\";

                }

                // Writes each looked-up value followed by a marker digit 1 to 4, so empty values
                // can still be told apart in the log.
                File.AppendAllText(errorlog, "\r\n" + Convert.ToString(DateTime.Now) + zalmelinregloc +"1\r\n"+ cardaxregloc + "2\r\n" + mwInstallPath+ "3\r\n"+FMFlocTmp+ "4\r\n test \r\n");




                // A missing path value converts to the empty string and takes the else branch.
                if (mwInstallPath != "")
                    {



                        Directory.CreateDirectory(FMFlocTmp);
                        String[] logFileArray;
                        // Copies top-level *.log files from the Log folder under the install path,
                        // keeping their file names.
                        logFileArray = System.IO.Directory.GetFiles(mwInstallPath + @"\Middleware Framework\Log\", "*.log");
                        for (int i=0;i<logFileArray.Length;i++)
                               {
                            File.Copy(logFileArray[i], FMFlocTmp + logFileArray[i].Replace(mwInstallPath + @"\Middleware Framework\Log\", ""));
                               }
                    }
                else
                    {
                        File.AppendAllText(errorlog, "\r\n" + Convert.ToString(DateTime.Now) + " Registry for FMF Log location not found\r\n");
                }
            }




              catch (Exception ex)
                {
                    File.AppendAllText(errorlog, "\r\n" + Convert.ToString(DateTime.Now) + " Failed to find FMF location\r\n" + Convert.ToString(ex));

                }



            string[] files;
             

            // Picks the tool by the same newest-creation-time rule as Collectbutton_Click, so both
            // refer to the same process name.
            files = System.IO.Directory.GetFiles(current+"\\bin\\", "FTSupportTool*");
             

            

            int toolCount = files.Length;



            DateTime creationTime2 = DateTime.MinValue;
            String FTSupportToolfile = "";


            for (int i = toolCount - 1; i >= 0; --i)
            {
                if (File.GetCreationTime(files[i]) > creationTime2)
                {
                    FTSupportToolfile = files[i];
                    creationTime2 = File.GetCreationTime(files[i]);
                }

            }
            // Process names have no extension, so the lookup uses the bare file name.
            FTSupportToolfile = Path.GetFileNameWithoutExtension(FTSupportToolfile);

            // If the tool never started or has already finished, the wait loop is skipped at once.
            Process[] supportToolRunning2 = Process.GetProcessesByName(FTSupportToolfile);

                
            // wait while the support tool is still running
            while (supportToolRunning2.Length != 0)
            {
                    // Polls once a second until no process with that name remains, then pauses a
                    // further 3 s.
                    Thread.Sleep(1000);
                    supportToolRunning2 = null;
                    supportToolRunning2 = Process.GetProcessesByName(FTSupportToolfile);
            }
            
                Thread.Sleep(3000);





             if (supportToolRunning2.Length == 0)
            {
                // Retrieve the support file once the support tool is completed and not running if no FTSupport tool is found, just catch and move on.
                try
                {
                    File.AppendAllText(errorlog, "\r\n" + Convert.ToString(DateTime.Now) + " Copying support tool " );
                    File.AppendAllText(errorlog, "\r\nSupport tools currently runnning = " + Convert.ToString(files.Length));
                    File.AppendAllText(errorlog, "\r\nSupport tool running name ="+FTSupportToolfile);

                    // Moves the tool's output from the working directory. A missing file, or a
                    // same-named file already in the target, throws and is logged.
                    File.Move(current + "FTSupportInfo.txt", userfolder + "FTSupportInfo.txt");
                     

                }
                catch (Exception z)
                {
                    MessageBox.Show("Check if the FTSupportInfo.txt file is in:\r\n" + current + "\r\nIf it is not, please run the FTSupportTool.exe and send the FTSupportInfo.txt file ");
                    File.AppendAllText(errorlog, "\r\n" + Convert.ToString(DateTime.Now) + " Failed copying the support tool ");
                    File.AppendAllText(errorlog, "\r\n" + Convert.ToString(DateTime.Now) + " " + z.ToString());
                }

                
            }
        }

        /// <summary>
        /// Copies the reported percentage to the progress bar, whose range runs from 0 to 1000.
        /// </summary>
        private void backgroundWorker1_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            this.progressBar1.Value = e.ProgressPercentage;

        }

        /// <summary>
        /// Runs on the UI thread after DoWork returns or throws.
        /// </summary>
        private void backgroundWorker1_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {

            // e.Error holds any exception that escaped DoWork, such as a failure in the
            // installed-programs step.
            if (e.Error != null)
            {
                MessageBox.Show(e.Error.Message);
            }
            else
            {
                listBox1.Items.Add("Log collection complete");
                listBox1.Items.Add("Please zip and send the log folders ");
            }
            // Re-enabling the button here, and nowhere else, keeps RunWorkerAsync from being
            // called while the worker is busy.
            this.Collectbutton.Enabled = true;


        }

        private void controllerIPTextBox_TextChanged(object sender, EventArgs e)
        {

        }

        private void controllerPasswordBox_TextChanged(object sender, EventArgs e)
        {

        }

        private void controllerTextBox_TextChanged(object sender, EventArgs e)
        {

        }

        private void tabPage2_Click(object sender, EventArgs e)
        {

        }

        private void checkBox1_CheckedChanged(object sender, EventArgs e)
        {
            
        }

        private void controllerIPTextBox2_TextChanged(object sender, EventArgs e)
        {

        }

        private void label2_Click(object sender, EventArgs e)
        {

        }

        private void sqlFlagCheckBox_CheckedChanged(object sender, EventArgs e)
        {
 
        }

        private void pivFlagCheckBox_CheckedChanged(object sender, EventArgs e)
        {

        }

        private void pendingChangesetCheckBox_CheckedChanged(object sender, EventArgs e)
        {
        }

        private void changesetsFlagCheckBox_CheckedChanged(object sender, EventArgs e)
        {
        }

        private void getControllerLogCheckBox_CheckedChanged(object sender, EventArgs e)
        {
        }

        private void checkBox1_CheckedChanged_1(object sender, EventArgs e)
        {

        }
    }
}
