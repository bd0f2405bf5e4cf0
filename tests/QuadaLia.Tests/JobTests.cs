/*
 * Drives Form1 through each user job, calling its private handlers and reading its private fields
 * by reflection through a TestStore. TestStore builds a temporary mail store, starts the form and
 * pumps the message loop while it waits. Each test gets its own TestStore, and Dispose closes the
 * form and deletes the store and fav.lst. Tests share static state: Settings.Default,
 * Form1.DuplicateEmailCheck and fav.lst beside the program. That is why the assembly attribute
 * turns off parallel runs.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using QuadaLia.Properties;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace QuadaLia.Tests
{
    /// <summary>
    /// One test a job of shared/JOBS.md, through Form1 as the program runs it.
    /// </summary>
    public class JobTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new class instance for each Fact, so every test gets a fresh store.
        /// Dispose below tears it down.
        /// </summary>
        private readonly TestStore store = new TestStore();

        public void Dispose()
        {
            this.store.Dispose();
        }

        /// <summary>
        /// Reads the second column of each row, which holds the folder's full path, in display
        /// order so that the sort tests can compare orders.
        /// </summary>
        private static string[] Names(ListView list)
        {
            return list.Items.Cast<ListViewItem>().Select(item => item.SubItems[1].Text).ToArray();
        }

        [Fact]
        public void Start_RestoresTheSavedWindowAndLoadsEveryMailFolder()
        {
            Assert.True(new OutlookCheck().IsOutlookInstalled());
            // These are set before Start because Form1 applies them when it loads. They replace
            // TestStore's first-start values of top -1 and topmost true.
            Settings.Default.top = 120;
            Settings.Default.left = 300;
            Settings.Default.width = 400;
            Settings.Default.height = 350;
            Settings.Default.topmost = false;
            Form1 form = this.store.Start();

            // A Rectangle takes X, Y, width and height, so left 300 and top 120 give (300, 120,
            // 400, 350).
            Assert.Equal(new Rectangle(300, 120, 400, 350), form.Bounds);
            Assert.False(form.TopMost);
            // Archive, 2025, Deleted Items, Inbox and the second store's Inbox; not Calendar.
            Assert.Equal("5 folders", this.store.Get<ToolStripStatusLabel>("toolStripStatusLabel1").Text);
        }

        [Fact]
        public void FirstStart_IsOnTopWithTheMonitorOff()
        {
            // With TestStore's first-start settings (top -1, topmost true, monitor off), the form
            // comes up on top and DuplicateEmailCheck stays false.
            Form1 form = this.store.Start();

            Assert.True(form.TopMost);
            Assert.False(Form1.DuplicateEmailCheck);
        }

        [Fact]
        public void Find_ListsFoldersWhoseNameHoldsTheTextInAnyCase()
        {
            this.store.Start();

            // Find types the text and presses Enter. INB must match both Inbox folders whatever
            // the case. The names are sorted because only membership is checked, and empty text
            // lists all 5 folders.
            Assert.Equal(new[] { "\\\\Personal Folders\\Inbox", "\\\\Second\\Inbox" }, Names(this.store.Find("INB")).OrderBy(n => n));
            Assert.Equal(5, this.store.Find("").Items.Count);
            this.store.Find("2025");
            // The 2025 search leaves one row, and Down in the text box must select it.
            this.store.Key("textBox1_KeyDown", Keys.Down);
            Assert.True(this.store.Get<ListView>("listView1").Items[0].Selected);
        }

        [Fact]
        public void Sort_AClickSortsByTheColumnAndASecondReverses()
        {
            this.store.Start();
            ListView list = this.store.Find("");

            // Column 1 is the path. The first click must give case-insensitive ascending order and
            // the second the reverse, each checked against the list's own names re-sorted.
            this.store.Call("listView1_ColumnClick", list, new ColumnClickEventArgs(1));
            Assert.Equal(Names(list).OrderBy(n => n, StringComparer.OrdinalIgnoreCase), Names(list));
            this.store.Call("listView1_ColumnClick", list, new ColumnClickEventArgs(1));
            Assert.Equal(Names(list).OrderByDescending(n => n, StringComparer.OrdinalIgnoreCase), Names(list));
        }

        [Fact]
        public void Open_ShowsTheFolderInOutlook()
        {
            this.store.Start();
            // Selects the 2025 row so that ItemActivate has exactly one folder to open.
            this.store.Find("2025", "\\\\Personal Folders\\Archive\\2025");

            this.store.Call("listView1_ItemActivate", null, EventArgs.Empty);

            // The first line of explorer.txt is the folder shown in Outlook's window. Opening must
            // write the store-relative path there, with forward slashes.
            Assert.Equal("Personal Folders/Archive/2025", File.ReadAllLines(this.store.PathOf("explorer.txt"))[0]);
        }

        [Fact]
        public void Move_PutsTheMailsSelectedInOutlookIntoTheFolder()
        {
            // Mail returns the store-relative path, which Explorer then records as the mails
            // selected in Outlook.
            string a = this.store.Mail("Personal Folders/Inbox/a.eml", "<a@x>", 1);
            string b = this.store.Mail("Personal Folders/Inbox/b.eml", "<b@x>", 1);
            this.store.Explorer("Personal Folders/Inbox", a, b);
            this.store.Start();
            this.store.Find("arch", "\\\\Personal Folders\\Archive");

            // Ctrl+V on the folder list moves the selected Outlook mails into the selected folder,
            // here Archive.
            this.store.Key("listView1_KeyDown", Keys.Control | Keys.V);

            Assert.Equal(2, Directory.GetFiles(this.store.PathOf("Personal Folders/Archive"), "*.eml").Length);
            // The status names the source and target by their last path part and uses the plural
            // for 2 mails.
            Assert.Equal("2 emails have been moved from 'Inbox' to 'Archive'", this.store.Status);
        }

        [Fact]
        public void Favourites_AreAddedOnceSavedAndBackAfterARefresh()
        {
            this.store.Start();
            this.store.Find("inbox", "\\\\Personal Folders\\Inbox");
            // Adding the same folder twice must leave one favourite, and fav.lst is written at
            // once.
            this.store.Call("stripMenuItemAddFav_Click", null, EventArgs.Empty);
            this.store.Call("stripMenuItemAddFav_Click", null, EventArgs.Empty);
            ListView favourites = this.store.Get<ListView>("listViewFav");
            Assert.Equal(new[] { "\\\\Personal Folders\\Inbox" }, Names(favourites));
            Assert.Equal(new[] { "Personal Folders/Inbox" }, File.ReadAllLines(TestStore.FavFile));

            // Refresh reloads in the background, and the wait on Enabled marks the end of that
            // reload before the favourites are checked.
            this.store.Call("ToolStripMenuItemRefresh_Click", null, EventArgs.Empty);
            this.store.WaitFor(() => favourites.Enabled);

            Assert.Equal(new[] { "\\\\Personal Folders\\Inbox" }, Names(favourites));
            favourites.Items[0].Selected = true;
            // Delete on the favourites list removes the selected entry.
            this.store.Key("listViewFav_KeyDown", Keys.Delete);
            Assert.Empty(favourites.Items);
        }

        [Fact]
        public void Refresh_ListsAFolderMadeSinceTheStart()
        {
            this.store.Start();
            // A folder made after Start is only listed once Refresh reloads the store.
            Directory.CreateDirectory(this.store.PathOf("Second/Projects"));

            this.store.Call("ToolStripMenuItemRefresh_Click", null, EventArgs.Empty);
            this.store.WaitFor(() => this.store.Get<ListView>("listView1").Enabled);

            Assert.Equal(new[] { "\\\\Second\\Projects" }, Names(this.store.Find("proj")));
        }

        [Fact]
        public void OnTop_IsAToggle()
        {
            Form1 form = this.store.Start();

            // From the first-start state (topmost), one click turns it off and a second turns it
            // on again.
            this.store.Call("ToolStripMenuItemTop_Click", null, EventArgs.Empty);
            Assert.False(form.TopMost);
            this.store.Call("ToolStripMenuItemTop_Click", null, EventArgs.Empty);
            Assert.True(form.TopMost);
        }

        [Fact]
        public void RemoveDuplicates_FromTheContextMenuMovesTheLaterCopies()
        {
            // The hours ago set the received order. 1.eml (3 h) is the oldest and is kept, 2.eml
            // (2 h) is a later copy of the same ID, and 3.eml has its own ID.
            this.store.Mail("Second/Inbox/1.eml", "<same@x>", 3);
            this.store.Mail("Second/Inbox/2.eml", "<same@x>", 2);
            this.store.Mail("Second/Inbox/3.eml", "<other@x>", 1);
            this.store.Start();
            this.store.Find("inbox", "\\\\Second\\Inbox");

            // Modal runs the menu click that shows DuplicateCheck. It waits until buttonClose is
            // enabled as the sign the run has ended, then checks the status label and closes the
            // dialog.
            this.store.Modal<DuplicateCheck>(
                () => this.store.Call("ToolStripMenuItemRemoveDup_Click", null, EventArgs.Empty),
                dialog => dialog.Controls["buttonClose"].Enabled,
                dialog => Assert.Equal("1 duplicated email(s) moved to Deleted Items.", dialog.Controls["labelStatus"].Text));

            Assert.Equal(new[] { "1.eml", "3.eml" }, Directory.GetFiles(this.store.PathOf("Second/Inbox")).Select(Path.GetFileName).OrderBy(n => n));
            // The copy from the second store's Inbox lands in the first store's Deleted Items.
            Assert.True(File.Exists(this.store.PathOf("Personal Folders/Deleted Items/2.eml")));
        }

        [Fact]
        public void Monitor_MovesANewCopyOfARecentMailToDeletedItems()
        {
            // old.eml is 2 hours old, within the one day the monitor looks back.
            this.store.Mail("Personal Folders/Inbox/old.eml", "<same@x>", 2);
            this.store.Start();

            // Turns the monitor on. Deliver then moves a complete new mail with the same ID into
            // the first store's Inbox.
            this.store.Call("ToolStripMenuItemDuplicate_Click", null, EventArgs.Empty);
            Assert.True(Form1.DuplicateEmailCheck);
            this.store.Deliver("new.eml", "<same@x>");

            // The new copy, not the old one, must go to Deleted Items. The monitor acts on its own
            // time, so the test polls.
            this.store.WaitFor(() => File.Exists(this.store.PathOf("Personal Folders/Deleted Items/new.eml")));
            Assert.True(File.Exists(this.store.PathOf("Personal Folders/Inbox/old.eml")));
        }

        [Fact]
        public void Help_ShowsHowToUseTheWindow()
        {
            this.store.Start();

            // ready always returns true, so the help text is checked as soon as the dialog is
            // visible.
            this.store.Modal<HelpForm>(
                () => this.store.Call("ToolStripMenuItemHelp_Click", null, EventArgs.Empty),
                dialog => true,
                dialog => Assert.Contains("Ctrl+V", dialog.Controls["textBoxHelp"].Text));
        }

        [Fact]
        public void Exit_SavesFavouritesAndTheWindowSettings()
        {
            Form1 form = this.store.Start();
            this.store.Find("2025", "\\\\Personal Folders\\Archive\\2025");
            this.store.Call("stripMenuItemAddFav_Click", null, EventArgs.Empty);
            // Deleting fav.lst after the add means only Exit can have written the file that is
            // read below.
            File.Delete(TestStore.FavFile);
            // Moves the form to left 200 and top 150, which Exit must store in the settings.
            form.Location = new Point(200, 150);

            this.store.Call("ToolStripMenuItemExit_Click", null, EventArgs.Empty);

            Assert.Equal(new[] { "Personal Folders/Archive/2025" }, File.ReadAllLines(TestStore.FavFile));
            Assert.Equal(150, Settings.Default.top);
            Assert.Equal(200, Settings.Default.left);

            // Closed while a refresh has not brought the favourites back yet, fav.lst keeps them.
            form = this.store.Start();
            // Closing while the refresh runs must not lose the favourites. The wait on
            // backgroundWorker1 lets its completion run before fav.lst is read.
            this.store.Call("ToolStripMenuItemRefresh_Click", null, EventArgs.Empty);
            form.Close();
            this.store.WaitFor(() => !this.store.Get<System.ComponentModel.BackgroundWorker>("backgroundWorker1").IsBusy);
            Assert.Equal(new[] { "Personal Folders/Archive/2025" }, File.ReadAllLines(TestStore.FavFile));
        }

        [Fact]
        public void Dock_SnapsToTheEdgeHidesBehindTheStripAndComesBack()
        {
            // Puts the cursor far from the left edge, where the strip will appear.
            Cursor.Position = new Point(700, 500);
            Settings.Default.top = 100;
            // left 6 is near the screen's left edge, so the form snaps to left 0 at start.
            Settings.Default.left = 6;
            Settings.Default.width = 300;
            Settings.Default.height = 300;
            Form1 form = this.store.Start();
            Assert.Equal(0, form.Left);

            // disappear hides the form and shows df, a strip 3 pixels wide at x 0 with the form's
            // top and height: (0, 100, 3, 300).
            form.disappear();
            Assert.False(form.Visible);
            Assert.True(form.df.Visible);
            Assert.Equal(new Rectangle(0, 100, 3, 300), form.df.Bounds);

            form.appear();
            Assert.True(form.Visible);
            Assert.False(form.df.Visible);

            // A mouse move after Exit has nothing to bring back.
            this.store.Call("ToolStripMenuItemExit_Click", null, EventArgs.Empty);
            // Calling appear after Exit must not throw.
            form.appear();
        }

        [Fact]
        public void Shrink_CtrlQShrinksTo100x50AndBack()
        {
            Form1 form = this.store.Start();
            Size size = form.Size;

            // Ctrl+Q from the text box shrinks the form to 100×50, raised to the system minimum
            // window size. Ctrl+Q from the favourites list restores the size saved before.
            this.store.Key("textBox1_KeyDown", Keys.Control | Keys.Q);
            // The window manager keeps a window no smaller than its minimum size.
            Assert.Equal(new Size(Math.Max(100, SystemInformation.MinimumWindowSize.Width), Math.Max(50, SystemInformation.MinimumWindowSize.Height)), form.Size);
            this.store.Key("listViewFav_KeyDown", Keys.Control | Keys.Q);
            Assert.Equal(size, form.Size);
        }

        [Fact]
        public void SelectAll_CtrlASelectsEveryEntry()
        {
            this.store.Start();
            ListView list = this.store.Find("");

            // Ctrl+A on the folder list must select every row left by the empty search.
            this.store.Key("listView1_KeyDown", Keys.Control | Keys.A);

            Assert.Equal(list.Items.Count, list.SelectedItems.Count);
        }
    }
}
