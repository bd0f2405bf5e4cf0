/*
 * Shows a fixed, read-only help text with an OK button that both Enter and Escape press to close
 * it.
 */
using System.Windows.Forms;

namespace QuadaLia
{
    /// <summary>
    /// Menu > Help: how to use the window.
    /// </summary>
    public class HelpForm : Form
    {
        private TextBox textBoxHelp;
        private Button buttonOK;

        public HelpForm()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.textBoxHelp = new System.Windows.Forms.TextBox();
            this.buttonOK = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // textBoxHelp
            // 
            this.textBoxHelp.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textBoxHelp.Location = new System.Drawing.Point(12, 12);
            this.textBoxHelp.Multiline = true;
            this.textBoxHelp.Name = "textBoxHelp";
            this.textBoxHelp.ReadOnly = true;
            this.textBoxHelp.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.textBoxHelp.Size = new System.Drawing.Size(416, 270);
            this.textBoxHelp.TabIndex = 1;
            this.textBoxHelp.Text = "Type part of a folder name in the text box to list the matching folders of every Outlook store; an empty box lists all. Enter runs the search again, Down moves into the list. Click a column header to sort, again to reverse.\r\n\r\n" +
                "Double-click a folder or press Enter to open it in Outlook.\r\n\r\n" +
                "To move the mails selected in Outlook into a folder, right-click it and choose \"Move selected mails to this folder\", select it and press Ctrl+V, or drag the mails from Outlook onto it.\r\n\r\n" +
                "Favorites: add folders from the context menu or by dragging them into the lower list, drag a favorite onto another to reorder, remove with the context menu or Delete.\r\n\r\n" +
                "\"Remove Duplicated Email\" in the context menu, or Menu > Check Inbox for Duplicate Email, moves the later copies of a mail to Deleted Items. Menu > Monitor Inbox for Duplicate Email does it for each new mail.\r\n\r\n" +
                "Ctrl+A selects every folder of a list. Ctrl+Q shrinks the window and brings it back. Moved near the left or right screen edge, the window docks there and hides when it loses focus; move the mouse to that edge to bring it back.";
            // 
            // buttonOK
            // 
            this.buttonOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonOK.Location = new System.Drawing.Point(353, 292);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(75, 23);
            this.buttonOK.TabIndex = 0;
            this.buttonOK.Text = "OK";
            this.buttonOK.UseVisualStyleBackColor = true;
            // 
            // HelpForm
            // 
            this.AcceptButton = this.buttonOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonOK;
            this.ClientSize = new System.Drawing.Size(440, 327);
            this.Controls.Add(this.textBoxHelp);
            this.Controls.Add(this.buttonOK);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "HelpForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "QuadaLia Help";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
