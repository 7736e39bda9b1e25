/*
 * Shows a list of book or chapter entries read from one index note of a module database, and
 * reports which entry the user picked. FormBookInitialize creates one form per module abbreviation
 * and note index, caches it in the static FormBooks list, and fills it through FormBookInitial and
 * LoadBookChapterIndex. LoadBookChapterIndex splits the note into module lines and entry lines.
 * Picking a row runs CmdOK_Click, which decodes the row's pointer into a module and a chapter,
 * stores them in static fields and ends the modal form. The caller then reads and resets those
 * fields through FormBookTerminate, and FreeAndNull or FreeAndNullAllBookIndices dispose cached
 * forms.
 */
using System;
using System.Collections.Generic;
using System.Text;
using ValteTia.Resources;
using ValteTia;
using System.Windows.Forms;

namespace ValteTia
{
    public class FormBook : Form
    {
        /// <summary>
        /// BookIndexModule and BookChapter are shared by all instances and hold the last pick.
        /// CmdOK_Click writes them, and FormBookTerminate hands them out and resets them to empty
        /// and G.Undefined.
        /// </summary>
        private static string BookIndexModule;
        private static string ModuleAbr;
        private static int BookChapter;
        /// <summary>
        /// Set to the picking form only when CmdOK_Click resolves a chapter, and null otherwise.
        /// FormBookTerminate returns it and FreeAndNull clears it.
        /// </summary>
        private static Form Form;
        /// <summary>
        /// Both captions are loaded by the constructor, so FormBookInitialize can only choose
        /// between them after it has created a form.
        /// </summary>
        private static string BookTitle;
        private static string DictionaryTitle;
        /// <summary>
        /// The last arguments given to FormBookInitialize, with the note index already resolved.
        /// CmdOK_Click pushes them to History as the current modal state.
        /// </summary>
        private static string _ModuleAbr;
        private static int _ModuleIndex;
        private System.ComponentModel.IContainer components;
        private ListBox Index;
        private Label BookTitleLab;
        private System.Windows.Forms.MainMenu MainMenu;
        private MenuItem CmdExit;
        private List<string> Modules = new List<string>();  // list of DBVersion for all modules
        private List<int> ModuleIndexPtrs = new List<int>(); // list of pointers (direct access of raw file)
        /// <summary>
        /// Entry captions, kept parallel to ModuleIndexPtrs. AddItem adds to both lists or to
        /// neither, so Items[i] and list row i describe ModuleIndexPtrs[i].
        /// </summary>
        private List<string> Items = new List<string>();

        private FormBook()
            : base()
        {
            this.InitializeComponent();
            string[] Captions = SysMessages.GetMessage(TMessageId.FormBook);
            BookTitle = Captions[0];
            DictionaryTitle = Captions[1];
            Captions = null;
            BookIndexModule = G.EmptyString;
            BookChapter = -1;
            // Stretches the list so the gap below it equals its left margin. With the designer's
            // Top of 45 and Left of 5, the list ends 5 pixels short of Height.
            Index.Height = Height - Index.Top - Index.Left;  // bottom of form
            Common.SetFormDefaults(this);
        }


        /// <summary>
        /// Parses one entry line from LineStart up to EndOfLine. The leading number, up to the
        /// first blank or ｇ separator, is the pointer, and the rest of the line is the caption. For
        /// example, "300042 Genesis 42" gives pointer 300042 and caption "Genesis 42". A number
        /// that reads as G.Undefined adds nothing to either list.
        /// </summary>
        private void AddItem(StringBuilder Index, int LineStart, int EndOfLine,
            List<string> IndexData, List<int> ModuleIndexPtrs)
        {
            const char TCHAR = ' ';

            int Sep = Common.Pos(TCHAR, Index, LineStart);
            int Pos = Common.Pos('ｇ', Index, LineStart);

            // Uses whichever separator comes first.
            Sep = Math.Min(Sep, Pos);
            int Position = Common.ToIntDef(Index, LineStart, Sep - LineStart, G.Undefined);
            if (Position != G.Undefined)
            {
                ModuleIndexPtrs.Add(Position);
                // The caption runs from just after the separator to the end of the line. An empty
                // caption still adds an entry, so the two lists stay aligned.
                int Len = EndOfLine - Sep - 1;
                if (Len > 0)
                {
                    IndexData.Add(Index.ToString(Sep + 1, Len));
                }
                else
                {
                    IndexData.Add(G.EmptyString);
                }
            }
        } // AddItem

