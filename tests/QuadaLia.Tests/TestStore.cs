using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using QuadaLia.Properties;

namespace QuadaLia.Tests
{
    /// <summary>
    /// A store of the stand-in Outlook in a temporary folder, and a Form1 started on it.
    /// </summary>
    public class TestStore : IDisposable
    {
        public readonly string Root;
        public Form1 Form;

        public TestStore()
        {
            OutlookHost.Host.Install();
            this.Root = Path.Combine(Path.GetTempPath(), "quadalia-" + Guid.NewGuid().ToString("N"));
            foreach (string folder in new[] { "Personal Folders/Inbox", "Personal Folders/Deleted Items", "Personal Folders/Archive/2025", "Personal Folders/Calendar", "Second/Inbox" })
            {
                Directory.CreateDirectory(this.PathOf(folder));
            }
            Environment.SetEnvironmentVariable("OUTLOOK_STORE", this.Root);
            File.Delete(FavFile);
            // As at the first start; Mono's Settings.Reset keeps what an earlier run saved.
            Settings.Default.top = -1;
            Settings.Default.topmost = true;
            Settings.Default.dupemailcheck = false;
            Form1.DuplicateEmailCheck = false;
        }

        public static string FavFile
        {
            get { return Application.StartupPath + "/fav.lst"; }
        }

        public string PathOf(string entryID)
        {
            return Path.Combine(this.Root, entryID);
        }

        /// <summary>
        /// Writes a mail with this Message-ID, received the given hours ago.
        /// </summary>
        public string Mail(string entryID, string messageID, double hoursAgo)
        {
            File.WriteAllText(this.PathOf(entryID), "From: a@example.org\r\nSubject: " + entryID + "\r\nMessage-ID: " + messageID + "\r\n\r\nBody\r\n");
            File.SetLastWriteTime(this.PathOf(entryID), DateTime.Now.AddHours(-hoursAgo));
            return entryID;
        }

        /// <summary>
        /// A new mail arrives in the Inbox of the first store, written whole elsewhere first.
        /// </summary>
        public void Deliver(string name, string messageID)
        {
            this.Mail(name, messageID, 0);
            File.Move(this.PathOf(name), this.PathOf("Personal Folders/Inbox/" + name));
        }

        /// <summary>
        /// Outlook's window shows the folder with these mails selected.
        /// </summary>
        public void Explorer(string folder, params string[] selection)
        {
            File.WriteAllText(this.PathOf("explorer.txt"), folder + "\n" + string.Join("\n", selection) + "\n");
        }

        /// <summary>
        /// Shows Form1 and waits until its background load of the folders is done.
        /// </summary>
        public Form1 Start()
        {
            this.Form = new Form1();
            // Away from the screen edges, so that the window neither docks nor hides unless saved
            // settings place it there.
            this.Form.StartPosition = FormStartPosition.Manual;
            this.Form.Location = new System.Drawing.Point(100, 60);
            this.Form.Show();
            this.WaitFor(() => this.Get<ListView>("listView1").Enabled);
            return this.Form;
        }

        public void WaitFor(Func<bool> done)
        {
            DateTime end = DateTime.Now.AddSeconds(20);
            while (!done())
            {
                if (DateTime.Now > end)
                {
                    throw new TimeoutException();
                }
                Application.DoEvents();
                System.Threading.Thread.Sleep(20);
            }
        }

        public T Get<T>(string field)
        {
            return (T)typeof(Form1).GetField(field, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(this.Form);
        }

        public object Call(string method, params object[] args)
        {
            return typeof(Form1).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).Invoke(this.Form, args);
        }

        public string Status
        {
            get { return this.Get<ToolStripStatusLabel>("toolStripStatusLabel2").Text; }
        }

        /// <summary>
        /// Types into the text box and selects the listed folders whose full path is given.
        /// </summary>
        public ListView Find(string text, params string[] select)
        {
            this.Get<TextBox>("textBox1").Text = text;
            this.Key("textBox1_KeyDown", Keys.Enter);
            ListView list = this.Get<ListView>("listView1");
            foreach (ListViewItem item in list.Items)
            {
                item.Selected = Array.IndexOf(select, item.SubItems[1].Text) >= 0;
            }
            return list;
        }

        public void Key(string handler, Keys keys)
        {
            this.Call(handler, this.Form, new KeyEventArgs(keys));
        }

        /// <summary>
        /// Runs an action that opens a modal dialog, hands the dialog to check once ready(dialog)
        /// holds, and closes it.
        /// </summary>
        public void Modal<T>(Action open, Func<T, bool> ready, Action<T> check) where T : Form
        {
            Exception failure = null;
            DateTime end = DateTime.Now.AddSeconds(20);
            Timer timer = new Timer();
            timer.Interval = 50;
            timer.Tick += (sender, e) =>
            {
                foreach (Form form in Application.OpenForms)
                {
                    T dialog = form as T;
                    bool timedOut = DateTime.Now > end;
                    if (dialog != null && dialog.Visible && (timedOut || ready(dialog)))
                    {
                        timer.Stop();
                        try
                        {
                            if (timedOut)
                            {
                                throw new TimeoutException();
                            }
                            check(dialog);
                        }
                        catch (Exception ex)
                        {
                            failure = ex;
                        }
                        dialog.Close();
                        return;
                    }
                }
            };
            timer.Start();
            open();
            timer.Dispose();
            if (failure != null)
            {
                throw failure;
            }
        }

        public void Dispose()
        {
            if (this.Form != null && !this.Form.IsDisposed)
            {
                this.Form.Close();
                this.Form.Dispose();
            }
            Form1.DuplicateEmailCheck = false;
            File.Delete(FavFile);
            Directory.Delete(this.Root, true);
        }
    }
}
