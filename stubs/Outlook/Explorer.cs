// Part of the stand-in Outlook: its window, kept in explorer.txt in the store's root. The first
// line is the EntryID of the folder it shows, each further line the EntryID of a selected mail.
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace Microsoft.Office.Interop.Outlook
{
    public class Explorer
    {
        private readonly string[] lines;

        internal Explorer()
        {
            this.lines = File.ReadAllLines(Store.ExplorerFile);
        }

        public MAPIFolder CurrentFolder
        {
            get { return new NameSpace().GetFolderFromID(this.lines.Length > 0 ? this.lines[0] : "", null); }
        }

        /// <summary>
        /// The selected mails that are still there.
        /// </summary>
        public Selection Selection
        {
            get
            {
                List<MailItem> mails = new List<MailItem>();
                for (int i = 1; i < this.lines.Length; i++)
                {
                    string entryID = this.lines[i].Trim();
                    if (entryID != "" && File.Exists(Store.PathOf(entryID)))
                    {
                        mails.Add(new MailItem(Store.PathOf(entryID)));
                    }
                }
                return new Selection(mails);
            }
        }
    }

    public class Selection : IEnumerable
    {
        private readonly List<MailItem> mails;

        internal Selection(List<MailItem> mails)
        {
            this.mails = mails;
        }

        public IEnumerator GetEnumerator()
        {
            return this.mails.GetEnumerator();
        }
    }
}
