/*
 * Starts the application after checking that Outlook can be automated, that MAPIConcubine.dll sits
 * beside the executable, and that no other process with the same product name is running; a failed
 * check shows a message and exits. It then installs a message filter and runs Form1, kept in a
 * static field so the filter can reach it. The filter calls the form's appear on mouse moves and
 * enables its dock timer when the mouse leaves.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using MAPIConcubine;

namespace QuadaLia
{
    static class Program
    {
        public static Form1 frm;

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            OutlookCheck oc = new OutlookCheck();
            if (!oc.IsOutlookInstalled())
            {
                MessageBox.Show("Outlook 2003 and up must be installed.", System.Windows.Forms.Application.ProductName);
                return;
            }

            // Looked for beside the program, where it is loaded from.
            if (!File.Exists(Path.Combine(System.Windows.Forms.Application.StartupPath, "MAPIConcubine.dll")))
            {
                MessageBox.Show("Missing MAPIConcubine.dll", System.Windows.Forms.Application.ProductName);
                return;
            }

            Process[] processes = Process.GetProcessesByName(System.Windows.Forms.Application.ProductName);
            // The list includes the current process, so more than one match means another instance
            // is running.
            if (processes.Length > 1)
            {
                MessageBox.Show("There is already another instance of the application running " + processes.Length,
                    System.Windows.Forms.Application.ProductName);
                Application.Exit();
                return;
            }

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            Application.AddMessageFilter(new MouseMoveFilter());
            frm = new Form1();
            Application.Run(frm);

        }
    }

    public class MouseMoveFilter : IMessageFilter
    {
        private const int WM_MOUSELEAVE = 0x2A3;
        private const int WM_NCMOUSEMOVE = 0xA0;
        private const int WM_MOUSEMOVE = 0x200;
        private const int WM_NCMOUSELEAVE = 0x2A2;
        private const int WM_MOUSEHOVER = 0x2A1;
        private const int WM_NCMOUSEHOVER = 0x2A0;

        public bool PreFilterMessage(ref Message m)
        {

            switch (m.Msg)
            {
                case WM_MOUSEMOVE:
                case WM_NCMOUSEMOVE:
                    Program.frm.appear();
                    break;
                case WM_NCMOUSELEAVE:
                case WM_MOUSELEAVE:
                    Program.frm.timerDock.Enabled = true;
                    break;
            }
            // Returning false lets every message continue to its window; the filter only observes.
            return false;
        }
    }
}
