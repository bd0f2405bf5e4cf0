// Part of the stand-in Outlook: where its mail lives. The root is the folder named by
// OUTLOOK_STORE, else OutlookStore under the local application data folder. Each folder directly
// under the root is a store, each folder below an Outlook folder, each *.eml in it a mail.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    internal static class Store
    {
        /// <summary>
        /// The stand-in's own moves, by target path, with the time each was made.
        /// </summary>
        private static readonly Dictionary<string, DateTime> ownMoves = new Dictionary<string, DateTime>();

        public static string Root
        {
            get
            {
                string root = Environment.GetEnvironmentVariable("OUTLOOK_STORE");
                if (string.IsNullOrEmpty(root))
                {
                    root = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "OutlookStore");
                }
                return System.IO.Path.GetFullPath(root);
            }
        }

        /// <summary>
        /// The stores; when the root holds none, "Personal Folders" is made with "Inbox" and
        /// "Deleted Items", as a new Outlook profile has.
        /// </summary>
        public static Folders Stores()
        {
            string root = Root;
            if (!Directory.Exists(root) || Directory.GetDirectories(root).Length == 0)
            {
                Directory.CreateDirectory(System.IO.Path.Combine(root, "Personal Folders", "Inbox"));
                Directory.CreateDirectory(System.IO.Path.Combine(root, "Personal Folders", "Deleted Items"));
            }
            return new Folders(root);
        }

        /// <summary>
        /// Outlook's window: the first line is the EntryID of the folder it shows, each further
        /// line the EntryID of a selected mail.
        /// </summary>
        public static string ExplorerFile
        {
            get { return System.IO.Path.Combine(Root, "explorer.txt"); }
        }

        /// <summary>
        /// The path under the root, with '/'.
        /// </summary>
        public static string EntryIDOf(string path)
        {
            string root = Root;
            string full = System.IO.Path.GetFullPath(path);
            return full.Substring(root.Length).Trim(System.IO.Path.DirectorySeparatorChar).Replace(System.IO.Path.DirectorySeparatorChar, '/');
        }

        public static string PathOf(string entryID)
        {
            if (string.IsNullOrEmpty(entryID) || entryID.Contains(".."))
            {
                throw new COMException("The item could not be found: '" + entryID + "'.");
            }
            return System.IO.Path.Combine(Root, entryID.Replace('/', System.IO.Path.DirectorySeparatorChar));
        }

        public static void AddOwnMove(string path)
        {
            lock (ownMoves)
            {
                ownMoves[System.IO.Path.GetFullPath(path)] = DateTime.Now;
            }
        }

        /// <summary>
        /// Whether the file just arrived through the stand-in's own move. A move whose arrival no
        /// watcher saw counts for a few seconds only, so it can't hide a later delivery of a mail
        /// with the same name.
        /// </summary>
        public static bool TakeOwnMove(string path)
        {
            lock (ownMoves)
            {
                foreach (string old in ownMoves.Where(move => move.Value < DateTime.Now.AddSeconds(-10)).Select(move => move.Key).ToList())
                {
                    ownMoves.Remove(old);
                }
                return ownMoves.Remove(System.IO.Path.GetFullPath(path));
            }
        }

        /// <summary>
        /// The .eml files of a folder, oldest first: by ReceivedTime, then by name.
        /// </summary>
        public static List<MailItem> MailsIn(string directory)
        {
            return Directory.GetFiles(directory, "*.eml")
                .Select(file => new MailItem(file))
                .OrderBy(mail => mail.ReceivedTime)
                .ThenBy(mail => System.IO.Path.GetFileName(mail.Path), StringComparer.Ordinal)
                .ToList();
        }
    }
}