        /// <summary>
        /// Reads the ModuleAbr token of a $Index line and appends it to Modules, or appends
        /// DefaultModuleAbr when the token is empty. The order of these lines fixes the module
        /// numbers that entry pointers refer to.
        /// </summary>
        private void AddModule(StringBuilder Index, int LineStart, List<string> Modules,
            string DefaultModuleAbr)
        {
            int Start;

            int Length = Common.TokenSubstring(Index, LineStart,
                CommaTooken.ModuleAbr, out Start);
            if (Length == G.EmptyString.Length)
            {
                Modules.Add(DefaultModuleAbr);
            }
            else
            {
                Modules.Add(Index.ToString(Start, Length));
            }
        } // AddModule

        // Given a ModuleBookIndex encoding, determine the number of the chapter/book

        public static int BookChapterIndex(int ModuleBookChapter)
        {
            // Keeps the low five digits of the pointer: 300042 % 100000 gives chapter 42.
            return ModuleBookChapter % G.NoteFileModulus;
        } // BookChapterIndex

        private void CmdExit_Click(object sender, EventArgs e)
        {
            // Pops this form's history entry first, then ends the dialog with Cancel and no
            // message id.
            History.Pop(History.Trace.Pop_FormBook);
            this.CmdTerminate(DialogResult.Cancel, G.Undefined);
        } // CmdExit_Click

        /// <summary>
        /// A row whose pointer is 0 resolves to the first nonzero pointer at or after it. If none
        /// follows, no chapter is set.
        /// </summary>
        private void CmdOK_Click(object sender, EventArgs e)
        {
            BookChapter = G.Undefined;
            Form = null;
            if (Index.SelectedIndex != G.Undefined)
            {
                int ModuleBookChapter = G.Undefined;
                for (int i = Index.SelectedIndex; i < ModuleIndexPtrs.Count; i++)
                {
                    if (ModuleIndexPtrs[i] != 0)
                    {
                        ModuleBookChapter = ModuleIndexPtrs[i];
                        break;
                    }
                } // i
                if (ModuleBookChapter != G.Undefined)
                {
                    // Pointer 300042 gives Modules[3] as the module and 42 as the chapter.
                    BookIndexModule = Modules[ModuleIndex(ModuleBookChapter)];
                    BookChapter = BookChapterIndex(ModuleBookChapter);
                }
            } // Index.SelectedIndex != Undefined
            if (BookChapter == G.Undefined)
            {
                // Index_SelectedIndexChanged passes a null sender, so an unresolved selection
                // leaves the form open. A non-null sender closes it through CmdExit_Click.
                if (sender != null)
                {
                    CmdExit_Click(sender, e);
                }
            }
            else
            {
                // Records the module and note index that are shown, before ending the form with OK
                // and the WM_FormBook message id.
                History.PushCurrentModalState(History.THistoryType.BookIndex,
                    _ModuleAbr, _ModuleIndex, History.Trace.PushCurrentModalState_FormBook);
                Form = this;
                // Must use PostMessage to prevent Index being Disposed while processing it.
                this.CmdTerminate(DialogResult.OK, G.WM_FormBook);
            }
        } // CmdOK_Click

        /// <summary>
        /// Both exit paths end here, so Common.ModalFormEnd gets the form, the message id and the
        /// result together.
        /// </summary>
        private void CmdTerminate(DialogResult Result, int MsgId)
        {
            Common.ModalFormEnd(this, MsgId, Result);
        }


        /// <summary>
        /// The value of the LastPubYear token that marks a note line as a module line rather than
        /// an entry. LoadBookChapterIndex starts AddModule just past its length.
        /// </summary>
        private static readonly string IndexIndicator = "$Index";
        /// <summary>
        /// Cache of created forms, one per module abbreviation and note index. FormBookInitialize
        /// adds entries and FreeAndNull removes them.
        /// </summary>
        private static List<TFormBooks> FormBooks = new List<TFormBooks>();
        private static StringBuilder _SB = new StringBuilder(1024);

