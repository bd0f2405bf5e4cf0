// Part of the stand-in Outlook: the MAPI namespace over the folder tree of Store.
using System.IO;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    public class NameSpace
    {
        /// <summary>
        /// The stores: the folders directly under the root.
        /// </summary>
        public Folders Folders
        {
            get { return Store.Stores(); }
        }

        /// <summary>
        /// The "Inbox" and "Deleted Items" folders of the first store, made when missing.
        /// </summary>
        public MAPIFolder GetDefaultFolder(OlDefaultFolders FolderType)
        {
            string name;
            switch (FolderType)
            {
                case OlDefaultFolders.olFolderInbox:
                    name = "Inbox";
                    break;
                case OlDefaultFolders.olFolderDeletedItems:
                    name = "Deleted Items";
                    break;
                default:
                    throw new COMException("The default folder " + FolderType + " is not kept here.");
            }
            string path = System.IO.Path.Combine(this.Folders.GetFirst().Path, name);
            Directory.CreateDirectory(path);
            return new MAPIFolder(path);
        }

        public MAPIFolder GetFolderFromID(string EntryIDFolder, object EntryIDStore)
        {
            string path = Store.PathOf(EntryIDFolder);
            if (!Directory.Exists(path))
            {
                throw new COMException("The folder could not be found: '" + EntryIDFolder + "'.");
            }
            return new MAPIFolder(path);
        }

        public object GetItemFromID(string EntryIDItem, object EntryIDStore)
        {
            string path = Store.PathOf(EntryIDItem);
            if (!File.Exists(path))
            {
                throw new COMException("The item could not be found: '" + EntryIDItem + "'.");
            }
            return new MailItem(path);
        }
    }
}
