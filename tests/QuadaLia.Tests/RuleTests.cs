/*
 * Checks the rules the jobs rest on: Message-ID parsing, OutlookHelper's duplicate run, move edge
 * cases, favourite drag and drop, the monitor's limits, docking geometry and the startup check.
 * Like JobTests, it uses a fresh TestStore per test and reaches private Form1 members by
 * reflection. Some tests call OutlookHelper, Program and MouseMoveFilter directly. Message boxes
 * are caught with TestStore.Modal and read through Mono's private text field.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Office.Interop.Outlook;
using Xunit;

namespace QuadaLia.Tests
{
    /// <summary>
    /// The rules, branches and error paths that the jobs rest on.
    /// </summary>
    public class RuleTests : IDisposable
    {
        /// <summary>
        /// A fresh store for each test. Dispose closes the form and deletes the store and fav.lst.
        /// </summary>
        private readonly TestStore store = new TestStore();

        public void Dispose()
        {
            this.store.Dispose();
        }

        /// <summary>
        /// Looks up the field on the dialog's runtime type. If no such field exists, GetField
        /// returns null and the GetValue call throws.
        /// </summary>
        private static string MessageText(Form dialog)
        {
            // Mono's MessageBox is a form that keeps its text in this field.
            return (string)dialog.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dialog);
        }

        [Fact]
        public void GetMessID_FindsTheFieldInAnyCaseAndUnfoldsIt()
        {
            // Field names match in any case. A value folded onto the next line after CRLF and a
            // space is unfolded and trimmed. X-Message-ID must not count, and finding no field
            // gives an empty string.
            Assert.Equal("<a.b@c>", EmailHeaderParse.GetMessID("Subject: x\r\nmessage-id: <a.b@c>\r\nTo: y"));
            Assert.Equal("<long.id@c>", EmailHeaderParse.GetMessID("MESSAGE-ID:\r\n <long.id@c>\r\nTo: y"));
            Assert.Equal("", EmailHeaderParse.GetMessID("Subject: x\r\nX-Message-ID: <not@this>"));
        }

        [Fact]
        public void DuplicateCheck_OnTheInboxKeepsTheFirstAndMovesTheCopiesToDeletedItems()
        {
            // Three copies aged 3, 2 and 1 hours, plus one file with no header. The oldest copy
            // stays, the two later ones go to Deleted Items, and 4.eml has no ID and is left
            // alone, so moved is 2.
            this.store.Mail("Personal Folders/Inbox/1.eml", "<same@x>", 3);
            this.store.Mail("Personal Folders/Inbox/2.eml", "<same@x>", 2);
            this.store.Mail("Personal Folders/Inbox/3.eml", "<same@x>", 1);
            File.WriteAllText(this.store.PathOf("Personal Folders/Inbox/4.eml"), "\r\nNo header\r\n");
            OutlookHelper helper = new OutlookHelper();
            List<int> progress = new List<int>();
            // updateStatus receives progress percentages, and the last one must be 100.
            helper.updateStatus = progress.Add;

            // Runs on the default Inbox found through the MAPI namespace, which the asserts show
            // is Personal Folders/Inbox.
            int moved = helper.DuplicateCheck(new ApplicationClass().GetNamespace("MAPI").GetDefaultFolder(OlDefaultFolders.olFolderInbox));

            Assert.Equal(2, moved);
            Assert.Equal(new[] { "1.eml", "4.eml" }, Directory.GetFiles(this.store.PathOf("Personal Folders/Inbox")).Select(Path.GetFileName).OrderBy(n => n));
            Assert.Equal(new[] { "2.eml", "3.eml" }, Directory.GetFiles(this.store.PathOf("Personal Folders/Deleted Items")).Select(Path.GetFileName).OrderBy(n => n));
            Assert.Equal(100, progress.Last());
        }

        [Fact]
        public void Move_StatusCountsNoMailAsPlural()
        {
            // Outlook's window has no mails selected, so the move goes ahead with zero mails and
            // the status still says 'emails'.
            this.store.Explorer("Personal Folders/Inbox");
            this.store.Start();
            this.store.Find("arch", "\\\\Personal Folders\\Archive");

            this.store.Call("toolStripMenuItemMoveTo_Click", null, EventArgs.Empty);

            Assert.Equal("0 emails have been moved from 'Inbox' to 'Archive'", this.store.Status);
        }

        [Fact]
        public void Move_OutlookMailsDroppedOnAFavouriteGoThere()
        {
            string a = this.store.Mail("Personal Folders/Inbox/a.eml", "<a@x>", 1);
            this.store.Explorer("Personal Folders/Inbox", a);
            this.store.Start();
            this.store.Find("arch", "\\\\Personal Folders\\Archive");
            // Makes Archive the only favourite so that the drop point lands on it.
            this.store.Call("stripMenuItemAddFav_Click", null, EventArgs.Empty);
            ListView favourites = this.store.Get<ListView>("listViewFav");
            // A screen point 5 pixels inside the first favourite's bounds. The drop's X and Y are
            // in screen coordinates.
            Point point = favourites.PointToScreen(new Point(favourites.Items[0].Bounds.X + 5, favourites.Items[0].Bounds.Y + 5));

            // The dropped data carries only the RenPrivateMessages format with an empty stream.
            // The mail that moves is a.eml, the one selected in explorer.txt, and the singular
            // 'email' is used for 1.
            this.store.Call("listViewFav_DragDrop", favourites, new DragEventArgs(new DataObject("RenPrivateMessages", new MemoryStream()), 0, point.X, point.Y, DragDropEffects.Move, DragDropEffects.None));

            Assert.True(File.Exists(this.store.PathOf("Personal Folders/Archive/a.eml")));
            Assert.Equal("1 email has been moved from 'Inbox' to 'Archive'", this.store.Status);
        }

        [Fact]
        public void Move_WithSeveralFoldersSelectedIsRefused()
        {
            string a = this.store.Mail("Personal Folders/Inbox/a.eml", "<a@x>", 1);
            this.store.Explorer("Personal Folders/Inbox", a);
            this.store.Start();
            // With two folders selected, Ctrl+V must be refused with a status message, and a.eml
            // stays in the Inbox.
            this.store.Find("", "\\\\Personal Folders\\Archive", "\\\\Personal Folders\\Archive\\2025");

            this.store.Key("listView1_KeyDown", Keys.Control | Keys.V);

            Assert.StartsWith("Your move command was ignored due to multi folder selection.", this.store.Status);
            Assert.True(File.Exists(this.store.PathOf(a)));
        }

        [Fact]
        public void Move_WithoutAnOutlookWindowAsksToActivateOutlook()
        {
            // No explorer.txt is written here, so there is no Outlook window selection to move.
            this.store.Start();
            this.store.Find("arch", "\\\\Personal Folders\\Archive");

            // Waits for the MessageBoxForm, checks its text, then closes it.
            this.store.Modal<Form>(
                () => this.store.Call("toolStripMenuItemMoveTo_Click", null, EventArgs.Empty),
                dialog => dialog.GetType().Name == "MessageBoxForm",
                dialog => Assert.Equal("Please activate Outlook and select emails to move", MessageText(dialog)));
        }

        [Fact]
        public void Favourites_DraggedInAreAddedOnceAndADragOntoAnotherReorders()
        {
            this.store.Start();
            ListView list = this.store.Find("", "\\\\Personal Folders\\Inbox", "\\\\Second\\Inbox", "\\\\Personal Folders\\Archive");
            ListView favourites = this.store.Get<ListView>("listViewFav");
            // dragStart records which list a drag began in. Its value decides between adding
            // favourites and reordering them.
            FieldInfo dragStart = typeof(Form1).GetField("dragStart", BindingFlags.NonPublic | BindingFlags.Instance);
            // Builds a drop on target, or on blank space near the bottom of the favourites when
            // target is null. The drop carries the folder list's selected items, 1 pixel further
            // in.
            Func<ListViewItem, DragEventArgs> dropOn = target =>
            {
                Point point = target == null ? favourites.PointToScreen(new Point(5, favourites.Height - 5)) : favourites.PointToScreen(new Point(target.Bounds.X + 5, target.Bounds.Y + 5));
                return new DragEventArgs(new DataObject("System.Windows.Forms.ListView+SelectedListViewItemCollection", list.SelectedItems), 0, point.X + 1, point.Y + 1, DragDropEffects.Move, DragDropEffects.None);
            };

            // listView1_ItemDrag notes where the drag starts; its DoDragDrop waits for the mouse.
            dragStart.SetValue(this.store.Form, "listview1");
            // Two drops from the folder list add the three selected folders once each, so the
            // count stays 3.
            this.store.Call("listViewFav_DragDrop", favourites, dropOn(null));
            this.store.Call("listViewFav_DragDrop", favourites, dropOn(null));
            Assert.Equal(3, favourites.Items.Count);
            string[] before = favourites.Items.Cast<ListViewItem>().Select(item => item.SubItems[1].Text).ToArray();

            foreach (ListViewItem item in favourites.Items)
            {
                // Only the first favourite is selected, so it is the one dragged.
                item.Selected = item.Index == 0;
            }
            dragStart.SetValue(this.store.Form, "listviewfav");
            // Dropping the first favourite onto the third moves it to that place: A, B, C becomes
            // B, C, A. fav.lst must still hold 3 lines.
            this.store.Call("listViewFav_DragDrop", favourites, dropOn(favourites.Items[2]));

            Assert.Equal(new[] { before[1], before[2], before[0] }, favourites.Items.Cast<ListViewItem>().Select(item => item.SubItems[1].Text));
            Assert.Equal(3, File.ReadAllLines(TestStore.FavFile).Length);
        }

        [Fact]
        public void Monitor_LeavesANewMailWhoseCopyIsOlderThanADay()
        {
            // The only copy is 30 hours old, beyond one day, so the new mail stays. The fixed
            // sleep gives the monitor time to act if it were going to.
            this.store.Mail("Personal Folders/Inbox/old.eml", "<same@x>", 30);
            this.store.Start();
            this.store.Call("ToolStripMenuItemDuplicate_Click", null, EventArgs.Empty);
            this.store.Deliver("new.eml", "<same@x>");
            System.Threading.Thread.Sleep(1500);

            Assert.True(File.Exists(this.store.PathOf("Personal Folders/Inbox/new.eml")));
        }

        [Fact]
        public void Monitor_TurnedOffWatchesNoMore()
        {
            this.store.Mail("Personal Folders/Inbox/old.eml", "<same@x>", 2);
            this.store.Start();
            this.store.Call("ToolStripMenuItemDuplicate_Click", null, EventArgs.Empty);
            // The second click turns the monitor off again, so the new copy stays in the Inbox.
            this.store.Call("ToolStripMenuItemDuplicate_Click", null, EventArgs.Empty);
            this.store.Deliver("new.eml", "<same@x>");
            System.Threading.Thread.Sleep(1500);

            Assert.False(Form1.DuplicateEmailCheck);
            Assert.True(File.Exists(this.store.PathOf("Personal Folders/Inbox/new.eml")));
        }

        [Fact]
        public void Dock_WhileDraggedSnapsWithinTenPixelsOfTheRightEdgeOnly()
        {
            this.store.Start();
            // docking_rect takes a RECT by reference. Invoke writes the changed struct back into
            // args[0], so the lambda returns the result and the new Left and Right.
            MethodInfo dockingRect = typeof(Form1).GetMethod("docking_rect", BindingFlags.NonPublic | BindingFlags.Instance);
            Type rectType = typeof(Form1).GetNestedType("RECT", BindingFlags.NonPublic);
            int screen = SystemInformation.VirtualScreen.Right;
            Func<int, int, object[]> drag = (left, right) =>
            {
                object rect = Activator.CreateInstance(rectType);
                rectType.GetField("Left").SetValue(rect, left);
                rectType.GetField("Right").SetValue(rect, right);
                object[] args = { rect };
                args = new object[] { dockingRect.Invoke(this.store.Form, args), args[0] };
                return new object[] { args[0], rectType.GetField("Left").GetValue(args[1]), rectType.GetField("Right").GetValue(args[1]) };
            };

            // Right 5 pixels short of the virtual screen's right edge is within 10, so the
            // 300-wide rect shifts 5 to touch the edge. At 20 pixels nothing changes and the
            // result is false.
            Assert.Equal(new object[] { true, screen - 300, screen }, drag(screen - 305, screen - 5));
            Assert.Equal(new object[] { false, screen - 320, screen - 20 }, drag(screen - 320, screen - 20));
            // On the second monitor, right of the primary one and clear of the desktop's edges.
            int primary = SystemInformation.PrimaryMonitorSize.Width;
            Assert.Equal(new object[] { false, primary + 100, primary + 400 }, drag(primary + 100, primary + 400));
        }

        [Fact]
        public void Dock_AMouseMoveOverTheStripBringsTheWindowBack()
        {
            Cursor.Position = new Point(700, 500);
            Properties.Settings.Default.top = 100;
            // left 2 puts the form near the left edge, so it docks there at start.
            Properties.Settings.Default.left = 2;
            Properties.Settings.Default.width = 300;
            Properties.Settings.Default.height = 300;
            Form1 form = this.store.Start();
            // The filter is expected to act on Program.frm, so it is pointed at this form.
            Program.frm = form;
            form.disappear();
            Assert.False(form.Visible);

            // A message addressed to the strip's handle, passed straight to the filter rather than
            // through the message loop.
            Message move = Message.Create(form.df.Handle, 0x200, IntPtr.Zero, IntPtr.Zero);
            new MouseMoveFilter().PreFilterMessage(ref move);

            Assert.True(form.Visible);
        }

        [Fact]
        public void Start_WithoutMAPIConcubineBesideTheProgramIsRefused()
        {
            // The test host's folder holds no MAPIConcubine.dll, the working folder does.
            Assert.False(File.Exists(Path.Combine(System.Windows.Forms.Application.StartupPath, "MAPIConcubine.dll")));
            Assert.True(File.Exists("MAPIConcubine.dll"));
            MethodInfo main = typeof(Program).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);

            // Main runs inside Modal so that its message box can be read and closed.
            this.store.Modal<Form>(
                () => main.Invoke(null, null),
                dialog => dialog.GetType().Name == "MessageBoxForm",
                dialog => Assert.Equal("Missing MAPIConcubine.dll", MessageText(dialog)));
        }
    }
}
