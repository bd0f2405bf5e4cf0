using System.Windows.Forms;

namespace QuadaLia
{
    /// <summary>
    /// The 3-pixel strip that stands at the docked screen edge while the main window hides.
    /// Mouse moves over it reach Program's MouseMoveFilter, which brings the window back.
    /// </summary>
    public class DockForm : Form
    {
        public DockForm()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // DockForm
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackColor = System.Drawing.SystemColors.ActiveCaption;
            this.ClientSize = new System.Drawing.Size(3, 300);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MinimumSize = new System.Drawing.Size(1, 1);
            this.Name = "DockForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "DockForm";
            this.ResumeLayout(false);

        }
    }
}
