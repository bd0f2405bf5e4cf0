// Part of the stand-in Outlook: the mails of a folder, each an .eml file.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace Microsoft.Office.Interop.Outlook
{
    public class Items : IEnumerable
    {
        private readonly List<MailItem> mails;

        internal Items(List<MailItem> mails)
        {
            this.mails = mails;
        }

        public int Count
        {
            get { return this.mails.Count; }
        }

        public IEnumerator GetEnumerator()
        {
            return this.mails.GetEnumerator();
        }

        /// <summary>
        /// Takes the one filter form "[Received] > 'date'", the date in the current culture's "g"
        /// format.
        /// </summary>
        public Items Restrict(string Filter)
        {
            Match match = Regex.Match(Filter, @"^\s*\[Received\]\s*>\s*'([^']*)'\s*$");
            DateTime after;
            if (!match.Success || !DateTime.TryParse(match.Groups[1].Value, CultureInfo.CurrentCulture, DateTimeStyles.None, out after))
            {
                throw new COMException("Cannot parse condition: " + Filter);
            }
            return new Items(this.mails.FindAll(mail => mail.ReceivedTime > after));
        }
    }

    public class MailItem
    {
        internal MailItem(string path)
        {
            this.Path = System.IO.Path.GetFullPath(path);
        }

        internal string Path { get; private set; }

        public string EntryID
        {
            get { return Store.EntryIDOf(this.Path); }
        }

        /// <summary>
        /// The file's last write time.
        /// </summary>
        public DateTime ReceivedTime
        {
            get { return File.GetLastWriteTime(this.Path); }
        }

        /// <summary>
        /// The mail's file, for MAPIConcubine.
        /// </summary>
        public object MAPIOBJECT
        {
            get { return new FileInfo(this.Path); }
        }

        /// <summary>
        /// Moves the file into the folder, taking a free name when the name is taken; into its
        /// own folder nothing moves. Returns the moved mail.
        /// </summary>
        public object Move(MAPIFolder DestFldr)
        {
            if (!File.Exists(this.Path))
            {
                throw new COMException("The item has been moved or deleted.");
            }
            if (string.Equals(System.IO.Path.GetDirectoryName(this.Path), DestFldr.Path, StringComparison.Ordinal))
            {
                return this;
            }
            string name = System.IO.Path.GetFileNameWithoutExtension(this.Path);
            string target = System.IO.Path.Combine(DestFldr.Path, name + ".eml");
            for (int n = 2; File.Exists(target); n++)
            {
                target = System.IO.Path.Combine(DestFldr.Path, name + " (" + n + ").eml");
            }
            Store.AddOwnMove(target);
            File.Move(this.Path, target);
            return new MailItem(target);
        }
    }
}
