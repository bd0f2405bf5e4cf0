// Part of the stand-in Outlook: a folder of the store is a folder on disk.
using System;
using System.Collections.Generic;
using System.IO;

namespace Microsoft.Office.Interop.Outlook
{
    public class MAPIFolder
    {
        internal MAPIFolder(string path)
        {
            this.Path = System.IO.Path.GetFullPath(path).TrimEnd(System.IO.Path.DirectorySeparatorChar);
        }

        internal string Path { get; private set; }

        public string Name
        {
            get { return System.IO.Path.GetFileName(this.Path); }
        }

        public string EntryID
        {
            get { return Store.EntryIDOf(this.Path); }
        }

        public string StoreID
        {
            // Here the store ID is the first segment of EntryID, which is the store's folder name;
            // Outlook gives an opaque ID string instead.
            get { return this.EntryID.Split('/')[0]; }
        }

        /// <summary>
        /// \\Store\Folder\Sub
        /// </summary>
        public string FullFolderPath
        {
            get { return "\\\\" + this.EntryID.Replace('/', '\\'); }
        }

        /// <summary>
        /// Folders named Calendar, Contacts, Tasks, Journal or Notes hold those items; every other
        /// folder holds mail.
        /// </summary>
        public OlItemType DefaultItemType
        {
            get
            {
                // The stub picks the item type from the folder's name alone, whereas Outlook keeps
                // the type a folder was created with, whatever its name.
                switch (this.Name)
                {
                    case "Calendar":
                        return OlItemType.olAppointmentItem;
                    case "Contacts":
                        return OlItemType.olContactItem;
                    case "Tasks":
                        return OlItemType.olTaskItem;
                    case "Journal":
                        return OlItemType.olJournalItem;
                    case "Notes":
                        return OlItemType.olNoteItem;
                    default:
                        return OlItemType.olMailItem;
                }
            }
        }

        public Folders Folders
        {
            get { return new Folders(this.Path); }
        }

        public Items Items
        {
            get { return new Items(Store.MailsIn(this.Path)); }
        }

        /// <summary>
        /// Shows the folder in Outlook's window, which clears the selection.
        /// </summary>
        public void Display()
        {
            File.WriteAllText(Store.ExplorerFile, this.EntryID + Environment.NewLine);
        }
    }

    public class Folders
    {
        private readonly List<MAPIFolder> folders = new List<MAPIFolder>();
        private int next;

        internal Folders(string path)
        {
            List<string> names = new List<string>(Directory.GetDirectories(path));
            names.Sort(string.CompareOrdinal);
            foreach (string name in names)
            {
                this.folders.Add(new MAPIFolder(name));
            }
        }

        public int Count
        {
            get { return this.folders.Count; }
        }

        public MAPIFolder GetFirst()
        {
            this.next = 0;
            return this.GetNext();
        }

        /// <summary>
        /// null past the last folder.
        /// </summary>
        public MAPIFolder GetNext()
        {
            return this.next < this.folders.Count ? this.folders[this.next++] : null;
        }
    }
}
