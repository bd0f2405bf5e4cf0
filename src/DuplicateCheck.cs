/*
 * Shown starts the worker with Folder, DoWork calls OutlookHelper on the worker thread with the
 * worker's ReportProgress as its callback, ProgressChanged sets the bar, and RunWorkerCompleted
 * writes the count or the error into the label and enables Close.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Microsoft.Office.Interop.Outlook;

namespace QuadaLia
{
    /// <summary>
    /// Removes the duplicated mails of Folder when shown: runs OutlookHelper.DuplicateCheck in the
    /// background, shows its two passes in the progress bar, then how many mails were moved.
    /// </summary>
    public class DuplicateCheck : Form
    {
        private Label labelStatus;
        private ProgressBar progressBar1;
        private Button buttonClose;
        private BackgroundWorker backgroundWorker1;

        public MAPIFolder Folder;

        public DuplicateCheck()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.labelStatus = new System.Windows.Forms.Label();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.buttonClose = new System.Windows.Forms.Button();
            this.backgroundWorker1 = new System.ComponentModel.BackgroundWorker();
            this.SuspendLayout();
            // 
            // labelStatus
            // 
            this.labelStatus.Location = new System.Drawing.Point(12, 9);
            this.labelStatus.Name = "labelStatus";
            this.labelStatus.Size = new System.Drawing.Size(316, 20);
            this.labelStatus.TabIndex = 0;
            this.labelStatus.Text = "Checking for duplicated email...";
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new System.Drawing.Point(12, 32);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(316, 20);
            this.progressBar1.TabIndex = 1;
            // 
            // buttonClose
            // 
            this.buttonClose.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonClose.Enabled = false;
            this.buttonClose.Location = new System.Drawing.Point(253, 62);
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.Size = new System.Drawing.Size(75, 23);
            this.buttonClose.TabIndex = 2;
            this.buttonClose.Text = "Close";
            this.buttonClose.UseVisualStyleBackColor = true;
            // 
            // backgroundWorker1
            // 
            this.backgroundWorker1.WorkerReportsProgress = true;
            this.backgroundWorker1.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorker1_DoWork);
            this.backgroundWorker1.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.backgroundWorker1_ProgressChanged);
            this.backgroundWorker1.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.backgroundWorker1_RunWorkerCompleted);
            // 
            // DuplicateCheck
            // 
            this.AcceptButton = this.buttonClose;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(340, 97);
            this.ControlBox = false;
            this.Controls.Add(this.labelStatus);
            this.Controls.Add(this.progressBar1);
            this.Controls.Add(this.buttonClose);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "DuplicateCheck";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Remove Duplicated Email";
            this.Shown += new System.EventHandler(this.DuplicateCheck_Shown);
            this.ResumeLayout(false);

        }

        private void DuplicateCheck_Shown(object sender, EventArgs e)
        {
            this.labelStatus.Text = "Checking '" + this.Folder.Name + "' for duplicated email...";
            this.backgroundWorker1.RunWorkerAsync(this.Folder);
        }

        private void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
        {
            OutlookHelper oh = new OutlookHelper();
            // ReportProgress raises ProgressChanged on the UI thread, so the helper's percent
            // reaches the bar without this worker thread touching controls.
            oh.updateStatus = new DuplicateCheckDelegate(this.backgroundWorker1.ReportProgress);
            // The returned count becomes e.Result; an exception thrown here lands in e.Error of
            // RunWorkerCompleted instead.
            e.Result = oh.DuplicateCheck((MAPIFolder)e.Argument);
        }

        private void backgroundWorker1_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // The percent must stay within the bar's default range of 0 to 100, or setting Value
            // throws.
            this.progressBar1.Value = e.ProgressPercentage;
        }

        /// <summary>
        /// Shows how many copies were moved and lets the dialog close.
        /// </summary>
        private void backgroundWorker1_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            this.progressBar1.Value = 100;
            if (e.Error != null)
            {
                this.labelStatus.Text = "The check stopped: " + e.Error.Message;
            }
            else
            {
                this.labelStatus.Text = e.Result + " duplicated email(s) moved to Deleted Items.";
            }
            // With ControlBox off, this button is the only way out, so the dialog can't be closed
            // while the worker runs.
            this.buttonClose.Enabled = true;
            this.buttonClose.Focus();
        }
    }
}