        private struct TFormBooks
        {
            public string ModuleAbr;
            public int ModuleIndex;
            public FormBook FormBook;
            public string FormCaption;
        }



        /// <summary>
        /// Builds a text listing of the modules, then one line per pointer in the form
        /// module+chapter &lt;caption&gt;. The shared _SB is cleared first, so each call
        /// returns this form's listing alone.
        /// </summary>
        public override string ToString()
        {
            _SB.Length = 0;
            for (int i = 0; i < Modules.Count; i++)
            {
                _SB.Append(Modules[i]);
                _SB.Append(G.NewLine);
            }
            _SB.Append(G.NewLine);
            for (int i = 0; i < ModuleIndexPtrs.Count; i++)
            {
                int ModuleBookChapter = ModuleIndexPtrs[i];
                // Pointer 300042 with caption "Genesis 42" prints as the name in Modules[3], then
                // +42 <Genesis 42>. A module number that has no module line raises
                // ArgumentOutOfRangeException.
                _SB.Append(Modules[ModuleIndex(ModuleBookChapter)] + '+' +
                    BookChapterIndex(ModuleBookChapter).ToString() + " <" +
                    Items[i] + '>');
                _SB.Append(G.NewLine);
            } // i
            return _SB.ToString();
        } // ToString


        /// <summary>
        /// Returns index position of indicator form FormBook.FormBooks 'ModuleAbr' or -1 if not found.
        /// </summary>
        /// <param name="ModuleAbr"></param>
        /// <returns>index position of 'ModuleAbr + ModuleIndex'</returns> 
        public static int IsBookIndexLoaded(string ModuleAbr, int ModuleIndex)  // G.Undefined = not found
        {
            // The loop has no break, so with duplicate keys the last match wins. Indices must be
            // equal, and abbreviations are compared through Common.CompareModuleAbr.
            int FormBookPosition = G.Undefined;
            for (int i = 0; i < FormBooks.Count; i++)
            {
                if ((ModuleIndex == FormBooks[i].ModuleIndex) &&
                    Common.CompareModuleAbr(ModuleAbr, FormBooks[i].ModuleAbr))
                {
                    FormBookPosition = i; // Found 
                }
            }
            return FormBookPosition;
        } //IsBookIndexLoaded


        // Public static Methods

        public static FormBook FormBookInitialize(string ModuleAbr, int ModuleIndex)
        {
            // Stored before the lookup, so FormBookTerminate reports it for cached and new forms
            // alike.
            FormBook.ModuleAbr = ModuleAbr;

            // G.Undefined selects the note index recorded in the module's own database.
            if (ModuleIndex == G.Undefined)
            {
                ModuleIndex = GetPrimaryModuleIndex(ModuleAbr);
            }
            _ModuleAbr = ModuleAbr;
            _ModuleIndex = ModuleIndex;

            int FormBookPosition = IsBookIndexLoaded(ModuleAbr, ModuleIndex);
            FormBook Form;
            // A cached form is reused without reloading its list; only its caption is set again.
            if (FormBookPosition != G.Undefined)
            {
                Form = FormBooks[FormBookPosition].FormBook;
                Form.Text = FormBooks[FormBookPosition].FormCaption;
            }
            else
            {
                Cursor.Current = Cursors.WaitCursor;
                // The constructor must run first because it loads BookTitle and DictionaryTitle.
                Form = new FormBook();
                TFormBooks TSearch = new TFormBooks();
                TSearch.ModuleAbr = ModuleAbr;
                TSearch.ModuleIndex = ModuleIndex;
                TSearch.FormBook = Form;
                if (DBConfiguration.IsDictionary(ModuleAbr))
                {
                    TSearch.FormCaption = DictionaryTitle;
                }
                else {
                    TSearch.FormCaption = BookTitle;
                }
                Form.Text = TSearch.FormCaption;
                // The form is cached before loading, so it stays cached even when FormBookInitial
                // finds no database.
                FormBooks.Add(TSearch);
                Form.FormBookInitial(ModuleAbr, ModuleIndex);
                Cursor.Current = Cursors.Default;
            }
            return Form;
        } // FormBookInitialize

