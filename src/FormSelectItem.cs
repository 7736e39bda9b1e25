/*
 * Shows a modal list of dictionary keys taken from an inclusive range of a DctCtl, lets the user
 * pick one, and turns that pick into a book chapter index. FormInitialSelectItem must run first,
 * since it stores the DctCtl and the start of the range that every later lookup adds to the row
 * index. Picking a row moves the selection to the nearest entry with a non-zero chapter index and
 * closes the form with OK, while the Exit menu item closes it with Cancel. The caller then reads
 * the result through GetSelectedItem.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ValteTia
{
    public class FormSelectItem : Form
    {
        /// <summary>
        /// Entry number shown at list row 0, so row i stands for entry FirstEntry + i.
        /// </summary>
        private int FirstEntry;
        /// <summary>
        /// True only while the selection handler sets SelectedIndex itself.
        /// </summary>
        private bool Moving;

        DctCtl DctCtl;

        private System.ComponentModel.IContainer components = null;
        private MainMenu MainMenu;
        private MenuItem CmdExit;
        private ListBox SelectItem;

        // form constructor
        public FormSelectItem()
        {
            InitializeComponent();
            String[] strings = SysMessages.GetMessage(TMessageId.FormSelectItem);
            Text = strings[0];
            Common.SetFormDefaults(this);
        }

        public void FormInitialSelectItem(DctCtl DctCtl, int FirstEntry, int LastEntry)
        {
            this.FirstEntry = FirstEntry;
            this.DctCtl = DctCtl;
            SelectItem.Items.Clear();
            // The range is inclusive; a LastEntry below FirstEntry leaves the list empty. Each key
            // is copied, since TextKeys hands back one shared buffer that the next call overwrites.
            for (int i = FirstEntry; i <= LastEntry; i++)
                SelectItem.Items.Add(DctCtl.TextKeys(i).ToString());
        }

        private void CmdExit_Click(object sender, EventArgs e)
        {
            // With DctCtl cleared, a later GetSelectedItem returns -1 and an empty module
            // abbreviation.
            DctCtl = null;
            SelectItem.Items.Clear();
            CmdTerminate(DialogResult.Cancel, -1);
        }

        private void CmdOK_Click(Object sender, EventArgs e)
        {
            // OK passes WM_FormSelectItem as the message id, where Exit passes -1.
            CmdTerminate(DialogResult.OK, G.WM_FormSelectItem);
        }

        private void CmdTerminate(DialogResult Result, int MsgId)
        {
            History.PushCurrentState(History.Trace.PushCurrentState_FormSelectItem);
            Common.ModalFormEnd(this, MsgId, Result);
        }

        public static void FreeAndNull(ref FormSelectItem Object)
        {
            if (Object != null)
            {
                Object.Dispose();
                GC.SuppressFinalize(Object);
            }
            Object = null;
        }

        /// <summary>
        /// Returns -1 when DctCtl is null or the module is not found by
        /// DBConfiguration.FindModuleAbr, though ModuleAbr is still filled in for the second case.
        /// It works once only: it nulls DctCtl and clears the list, so a second call returns -1.
        /// For example, with FirstEntry 40 and row 2 selected, entry 42's binary key picks the
        /// module through ModuleIndex and the chapter through BookChapterIndex.
        /// </summary>
        public int GetSelectedItem(out String ModuleAbr)
        {
            int retval = -1; //No match
            ModuleAbr = G.EmptyString;
            if (DctCtl != null)
            {
                int i = FirstEntry + SelectItem.SelectedIndex;
                int n = DctCtl.BinaryKeys(i);
                int m = FormBook.ModuleIndex(n);
                ModuleAbr = DctCtl.Modules[m];
                if (DBConfiguration.FindModuleAbr(ModuleAbr)) //Is it installed?
                {
                    retval = FormBook.BookChapterIndex(n);
                }
                DctCtl = null;
            }
            SelectItem.Items.Clear();
            return retval;
        }

        private void SelectItem_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The selection moved below raises this handler again, which leaves it to the call
            // that moved it.
            if (Moving)
                return;
            // Searches forward from the chosen row, then backward, for the first entry whose
            // chapter index is non-zero. If none is found, the selection stays and the form stays
            // open.
            for (int i = SelectItem.SelectedIndex; i < SelectItem.Items.Count; i++)
            {
                int j = FirstEntry + i;
                int n = DctCtl.BinaryKeys(j);
                if (FormBook.BookChapterIndex(n) != 0) //Skip bad references
                {
                    if (SelectItem.SelectedIndex != i)
                    {
                        Moving = true;
                        SelectItem.SelectedIndex = i;
                        Moving = false;
                    }
                    // A call with a null sender only moves the selection and does not close the
                    // form.
                    if (sender != null)
                        CmdOK_Click(null, e);
                    return;
                }
            }
            //That failed, so look for a prev match
            for (int i = SelectItem.SelectedIndex - 1; i >= 0; i--)
            {
                int j = FirstEntry + i;
                int n = DctCtl.BinaryKeys(j);
                if (FormBook.BookChapterIndex(n) != 0) //Skip bad references
                {
                    if (SelectItem.SelectedIndex != i)
                    {
                        Moving = true;
                        SelectItem.SelectedIndex = i;
                        Moving = false;
                    }
                    if (sender != null)
                        CmdOK_Click(null, e);
                    return;
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.MainMenu = new MainMenu();
            this.CmdExit = new MenuItem();
            this.SelectItem = new ListBox();
            this.SuspendLayout();
            // 
            // MainMenu
            // 
            this.MainMenu.MenuItems.Add(this.CmdExit);
            // 
            // CmdExit
            // 
            this.CmdExit.Text = "Exit*";
            this.CmdExit.Click += new EventHandler(this.CmdExit_Click);
            // 
            // SelectItem
            // 
            this.SelectItem.Dock = DockStyle.Fill;
            this.SelectItem.Items.Add("");
            this.SelectItem.Location = new Point(0, 0);
            this.SelectItem.Name = "SelectItem";
            this.SelectItem.Size = new Size(240, 268);
            this.SelectItem.TabIndex = 0;
            this.SelectItem.SelectedIndexChanged += new EventHandler(this.SelectItem_SelectedIndexChanged);
            // 
            // FormSelectItem
            // 
            this.AutoScaleDimensions = new SizeF(96F, 96F);
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new Size(240, 268);
            this.Controls.Add(this.SelectItem);
            this.Enabled = false;
            this.Menu = this.MainMenu;
            this.Name = "FormSelectItem";
            this.Text = "Select Item*";
            this.ResumeLayout(false);
        }
    }
}
