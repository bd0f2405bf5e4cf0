// A plain stand-in for Outlook's Application, which can't run here. Mail lives in a folder
// tree on disk (see Store), and a FileSystemWatcher on the Inbox stands for mail delivery.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    public enum OlDefaultFolders
    {
        olFolderDeletedItems = 3,
        olFolderInbox = 6
    }

    public enum OlItemType
    {
        olMailItem = 0,
        olAppointmentItem = 1,
        olContactItem = 2,
        olTaskItem = 3,
        olJournalItem = 4,
        olNoteItem = 5
    }

    public delegate void ApplicationEvents_11_NewMailExEventHandler(string EntryIDCollection);

    [ComImport, Guid("00063001-0000-0000-C000-000000000046"), CoClass(typeof(ApplicationClass))]
    public interface Application
    {
        NameSpace GetNamespace(string Type);

        Explorer ActiveExplorer();

        event ApplicationEvents_11_NewMailExEventHandler NewMailEx;
    }

    [ProgId("Outlook.Application")]
    public class ApplicationClass : Application
    {
        private readonly List<ApplicationEvents_11_NewMailExEventHandler> handlers = new List<ApplicationEvents_11_NewMailExEventHandler>();
        private FileSystemWatcher watcher;

        public NameSpace GetNamespace(string Type)
        {
            return new NameSpace();
        }

        /// <summary>
        /// Outlook's window: null while explorer.txt doesn't exist in the store's root.
        /// </summary>
        public Explorer ActiveExplorer()
        {
            return File.Exists(Store.ExplorerFile) ? new Explorer() : null;
        }

        /// <summary>
        /// Raised for each .eml that arrives in the default Inbox from outside; the stand-in's own
        /// moves raise nothing, as Outlook raises it for delivered mail only.
        /// </summary>
        public event ApplicationEvents_11_NewMailExEventHandler NewMailEx
        {
            add
            {
                lock (this.handlers)
                {
                    this.handlers.Add(value);
                    if (this.watcher == null)
                    {
                        this.watcher = new FileSystemWatcher(new NameSpace().GetDefaultFolder(OlDefaultFolders.olFolderInbox).Path, "*.eml");
                        this.watcher.Created += (sender, e) => this.Deliver(e.FullPath);
                        this.watcher.Renamed += (sender, e) => this.Deliver(e.FullPath);
                        this.watcher.EnableRaisingEvents = true;
                    }
                }
            }
            remove
            {
                lock (this.handlers)
                {
                    this.handlers.Remove(value);
                    if (this.handlers.Count == 0 && this.watcher != null)
                    {
                        this.watcher.Dispose();
                        this.watcher = null;
                    }
                }
            }
        }

        private void Deliver(string path)
        {
            if (Store.TakeOwnMove(path) || !path.EndsWith(".eml", StringComparison.OrdinalIgnoreCase))
            {
                return;
            }
            ApplicationEvents_11_NewMailExEventHandler[] current;
            lock (this.handlers)
            {
                current = this.handlers.ToArray();
            }
            foreach (ApplicationEvents_11_NewMailExEventHandler handler in current)
            {
                handler(Store.EntryIDOf(path));
            }
        }
    }
}
