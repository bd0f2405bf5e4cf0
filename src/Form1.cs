/*
 * Keeps a searchable list of Outlook mail folders and moves the mails selected in Outlook into a
 * chosen folder. A background worker walks every store through SetArrayList to fill oalist with
 * each mail folder's name, full path, entry id and store id. Rows in both list views, the search
 * results and the favourites, carry in Tag an index into oalist, and every handler reaches Outlook
 * through that index. Favourites persist in fav.lst as entry ids, and window options persist in
 * Settings. The window snaps to a screen edge while being dragged and can hide behind a thin
 * DockForm strip. An optional NewMailEx hook moves a newly arrived mail to Deleted Items when an
 * inbox mail carries the same message id.
 */
#region

using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Office.Interop.Outlook;
using QuadaLia.Properties;
using MAPIConcubine;
using MAPIFolder = Microsoft.Office.Interop.Outlook.MAPIFolder;
using NameSpace = Microsoft.Office.Interop.Outlook.NameSpace;
using Exception = System.Exception;

#endregion

namespace QuadaLia
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Outlook application object that exists only while the duplicate-mail hook is attached.
        /// AttachNewmailEvent treats a null value as "not attached", so it must be set back to null
        /// whenever the handler is removed.
        /// </summary>
        private Microsoft.Office.Interop.Outlook.Application moapp;
        /// <summary>
        /// OutlookFolder records built by SetArrayList, parents before their subfolders. Every
        /// ListViewItem.Tag in both lists is an index into this list. Rows must therefore be
        /// rebuilt whenever the list is cleared and refilled, because old indexes then point at
        /// different folders or past the end.
        /// </summary>
        private ArrayList oalist;
        /// <summary>
        /// Read only by the Enter and TextChanged handlers, which skip refilling while it is a live
        /// thread, and by FormClosing, which aborts it.
        /// </summary>
        private Thread sthread;
        private ListViewColumnSorter lvwColumnSorter;
        private ListViewColumnSorter lvwColumnSorterFav;
        /// <summary>
        /// Names the list a row drag started from, "listview1" or "listviewfav". Both lists drag
        /// the same data format, so listViewFav_DragDrop needs this value to tell adding favourites
        /// apart from reordering them.
        /// </summary>
        private String dragStart = "";
        private System.ComponentModel.IContainer components;
        private ListView listView1;
        private TextBox textBox1;
        private StatusStrip statusStrip1;
        private ToolStripStatusLabel toolStripStatusLabel1;
        private ImageList imageList1;
        private ListView listViewFav;
        private Panel panel1;
        private Panel panel2;
        private ContextMenuStrip contextMenuStrip1;
        private ToolStripMenuItem toolStripMenuItemMoveTo;
        private Splitter splitter1;
        private Panel panel3;
        private ImageList imageList2;
        private ToolStripMenuItem toolStripMenuItemAddFav;
        private ContextMenuStrip contextMenuStrip2;
        private ToolStripMenuItem toolStripMenuItemFavMoveTo;
        private ToolStripMenuItem toolStripMenuItemRemoveFav;
        /// <summary>
        /// Size saved by handleMinimize just before it shrinks the window to 100x50; the next
        /// toggle restores it.
        /// </summary>
        private Size sizeOriginal;
        private bool minimized;
        /// <summary>
        /// Read by disappear to decide whether to hide and which edge gets the strip, and by appear
        /// to decide whether there is anything to restore.
        /// </summary>
        private int attached;
        private ToolStripStatusLabel toolStripStatusLabel2;
        /// <summary>
        /// True while the form is hidden behind df, and from the start of closing onward. While it
        /// is true, docking and docking_rect return immediately, so the hidden window is never
        /// snapped.
        /// </summary>
        private bool disappeared;
        /// <summary>
        /// Set to true when the form hides behind the strip and to false when appear shows it
        /// again.
        /// </summary>
        public bool bMouseLeft;
        /// <summary>
        /// Thin strip shown at the docked edge while the form is hidden. The constructor creates
        /// it, and FormClosing closes it.
        /// </summary>
        public DockForm df;
        private ToolTip toolTip1;
        private System.ComponentModel.BackgroundWorker backgroundWorker1;
        private Fabric fabric;
        private MenuStrip menuStrip1;
        private ToolStripMenuItem menuToolStripMenuItem;
        private ToolStripMenuItem ToolStripMenuItemRefresh;
        private ToolStripMenuItem ToolStripMenuItemTop;
        private ToolStripMenuItem ToolStripMenuItemHelp;
        private ToolStripMenuItem ToolStripMenuItemExit;
        private ToolStripMenuItem ToolStripMenuItemDuplicate;
        private ToolStripMenuItem ToolStripMenuItemInboxDup;
        private HelpForm hform;
        /// <summary>
        /// One-shot 500 ms timer: its tick calls disappear and then disables itself, so each enable
        /// gives exactly one hide attempt.
        /// </summary>
        public System.Windows.Forms.Timer timerDock;
        private ToolStripMenuItem ToolStripMenuItemRemoveDup;
        private ToolStripMenuItem ToolStripMenuItemRemoveDup2;
        /// <summary>
        /// The most recent duplicate-check dialog; while it is visible, disappear leaves the form
        /// in place.
        /// </summary>
        private DuplicateCheck dcform;
        /// <summary>
        /// Static so the static NewMailEx path and all instances share one switch. It is restored
        /// from and saved to the dupemailcheck setting.
        /// </summary>
        public static bool DuplicateEmailCheck;

        /// <summary>
        /// Sequential layout of four 32-bit values in Win32 RECT order: left, top, right, bottom.
        /// With this layout Marshal can copy the WM_MOVING rectangle in and out of LParam
        /// unchanged.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct RECT
        {
            public Int32 Left;
            public Int32 Top;
            public Int32 Right;
            public Int32 Bottom;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Lays out the window: panel1 at the top holds the menu strip and the search box. panel2
        /// stacks listView1 docked at the top, a 4-pixel splitter, and panel3 filling the rest with
        /// listViewFav, with the status strip at the bottom. In both image lists, index 0 is a
        /// row's normal icon and index 1 is the highlight used while something is dragged over the
        /// row. Neither context menu is assigned to a list; the MouseDown handlers show them by
        /// hand.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            this.listView1 = new System.Windows.Forms.ListView();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.toolStripMenuItemMoveTo = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemAddFav = new System.Windows.Forms.ToolStripMenuItem();
            this.ToolStripMenuItemRemoveDup = new System.Windows.Forms.ToolStripMenuItem();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.toolStripStatusLabel1 = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripStatusLabel2 = new System.Windows.Forms.ToolStripStatusLabel();
            this.listViewFav = new System.Windows.Forms.ListView();
            this.imageList2 = new System.Windows.Forms.ImageList(this.components);
            this.panel1 = new System.Windows.Forms.Panel();
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.menuToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.ToolStripMenuItemRefresh = new System.Windows.Forms.ToolStripMenuItem();
            this.ToolStripMenuItemTop = new System.Windows.Forms.ToolStripMenuItem();
            this.ToolStripMenuItemDuplicate = new System.Windows.Forms.ToolStripMenuItem();
            this.ToolStripMenuItemInboxDup = new System.Windows.Forms.ToolStripMenuItem();
            this.ToolStripMenuItemHelp = new System.Windows.Forms.ToolStripMenuItem();
            this.ToolStripMenuItemExit = new System.Windows.Forms.ToolStripMenuItem();
            this.panel2 = new System.Windows.Forms.Panel();
            this.panel3 = new System.Windows.Forms.Panel();
            this.splitter1 = new System.Windows.Forms.Splitter();
            this.contextMenuStrip2 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.toolStripMenuItemFavMoveTo = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemRemoveFav = new System.Windows.Forms.ToolStripMenuItem();
            this.ToolStripMenuItemRemoveDup2 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.backgroundWorker1 = new System.ComponentModel.BackgroundWorker();
            this.contextMenuStrip1.SuspendLayout();
            this.statusStrip1.SuspendLayout();
            this.panel1.SuspendLayout();
            this.menuStrip1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.panel3.SuspendLayout();
            this.contextMenuStrip2.SuspendLayout();
            this.SuspendLayout();
            // 
            // listView1
            // 
            this.listView1.AllowDrop = true;
            this.listView1.Dock = System.Windows.Forms.DockStyle.Top;
            this.listView1.HideSelection = false;
            this.listView1.Location = new System.Drawing.Point(0, 0);
            this.listView1.Name = "listView1";
            this.listView1.Size = new System.Drawing.Size(362, 152);
            this.listView1.SmallImageList = this.imageList1;
            this.listView1.TabIndex = 5;
            this.listView1.UseCompatibleStateImageBehavior = false;
            this.listView1.View = System.Windows.Forms.View.Details;
            this.listView1.ItemActivate += new System.EventHandler(this.listView1_ItemActivate);
            this.listView1.SelectedIndexChanged += new System.EventHandler(this.listView1_SelectedIndexChanged);
            this.listView1.DragDrop += new System.Windows.Forms.DragEventHandler(this.listView1_DragDrop);
            this.listView1.MouseEnter += new System.EventHandler(this.listView1_MouseEnter);
            this.listView1.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.listView1_ColumnClick);
            this.listView1.MouseMove += new System.Windows.Forms.MouseEventHandler(this.listView1_MouseMove);
            this.listView1.MouseDown += new System.Windows.Forms.MouseEventHandler(this.listView1_MouseDown);
            this.listView1.DragEnter += new System.Windows.Forms.DragEventHandler(this.listView1_DragEnter);
            this.listView1.DragLeave += new System.EventHandler(this.listView1_DragLeave);
            this.listView1.KeyDown += new System.Windows.Forms.KeyEventHandler(this.listView1_KeyDown);
            this.listView1.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this.listView1_ItemDrag);
            this.listView1.DragOver += new System.Windows.Forms.DragEventHandler(this.listView1_DragOver);
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList1.Images.SetKeyName(0, "folder_yellow.png");
            this.imageList1.Images.SetKeyName(1, "folder_green.png");
            this.imageList1.Images.SetKeyName(2, "folder.png");
            this.imageList1.Images.SetKeyName(3, "favorites.png");
            this.imageList1.Images.SetKeyName(4, "services.png");
            this.imageList1.Images.SetKeyName(5, "folder_red.png");
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItemMoveTo,
            this.toolStripMenuItemAddFav,
            this.ToolStripMenuItemRemoveDup});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new System.Drawing.Size(234, 70);
            this.contextMenuStrip1.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenuStrip1_Opening);
            // 
            // toolStripMenuItemMoveTo
            // 
            this.toolStripMenuItemMoveTo.Name = "toolStripMenuItemMoveTo";
            this.toolStripMenuItemMoveTo.Size = new System.Drawing.Size(233, 22);
            this.toolStripMenuItemMoveTo.Text = "&Move selected mails to this folder";
            this.toolStripMenuItemMoveTo.Click += new System.EventHandler(this.toolStripMenuItemMoveTo_Click);
            // 
            // toolStripMenuItemAddFav
            // 
            this.toolStripMenuItemAddFav.Name = "toolStripMenuItemAddFav";
            this.toolStripMenuItemAddFav.Size = new System.Drawing.Size(233, 22);
            this.toolStripMenuItemAddFav.Text = "Add Folder to Favorite";
            this.toolStripMenuItemAddFav.Click += new System.EventHandler(this.stripMenuItemAddFav_Click);
            // 
            // ToolStripMenuItemRemoveDup
            // 
            this.ToolStripMenuItemRemoveDup.Name = "ToolStripMenuItemRemoveDup";
            this.ToolStripMenuItemRemoveDup.Size = new System.Drawing.Size(233, 22);
            this.ToolStripMenuItemRemoveDup.Text = "Remove Duplicated Email";
            this.ToolStripMenuItemRemoveDup.Click += new System.EventHandler(this.ToolStripMenuItemRemoveDup_Click);
            // 
            // textBox1
            // 
            this.textBox1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textBox1.Location = new System.Drawing.Point(1, 23);
            this.textBox1.Name = "textBox1";
            this.textBox1.Size = new System.Drawing.Size(362, 20);
            this.textBox1.TabIndex = 1;
            this.textBox1.TextChanged += new System.EventHandler(this.textBox1_TextChanged);
            this.textBox1.KeyDown += new System.Windows.Forms.KeyEventHandler(this.textBox1_KeyDown);
            this.textBox1.KeyUp += new System.Windows.Forms.KeyEventHandler(this.textBox1_KeyUp);
            this.textBox1.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.textBox1_KeyPress);
            // 
            // statusStrip1
            // 
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripStatusLabel1,
            this.toolStripStatusLabel2});
            this.statusStrip1.Location = new System.Drawing.Point(0, 336);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new System.Drawing.Size(364, 22);
            this.statusStrip1.TabIndex = 2;
            this.statusStrip1.Text = "statusStrip1";
            // 
            // toolStripStatusLabel1
            // 
            this.toolStripStatusLabel1.AutoSize = false;
            this.toolStripStatusLabel1.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.Right;
            this.toolStripStatusLabel1.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.toolStripStatusLabel1.Name = "toolStripStatusLabel1";
            this.toolStripStatusLabel1.Overflow = System.Windows.Forms.ToolStripItemOverflow.Never;
            this.toolStripStatusLabel1.Size = new System.Drawing.Size(80, 17);
            this.toolStripStatusLabel1.Text = "toolStripStatusLabel1";
            this.toolStripStatusLabel1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.toolStripStatusLabel1.ToolTipText = "Number of Outlook Mail Folders";
            // 
            // toolStripStatusLabel2
            // 
            this.toolStripStatusLabel2.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.toolStripStatusLabel2.Name = "toolStripStatusLabel2";
            this.toolStripStatusLabel2.Size = new System.Drawing.Size(269, 17);
            this.toolStripStatusLabel2.Spring = true;
            this.toolStripStatusLabel2.Text = "toolStripStatusLabel2";
            this.toolStripStatusLabel2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // listViewFav
            // 
            this.listViewFav.AllowDrop = true;
            this.listViewFav.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listViewFav.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.listViewFav.HideSelection = false;
            this.listViewFav.Location = new System.Drawing.Point(0, 0);
            this.listViewFav.Name = "listViewFav";
            this.listViewFav.Size = new System.Drawing.Size(362, 132);
            this.listViewFav.SmallImageList = this.imageList2;
            this.listViewFav.TabIndex = 16;
            this.listViewFav.UseCompatibleStateImageBehavior = false;
            this.listViewFav.View = System.Windows.Forms.View.Details;
            this.listViewFav.ItemActivate += new System.EventHandler(this.listViewFav_ItemActivate);
            this.listViewFav.SelectedIndexChanged += new System.EventHandler(this.listViewFav_SelectedIndexChanged);
            this.listViewFav.DragDrop += new System.Windows.Forms.DragEventHandler(this.listViewFav_DragDrop);
            this.listViewFav.MouseEnter += new System.EventHandler(this.listView1_MouseEnter);
            this.listViewFav.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.listViewFav_ColumnClick);
            this.listViewFav.MouseMove += new System.Windows.Forms.MouseEventHandler(this.listViewFav_MouseMove);
            this.listViewFav.MouseDown += new System.Windows.Forms.MouseEventHandler(this.listViewFav_MouseDown);
            this.listViewFav.DragEnter += new System.Windows.Forms.DragEventHandler(this.listViewFav_DragEnter);
            this.listViewFav.DragLeave += new System.EventHandler(this.listViewFav_DragLeave);
            this.listViewFav.KeyDown += new System.Windows.Forms.KeyEventHandler(this.listViewFav_KeyDown);
            this.listViewFav.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this.listViewFav_ItemDrag);
            this.listViewFav.DragOver += new System.Windows.Forms.DragEventHandler(this.listViewFav_DragOver);
            // 
            // imageList2
            // 
            this.imageList2.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList2.ImageStream")));
            this.imageList2.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList2.Images.SetKeyName(0, "folder_favorites.png");
            this.imageList2.Images.SetKeyName(1, "folder_green.png");
            this.imageList2.Images.SetKeyName(2, "folder.png");
            this.imageList2.Images.SetKeyName(3, "favorites.png");
            this.imageList2.Images.SetKeyName(4, "services.png");
            this.imageList2.Images.SetKeyName(5, "folder_red.png");
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.textBox1);
            this.panel1.Controls.Add(this.menuStrip1);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(364, 45);
            this.panel1.TabIndex = 6;
            // 
            // menuStrip1
            // 
            this.menuStrip1.AutoSize = false;
            this.menuStrip1.GripMargin = new System.Windows.Forms.Padding(0);
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuToolStripMenuItem});
            this.menuStrip1.LayoutStyle = System.Windows.Forms.ToolStripLayoutStyle.HorizontalStackWithOverflow;
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new System.Drawing.Size(364, 21);
            this.menuStrip1.Stretch = false;
            this.menuStrip1.TabIndex = 4;
            this.menuStrip1.Text = "menuStrip1";
            this.menuStrip1.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.menuStrip1_ItemClicked);
            // 
            // menuToolStripMenuItem
            // 
            this.menuToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.ToolStripMenuItemRefresh,
            this.ToolStripMenuItemTop,
            this.ToolStripMenuItemDuplicate,
            this.ToolStripMenuItemInboxDup,
            this.ToolStripMenuItemHelp,
            this.ToolStripMenuItemExit});
            this.menuToolStripMenuItem.Name = "menuToolStripMenuItem";
            this.menuToolStripMenuItem.Padding = new System.Windows.Forms.Padding(0);
            this.menuToolStripMenuItem.Size = new System.Drawing.Size(37, 17);
            this.menuToolStripMenuItem.Text = "Menu";
            // 
            // ToolStripMenuItemRefresh
            // 
            this.ToolStripMenuItemRefresh.Name = "ToolStripMenuItemRefresh";
            this.ToolStripMenuItemRefresh.Size = new System.Drawing.Size(232, 22);
            this.ToolStripMenuItemRefresh.Text = "Refresh Outlook Folder List";
            this.ToolStripMenuItemRefresh.Click += new System.EventHandler(this.ToolStripMenuItemRefresh_Click);
            // 
            // ToolStripMenuItemTop
            // 
            this.ToolStripMenuItemTop.Name = "ToolStripMenuItemTop";
            this.ToolStripMenuItemTop.Size = new System.Drawing.Size(232, 22);
            this.ToolStripMenuItemTop.Text = "Window show on Top";
            this.ToolStripMenuItemTop.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.ToolStripMenuItemTop.Click += new System.EventHandler(this.ToolStripMenuItemTop_Click);
            // 
            // ToolStripMenuItemDuplicate
            // 
            this.ToolStripMenuItemDuplicate.Name = "ToolStripMenuItemDuplicate";
            this.ToolStripMenuItemDuplicate.Size = new System.Drawing.Size(232, 22);
            this.ToolStripMenuItemDuplicate.Text = "Monitor Inbox for Duplicate Email";
            this.ToolStripMenuItemDuplicate.Click += new System.EventHandler(this.ToolStripMenuItemDuplicate_Click);
            // 
            // ToolStripMenuItemInboxDup
            // 
            this.ToolStripMenuItemInboxDup.Name = "ToolStripMenuItemInboxDup";
            this.ToolStripMenuItemInboxDup.Size = new System.Drawing.Size(232, 22);
            this.ToolStripMenuItemInboxDup.Text = "Check Inbox for Duplicate Email";
            this.ToolStripMenuItemInboxDup.Click += new System.EventHandler(this.ToolStripMenuItemInboxDup_Click);
            // 
            // ToolStripMenuItemHelp
            // 
            this.ToolStripMenuItemHelp.Name = "ToolStripMenuItemHelp";
            this.ToolStripMenuItemHelp.Size = new System.Drawing.Size(232, 22);
            this.ToolStripMenuItemHelp.Text = "Help";
            this.ToolStripMenuItemHelp.Click += new System.EventHandler(this.ToolStripMenuItemHelp_Click);
            // 
            // ToolStripMenuItemExit
            // 
            this.ToolStripMenuItemExit.Name = "ToolStripMenuItemExit";
            this.ToolStripMenuItemExit.Size = new System.Drawing.Size(232, 22);
            this.ToolStripMenuItemExit.Text = "Exit";
            this.ToolStripMenuItemExit.Click += new System.EventHandler(this.ToolStripMenuItemExit_Click);
            // 
            // panel2
            // 
            this.panel2.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panel2.Controls.Add(this.panel3);
            this.panel2.Controls.Add(this.splitter1);
            this.panel2.Controls.Add(this.listView1);
            this.panel2.Location = new System.Drawing.Point(1, 45);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(362, 288);
            this.panel2.TabIndex = 6;
            // 
            // panel3
            // 
            this.panel3.AutoSize = true;
            this.panel3.Controls.Add(this.listViewFav);
            this.panel3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel3.Location = new System.Drawing.Point(0, 156);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(362, 132);
            this.panel3.TabIndex = 17;
            // 
            // splitter1
            // 
            this.splitter1.Dock = System.Windows.Forms.DockStyle.Top;
            this.splitter1.Location = new System.Drawing.Point(0, 152);
            this.splitter1.Name = "splitter1";
            this.splitter1.Size = new System.Drawing.Size(362, 4);
            this.splitter1.TabIndex = 1;
            this.splitter1.TabStop = false;
            // 
            // contextMenuStrip2
            // 
            this.contextMenuStrip2.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItemFavMoveTo,
            this.toolStripMenuItemRemoveFav,
            this.ToolStripMenuItemRemoveDup2});
            this.contextMenuStrip2.Name = "contextMenuStrip2";
            this.contextMenuStrip2.Size = new System.Drawing.Size(234, 70);
            this.contextMenuStrip2.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenuStrip2_Opening);
            // 
            // toolStripMenuItemFavMoveTo
            // 
            this.toolStripMenuItemFavMoveTo.Name = "toolStripMenuItemFavMoveTo";
            this.toolStripMenuItemFavMoveTo.Size = new System.Drawing.Size(233, 22);
            this.toolStripMenuItemFavMoveTo.Text = "&Move selected mails to this folder";
            this.toolStripMenuItemFavMoveTo.Click += new System.EventHandler(this.toolStripMenuItemFavMoveTo_Click);
            // 
            // toolStripMenuItemRemoveFav
            // 
            this.toolStripMenuItemRemoveFav.Name = "toolStripMenuItemRemoveFav";
            this.toolStripMenuItemRemoveFav.Size = new System.Drawing.Size(233, 22);
            this.toolStripMenuItemRemoveFav.Text = "Remove from Favorite";
            this.toolStripMenuItemRemoveFav.Click += new System.EventHandler(this.toolStripMenuItemRemoveFav_Click);
            // 
            // ToolStripMenuItemRemoveDup2
            // 
            this.ToolStripMenuItemRemoveDup2.Name = "ToolStripMenuItemRemoveDup2";
            this.ToolStripMenuItemRemoveDup2.Size = new System.Drawing.Size(233, 22);
            this.ToolStripMenuItemRemoveDup2.Text = "Remove Duplicated Email";
            this.ToolStripMenuItemRemoveDup2.Click += new System.EventHandler(this.ToolStripMenuItemRemoveDup2_Click);
            // 
            // toolTip1
            // 
            this.toolTip1.ShowAlways = true;
            this.toolTip1.UseAnimation = false;
            this.toolTip1.UseFading = false;
            this.toolTip1.Popup += new System.Windows.Forms.PopupEventHandler(this.toolTip1_Popup);
            // 
            // Form1
            // 
            this.AllowDrop = true;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(364, 358);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.statusStrip1);
            this.Controls.Add(this.panel2);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MainMenuStrip = this.menuStrip1;
            this.Name = "Form1";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
            this.Text = "QuadaLia";
            this.Deactivate += new System.EventHandler(this.Form1_Deactivate);
            this.Load += new System.EventHandler(this.Form1_Load);
            this.SizeChanged += new System.EventHandler(this.Form1_SizeChanged);
            this.MouseEnter += new System.EventHandler(this.Form1_MouseEnter);
            this.Activated += new System.EventHandler(this.Form1_Activated);
            this.DragEnter += new System.Windows.Forms.DragEventHandler(this.Form1_DragEnter);
            this.MouseLeave += new System.EventHandler(this.Form1_MouseLeave);
            this.Move += new System.EventHandler(this.Form1_Move);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form1_FormClosing);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.Form1_MouseMove);
            this.LocationChanged += new System.EventHandler(this.Form1_LocationChanged);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Form1_KeyDown);
            this.MouseHover += new System.EventHandler(this.Form1_MouseHover);
            this.contextMenuStrip1.ResumeLayout(false);
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.panel3.ResumeLayout(false);
            this.contextMenuStrip2.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        /// <summary>
        /// Only an exception whose message contains "RPC" reaches the user, as a request to
        /// restart. Every other exception passed here is dropped without any message or log.
        /// </summary>
        private void HandleException(Exception ex) 
        {
            String msg = ex.Message;
            if (msg.Contains("RPC"))
            {
                MessageBox.Show("Lost connection to Outlook. Please restart this program to reconnect");
            }
        }
        /// <summary>
        /// InitializeComponent must run first because everything below touches the controls it
        /// creates. The favourites list starts disabled and the worker is wired, but the folder
        /// scan itself only starts in Form1_Load.
        /// </summary>
        public Form1()
        {
            InitializeComponent();
            oalist = new ArrayList();

            listView1.ListViewItemSorter = lvwColumnSorter = new ListViewColumnSorter();
            listViewFav.ListViewItemSorter = lvwColumnSorterFav = new ListViewColumnSorter();
            // listViewFav stays disabled until SetArrayListAll_completed, so favourites cannot be
            // added, opened or saved before oalist exists to give their Tags meaning.
            listViewFav.Enabled = false;
            // DoWork runs SetArrayListAll off the window's thread; RunWorkerCompleted calls
            // SetArrayListAll_completed, which re-enables the lists and loads favourites.
            backgroundWorker1.DoWork += new DoWorkEventHandler(SetArrayListAll);
            backgroundWorker1.RunWorkerCompleted += new RunWorkerCompletedEventHandler(SetArrayListAll_completed);
            minimized = false;
            attached = 0;
            disappeared = false;
            
            // Created here rather than in the designer, so it is not added to components and is
            // not disposed with them.
            this.timerDock = new System.Windows.Forms.Timer();
            this.timerDock.Interval = 500;
            this.timerDock.Enabled = false;
            this.timerDock.Tick += new System.EventHandler(this.timerDock_Tick);

            listView1.Columns.Add("Folder", 200, HorizontalAlignment.Left);
            listView1.Columns.Add("Folder Full Path", 400, HorizontalAlignment.Left);

            listViewFav.Columns.Add("Favorite Folder", 200, HorizontalAlignment.Left);
            listViewFav.Columns.Add("Folder Full Path", 400, HorizontalAlignment.Left);

            // Starts the results list sorted by the folder-name column in ascending order;
            // listView1_ColumnClick changes both settings later.
            lvwColumnSorter.SortColumn = 0;
            lvwColumnSorter.Order = SortOrder.Ascending;
            listView1.Sort();

            fabric = new Fabric();
            // df is always null at this point in a new instance, so a DockForm is always created
            // here.
            if (df == null)
            {
                df = new DockForm();
            }
        }
        /// <summary>
        /// Handler for new-mail arrival. Mails that arrive together come as one list of entry ids
        /// separated by commas, and each is checked on its own. An id is passed to GetItemFromID
        /// with the inbox's store id. Any exception is swallowed so a bad item never surfaces to
        /// the user.
        /// </summary>
        private static void outLookApp_NewMailEx(string EntryIDCollection)
        {
            // Example: "A,B" is split into "A" and "B", and each is passed back in alone. Neither
            // part contains a comma, so each goes straight to the lookup below.
            if (EntryIDCollection.Contains(","))
            {
                foreach (String entryID in EntryIDCollection.Split(','))
                {
                    outLookApp_NewMailEx(entryID);
                }
                return;
            }
            try
            {
                Microsoft.Office.Interop.Outlook.Application newoa = new Microsoft.Office.Interop.Outlook.ApplicationClass();
                Microsoft.Office.Interop.Outlook.NameSpace nsSpace = newoa.GetNamespace("MAPI");
                Microsoft.Office.Interop.Outlook.MAPIFolder inboxFolder = nsSpace.GetDefaultFolder(OlDefaultFolders.olFolderInbox);
                // The cast throws for an item that is not a MailItem; the empty catch below then
                // ends the handling of that id.
                Microsoft.Office.Interop.Outlook.MailItem newMail = (MailItem)nsSpace.GetItemFromID(EntryIDCollection, inboxFolder.StoreID);

                CheckDuplicatedEmail(newMail);
                Marshal.ReleaseComObject(nsSpace);
                Marshal.ReleaseComObject(newoa);
                Marshal.ReleaseComObject(inboxFolder);
                Marshal.ReleaseComObject(newMail);
                nsSpace = null;
                newoa = null;
                inboxFolder = null;
                newMail = null;
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Attaches outLookApp_NewMailEx to the NewMailEx event of moapp while DuplicateEmailCheck
        /// is on, once only. At start (starting true) there is nothing attached to take off; the
        /// toggle (false) takes the handler off again when the check is turned off.
        /// </summary>
        public void AttachNewmailEvent(bool starting)
        {
            if (DuplicateEmailCheck)
            {
                if (moapp == null)
                {
                    moapp = new Microsoft.Office.Interop.Outlook.ApplicationClass();
                    moapp.NewMailEx += new ApplicationEvents_11_NewMailExEventHandler(outLookApp_NewMailEx);
                }
            }
            else if (!starting && moapp != null)
            {
                // A new delegate instance removes the handler because delegates are equal when
                // they wrap the same method and target; outLookApp_NewMailEx is static, so there
                // is no target.
                moapp.NewMailEx -= new ApplicationEvents_11_NewMailExEventHandler(outLookApp_NewMailEx);
                Marshal.ReleaseComObject(moapp);
                moapp = null;
            }
        }
        /// <summary>
        /// Reads newMail's internet header through Fabric and gets its message id with
        /// EmailHeaderParse.GetMessID. It then looks at inbox mails received after a point 24 hours
        /// before newMail's ReceivedTime. The first other mail with the same non-empty id causes
        /// newMail, not the older copy, to be moved to Deleted Items, and the scan stops there.
        /// Without a header or id it returns early. Every exception, for one item or overall, is
        /// swallowed.
        /// </summary>
        private static void CheckDuplicatedEmail(Microsoft.Office.Interop.Outlook.MailItem newMail)
        {
            Double IgnorePeriod = 24;
            try
            {
                Microsoft.Office.Interop.Outlook.Application newoa = new Microsoft.Office.Interop.Outlook.ApplicationClass();
                Microsoft.Office.Interop.Outlook.NameSpace nsSpace = newoa.GetNamespace("MAPI");
                Microsoft.Office.Interop.Outlook.MAPIFolder inboxFolder = nsSpace.GetDefaultFolder(OlDefaultFolders.olFolderInbox);
                Microsoft.Office.Interop.Outlook.MAPIFolder bakFolder = nsSpace.GetDefaultFolder(OlDefaultFolders.olFolderDeletedItems);
                Microsoft.Office.Interop.Outlook.MailItem oItem = null;
                MAPIConcubine.Fabric fabric = new MAPIConcubine.Fabric();
                String header = null;
                String messid = null;
                String newmessid = null;
                // MAPIOBJECT hands Fabric the underlying MAPI message, from which it reads the raw
                // header text; a null or empty result means there is nothing to compare.
                header = fabric.ReadMessageHeader(newMail.MAPIOBJECT);
                if (header != null)
                    if (header != "")
                        newmessid = EmailHeaderParse.GetMessID(header);

                if ((newmessid == null) || (newmessid == ""))
                {
                    if (header == null)
                        System.Diagnostics.Debug.WriteLine("No Internet header");
                    if (header == "")
                        System.Diagnostics.Debug.WriteLine("Header is empty");
                    Marshal.ReleaseComObject(nsSpace);
                    Marshal.ReleaseComObject(newoa);
                    Marshal.ReleaseComObject(inboxFolder);
                    return;
                }

                // Example: ReceivedTime 10:00 on one day gives minDate 10:00 on the previous day,
                // because the 24-hour period becomes TimeSpan(24, 0, 0).
                var maxDate = newMail.ReceivedTime;
                var minDate = maxDate.Subtract(new TimeSpan((int)IgnorePeriod, 00, 00));
                // The bound is written with the "g" format, which is the current culture's short
                // date and short time, so seconds are dropped. There is no upper bound, so mails
                // received after newMail are compared as well.
                Microsoft.Office.Interop.Outlook.Items oItems = inboxFolder.Items.Restrict("[Received] > '" + minDate.ToString("g") + "'");
                
                foreach (Object item in oItems)
                {
                    try
                    {
                        // Items of other types come out of the as-cast as null and are passed over
                        // without reading a header.
                        oItem = item as Microsoft.Office.Interop.Outlook.MailItem;
                        if (oItem != null)
                        {
                            // newMail is itself in the inbox and inside the window, so it is
                            // skipped by entry id; otherwise it would always match its own message
                            // id.
                            if (oItem.EntryID.Equals(newMail.EntryID))
                            {
                                Marshal.ReleaseComObject(oItem);
                                oItem = null;
                                continue;
                            }
                            header = fabric.ReadMessageHeader(oItem.MAPIOBJECT);

                            if (header != null)
                                if (header != "")
                                {
                                    messid = EmailHeaderParse.GetMessID(header);
                                    if (messid != null)
                                        if (messid != "")
                                            if (newmessid == messid)
                                            {
                                                // Only the new arrival is moved; the older copy
                                                // stays in the inbox. One match is enough, so the
                                                // loop ends here.
                                                newMail.Move(bakFolder);
                                                // Released here because the break skips the release
                                                // at the end of the loop body.
                                                Marshal.ReleaseComObject(oItem);
                                                break;
                                            }
                                    header = null;
                                    messid = null;
                                }
                            Marshal.ReleaseComObject(oItem);
                            oItem = null;

                        }
                    }
                    catch (Exception ex)
                    {
                    }
                }
                fabric = null;
                Marshal.ReleaseComObject(oItems);
                Marshal.ReleaseComObject(nsSpace);
                Marshal.ReleaseComObject(newoa);
                Marshal.ReleaseComObject(inboxFolder);
                Marshal.ReleaseComObject(bakFolder);
                Marshal.ReleaseComObject(newMail);

                nsSpace = null;
                newoa = null;
                inboxFolder = null;
                bakFolder = null;
                newMail = null;
                oItems = null;
                messid = null;
                header = null;
                // Forces a collection so that wrappers for COM objects never released explicitly,
                // such as the Items collection read from inboxFolder, are finalized now rather
                // than at some later collection.
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
            catch (Exception ex)
            {

            }
        }
        private void mofolders_FolderAdd(MAPIFolder newfolder)
        {
        }

        /// <summary>
        /// Because of Conditional("DEBUG"), calls to this method are removed from builds where
        /// DEBUG is not defined. In debug builds it appends all Debug output to output.txt in the
        /// program folder. AutoFlush writes each line as soon as it is logged.
        /// </summary>
        [Conditional("DEBUG")]
        public void debug_run()
        {
            // log all messages to a file in the apps exe folder
            TextWriterTraceListener myListener = new TextWriterTraceListener(File.AppendText(System.Windows.Forms.Application.StartupPath + "\\" + "output.txt"));
            Debug.Listeners.Add(myListener);
            Debug.AutoFlush = true;
        }

        /// <summary>
        /// Adds the name of every folder below parentFolder to listView1, depth first, walking each
        /// level with GetFirst/GetNext for Count steps. The rows carry neither a Tag nor a path
        /// subitem, unlike the rows made by SearchFolders(String).
        /// </summary>
        public void DumpFolders(MAPIFolder parentFolder)
        {
            Microsoft.Office.Interop.Outlook.Folders folders;
            Microsoft.Office.Interop.Outlook.MAPIFolder folder;

            int j;

            folders = parentFolder.Folders;
            folder = folders.GetFirst();

            for (j = 1; j <= folders.Count; j++)
            {
                listView1.Items.Add(folder.Name);
                if (folder.Folders.Count > 0)
                {
                    DumpFolders(folder);
                }
                folder = folders.GetNext();
            }

        }

        /// <summary>
        /// Searches the live Outlook tree rather than oalist, adding a row with name and full path,
        /// but no Tag, for each matching mail folder. A folder that does not hold mail items is
        /// skipped together with its whole subtree, because the continue comes before the
        /// recursion.
        /// </summary>
        public void SearchFolders(MAPIFolder parentFolder, String Keyword)
        {
            Microsoft.Office.Interop.Outlook.Folders folders;
            Microsoft.Office.Interop.Outlook.MAPIFolder folder;
            int i;

            folders = parentFolder.Folders;
            folder = folders.GetFirst();

            for (i = 1; i <= folders.Count; i++)
            {
                if (folder.DefaultItemType != Microsoft.Office.Interop.Outlook.OlItemType.olMailItem)
                {
                    folder = folders.GetNext();
                    continue;
                }
                if (folder.Name.IndexOf(Keyword) > 0) // in case of deep folder
                {
                    ListViewItem lvi;
                    lvi = new ListViewItem(folder.Name, 0);
                    lvi.SubItems.Add(folder.FullFolderPath);
                    listView1.Items.Add(lvi);
                }
                if (folder.Folders.Count > 0)
                {
                    SearchFolders(folder, Keyword);
                }
                folder = folders.GetNext();
            }
        }

        /// <summary>
        /// Filters the cached oalist, so no Outlook calls are made while typing. The sorter is
        /// removed while rows are added, so the list is not re-sorted on each insert. Assigning it
        /// back at the end sorts the whole list once.
        /// </summary>
        public void SearchFolders(String keyword)
        {
            listView1.ListViewItemSorter = null;
            int i = 0;
            OutlookFolder oa;
            String oaname;

            for (i = 0; i < oalist.Count; i++)
            {
                oa = (OutlookFolder)oalist[i];
                // Only the folder name is lowercased, so the keyword must already be lowercase;
                // FillListView takes care of that. Example: "inv" matches "Invoices" at 0 and "Old
                // Inventory" at 4, but not a folder whose full path alone contains it.
                oaname = oa.folder.ToLower();
                if (keyword == "")
                {
                    ListViewItem lvi;
                    lvi = new ListViewItem(oa.folder, 0);
                    // The index into oalist is the only link from this row back to Outlook; the
                    // move, open, favourite and duplicate handlers all cast Tag to int.
                    lvi.Tag = i;
                    lvi.SubItems.Add(oa.fullpath);
                    listView1.Items.Add(lvi);
                    continue;
                }
                if (oaname.IndexOf(keyword) >= 0)
                {
                    ListViewItem lvi;
                    lvi = new ListViewItem(oa.folder, 0);
                    lvi.Tag = i;
                    lvi.SubItems.Add(oa.fullpath);
                    listView1.Items.Add(lvi);
                }
            }
            listView1.ListViewItemSorter = lvwColumnSorter;
        }

        /// <summary>
        /// Counts the rows that SearchFolders(String) would add for the same keyword, using the
        /// same rules: an empty keyword counts every folder, and otherwise names are lowercased
        /// before the substring test.
        /// </summary>
        public int SearchFoldersCount(String keyword)
        {
            int i = 0;
            OutlookFolder oa;
            String oaname;
            int j = 0;

            for (j = 0; j < oalist.Count; j++)
            {
                oa = (OutlookFolder)oalist[j];
                oaname = oa.folder.ToLower();
                if (keyword == "")
                {
                    i++;
                    continue;
                }
                if (oaname.IndexOf(keyword) >= 0)
                {
                    i++;
                }

            }
            return i;
        }

        /// <summary>
        /// Starts from parentFolder's direct child count, including children that do not hold mail,
        /// then adds the counts below mail folders only. Example: three children, a mail folder
        /// with two mail subfolders, a calendar with four subfolders and one empty mail folder,
        /// give 3 + 2 = 5.
        /// </summary>
        public int FolderCount(MAPIFolder parentFolder)
        {
            int total = 0;
            Microsoft.Office.Interop.Outlook.Folders folders;
            Microsoft.Office.Interop.Outlook.MAPIFolder folder;
            int j;

            folders = parentFolder.Folders;
            folder = folders.GetFirst();
            total = folders.Count;
            for (j = 1; j <= folders.Count; j++)
            {
                if (folder.DefaultItemType != Microsoft.Office.Interop.Outlook.OlItemType.olMailItem)
                {
                    folder = folders.GetNext();
                    continue;
                }
                if (folder.Folders.Count > 0)
                {
                    total += FolderCount(folder);
                }

                folder = folders.GetNext();
            }

            return total;
        }

        /// <summary>
        /// Appends a record for each mail folder below parentFolder, a folder before its own
        /// subfolders, and returns how many it added. On an exception it calls HandleException; the
        /// records added before the error stay in oalist and the partial count is returned.
        /// </summary>
        public int SetArrayList(MAPIFolder parentFolder)
        {
            int total = 0, j;
            Microsoft.Office.Interop.Outlook.Folders folders;
            Microsoft.Office.Interop.Outlook.MAPIFolder folder;

            try
            {
                folders = parentFolder.Folders;
                folder = folders.GetFirst();

                for (j = 1; j <= folders.Count; j++)
                {
                    // A folder that does not hold mail items is released and skipped along with
                    // all of its subfolders.
                    if (folder.DefaultItemType != Microsoft.Office.Interop.Outlook.OlItemType.olMailItem)
                    {
                        Marshal.ReleaseComObject(folder);
                        folder = folders.GetNext();
                        continue;
                    }
                    OutlookFolder item = new OutlookFolder();
                    item.folder = folder.Name;
                    item.fullpath = folder.FullFolderPath;
                    // Entry id and store id together are what GetFolderFromID needs to reopen the
                    // folder later. The entry id is also the key written to fav.lst.
                    item.entryid = folder.EntryID;
                    item.storeid = folder.StoreID;

                    oalist.Add(item);
                    total++;
                    // The recursion runs before the folder is released, because it still reads the
                    // folder's Folders collection.
                    if (folder.Folders.Count > 0)
                    {
                        total += SetArrayList(folder);
                    }
                    Marshal.ReleaseComObject(folder);
                    folder = folders.GetNext();


                }
                Marshal.ReleaseComObject(folders);
                folders = null;
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }

            return total;
        }
        /// <summary>
        /// DoWork adapter: it runs on the worker thread, which is why the method it calls updates
        /// labels only through Invoke.
        /// </summary>
        public void SetArrayListAll(object sender,DoWorkEventArgs e)
        {    SetArrayListAll();
        }
        /// <summary>
        /// Rebuilds oalist from every top-level store folder. It runs as the background worker's
        /// DoWork, so the status labels are set on the window's thread. The count label shows the
        /// total on success; on failure the list keeps whatever was gathered before the error.
        /// </summary>
        public void SetArrayListAll()
        {
            Microsoft.Office.Interop.Outlook.NameSpace nameSpace;
            Microsoft.Office.Interop.Outlook.Folders folders;
            Microsoft.Office.Interop.Outlook.MAPIFolder folder;
            // The lists are disabled during the rebuild, and FillListView refuses to run while
            // listView1 is disabled. This keeps the window's thread from indexing into oalist
            // while it is cleared and refilled here.
            oalist.Clear();
            // Invoke blocks the worker until the window's thread has set the label, because
            // controls may only be touched from that thread.
            this.Invoke((MethodInvoker)delegate { toolStripStatusLabel2.Text = "Checking Outlook Folders..."; });
            try
            {
                Microsoft.Office.Interop.Outlook.Application oa = new Microsoft.Office.Interop.Outlook.ApplicationClass();

                nameSpace = oa.GetNamespace("MAPI");

                folders = nameSpace.Folders;

                folder = folders.GetFirst();
                // Each top-level folder is a store's root. GetNext returns null after the last
                // one, and that ends the loop.
                while (folder != null)
                {
                    // The count returned by SetArrayList is not needed, because oalist.Count gives
                    // the total shown afterwards.
                    SetArrayList(folder);
                    Marshal.ReleaseComObject(folder);

                    folder = folders.GetNext();
                }
                Marshal.ReleaseComObject(nameSpace);
                Marshal.ReleaseComObject(oa);
                Marshal.ReleaseComObject(folders);
                nameSpace = null;
                oa = null;
                folders = null;
                GC.Collect();
                GC.WaitForPendingFinalizers();
                this.Invoke((MethodInvoker)delegate
                {
                    toolStripStatusLabel1.Text = oalist.Count.ToString() + " folders";
                    toolStripStatusLabel2.Text = "";
                });
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }
        /// <summary>
        /// Clears and refills listView1 from oalist for the keyword, matched without regard to
        /// case. It returns at once while the list is disabled, that is, while the folder list is
        /// being rebuilt. BeginUpdate and EndUpdate make the refill repaint once instead of once
        /// per row.
        /// </summary>
        public void FillListView(String keyword)
        {
            if (!listView1.Enabled) return;
            listView1.Items.Clear();
            listView1.BeginUpdate();
            string kywd = keyword.ToLower();

            SearchFolders(kywd);

            listView1.EndUpdate();
            listView1.Invalidate(true);
            GC.GetTotalMemory(false);
            return;
         
        }

        /// <summary>
        /// Order matters here. Settings come first and may attach the new-mail hook and restore the
        /// bounds. docking then snaps a window restored near an edge, and the rebuild starts last;
        /// favourites are loaded only when it completes.
        /// </summary>
        private void Form1_Load(object sender, EventArgs e)
        {
            deserializeConfig();
            docking();
            // Placeholder text until the worker writes the real count.
            toolStripStatusLabel1.Text = "0 folder";
            SetArrayListAll_thread();

        }
        /// <summary>
        /// Runs on the window's thread once the rebuild finishes. It enables both lists and turns
        /// fav.lst back into rows, which needs the finished oalist to map entry ids to indexes.
        /// </summary>
        private void SetArrayListAll_completed(object sender,RunWorkerCompletedEventArgs e)
        {
            listView1.Enabled = true;
            listViewFav.Enabled = true;
            deserializeFav();
            // Text typed during the rebuild was ignored by FillListView, so it is applied now.
            // With an empty box the results list stays empty until the user types.
            if (textBox1.Text != "")
            {
                FillListView(textBox1.Text);
            }
        }
        /// <summary>
        /// Disables both lists before starting the worker. RunWorkerAsync throws if the worker is
        /// already busy, and that exception goes to HandleException, which shows nothing unless its
        /// message mentions RPC.
        /// </summary>
        public void SetArrayListAll_thread()
        {
            listView1.Enabled = false;
            listViewFav.Enabled = false;
            try
            {
                backgroundWorker1.RunWorkerAsync();
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }

        }

        /// <summary>
        /// True only for a thread that exists and is still running; null counts as not running.
        /// </summary>
        private bool isThreadRunning(Thread thread)
        {
            if (thread != null)
            {
                if (thread.IsAlive)
                    return true;
            }
            return false;
        }

        private void listView1_SelectedIndexChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Enter refills the results for the current text. Down moves focus into the results with
        /// the first row selected, so arrow keys continue in the list. Ctrl+Q reaches
        /// handleMinimize through common_keydown.
        /// </summary>
        private void textBox1_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                // Cleared before the thread check, so while sthread is alive the results are left
                // empty rather than stale.
                listView1.Items.Clear();
                if (isThreadRunning(sthread)) return;
                FillListView(textBox1.Text);
            }
            else if (e.KeyCode == Keys.Down)
            {
                if (listView1.Items.Count > 0)
                {
                    listView1.SelectedItems.Clear();
                    listView1.Items[0].Selected = true;
                    listView1.Focus();
                }
            }
            common_keydown(sender, e);
        }

        private void textBox1_KeyPress(object sender, KeyPressEventArgs e)
        {
        }

        private void textBox1_KeyUp(object sender, KeyEventArgs e)
        {
        }

        /// <summary>
        /// Refilters on every change, so each keystroke rebuilds the results from oalist.
        /// </summary>
        private void textBox1_TextChanged(object sender, EventArgs e)
        {
            listView1.Items.Clear();
            if (isThreadRunning(sthread)) return;

            FillListView(textBox1.Text);
        }

        /// <summary>
        /// disappeared is set first so that docking and disappear do nothing while the form is
        /// closing, and attached is cleared so that appear does nothing either. Favourites and
        /// window settings are saved on every close, but the favourites only once they are loaded:
        /// while the folder list is being rebuilt fav.lst still holds them.
        /// </summary>
        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            disappeared = true;
            attached = 0;
            if (df != null)
            {
                df.Close();
            }
            if (listViewFav.Enabled)
            {
                serializeFav();
            }
            serializeConfig();
            if (sthread != null)
            {
                if (sthread.IsAlive)
                {
                    sthread.Abort();
                    sthread = null;
                }
            }
        }

        private void button1_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Row drags from either list are ignored here, so results cannot be reordered. For any
        /// other data, the row under the pointer becomes the only selection and gets the highlight
        /// icon. e.X and e.Y are screen coordinates, hence PointToClient.
        /// </summary>
        private void listView1_DragOver(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent("System.Windows.Forms.ListView+SelectedListViewItemCollection"))
            {
                return;
            }
            Point cp = new Point(e.X, e.Y);
            cp = this.listView1.PointToClient(cp);
            ListViewItem lvi = listView1.GetItemAt(cp.X, cp.Y);
            if (lvi == null)
                return;

            foreach (ListViewItem lvitem in listView1.SelectedItems)
            {                //Move only one item
                if (!lvi.Equals(lvitem))
                {
                    lvitem.Selected = false;
                    lvitem.ImageIndex = 0;
                }
            }
            lvi.ImageIndex = 1;
            lvi.Selected = true;
        }

        /// <summary>
        /// The dropped data itself is never read. The row under the pointer only picks the
        /// destination, and outlookMoveTo moves whatever mails are selected in Outlook's active
        /// explorer.
        /// </summary>
        private void listView1_DragDrop(object sender, DragEventArgs e)
        {
            // The mouse locations are relative to the screen, so they must be
            // converted to client coordinates.
            updateStatus("");
            // Dropping rows from either list on the results list is refused.
            if (e.Data.GetDataPresent("System.Windows.Forms.ListView+SelectedListViewItemCollection"))
            {
                e.Effect = DragDropEffects.None;
                return;
            }
            Point cp = new Point(e.X, e.Y);
            cp = this.listView1.PointToClient(cp);

            ListViewItem myItem = listView1.GetItemAt(cp.X, cp.Y);
            if (myItem == null)
                return;
            // Puts back the normal icon that DragOver set to the highlight.
            myItem.ImageIndex = 0;
            int fid = (int)myItem.Tag;
            // The drop reports no effect back to the drag source; the move happens entirely
            // through outlookMoveTo.
            e.Effect = DragDropEffects.None;
            outlookMoveTo(fid);
            return;
        }

        /// <summary>
        /// index points into oalist. The destination is reopened from the stored entry and store
        /// ids, and each MailItem in the active explorer's selection is moved into it. Items of
        /// other types are skipped. A failing item goes to HandleException and the loop continues
        /// with the next one. The status bar then reports the count.
        /// </summary>
        private void outlookMoveTo(int index)
        {
            updateStatus("");

            try
            {
                Microsoft.Office.Interop.Outlook.Application mailapp = new Microsoft.Office.Interop.Outlook.ApplicationClass();
                Microsoft.Office.Interop.Outlook.NameSpace ns = mailapp.GetNamespace("MAPI");
                
                int moved = 0;
                OutlookFolder oaitem = (OutlookFolder)oalist[index];
                Microsoft.Office.Interop.Outlook.MAPIFolder destFolder = ns.GetFolderFromID(oaitem.entryid, oaitem.storeid);
                // If the folder cannot be reopened, nothing is moved and the status line stays
                // empty.
                if (destFolder == null)
                    return;
                // Without an open explorer window there is no selection to move, so the user is
                // asked to open Outlook.
                if (mailapp.ActiveExplorer() == null)
                {
                    MessageBox.Show("Please activate Outlook and select emails to move");
                    return;
                }
                Microsoft.Office.Interop.Outlook.MailItem oitem = null;
                Microsoft.Office.Interop.Outlook.Selection sels = mailapp.ActiveExplorer().Selection;

                foreach (Object selectedItem in sels)
                {
                    try
                    {
                        if (!(selectedItem is Microsoft.Office.Interop.Outlook.MailItem))
                        {
                            Marshal.ReleaseComObject(selectedItem);
                            continue;
                        }
                        oitem = selectedItem as Microsoft.Office.Interop.Outlook.MailItem;
                        
                        oitem.Move(destFolder);
                        Marshal.ReleaseComObject(oitem);
                        Marshal.ReleaseComObject(selectedItem);
                        oitem = null;
                        moved++;
                    }
                    catch (Exception ex)
                    {
                        HandleException(ex);
                    }

                }
                // Read after the moves, so the "from" name is whatever folder the explorer shows
                // at that moment.
                Microsoft.Office.Interop.Outlook.MAPIFolder sf = mailapp.ActiveExplorer().CurrentFolder;
                String s = "";
                // Example: moving one mail gives "1 email has been moved from 'Inbox' to
                // 'Archive'". Zero or three mails use the plural, as in "3 emails have been
                // moved...".
                if (moved == 1)
                {
                    s = " email has ";
                }
                else
                {
                    s = " emails have ";
                }
                updateStatus(moved + s + "been moved from '" + (sf.Name) + "' to '" + (destFolder.Name) + "'");
                Marshal.ReleaseComObject(ns);
                Marshal.ReleaseComObject(mailapp);
                Marshal.ReleaseComObject(sels);
                Marshal.ReleaseComObject(destFolder);
                Marshal.ReleaseComObject(sf);
                ns = null;
                mailapp = null;
                sels = null;
                destFolder = null;
                sf = null;
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }

        /// <summary>
        /// The effect starts as None, so data in any other format cannot be dropped. Rows from
        /// either list are refused here, and only data offering the RenPrivateMessages format gets
        /// Move. A drop is only delivered when DragEnter allowed an effect.
        /// </summary>
        private void listView1_DragEnter(object sender, DragEventArgs e)
        {

            e.Effect = DragDropEffects.None;
            if (e.Data.GetDataPresent("System.Windows.Forms.ListView+SelectedListViewItemCollection"))
            {

                e.Effect = DragDropEffects.None;
                return;
            }
            if (e.Data.GetDataPresent("RenPrivateMessages"))
            {
                e.Effect = DragDropEffects.Move;
            }
        }

        /// <summary>
        /// Restores the normal icon on selected rows, since DragOver left the highlight on the row
        /// that was last under the pointer.
        /// </summary>
        private void listView1_DragLeave(object sender, EventArgs e)
        {
            foreach (ListViewItem lvitem in listView1.SelectedItems)
            {
                lvitem.ImageIndex = 0;
            }
        }

        /// <summary>
        /// Opens the first selected row's folder in an Outlook window, reopening it from the ids
        /// stored in oalist. Failures go to HandleException.
        /// </summary>
        private void listView1_ItemActivate(object sender, EventArgs e)
        {
            if (listView1.SelectedItems.Count == 0)
            {
                return;
            }
            ListViewItem lvi = listView1.SelectedItems[0];
            if (lvi == null) return;
            int fid = (int)lvi.Tag;

            try
            {
                Microsoft.Office.Interop.Outlook.Application mailapp = new Microsoft.Office.Interop.Outlook.ApplicationClass();
                Microsoft.Office.Interop.Outlook.NameSpace ns = mailapp.GetNamespace("MAPI");
                OutlookFolder oaitem = (OutlookFolder)oalist[fid];
                Microsoft.Office.Interop.Outlook.MAPIFolder destFolder = ns.GetFolderFromID(oaitem.entryid, oaitem.storeid);
                destFolder.Display();

                Marshal.ReleaseComObject(ns);
                Marshal.ReleaseComObject(mailapp);
                Marshal.ReleaseComObject(destFolder);
                mailapp = null;
                ns = null;
                destFolder = null;
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }

        private void button2_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// dragStart is set before DoDragDrop because that call does not return until the drop
        /// ends, and listViewFav_DragDrop reads it during the drop. Passing SelectedItems makes the
        /// data format the collection's full type name, which the drag handlers test for.
        /// </summary>
        private void listView1_ItemDrag(object sender, ItemDragEventArgs e)
        {
            if (listView1.SelectedItems.Count == 0)
            {
                return;
            }
            dragStart = "listview1";
            listView1.DoDragDrop(listView1.SelectedItems, DragDropEffects.Move);
        }

        private void Form1_SizeChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// On a right-click over a row it shows contextMenuStrip1 at the cursor. Over empty space
        /// the menu is disabled and not shown.
        /// </summary>
        private void listView1_MouseDown(object sender, MouseEventArgs e)
        {
            // Re-enabled on every press, so an earlier right-click on empty space does not leave
            // the menu disabled.
            contextMenuStrip1.Enabled = true;
            Point cp = new Point(e.X, e.Y);
            if (e.Button == MouseButtons.Right)
            {
                ListViewItem lvi = listView1.GetItemAt(cp.X, cp.Y);
                if (lvi == null)
                {
                    contextMenuStrip1.Enabled = false;
                    return;
                }
                if (listViewFav.SelectedItems.Count > 1)
                {
                    toolStripMenuItemMoveTo.Enabled = false;
                }
                else
                {
                    toolStripMenuItemMoveTo.Enabled = true;
                }
                contextMenuStrip1.Show(System.Windows.Forms.Control.MousePosition);
            }

        }


        /// <summary>
        /// Unlike the results list, the favourites list accepts dropped rows, to add or reorder
        /// favourites, as well as RenPrivateMessages data.
        /// </summary>
        private void listViewFav_DragEnter(object sender, DragEventArgs e)
        {
            e.Effect = DragDropEffects.None;
            if (e.Data.GetDataPresent("System.Windows.Forms.ListView+SelectedListViewItemCollection"))
            {

                e.Effect = DragDropEffects.Move;
                return;
            }
            if (e.Data.GetDataPresent("RenPrivateMessages"))
            {
                e.Effect = DragDropEffects.Move;
            }
        }
        /// <summary>
        /// Maps a row to its folder record through the Tag index; a null row gives null.
        /// </summary>
        private OutlookFolder getOutlookFolder(ListViewItem lvi)
        {
            if (lvi == null) return null;
            return (OutlookFolder)oalist[(int)lvi.Tag];
        }
        /// <summary>
        /// Handles three kinds of drop. Rows dragged from the results list become favourites,
        /// skipping any whose entry id is already listed. A single row dragged within favourites is
        /// reordered. Any other data moves the Outlook selection to the row under the pointer. Both
        /// row cases rewrite fav.lst.
        /// </summary>
        private void listViewFav_DragDrop(object sender, DragEventArgs e)
        {
            updateStatus("");
            if (e.Data.GetDataPresent("System.Windows.Forms.ListView+SelectedListViewItemCollection"))
            {
                if (this.dragStart == "listview1")
                {
                    if (listView1.SelectedItems.Count == 0)
                    {
                        return;
                    }
                    int exist;
                    foreach (ListViewItem lvi in listView1.SelectedItems)
                    {                        
                        exist = 0;
                        OutlookFolder oaitem1 = getOutlookFolder(lvi);
                        foreach (ListViewItem lvi2 in listViewFav.Items)
                        {
                            OutlookFolder oaitem2 = getOutlookFolder(lvi2);
                            if (oaitem2.entryid == oaitem1.entryid)
                            {
                                exist = 1;
                                break;
                            }
                        }
                        if (exist == 0)
                        {
                            // Clone copies the text, the path subitem and the Tag, so the new
                            // favourite points at the same oalist index as its source row.
                            ListViewItem newItem = (ListViewItem)lvi.Clone();
                            listViewFav.Items.Add(newItem);
                        }
                    }
                    serializeFav();
                }
                else
                {
                    if (this.dragStart == "listviewfav")
                    {
                        if (listViewFav.SelectedItems.Count == 0)
                        {
                            return;
                        }
                        // Only a single row can be reordered; dragging several does nothing.
                        if (listViewFav.SelectedItems.Count > 1)
                        {
                            return;
                        }
                        Point cp = listViewFav.PointToClient(new Point(e.X, e.Y));
                        ListViewItem lvi = listViewFav.GetItemAt(cp.X, cp.Y);
                        if (lvi == null)
                        {
                            return;
                        }
                        int insertindex = lvi.Index;

                        ListViewItem[] items = new ListViewItem[listViewFav.SelectedItems.Count];
                        for (int i = 0; i <= listViewFav.SelectedItems.Count - 1; i++)
                            items[i] = listViewFav.SelectedItems[i];

                        for (int i = 0; i < items.GetLength(0); i++)
                        {
                            ListViewItem item = items[i];

                            int itemIndex = insertindex;

                            // Dropping a row on itself changes nothing.
                            if (itemIndex == item.Index)
                            {
                                return;
                            }

                            // Example: moving the row at index 1 onto the row at 4 inserts the
                            // copy at 5. Removing the original then shifts the copy to 4, just
                            // after the target. Moving row 4 onto row 1 inserts at 1, and the copy
                            // stays there, before the target. i is always 0 here.
                            if (item.Index < itemIndex)
                                itemIndex++;
                            else
                                itemIndex = insertindex + i;

                            /*Insert a copy of the dragged item at
                              * the target index. A copy must be inserted
                              * before the original item is removed to
                              * preserve item index values. */
                            ListViewItem copyItem = (ListViewItem)item.Clone();
                            listViewFav.Items.Insert(itemIndex, copyItem);

                            // Remove the original item.
                            listViewFav.Items.Remove(item);

                            
                        }
                        serializeFav();

                    }
                }
                return;
            }
            // Non-row data takes the same path as a drop on the results list: reset the icon and
            // move the Outlook selection to this row's folder.
            Point cp2 = new Point(e.X, e.Y);
            cp2 = this.listViewFav.PointToClient(cp2);
            ListViewItem myItem = listViewFav.GetItemAt(cp2.X, cp2.Y);
            if (myItem == null)
                return;
            myItem.ImageIndex = 0;
            int fid = (int)myItem.Tag;
            e.Effect = DragDropEffects.None;
            outlookMoveTo(fid);
        }

        private void listViewFav_DragLeave(object sender, EventArgs e)
        {
            foreach (ListViewItem lvitem in listViewFav.SelectedItems)
            {
                lvitem.ImageIndex = 0;
            }
        }

        /// <summary>
        /// Same highlighting as the results list: row drags pass through, and for other data the
        /// hovered row alone is selected and highlighted.
        /// </summary>
        private void listViewFav_DragOver(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent("System.Windows.Forms.ListView+SelectedListViewItemCollection"))
            {
                return;
            }
            Point cp = new Point(e.X, e.Y);
            cp = this.listViewFav.PointToClient(cp);
            ListViewItem lvi = listViewFav.GetItemAt(cp.X, cp.Y);
            if (lvi == null)
                return;

            foreach (ListViewItem lvitem in listViewFav.SelectedItems)
            {                //Move only one item
                if (!lvi.Equals(lvitem))
                {
                    lvitem.Selected = false;
                    lvitem.ImageIndex = 0;
                }
            }
            lvi.ImageIndex = 1;
            lvi.Selected = true;
            e = null;
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        private void stripMenuItem2_Click(object sender, EventArgs e)
        {

        }


        /// <summary>
        /// Adds the selected result rows as favourites. A row counts as present when some favourite
        /// has an equal Tag; Object.Equals compares the boxed ints by value. The list is saved at
        /// once.
        /// </summary>
        private void stripMenuItemAddFav_Click(object sender, EventArgs e)
        {
            if (listView1.SelectedItems.Count == 0)
            {
                return;
            }
            bool skipthis = false;
            foreach (ListViewItem lvi in listView1.SelectedItems)
            {
                skipthis = false;
                foreach (ListViewItem lviFav in listViewFav.Items)
                {
                    if (Object.Equals(lviFav.Tag, lvi.Tag))
                    {
                        skipthis = true;
                        break;
                    }
                }
                if (skipthis == false)
                    listViewFav.Items.Add((ListViewItem)lvi.Clone());
            }
            serializeFav();
        }

        private void listView1_ColumnClick(object sender, ColumnClickEventArgs e)
        {
            // Determine whether the column is the same as the last column clicked.
            if (e.Column == lvwColumnSorter.SortColumn)
            {
                // Reverse the current sort direction for this column.
                if (lvwColumnSorter.Order == SortOrder.Ascending)
                {
                    lvwColumnSorter.Order = SortOrder.Descending;
                }
                else
                {
                    lvwColumnSorter.Order = SortOrder.Ascending;
                }
            }
            else
            {
                // Set the column number that is to be sorted; default to ascending.
                lvwColumnSorter.SortColumn = e.Column;
                lvwColumnSorter.Order = SortOrder.Ascending;
            }
            // Perform the sort with these new sort options.
            listView1.Sort();
        }

        private void listViewFav_ColumnClick(object sender, ColumnClickEventArgs e)
        {
        }

        /// <summary>
        /// Moves the Outlook selection to the first selected result. contextMenuStrip1_Opening
        /// disables this item when more than one row is selected.
        /// </summary>
        private void toolStripMenuItemMoveTo_Click(object sender, EventArgs e)
        {
            updateStatus("");
            if (listView1.SelectedItems.Count == 0)
            {
                return;
            }
            ListViewItem lvi = listView1.SelectedItems[0];
            if (lvi == null) return;
            lvi.ImageIndex = 0;
            int fid = (int)lvi.Tag;
            outlookMoveTo(fid);
        }

        /// <summary>
        /// Same as listView1_MouseDown, applied to the favourites list and contextMenuStrip2. The
        /// move item is disabled when more than one favourite is selected.
        /// </summary>
        private void listViewFav_MouseDown(object sender, MouseEventArgs e)
        {
            contextMenuStrip2.Enabled = true;
            Point cp = new Point(e.X, e.Y);
            if (e.Button == MouseButtons.Right)
            {
                ListViewItem lvi = listViewFav.GetItemAt(cp.X, cp.Y);
                if (lvi == null)
                {
                    contextMenuStrip2.Enabled = false;
                    return;
                }
                if (listViewFav.SelectedItems.Count > 1)
                {
                    toolStripMenuItemFavMoveTo.Enabled = false;
                }
                else
                {
                    toolStripMenuItemFavMoveTo.Enabled = true;
                }

                contextMenuStrip2.Show(System.Windows.Forms.Control.MousePosition);
            }

        }

        /// <summary>
        /// Removes only the favourite rows; oalist is untouched. fav.lst is then rewritten from the
        /// remaining rows.
        /// </summary>
        private void toolStripMenuItemRemoveFav_Click(object sender, EventArgs e)
        {
            if (listViewFav.SelectedItems.Count == 0)
            {
                return;
            }
            foreach (ListViewItem lvi in listViewFav.SelectedItems)
            {
                if (lvi == null) return;
                lvi.Remove();
            }
            serializeFav();
        }

        /// <summary>
        /// Moves the Outlook selection to the first selected favourite's folder, resetting its icon
        /// first.
        /// </summary>
        private void toolStripMenuItemFavMoveTo_Click(object sender, EventArgs e)
        {
            updateStatus("");
            if (listViewFav.SelectedItems.Count == 0)
            {
                return;
            }
            ListViewItem lvi = listViewFav.SelectedItems[0];
            if (lvi == null) return;
            lvi.ImageIndex = 0;

            int fid = (int)lvi.Tag;
            outlookMoveTo(fid);
        }

        /// <summary>
        /// Opens the first selected favourite's folder in an Outlook window, in the same way as
        /// listView1_ItemActivate.
        /// </summary>
        private void listViewFav_ItemActivate(object sender, EventArgs e)
        {
            if (listViewFav.SelectedItems.Count == 0)
            {
                return;
            }
            ListViewItem lvi = listViewFav.SelectedItems[0];
            if (lvi == null) return;
            int fid = (int)lvi.Tag;

            try
            {
                Microsoft.Office.Interop.Outlook.Application oa = new Microsoft.Office.Interop.Outlook.ApplicationClass();
                Microsoft.Office.Interop.Outlook.NameSpace ns = oa.GetNamespace("MAPI");
                OutlookFolder oaitem = (OutlookFolder)oalist[fid];
                Microsoft.Office.Interop.Outlook.MAPIFolder destFolder = ns.GetFolderFromID(oaitem.entryid, oaitem.storeid);
                destFolder.Display();
                Marshal.ReleaseComObject(ns);
                Marshal.ReleaseComObject(oa);
                Marshal.ReleaseComObject(destFolder);
                oa = null;
                ns = null;
                destFolder = null;
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }

        /// <summary>
        /// Ctrl+A selects every row. Ctrl+V moves the Outlook selection to the one selected folder;
        /// with several selected it shows a message and moves nothing, and with none it does
        /// nothing. Keys are compared by enum name, so "A" is the A key. Ctrl+Q reaches
        /// common_keydown.
        /// </summary>
        private void listView1_KeyDown(object sender, KeyEventArgs e)
        {
            updateStatus("");
            if (e.Control == true)
            {
                if (e.KeyCode.ToString() == "A")
                {
                    foreach (ListViewItem lvi in listView1.Items)
                    {
                        lvi.Selected = true;
                    }
                }
                else
                {
                    if (e.KeyCode.ToString() == "V")
                    {
                        updateStatus("");
                        if (listView1.SelectedItems.Count > 1)
                        {
                            updateStatus("Your move command was ignored due to multi folder selection. Please select only one folder to move emails.");
                            return;
                        }
                        if (listView1.SelectedItems.Count > 0)
                        {
                            int fid = (int)listView1.SelectedItems[0].Tag;
                            outlookMoveTo(fid);
                        }
                    }
                }
            }
            common_keydown(sender,e);
        }
        private void updateStatus(String status)
        {
            this.toolStripStatusLabel2.Text = status;
        }

        /// <summary>
        /// Same keys as the results list, plus Delete, which removes the selected favourites. That
        /// removal is not written to fav.lst here; it is saved at the next serializeFav call, such
        /// as on close, refresh or an add.
        /// </summary>
        private void listViewFav_KeyDown(object sender, KeyEventArgs e)
        {
            updateStatus("");
            if (e.Control == true)
            {
                if (e.KeyCode.ToString() == "A")
                {
                    foreach (ListViewItem lvi in listViewFav.Items)
                    {
                        lvi.Selected = true;
                    }
                }
                else
                {
                    if (e.KeyCode.ToString() == "V")
                    {
                        if (listViewFav.SelectedItems.Count > 1)
                        {
                            updateStatus("Your move command was ignored due to multi folder selection. Please select only one folder to move emails.");
                            return;
                        }
                        if (listViewFav.SelectedItems.Count > 0)
                        {
                            int fid = (int)listViewFav.SelectedItems[0].Tag;
                            outlookMoveTo(fid);
                        }
                    }
                }
            }
            if (e.KeyCode.Equals(Keys.Delete))
            {
                foreach (ListViewItem lvi in listViewFav.SelectedItems)
                {
                    lvi.Remove();
                }
            }
            common_keydown(sender, e);
        }

        private void toolTip1_Popup(object sender, PopupEventArgs e) 
        {
        }

        /// <summary>
        /// One tooltip covers the whole list and shows the full path, subitem 1, of the row under
        /// the pointer. It is cleared when the pointer is not over a row. Every row built by
        /// SearchFolders(String) and deserializeFav has that subitem.
        /// </summary>
        private void listView1_MouseMove(object sender, MouseEventArgs e)
        {
            ListViewItem lvi = listView1.GetItemAt(e.X,e.Y);
            if (lvi == null)
            {
                toolTip1.RemoveAll();
                return;
            }
            toolTip1.SetToolTip(listView1, lvi.SubItems[1].Text);
        }

        private void listViewFav_MouseMove(object sender, MouseEventArgs e)
        {
            ListViewItem lvi = listViewFav.GetItemAt(e.X, e.Y);
            if (lvi == null)
            {
                toolTip1.RemoveAll();
                return;
            }
            
            toolTip1.SetToolTip(listViewFav, lvi.SubItems[1].Text);
        }
        /// <summary>
        /// Writes one entry id per line, in display order, to fav.lst in the program folder,
        /// replacing the file. Entry ids are stored instead of Tags because Tags are oalist
        /// indexes, which change whenever the folder list is rebuilt.
        /// </summary>
        private void serializeFav()
        {
            string[] arrFav = new string[listViewFav.Items.Count];
            int n = 0;
            foreach (ListViewItem lvi in listViewFav.Items)
            {
                // Resolves Tag through oalist, so it must run while oalist still matches the rows;
                // Refresh saves before it clears anything for this reason.
                arrFav[n++] = ((OutlookFolder)oalist[(int)lvi.Tag]).entryid;
            }
            updateStatus("Saving Favorite Mailbox list.");
            File.WriteAllLines(System.Windows.Forms.Application.StartupPath + "\\fav.lst", arrFav);
        }

        /// <summary>
        /// Saves the window bounds, the top-most choice and the duplicate-check flag to user
        /// settings. FormClosing calls it, so these choices are written on every close.
        /// </summary>
        private void serializeConfig()
        {
            Settings.Default.top = this.Top;
            Settings.Default.left = this.Left;
            Settings.Default.width = this.Width;
            Settings.Default.height = this.Height;
            Settings.Default.topmost = this.TopMost;
            Settings.Default.dupemailcheck = Form1.DuplicateEmailCheck;
            
            Settings.Default.Save();
        }

        /// <summary>
        /// For each saved id in file order, it searches oalist linearly and adds a row whose Tag is
        /// the index of the first match. Ids with no match are skipped, and the next serializeFav
        /// leaves them out of the file. A missing file leaves the favourites empty.
        /// </summary>
        private void deserializeFav()
        {
            string[] newArrFav = null;
            if (File.Exists(System.Windows.Forms.Application.StartupPath + "\\fav.lst"))
            {
                newArrFav = File.ReadAllLines(System.Windows.Forms.Application.StartupPath + "\\fav.lst");

                listViewFav.BeginUpdate();
                for (int i = 0; i < newArrFav.Length; i++)
                {
                    OutlookFolder item = null;
                    int found = -1;
                    OutlookFolder item2=null;
                    for (int j = 0; j < oalist.Count; j++)
                    {
                        item2 = (OutlookFolder)oalist[j];
                        if (item2.entryid == newArrFav[i])
                        {
                            item = item2;
                            found = j;
                            break;
                        }
                    }
                    if (found >= 0)
                    {
                        ListViewItem lvi;
                        lvi = new ListViewItem(item.folder, 0);
                        lvi.Tag = found;
                        lvi.SubItems.Add(item.fullpath);
                        listViewFav.Items.Add(lvi);
                    }

                }
                listViewFav.EndUpdate();
            }
        }
        private void deserializeConfig()
        {
            // A saved top of zero or more counts as stored settings. Any negative value takes the
            // defaults instead: always on top, with no duplicate check.
            if (Settings.Default.top >= 0)
            {
                this.Top = Settings.Default.top;
                this.Left = Settings.Default.left;
                this.Width = Settings.Default.width;
                this.Height = Settings.Default.height;
                // Chained assignment keeps the menu check marks in step with the restored values.
                this.TopMost = ToolStripMenuItemTop.Checked = Settings.Default.topmost;
                DuplicateEmailCheck = ToolStripMenuItemDuplicate.Checked = Settings.Default.dupemailcheck;
                // starting is true because nothing can be attached yet, so only turning the hook
                // on applies here.
                AttachNewmailEvent(true);
            }
            else
            {
                this.TopMost = ToolStripMenuItemTop.Checked = true;
                DuplicateEmailCheck = ToolStripMenuItemDuplicate.Checked = false;
            }
        }

        /// <summary>
        /// Marks the favourites list as the drag source before the blocking DoDragDrop, so a drop
        /// back onto it reorders rows.
        /// </summary>
        private void listViewFav_ItemDrag(object sender, ItemDragEventArgs e)
        {
            if (listViewFav.SelectedItems.Count == 0)
            {
                return;
            }
            dragStart = "listviewfav";
            listViewFav.DoDragDrop(listViewFav.SelectedItems, DragDropEffects.Move);
        }

        private void listViewFav_SelectedIndexChanged(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Ignored while the worker is busy. Favourites are saved while their Tags still match
        /// oalist. Both lists are then cleared because the rebuild makes every index stale, and
        /// SetArrayListAll_completed reloads the favourites from the file.
        /// </summary>
        private void ToolStripMenuItemRefresh_Click(object sender, EventArgs e)
        {
            if (!backgroundWorker1.IsBusy)
            {
                listView1.Items.Clear();
                serializeFav();
                listViewFav.Items.Clear();
                SetArrayListAll_thread();
            }
        }

        /// <summary>
        /// Takes effect at once; serializeConfig saves it on close.
        /// </summary>
        private void ToolStripMenuItemTop_Click(object sender, EventArgs e)
        {
            this.ToolStripMenuItemTop.Checked = !this.ToolStripMenuItemTop.Checked;
            this.TopMost = this.ToolStripMenuItemTop.Checked;
        }

        /// <summary>
        /// One HelpForm is created and reused. ShowDialog blocks until it closes, and disappear
        /// does nothing while it is visible.
        /// </summary>
        private void ToolStripMenuItemHelp_Click(object sender, EventArgs e)
        {
            if (hform == null)
            {
                hform = new HelpForm();
            }
            hform.ShowDialog();
        }

        private void menuStrip1_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {

        }
        
        private void ToolStripMenuItemMinimize_Click(object sender, EventArgs e)
        {
            handleMinimize();
        }

        /// <summary>
        /// Toggles between a 100x50 window and the size saved before shrinking. While shrunk,
        /// docking and docking_rect do nothing.
        /// </summary>
        private void handleMinimize()
        {
            if (minimized == false)
            {
                this.sizeOriginal = this.Size;
                this.Size = new System.Drawing.Size(100, 50);
                minimized = true;
            }
            else
            {
                this.Size = sizeOriginal;
                minimized = false;
            }
        }
        private void Form1_KeyDown(object sender, KeyEventArgs e)
        {
            common_keydown(sender, e);
        }
        /// <summary>
        /// Ctrl+Q toggles the small window size. The form and both lists route here, and so does
        /// the search box.
        /// </summary>
        private void common_keydown(object sender, KeyEventArgs e)
        {
            if (e.Control == true)
            {
                if (e.KeyCode.ToString() == "Q")
                {
                    handleMinimize();
                }
            }
        }

        private void Form1_LocationChanged(object sender, EventArgs e)
        {
        }

        private void Form1_MouseLeave(object sender, EventArgs e)
        {
        }

        private void Form1_Move(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// Snaps the current bounds, not a moving rectangle, to the nearer edge of the virtual
        /// screen; Form1_Load uses it for the restored position. Left is tested first. Example: a
        /// 364-wide window at Left 1560 on a 1920-wide desktop has a right gap of -4, which is
        /// under 10, so Left becomes 1556. Docking hides the control box.
        /// </summary>
        private void docking()
        {
            if (minimized)
            {
                return;
            }
            if (disappeared)
            {
                return;
            }
            int snapDistance = 10;
            Rectangle s = System.Windows.Forms.SystemInformation.VirtualScreen;
            if (this.Left - s.Left < snapDistance)
            {
                this.Left = s.Left;
                attached = 1;
                this.ControlBox = false;
                return;
            }
            if ((s.Right - (this.Left + this.Width)) < snapDistance)
            {
                this.Left = s.Right - this.Width;
                attached = 2;
                this.ControlBox = false;
                return;
            }
            attached = 0;

            this.ControlBox = true;
        }
        /// <summary>
        /// Snaps the proposed rectangle to the left or right edge of the desktop, all monitors
        /// together, when it comes within 10 pixels, keeping its width. For a 1920-wide screen and
        /// a 364-wide window, Left=7 becomes Left=0, Right=364. Right=1915 leaves a 5-pixel gap,
        /// so it becomes Left=1556, Right=1920. attached records the edge: 0 none, 1 left, 2 right.
        /// ControlBox is only toggled when that state changes, so repeated WM_MOVING messages on
        /// the same edge do not restyle the window each time.
        /// </summary>
        private Boolean docking_rect(ref RECT rect)
        {
            if (minimized)
            {
                return false;
            }
            if (disappeared)
            {
                return false;
            }       
            int snapDistance = 10;
            Rectangle s = System.Windows.Forms.SystemInformation.VirtualScreen;
            if (rect.Left - s.Left < snapDistance)
            {
                rect.Right = rect.Right - rect.Left + s.Left;
                rect.Left = s.Left;
                if (attached != 1)
                {
                    this.ControlBox = false;
                }
                attached = 1;
                return true;
            }
            // The gap is measured from the right edge, so a rectangle already past the screen edge
            // has a negative gap and snaps too.
            if ((s.Right - rect.Right) < snapDistance)
            {
                rect.Left = s.Right - (rect.Right - rect.Left);
                rect.Right = s.Right;
                if (attached != 2)
                {
                    this.ControlBox = false;
                }
                attached = 2;
                return true;
            }
            if (attached != 0)
            {
                this.ControlBox = true;
            }
            attached = 0;
            return false;
        }

        /// <summary>
        /// Losing focus is the trigger for hiding a docked window behind the strip.
        /// </summary>
        private void Form1_Deactivate(object sender, EventArgs e)
        {
            
            disappear();
        }
		/// <summary>
		/// Hides a docked form behind df, unless the help or duplicate dialog is showing or the
		/// pointer is still inside the form. df is placed as a 3-pixel column with the form's top
		/// and height, at the left edge of the virtual screen or 3 pixels in from its right edge.
		/// </summary>
		public void disappear()
		{
            if (this.hform != null)
            {
                if (hform.Visible)
                {
                    return;
                }
            }
            if (this.dcform != null)
            {
                if (dcform.Visible)
                {
                    return;
                }
            }
            if (df == null)
                return;
            if (attached > 0)
                if (disappeared == false)
                    if (!this.Bounds.Contains(System.Windows.Forms.Control.MousePosition))
                    {
                        int width = 3;
                        df.StartPosition = FormStartPosition.Manual;
                        df.Top = this.Top;
                        df.Height = this.Height;
                        df.Width = width;
                        if (attached == 1)
                        {
                            df.Left = System.Windows.Forms.SystemInformation.VirtualScreen.Left;
                        }
                        else if (attached == 2)
                        {
                            df.Left = System.Windows.Forms.SystemInformation.VirtualScreen.Right - width;
                        }
                        df.TopMost = true;
                        // df is made owned by this form on the first hide; later calls keep the
                        // same owner.
                        if (df.Owner == null)
                            df.Owner = this;
                        df.Show();
                        // Width is applied again after Show if the strip came out wider than 3
                        // pixels, and the strip is then repainted.
                        if (df.Width > width)
                        {
                            df.Width = width;
                            df.Invalidate();
                        }
                        // Marks the form hidden before hiding it, so docking and further disappear
                        // calls do nothing until appear.
                        disappeared = true;
                        this.Visible = false;
                        bMouseLeft = true;

                    }
            
		}
        /// <summary>
        /// Reverses disappear: it hides the strip and shows the form again. It only acts when the
        /// form is docked and currently hidden, so calling it at any other time does nothing.
        /// </summary>
        public void appear()
        {
            if (df == null)
                return;
            if (attached > 0)
            {
                if (disappeared == true)
                {
                    if (df.Visible)
                    {
                        df.Visible = false;
                    }
                    this.Visible = true;
                    disappeared = false;
                    bMouseLeft = false;
                }
            }
        }

        private void Form1_Activated(object sender, EventArgs e)
        {
        }

        private void Form1_MouseHover(object sender, EventArgs e)
        {

        }

        private void Form1_MouseEnter(object sender, EventArgs e)
        {

        }

        private void Form1_DragEnter(object sender, DragEventArgs e)
        {
        }

        private void Form1_MouseMove(object sender, MouseEventArgs e)
        {
        }

        private void listView1_MouseEnter(object sender, EventArgs e)
        {
            
        }

        private void ttToolStripMenuItem_Click(object sender, EventArgs e)
        {
            

        }

        /// <summary>
        /// Disabling the timer after the first tick makes each enable a single delayed disappear
        /// call.
        /// </summary>
        private void timerDock_Tick(object sender, EventArgs e)
        {
            disappear();
            timerDock.Enabled = false;
        }

        /// <summary>
        /// WM_MOVING's LParam points at the rectangle the window is about to take, in screen
        /// coordinates, and Windows uses whatever the handler leaves there. When docking_rect
        /// changes the rectangle it is written back and the default handling is skipped. Otherwise
        /// the message goes to the base class unchanged.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            RECT movingRect;
            const int WM_MOVING = 0x0216;      // Means that the user is in the process of moving the window
            

            switch (m.Msg)
            {
                case WM_MOVING:
                    movingRect = (RECT)Marshal.PtrToStructure(m.LParam, typeof(RECT));
                    if (this.docking_rect(ref movingRect))
                    {
                        Marshal.StructureToPtr(movingRect, m.LParam, true);
                    }
                    else
                    {
                        base.WndProc(ref m);
                    }
                    break;
                
                default:
                    base.WndProc(ref m);
                    break;
            }
        }

        private void ToolStripMenuItemExit_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Flips the check mark and the shared flag, then calls AttachNewmailEvent(false):
        /// switching on attaches the hook, and switching off detaches it and releases moapp.
        /// </summary>
        private void ToolStripMenuItemDuplicate_Click(object sender, EventArgs e)
        {
            this.ToolStripMenuItemDuplicate.Checked = !this.ToolStripMenuItemDuplicate.Checked;
            Form1.DuplicateEmailCheck = this.ToolStripMenuItemDuplicate.Checked;
            this.AttachNewmailEvent(false);
        }

        /// <summary>
        /// Opens DuplicateCheck on the inbox. ShowDialog blocks until the dialog closes, so the COM
        /// objects are released only after the dialog is done with its Folder. Keeping the dialog
        /// in dcform stops disappear from hiding the form meanwhile.
        /// </summary>
        private void ToolStripMenuItemInboxDup_Click(object sender, EventArgs e)
        {
            Microsoft.Office.Interop.Outlook.Application newoa = new Microsoft.Office.Interop.Outlook.ApplicationClass();
            Microsoft.Office.Interop.Outlook.NameSpace nsSpace = newoa.GetNamespace("MAPI");
            Microsoft.Office.Interop.Outlook.MAPIFolder inboxFolder = nsSpace.GetDefaultFolder(OlDefaultFolders.olFolderInbox);

            dcform = new DuplicateCheck();
            dcform.Folder = inboxFolder;
            // A top-most main window would otherwise cover the dialog, so the dialog is made
            // top-most as well.
            if (this.TopMost)
            {
                dcform.TopMost = true;
            }
            dcform.ShowDialog();
            Marshal.ReleaseComObject(inboxFolder);
            Marshal.ReleaseComObject(nsSpace);
            Marshal.ReleaseComObject(newoa);
            inboxFolder = null;
            nsSpace = null;
            newoa = null;
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        /// <summary>
        /// Opens DuplicateCheck on the folder of the first selected result, reopened from its
        /// stored ids. contextMenuStrip1_Opening disables this item when several rows are selected.
        /// </summary>
        private void ToolStripMenuItemRemoveDup_Click(object sender, EventArgs e)
        {
            if (listView1.SelectedItems.Count == 0)
            {
                return;
            }

            ListViewItem lvi = listView1.SelectedItems[0];
            OutlookFolder item = (OutlookFolder)oalist[(int)lvi.Tag];
            if (item == null)
                return;

            Microsoft.Office.Interop.Outlook.Application newoa = new Microsoft.Office.Interop.Outlook.ApplicationClass();
            Microsoft.Office.Interop.Outlook.NameSpace nsSpace = newoa.GetNamespace("MAPI");
            Microsoft.Office.Interop.Outlook.MAPIFolder folder = nsSpace.GetFolderFromID(item.entryid, item.storeid);
            
            dcform = new DuplicateCheck();
            dcform.Folder = folder;
            if (this.TopMost)
            {
                dcform.TopMost = true;
            }
            dcform.ShowDialog();
            Marshal.ReleaseComObject(folder);
            Marshal.ReleaseComObject(nsSpace);
            Marshal.ReleaseComObject(newoa);
            folder = null;
            nsSpace = null;
            newoa = null;
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        /// <summary>
        /// Before the results menu opens, it disables the move and duplicate items when several
        /// rows are selected, because both act on a single folder. One row or none enables them
        /// again.
        /// </summary>
        private void contextMenuStrip1_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (listView1.SelectedItems.Count > 1)
            {
                this.toolStripMenuItemMoveTo.Enabled = false;
                this.ToolStripMenuItemRemoveDup.Enabled = false;
            }
            else
            {
                this.toolStripMenuItemMoveTo.Enabled = true;
                this.ToolStripMenuItemRemoveDup.Enabled = true;
            }


        }

        /// <summary>
        /// The same rule for the favourites menu: several selected favourites disable its move and
        /// duplicate items, and one or none enables them.
        /// </summary>
        private void contextMenuStrip2_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (listViewFav.SelectedItems.Count > 1)
            {
                this.toolStripMenuItemFavMoveTo.Enabled = false;
                this.ToolStripMenuItemRemoveDup2.Enabled = false;
            }
            else
            {
                this.toolStripMenuItemFavMoveTo.Enabled = true;
                this.ToolStripMenuItemRemoveDup2.Enabled = true;
            }

        }

        /// <summary>
        /// Opens DuplicateCheck on the first selected favourite's folder, just as
        /// ToolStripMenuItemRemoveDup_Click does for a result row.
        /// </summary>
        private void ToolStripMenuItemRemoveDup2_Click(object sender, EventArgs e)
        {
            if (listViewFav.SelectedItems.Count == 0)
            {
                return;
            }

            ListViewItem lvi = listViewFav.SelectedItems[0];
            OutlookFolder item = (OutlookFolder)oalist[(int)lvi.Tag];
            if (item == null)
                return;

            Microsoft.Office.Interop.Outlook.Application newoa = new Microsoft.Office.Interop.Outlook.ApplicationClass();
            Microsoft.Office.Interop.Outlook.NameSpace nsSpace = newoa.GetNamespace("MAPI");
            Microsoft.Office.Interop.Outlook.MAPIFolder folder = nsSpace.GetFolderFromID(item.entryid, item.storeid);

            dcform = new DuplicateCheck();
            dcform.Folder = folder;
            if (this.TopMost)
            {
                dcform.TopMost = true;
            }
            dcform.ShowDialog();
            Marshal.ReleaseComObject(folder);
            Marshal.ReleaseComObject(nsSpace);
            Marshal.ReleaseComObject(newoa);
            folder = null;
            nsSpace = null;
            newoa = null;
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }
    }
}