        /// <summary>
        /// Sets the module title, loads the three lists, then replaces the designer's placeholder
        /// row with the captions. When the module has no database, the error is signalled and the
        /// form keeps its placeholder contents.
        /// </summary>
        private void FormBookInitial(string ModuleAbr, int IndexNumber)
        {
            Database DB = DBConfiguration.GetDatabaseForModule(ModuleAbr);
            if (DB == null)
            {
                Debug.SignalErrorContinue("FormBook:FormBookInitial Unable to find Module: ",
                    ModuleAbr);
                return;
            }
            BookTitleLab.Text = DB.DBVersionClass.ModuleTitle;
            LoadBookChapterIndex(DB, Items, Modules, ModuleIndexPtrs, IndexNumber);
            Index.Items.Clear();
            for (int i = 0; i < Items.Count; i++)
            {
                Index.Items.Add(Items[i]);
            }
            DB = null;
            Common.GarbageCollect();
        } // FormBookInitial

        private void FormBook_Closing(
          object sender,
          System.ComponentModel.CancelEventArgs e
        )
        {
        } //FormBook_Closing

        /// <summary>
        /// Hands the last pick to the caller and resets the module and chapter, so a later call
        /// without a new pick gets empty and G.Undefined. ModuleAbr and the returned form are left
        /// as they are.
        /// </summary>
        public static Form FormBookTerminate(out string ModuleAbr,
            out string BookIndexModule, out int BookChapter)
        {
            BookIndexModule = FormBook.BookIndexModule;
            ModuleAbr = FormBook.ModuleAbr;
            BookChapter = FormBook.BookChapter;

            FormBook.BookIndexModule = G.EmptyString;
            FormBook.BookChapter = G.Undefined;
            return Form;
        } // FormBookTerminate


        // Public Methods

        public static void FreeAndNull(ref FormBook Object)
        {
            // Clears the static picked form first, whichever form is being freed.
            Form = null;
            if (Object != null)
            {
                Object.Modules.Clear();
                Object.Modules = null;
                Object.ModuleIndexPtrs.Clear();
                Object.ModuleIndexPtrs = null;
                Object.Items.Clear();
                Object.Items = null;
                Object.Dispose();
                // Removes only the first cache entry that holds this form.
                for (int i = 0; i < FormBooks.Count; i++)
                {
                    if (FormBooks[i].FormBook == Object)
                    {
                        FormBooks.RemoveAt(i);
                        break;
                    }
                } // i
                GC.SuppressFinalize(Object);
            }
            Object = null;
        } // FreeAndNull

        /// <summary>
        /// Each FreeAndNull removes the entry at position 0, so the loop ends once the cache is
        /// empty. EmptyString.Length is 0.
        /// </summary>
        public static void FreeAndNullAllBookIndices()
        {
            while (FormBooks.Count > G.EmptyString.Length)
            {
                FormBook Form = FormBooks[0].FormBook;
                FormBook.FreeAndNull(ref Form);
            } // while
        } // FreeAndNullAllBookIndices

        /// <summary>
        /// Returns the note index from the module database's version data. FormBookInitialize uses
        /// it when called with G.Undefined.
        /// </summary>
        private static int GetPrimaryModuleIndex(string ModuleAbr)
        {
            Database DB = DBConfiguration.GetDatabaseForModule(ModuleAbr);
            int ModuleIndex = DB.DBVersionClass.ModuleNoteIndex;
            DB = null;
            return ModuleIndex;
        } // GetPrimaryModuleIndex

        private void Index_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Selecting a row acts as OK at once.
            CmdOK_Click(null, null);
        }

        public static bool IsIndex(StringBuilder Text)
        {
            // Tests the line that starts where the note text begins.
            return (IsIndex(Text, Common.StartOfNoteText(Text)));
        } // IsIndex

        /// <summary>
        /// True only when the LastPubYear token at Offset is non-empty and compares equal to
        /// $Index.
        /// </summary>
        public static bool IsIndex(StringBuilder Text, int Offset)
        {
            int Start;
            int Length = Common.TokenSubstring(Text, Offset,
                CommaTooken.LastPubYear, out Start);
            bool Find = false;
            if (Length > G.EmptyString.Length)
            {
                Find = (Common.Compare(Text, Start, IndexIndicator) == 0);
            }
            return Find; 
        } // IsIndex


