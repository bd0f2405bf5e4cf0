/*
 * Finds mail items in a folder that share a message identifier and moves all but the first of each
 * to Deleted Items. OutlookEmail pairs an item's entry id with its message id, and both Equals and
 * CompareTo go by the message id alone, which is what lets ArrayList.IndexOf find duplicates.
 * OutlookHelper.DuplicateCheck builds a list of these and then consumes it, reporting progress
 * through updateStatus when one is set.
 */
using System;
using System.Collections;
using Microsoft.Office.Interop.Outlook;
using OutlookApp = Microsoft.Office.Interop.Outlook.Application;
using System.Runtime.InteropServices;
using MAPIConcubine;

public class OutlookEmail : IComparable
{
    public string messageid;
    public string entryid;
    public string subject;

    public OutlookEmail(string EntryId, string MessageId)
    {
        this.entryid = EntryId;
        this.messageid = MessageId;
    }

    public OutlookEmail(string EntryId, string MessageId, string Subject)
    {
        this.entryid = EntryId;
        this.messageid = MessageId;
        this.subject = Subject;
    }

    public int CompareTo(Object obj)
    {
        OutlookEmail m = (OutlookEmail)obj;
        // Orders by message id only; entry id and subject play no part.
        return this.messageid.CompareTo(m.messageid);
    }

    public override bool Equals(object obj)
    {
        OutlookEmail m = (OutlookEmail)obj;
        if (m == null) return false;
        // Two emails are equal when their message ids match even if their entry ids differ, and
        // the duplicate search depends on this.
        if (this.messageid == m.messageid)
            return true;
        return false;
    }

}

namespace QuadaLia
{
    class OutlookHelper
    {
    
        /// <summary>
        /// Optional progress callback taking a percentage; when null, no progress is reported.
        /// </summary>
        public DuplicateCheckDelegate updateStatus;

        /// <summary>
        /// Works in two passes. The first collects the entry id and message id of every mail item
        /// whose header yields an identifier. The second keeps the first entry for each identifier
        /// and moves every later match to Deleted Items. Progress runs 0 to 100 in each pass, and
        /// the return value is the number of items moved.
        /// </summary>
        public int DuplicateCheck(MAPIFolder tfolder)
        {
            int t = tfolder.Items.Count;

            ArrayList emailList = new ArrayList(t);

            int n = 0;
            MailItem tmailItem = null;
            string header = null;
            string messageid = null;
            Fabric fabric = new Fabric();

            t = tfolder.Items.Count;

            int pc =0;
            foreach (object tobject in tfolder.Items)
            {
                // Computed before n is incremented, so for 4 items the first pass reports 0, 25,
                // 50 and 75.
                pc = (int)(((float)n) / ((float)t) * 100);
                if (updateStatus != null) updateStatus.Invoke(pc);

                n++;
                try
                {
                    // Objects that are not mail items still count toward progress but are skipped,
                    // and an exception while reading an item leaves it out of the list.
                    tmailItem = tobject as MailItem;
                    if (tmailItem != null)
                    {
                        header = fabric.ReadMessageHeader(tmailItem.MAPIOBJECT);

                        if (header != null && header != "")
                        {
                            messageid = EmailHeaderParse.GetMessID(header).Trim();

                            if (messageid != null && messageid != "")
                            {
                                emailList.Add(new OutlookEmail(tmailItem.EntryID, messageid));
                            }

                            header = null;
                            messageid = null;
                        }

                        header = null;
                        messageid = null;

                        Marshal.ReleaseComObject(tmailItem);
                        tmailItem = null;
                    }
                }
                catch (System.Exception)
                {

                }
            }

            if (updateStatus != null) updateStatus.Invoke(0);

            int r = 0;

            // The namespace is needed to fetch items back by entry id, and the Deleted Items
            // folder is the move target.
            OutlookApp app = new OutlookApp();
            NameSpace outlookNameSpace = app.GetNamespace("MAPI");

            MAPIFolder folderDeletedItems = outlookNameSpace.GetDefaultFolder(OlDefaultFolders.olFolderDeletedItems);
            MailItem tmailitem = null;

            OutlookEmail om = null;
            OutlookEmail om1 = null;

            t = emailList.Count;

            while (emailList.Count > 0)
            {
                // If fetching or moving throws, the exception is swallowed and the loop carries on
                // with whatever entry is now first, since the kept entry was already removed.
                try
                {
                    om1 = (OutlookEmail)emailList[0];
                    // Progress is the share of entries already consumed: with 8 entries and 6 left
                    // it reports 25.
                    pc = (int)(((float)t - emailList.Count) / ((float)t) * 100);
                    if (updateStatus != null) updateStatus.Invoke(pc);

                    if (om1 != null)
                    {
                        // The first entry is the one kept, and removing it first means IndexOf
                        // only finds later entries with the same message id. For A1, B1, A2, A3,
                        // items A2 and A3 are moved, B1 then has no match, and 2 is returned.
                        emailList.RemoveAt(0);
                        int i = 0;
                        while ((i = emailList.IndexOf(om1)) >= 0)
                        {
                            om = (OutlookEmail)emailList[i];

                            if (om != null)
                            {
                                // The item is looked up in the folder's own store, and its list
                                // entry is removed only after the move succeeds.
                                tmailitem = (MailItem)outlookNameSpace.GetItemFromID(om.entryid, tfolder.StoreID);
                                tmailitem.Move(folderDeletedItems);

                                emailList.RemoveAt(i);

                                r++;

                                om = null;

                                if (tmailitem != null)
                                {
                                    Marshal.ReleaseComObject(tmailitem);
                                    tmailitem = null;
                                }
                            }
                        }
                        om1 = null;
                    }
                }
                catch (System.Exception)
                {
                    
                }
            }

            if (updateStatus != null) updateStatus.Invoke(100);

            Marshal.ReleaseComObject(outlookNameSpace);
            Marshal.ReleaseComObject(folderDeletedItems);
            Marshal.ReleaseComObject(app);

            outlookNameSpace = null;
            folderDeletedItems = null;
            app = null;

            emailList.Clear();

            emailList = null;
            om1 = null;
            om = null;

            return r;
        }
    }
}
