/*
 * Lets the user load, create or delete named bookmarks, each kept as a file with the .Usr
 * extension in the bookmark folder. A static list of names is filled from that folder, first by
 * the static constructor and later by any new form after a closed form released the list. The most
 * recently written file becomes the current bookmark. OK runs the load, create or delete step for
 * the selected tab, refreshes the three lists from the shared static list, and ends the modal
 * form. Picking an entry in the load list goes through the same OK path once that list is enabled,
 * and showing the input panel shrinks the controls, while hiding it restores their heights.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ValteTia
{
    /// <summary>
    /// The Bookmark Form
    /// </summary>
    public class FormBookmark
    :
        Form
    {
        // Window control identifiers
        enum WindowId
        :
            Int32
        {
            /// <summary>
            /// The selected tab index is cast to this enum, so the values must follow the tab order
            /// in BookmarkTabs; Undefined lies past the three tabs and is the starting previous
            /// index.
            /// </summary>
            BookmarkLoad = 0,
            BookmarkCreate,
            BookmarkDelete,
            Undefined
        };

        /// <summary>
        /// Holds the tab shown before the latest tab change; only BookmarkTabs_SelectedIndexChanged
        /// reads and sets it.
        /// </summary>
        private WindowId PreviousSelectedIndex = WindowId.Undefined;

        public const string BookmarkExtension = ".Usr";
        /// <summary>
        /// Shared by every instance; it is null after a form closes, until ReadBookmarkNames runs
        /// again.
        /// </summary>
        private static List<string> Bookmarks;
        /// <summary>
        /// Static, so it outlives each form; it is set when the type loads and again by load,
        /// create and delete.
        /// </summary>
        public static string CurrentBookmark = G.EmptyString;
        /// <summary>
        /// Panel height while the input panel is hidden; InputPanel_EnabledChanged restores to it.
        /// </summary>
        private int PanelNormalHeight;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.MainMenu MainMenu;
        private System.Windows.Forms.MenuItem CmdOK;
        private System.Windows.Forms.MenuItem CmdExit;
        private Microsoft.WindowsCE.Forms.InputPanel InputPanel;
        private TabControl BookmarkTabs;
        private TabPage BookmarkLoad;
        private Label SelectBookmarkLab;
        private TabPage BookmarkCreate;
        private TabPage BookmarkDelete;
        private ListBox SelectBookmark;
        private Label CreateBookmarkLab;
        private ComboBox CreateBookmark;
        private ListBox DeleteBookmark;
        private Label DeleteBookmarkLab;
        private ListBox CreateBookmarkTitles;
        private Panel Panel;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.MainMenu = new System.Windows.Forms.MainMenu();
            this.CmdOK = new System.Windows.Forms.MenuItem();
            this.CmdExit = new System.Windows.Forms.MenuItem();
            this.InputPanel = new Microsoft.WindowsCE.Forms.InputPanel();
            this.Panel = new System.Windows.Forms.Panel();
            this.BookmarkTabs = new System.Windows.Forms.TabControl();
            this.BookmarkLoad = new System.Windows.Forms.TabPage();
            this.SelectBookmark = new System.Windows.Forms.ListBox();
            this.SelectBookmarkLab = new System.Windows.Forms.Label();
            this.BookmarkCreate = new System.Windows.Forms.TabPage();
            this.CreateBookmarkTitles = new System.Windows.Forms.ListBox();
            this.CreateBookmark = new System.Windows.Forms.ComboBox();
            this.CreateBookmarkLab = new System.Windows.Forms.Label();
            this.BookmarkDelete = new System.Windows.Forms.TabPage();
            this.DeleteBookmark = new System.Windows.Forms.ListBox();
            this.DeleteBookmarkLab = new System.Windows.Forms.Label();
            this.Panel.SuspendLayout();
            this.BookmarkTabs.SuspendLayout();
            this.BookmarkLoad.SuspendLayout();
            this.BookmarkCreate.SuspendLayout();
            this.BookmarkDelete.SuspendLayout();
            this.SuspendLayout();
            // 
            // MainMenu
            // 
            this.MainMenu.MenuItems.Add(this.CmdOK);
            this.MainMenu.MenuItems.Add(this.CmdExit);
            // 
            // CmdOK
            // 
            this.CmdOK.Text = "OK*";
            this.CmdOK.Click += new System.EventHandler(this.CmdOK_Click);
            // 
            // CmdExit
            // 
            this.CmdExit.Text = "Exit*";
            this.CmdExit.Click += new System.EventHandler(this.CmdExit_Click);
            // 
            // InputPanel
            // 
            this.InputPanel.EnabledChanged += new System.EventHandler(this.InputPanel_EnabledChanged);
            // 
            // Panel
            // 
            this.Panel.Controls.Add(this.BookmarkTabs);
            this.Panel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.Panel.Location = new System.Drawing.Point(0, 0);
            this.Panel.Name = "Panel";
            this.Panel.Size = new System.Drawing.Size(240, 268);
            // 
            // BookmarkTabs
            // 
            this.BookmarkTabs.Controls.Add(this.BookmarkLoad);
            this.BookmarkTabs.Controls.Add(this.BookmarkCreate);
            this.BookmarkTabs.Controls.Add(this.BookmarkDelete);
            this.BookmarkTabs.Dock = System.Windows.Forms.DockStyle.Fill;
            this.BookmarkTabs.Location = new System.Drawing.Point(0, 0);
            this.BookmarkTabs.Name = "BookmarkTabs";
            this.BookmarkTabs.SelectedIndex = 0;
            this.BookmarkTabs.Size = new System.Drawing.Size(240, 268);
            this.BookmarkTabs.TabIndex = 0;
            this.BookmarkTabs.SelectedIndexChanged += new System.EventHandler(this.BookmarkTabs_SelectedIndexChanged);
            // 
            // BookmarkLoad
            // 
            this.BookmarkLoad.Controls.Add(this.SelectBookmark);
            this.BookmarkLoad.Controls.Add(this.SelectBookmarkLab);
            this.BookmarkLoad.Location = new System.Drawing.Point(0, 0);
            this.BookmarkLoad.Name = "BookmarkLoad";
            this.BookmarkLoad.Size = new System.Drawing.Size(240, 245);
            this.BookmarkLoad.Text = "Load*";
            // 
            // SelectBookmark
            // 
            this.SelectBookmark.Enabled = false;
            this.SelectBookmark.Location = new System.Drawing.Point(7, 25);
            this.SelectBookmark.Name = "SelectBookmark";
            this.SelectBookmark.Size = new System.Drawing.Size(226, 212);
            this.SelectBookmark.TabIndex = 1;
            this.SelectBookmark.SelectedIndexChanged += new System.EventHandler(this.SelectBookmark_SelectedIndexChanged);
            // 
            // SelectBookmarkLab
            // 
            this.SelectBookmarkLab.Location = new System.Drawing.Point(0, 2);
            this.SelectBookmarkLab.Name = "SelectBookmarkLab";
            this.SelectBookmarkLab.Size = new System.Drawing.Size(240, 20);
            this.SelectBookmarkLab.Text = "Select Bookmark*";
            this.SelectBookmarkLab.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // BookmarkCreate
            // 
            this.BookmarkCreate.Controls.Add(this.CreateBookmarkTitles);
            this.BookmarkCreate.Controls.Add(this.CreateBookmark);
            this.BookmarkCreate.Controls.Add(this.CreateBookmarkLab);
            this.BookmarkCreate.Location = new System.Drawing.Point(0, 0);
            this.BookmarkCreate.Name = "BookmarkCreate";
            this.BookmarkCreate.Size = new System.Drawing.Size(232, 242);
            this.BookmarkCreate.Text = "Create*";
            // 
            // CreateBookmarkTitles
            // 
            this.CreateBookmarkTitles.Items.Add(" ");
            this.CreateBookmarkTitles.Location = new System.Drawing.Point(7, 55);
            this.CreateBookmarkTitles.Name = "CreateBookmarkTitles";
            this.CreateBookmarkTitles.Size = new System.Drawing.Size(226, 184);
            this.CreateBookmarkTitles.TabIndex = 3;
            this.CreateBookmarkTitles.SelectedIndexChanged += new System.EventHandler(this.CreateBookmarkTitles_SelectedIndexChanged);
            // 
            // CreateBookmark
            // 
            this.CreateBookmark.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDown;
            this.CreateBookmark.Location = new System.Drawing.Point(7, 25);
            this.CreateBookmark.Name = "CreateBookmark";
            this.CreateBookmark.Size = new System.Drawing.Size(226, 22);
            this.CreateBookmark.TabIndex = 1;
            this.CreateBookmark.KeyDown += new System.Windows.Forms.KeyEventHandler(this.CreateBookmark_KeyDown);
            // 
            // CreateBookmarkLab
            // 
            this.CreateBookmarkLab.Location = new System.Drawing.Point(0, 0);
            this.CreateBookmarkLab.Name = "CreateBookmarkLab";
            this.CreateBookmarkLab.Size = new System.Drawing.Size(240, 20);
            this.CreateBookmarkLab.Text = "Create Bookmark*";
            this.CreateBookmarkLab.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // BookmarkDelete
            // 
            this.BookmarkDelete.Controls.Add(this.DeleteBookmark);
            this.BookmarkDelete.Controls.Add(this.DeleteBookmarkLab);
            this.BookmarkDelete.Location = new System.Drawing.Point(0, 0);
            this.BookmarkDelete.Name = "BookmarkDelete";
            this.BookmarkDelete.Size = new System.Drawing.Size(232, 242);
            this.BookmarkDelete.Text = "Delete*";
            // 
            // DeleteBookmark
            // 
            this.DeleteBookmark.Location = new System.Drawing.Point(7, 25);
            this.DeleteBookmark.Name = "DeleteBookmark";
            this.DeleteBookmark.Size = new System.Drawing.Size(226, 212);
            this.DeleteBookmark.TabIndex = 1;
            // 
            // DeleteBookmarkLab
            // 
            this.DeleteBookmarkLab.Location = new System.Drawing.Point(0, 0);
            this.DeleteBookmarkLab.Name = "DeleteBookmarkLab";
            this.DeleteBookmarkLab.Size = new System.Drawing.Size(240, 20);
            this.DeleteBookmarkLab.Text = "Delete Bookmark*";
            this.DeleteBookmarkLab.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // FormBookmark
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.ControlBox = false;
            this.Controls.Add(this.Panel);
            this.Enabled = false;
            this.KeyPreview = true;
            this.Menu = this.MainMenu;
            this.Name = "FormBookmark";
            this.Text = "Manage Bookmarks*";
            this.Closed += new System.EventHandler(this.FormBookmark_Closed);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.FormBookmark_KeyDown);
            this.Panel.ResumeLayout(false);
            this.BookmarkTabs.ResumeLayout(false);
            this.BookmarkLoad.ResumeLayout(false);
            this.BookmarkCreate.ResumeLayout(false);
            this.BookmarkDelete.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Loads the bookmark names from the bookmark folder and selects the most recent one.
        /// </summary>
        static FormBookmark()
        {
            // Order matters: GetCurrentBookmarkName walks Bookmarks, which ReadBookmarkNames
            // fills.
            ReadBookmarkNames();
            CurrentBookmark = GetCurrentBookmarkName();
        }

        /// <summary>
        /// Reads the bookmark names from the bookmark folder.
        /// </summary>
        private static void ReadBookmarkNames()
        {
            string[] Files = IO.DirectoryFilenames(DBConfiguration.BookmarkPath, "*" + FormBookmark.BookmarkExtension);
            // GetUpperBound(0) + 1 is the file count, so the capacity is the count plus four; for
            // example, 3 files give a capacity of 7.
            Bookmarks = new List<string>(Files.GetUpperBound(0) + 5);
            foreach (string FileName in Files)
            {
                // Only the bare name is kept; GetBookmarkPath rebuilds the full path from it.
                Bookmarks.Add(Path.GetFileNameWithoutExtension(FileName));
            }
            Files = null;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public FormBookmark()
        {
            InitializeComponent();
            // Read right after layout, before any input panel change can alter the height.
            PanelNormalHeight = Panel.Height;
            FormInitializeText();
            // A form that was closed released the static list, so a new form reads the bookmark
            // folder again.
            if (Bookmarks == null)
            {
                ReadBookmarkNames();
            }
            // The current bookmark is selected while the load list is disabled, so building the
            // form does not start a load.
            LoadBookmarks(FormBookmark.CurrentBookmark);

            // Each list fills its tab page below its top and leaves a bottom margin equal to its
            // left margin; a page 245 high with a list at top 25 and left 7 gives 245 - 25 - 7 =
            // 213.
            SelectBookmark.Height = BookmarkLoad.Height - SelectBookmark.Top - SelectBookmark.Left;
            CreateBookmarkTitles.Height = BookmarkCreate.Height - CreateBookmarkTitles.Top - CreateBookmarkTitles.Left;
            DeleteBookmark.Height = BookmarkDelete.Height - DeleteBookmark.Top - DeleteBookmark.Left;
        }

        /// <summary>
        /// Bookmark cancel menu click event.
        /// </summary>
        private void CmdExit_Click(object sender, EventArgs e)
        {
            // Clears any typed name before the form ends.
            this.CreateBookmark.Text = G.EmptyString;
            // A message id of -1 means no message is passed on; only the load path in CmdOK_Click
            // passes one.
            CmdTerminate(DialogResult.Cancel, -1);
        }

        /// <summary>
        /// Releases the bookmark list.
        /// </summary>
        private void FormBookmark_Closed(object sender, System.EventArgs e)
        {
            // The next constructor finds the list null and reads the folder again, so file changes
            // made in the meantime appear.
            Bookmarks = null;
        }

        private void FormBookmark_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
        }

        /// <summary>
        /// Write the bookmark resource strings to the form's controls.
        /// </summary>
        private void FormInitializeText()
        {
            // The strings are used by position: 0 is the caption, 1 to 6 are the tab and label
            // texts, and any from 7 on become suggested titles in the create list.
            string[] S = SysMessages.GetMessage(TMessageId.FormBookmark);
            this.Text = S[0];
            this.BookmarkLoad.Text = S[1];
            this.SelectBookmarkLab.Text = S[2];
            this.BookmarkCreate.Text = S[3];
            this.CreateBookmarkLab.Text = S[4];
            this.BookmarkDelete.Text = S[5];
            this.DeleteBookmarkLab.Text = S[6];
            this.CreateBookmarkTitles.Items.Clear();
            for (Int32 I = 7; (I <= S.GetUpperBound(0)); ++I)
            {
                this.CreateBookmarkTitles.Items.Add(S[I]); // Load the bookmark titles
            }
            Common.SetFormDefaults(this);
            S = null;
        }

        /// <summary>
        /// Returns the name of the most recently written bookmark.
        /// </summary>
        private static string GetCurrentBookmarkName()
        {
            // This name is returned when the list has no bookmarks.
            string Current = "CalmeVel Bookmark";
            DateTime LastWriteTime = new DateTime(0);
            foreach (string Bookmark in Bookmarks)
            {
                DateTime Time = GetBookmarkRunNumber(Bookmark);
                // With >=, when two write times are equal, the name later in list order wins.
                if (Time >= LastWriteTime)
                {
                    Current = Bookmark;
                    LastWriteTime = Time;
                }
            }
            return Current;
        }


        /// <summary>
        /// Returns the path of a user coordinated bookmark file.
        /// </summary>
        public static string GetBookmarkPath(string Bookmark)
        {
            return Path.Combine(DBConfiguration.BookmarkPath, Bookmark + FormBookmark.BookmarkExtension);
        }

        private static DateTime GetBookmarkRunNumber(string Bookmark)
        {
            return File.GetLastWriteTime(GetBookmarkPath(Bookmark));
        }

        /// <summary>
        /// Called when the SIP State changes.
        /// </summary>
        private void InputPanel_EnabledChanged(object sender, EventArgs e)
        {
            int Delta;
            if (InputPanel.Enabled)
            {
                // VisibleDesktop is the screen area the input panel leaves free, so Delta is
                // negative; for a panel of 268 and a visible height of 188, Delta is -80.
                Rectangle vd = InputPanel.VisibleDesktop;
                Delta = -(Panel.Height - vd.Height);
                this.CreateBookmark.Focus();
            }
            else
            {
                // Delta is the gap to the saved normal height, so hiding restores exactly, however
                // many times the panel was shown.
                Delta = PanelNormalHeight - Panel.Height;
            }
            InputPanel_HeightAdjustments(Delta);
            this.Panel.Invalidate();
        }

        /// <summary>
        /// Adjusts the heights of all bookmark sheet set controls. 
        /// </summary>
        private void InputPanel_HeightAdjustments(int Delta)
        {
            // All four heights change by the same Delta, so the lists keep their place within the
            // panel.
            Panel.Height += Delta;
            this.CreateBookmarkTitles.Height += Delta;
            this.SelectBookmark.Height += Delta;
            this.DeleteBookmark.Height += Delta;
        }

        /// <summary>
        /// Setup the list box selections and update the modal result code based on how the
        /// bookmark form terminates.
        /// </summary>
        private void CmdOK_Click(object sender, EventArgs e)
        {
            Cursor.Current = Cursors.WaitCursor;
            // Settings are saved before the steps below can change CurrentBookmark.
            User.SaveUserSettings();

            int MsgId = -1;
            WindowId FormIndex = (WindowId)this.BookmarkTabs.SelectedIndex;
            switch (FormIndex)
            {
                case (WindowId.BookmarkLoad):
                    {
                        this.ExecLoadSelectedBookmark();
                        // Only a load reports a message id when the form ends; create and delete
                        // end with -1.
                        MsgId = G.WM_FormBookmark;
                        break;
                    }
                case (WindowId.BookmarkCreate):
                    {
                        this.ExecCreateBookmark();
                        break;
                    }
                case (WindowId.BookmarkDelete):
                    {
                        this.ExecDeleteBookmark();
                        break;
                    }
            }
            // The lists are rebuilt from the changed static list before the form ends.
            LoadBookmarks(FormBookmark.CurrentBookmark);
            CmdTerminate(DialogResult.OK, MsgId);
            Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// Ends the modal form with the given result.
        /// </summary>
        private void CmdTerminate(DialogResult Result, int MsgId)
        {
            // The form reopens on the Load tab; the tab change also runs
            // BookmarkTabs_SelectedIndexChanged, which hides the input panel.
            BookmarkTabs.SelectedIndex = 0;
            this.InputPanel.Enabled = false;
            Common.ModalFormEnd(this, MsgId, Result);
        }

        /// <summary>
        /// Choose OK when the user presses enter while the cursor is in the create bookmark text box.
        /// </summary>
        private void CreateBookmark_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                // Passes null for the event arguments; CmdOK_Click does not read them.
                CmdOK_Click(sender, null);
            }
        }

        /// <summary>
        /// Copy the selected bookmark title to the text box. 
        /// </summary>
        private void CreateBookmarkTitles_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.CreateBookmark.Text = (string)this.CreateBookmarkTitles.SelectedItem;
        }

        /// <summary>
        /// Hides the input panel as the user switches between load, create, and delete.
        /// </summary>
        private void BookmarkTabs_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The case below and the line after the switch both disable the input panel, so every
            // tab change hides it.
            switch (PreviousSelectedIndex)
            {
                case (WindowId.BookmarkCreate):
                    {
                        this.InputPanel.Enabled = false;
                        break;
                    }
            }
            WindowId FormIndex = (WindowId)this.BookmarkTabs.SelectedIndex;
            this.InputPanel.Enabled = false;
            PreviousSelectedIndex = FormIndex;
        }

        /// <summary>
        /// Trim the bookmark, assign it to the bookmark list if it does not exist, and set it to the current bookmark.
        /// </summary>
        private void ExecCreateBookmark()
        {
            // Trimmed text is compared exactly, case included, with each existing name, and a
            // blank name is skipped below.
            string Bookmark = this.CreateBookmark.Text.Trim();
            foreach (string BookmarkName in Bookmarks)
            {
                if (Bookmark == BookmarkName)
                {
                    return; // cancel create if bookmark exists
                }
            }
            if (G.IsStringAssigned(Bookmark))
            {
                CurrentBookmark = Bookmark;
                Bookmarks.Add(Bookmark);
                // Keeps the list in alphabetical order, which LoadBookmarks copies into all three
                // lists.
                Bookmarks.Sort();
                // Saves the settings under the new name, which is now current.
                User.SaveUserSettings(FormBookmark.CurrentBookmark);
            }
        }

        /// <summary>
        /// If a bookmark is selected in the selection list box, delete this bookmark.
        /// </summary>
        private void ExecDeleteBookmark()
        {
            if (this.DeleteBookmark.SelectedIndex != -1)
            {
                string Bookmark = (string)DeleteBookmark.SelectedItem;
                // The file is deleted first, then the name leaves the list.
                IO.FileDelete(GetBookmarkPath(Bookmark));
                Bookmarks.Remove(Bookmark);
                if (Bookmark == CurrentBookmark)
                {
                    CurrentBookmark = Bookmarks[0];
                }
            }
        }

        /// <summary>
        /// Load the selected bookmark unless this starup bookmark is alreay loaded.
        /// </summary>
        private void ExecLoadSelectedBookmark()
        {
            // Comparing with the current name skips reloading a bookmark that is already loaded;
            // the local variable below keeps the previous name for the failure path.
            if (CurrentBookmark != (string)SelectBookmark.SelectedItem)
            {
                string Bookmark = CurrentBookmark;
                CurrentBookmark = (string)SelectBookmark.SelectedItem;
                if (LoadUserSettings(CurrentBookmark))
                {
                    History.Pop(History.Trace.Pop_FormBookMark);
                    // Applies the window state from the settings just loaded to the main form.
                    if (User.WindowStateMaximized)
                    {
                        FormMain.Form_Main.WindowState = FormWindowState.Maximized;
                    }
                    else
                    {
                        FormMain.Form_Main.WindowState = FormWindowState.Normal;
                    }
                }
                else
                {
                    // The failed bookmark leaves the list, and the bookmark in use is read again,
                    // so it stays current and the settings are not saved under the failed name.
                    Bookmarks.Remove(CurrentBookmark);
                    CurrentBookmark = Bookmark;
                    LoadUserSettings(CurrentBookmark);
                }
            }
        }

        /// <summary>
        /// Returns true for an empty name without loading anything; it returns false only when
        /// User.LoadUserSettings throws, after showing the error and deleting that bookmark's file.
        /// </summary>
        public static bool LoadUserSettings(string Bookmark)
        {
            bool Result = false;
            try
            {
                if (G.IsStringAssigned(Bookmark))
                {
                    User.LoadUserSettings(Bookmark);
                }
                Result = true;
            }
            catch
            {
                Debug.SignalErrorContinue("Error loading bookmark: " + Bookmark + ". Bookmark deleted.");
                IO.FileDelete(GetBookmarkPath(Bookmark));
            }
            return Result;
        }

        /// <summary>
        /// Runs the close handler before disposing, so the static list is released as on a normal
        /// close; the reference is set to null in every case.
        /// </summary>
        public static void FreeAndNull(ref FormBookmark Object)
        {
            if (Object != null)
            {
                Object.FormBookmark_Closed(null, null);
                Object.Dispose();
            }
            Object = null;
        }

        /// <summary>
        /// Loads the bookmark list as for list boxs - Select, Delete, and Create. Select the startup bookmark. 
        /// </summary>
        private void LoadBookmarks(string CurrentBookmark)
        {
            // Disabled before the clear, which can raise the selection handler.
            SelectBookmark.Enabled = false;
            // All three lists are rebuilt from Bookmarks in its order, so an item's index in
            // SelectBookmark matches its position in the list.
            SelectBookmark.Items.Clear();
            DeleteBookmark.Items.Clear();
            CreateBookmark.Items.Clear();
            CreateBookmark.Text = G.EmptyString; 
            foreach (string It in Bookmarks)
            {
                SelectBookmark.Items.Add(It);
                CreateBookmark.Items.Add(It);
                // The current bookmark is left out of the delete list, so it cannot be chosen for
                // deletion there.
                if (!(CurrentBookmark == It))
                {
                    DeleteBookmark.Items.Add(It);
                }
                else
                {
                    // The index is that of the item just added; with A, B and C and B current, it
                    // is 1.
                    Int32 Index = SelectBookmark.Items.Count - 1; 
                    if (SelectBookmark.SelectedIndex != Index)
                    {
                        SelectBookmark.SelectedIndex = Index;  // Set current bookmark
                    }
                }
            }
            // Enabled only after filling, so from here on a user's selection starts a load.
            SelectBookmark.Enabled = true;

        }

        /// <summary>
        /// Load the selected bookmark on right tap or space key.
        /// </summary>
        private void SelectBookmark_SelectedIndexChanged(object sender, EventArgs e)
        {
            // SelectBookmark is disabled while LoadBookmarks runs, so a selection made by code
            // there does not run OK.
            if (this.SelectBookmark.Enabled)
            {
                CmdOK_Click(sender, e);
            }
        }
    }
}