        /// <summary>
        /// Load Book chapter items
        /// </summary>
        private void LoadBookChapterIndex(Database DB, List<string> IndexData,
          List<string> Modules, List<int> ModuleIndexPtrs, int IndexNumber)
        {
            // All three lists are cleared before parsing, so reloading replaces their contents
            // rather than appending to them.
            StringBuilder Text = DB.GetTextForNote(IndexNumber);
            int Offset = Common.StartOfNoteText(Text);
            Modules.Clear();
            ModuleIndexPtrs.Clear();
            IndexData.Clear();
            // Each FCBase character ends one line that began at Offset. Text after the last FCBase
            // is not parsed.
            for (int i = 0; i < Text.Length; i++)
            {
                if (Text[i] == G.FCBase)
                {
                    if (IsIndex(Text, Offset))
                    {
                        int Start;
                        // The AuthorName1 token of a $Index line gives the default module for that
                        // line. When the token is empty, the database's own abbreviation is used.
                        int Length = Common.TokenSubstring(Text, Offset,
                            CommaTooken.AuthorName1, out Start);
                        string ModuleAbr;
                        if (Length == G.EmptyString.Length)
                        {
                            ModuleAbr = DB.ModuleAbr;
                        }
                        else
                        {
                            ModuleAbr = Text.ToString(Start, Length);
                        }
                        AddModule(Text, Offset + IndexIndicator.Length, Modules, ModuleAbr);
                        ModuleAbr = null;
                    }
                    else
                    {
                        AddItem(Text, Offset, i, IndexData, ModuleIndexPtrs);
                    }
                    // The next line starts just past the separator.
                    Offset = i + 1;
                }
            } // i
            Text = null;
        } // LoadBookChapterIndex

        /// <summary>
        /// Given a ModuleBookIndex encoding, determine the number of the module
        /// </summary>
        /// <param name="ModuleBookChapter"></param>
        /// <returns>Integer Module Index</returns>
        public static int ModuleIndex(int ModuleBookChapter)
        {
            // Keeps the upper digits of the pointer: 300042 / 100000 gives module 3.
            return ModuleBookChapter / G.NoteFileModulus;
        } // ModuleIndex


        private void FormBook_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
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

        /// <summary>
        /// The starred texts and the single * row are placeholders. FormBookInitial clears the rows
        /// and sets the title label, and FormBookInitialize sets the caption. The
        /// SelectedIndexChanged handler wired here is what turns a row choice into a pick.
        /// </summary>
        private void InitializeComponent()
        {
            this.Index = new System.Windows.Forms.ListBox();
            this.BookTitleLab = new System.Windows.Forms.Label();
            this.MainMenu = new System.Windows.Forms.MainMenu();
            this.CmdExit = new System.Windows.Forms.MenuItem();
            this.SuspendLayout();
            // 
            // Index
            // 
            this.Index.Font = new System.Drawing.Font("Tahoma", 7F, System.Drawing.FontStyle.Regular);
            this.Index.Items.Add("*");
            this.Index.Location = new System.Drawing.Point(5, 45);
            this.Index.Name = "Index";
            this.Index.Size = new System.Drawing.Size(230, 211);
            this.Index.TabIndex = 1;
            this.Index.SelectedIndexChanged += new System.EventHandler(this.Index_SelectedIndexChanged);
            // 
            // BookTitleLab
            // 
            this.BookTitleLab.Location = new System.Drawing.Point(10, 5);
            this.BookTitleLab.Name = "BookTitleLab";
            this.BookTitleLab.Size = new System.Drawing.Size(220, 40);
            this.BookTitleLab.Text = "BookTitle*";
            this.BookTitleLab.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // MainMenu
            // 
            this.MainMenu.MenuItems.Add(this.CmdExit);
            // 
            // CmdExit
            // 
            this.CmdExit.Text = "Exit*";
            this.CmdExit.Click += new System.EventHandler(this.CmdExit_Click);
            // 
            // FormBook
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.Controls.Add(this.BookTitleLab);
            this.Controls.Add(this.Index);
            this.Enabled = false;
            this.KeyPreview = true;
            this.Menu = this.MainMenu;
            this.Name = "FormBook";
            this.Text = "FormBook*";
            this.Closing += new System.ComponentModel.CancelEventHandler(this.FormBook_Closing);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.FormBook_KeyDown);
            this.ResumeLayout(false);
        }


    } // FormBook
} // ValteTia
