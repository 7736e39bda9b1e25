/*
 * Follows a hypertext link from displayed text and opens whatever it points to. ProcessHypertext
 * strips wrapping braces and leading format codes, then picks a route from the link's original
 * first character. Strong's numbers go to the lexicon, other links are resolved by ProcessLink,
 * and default links that fail to resolve fall back to the dictionary. ProcessLink fills a static
 * modifier buffer and verse array that each call overwrites, then chooses a tab, form or view from
 * the resolved target.
 */
namespace ValteTia {
    using System.Text;
    using System.Windows.Forms;

    static class ProcHypertext {
        private static StringBuilder HyperLinkModifier = new StringBuilder(64);
        private static int[] Verses = new int[32];

        private static bool ProcessLink(StringBuilder HyperLink, Form Owner) {
            string ModuleAbr = FormMain.Form_Main.FindCurrentModuleAbr();
            if (!G.IsStringAssigned(ModuleAbr)) ModuleAbr = User.DefaultVersion;
            Database DB = DBConfiguration.GetDatabaseForModule(ModuleAbr);
            Database LinkDB;
            // The link is resolved against the current module, or the default version when none is
            // current, with the current passage as the starting index.
            int LinkIndex = User.CurrentPassage; TNoteType NoteType;
            bool Result = DBHyperText.ProcessHyperLink(HyperLink, HyperLinkModifier, DB,
                out LinkDB, ref LinkIndex, out NoteType, ref Verses);
            Paint InitPaint = null;
            if (Result) {
                // History is saved only for links followed from the main form, before anything
                // changes, so going back returns to the text that held the link.
                if (Owner == FormMain.Form_Main) History.PushCurrentState(History.Trace.PushCurrentState_FormMain_Hypertext);
                if (Verses[0] == 0) { // If First Verse is zero then search for Notes
                    // Library and book indexes open their own modal forms first; the note-type
                    // switch runs only when neither applies.
                    if (!ProcessIndices(LinkDB.ModuleAbr, LinkIndex)) {
                        // An undefined type from the link takes the target database's own note
                        // type.
                        if (NoteType == TNoteType.ntUndefined) NoteType = LinkDB.NoteType;
                        switch (NoteType) {
                            case TNoteType.Grk:
                            case TNoteType.Heb:
                                InitPaint = FormMain.Form_Main.SelectWindowsTabForModule(WindowId.Lexicons, LinkDB.ModuleAbr);
                                InitPaint = new Paint(InitPaint, false);
                                InitPaint.ProcessLexicon(LinkIndex, User.CurrentPassage);
                                break;
                            case TNoteType.Nts:
                                WindowId CommentariesId = WindowId.Commentaries;
                                if (LinkDB.DBVersionClass.ModuleCode == TModuleCode.mcThemes) CommentariesId = WindowId.Themes;
                                InitPaint = FormMain.Form_Main.SelectWindowsTabForModule(CommentariesId, LinkDB.ModuleAbr);
                                InitPaint = new Paint(InitPaint, false);
                                InitPaint.ProcessCommentary(LinkDB, LinkIndex);
                                break;
                            case TNoteType.Tpc:
                                WindowId BooksId = WindowId.Books; bool NoAction = false;
                                switch (LinkDB.DBVersionClass.ModuleCode) {
                                    case TModuleCode.mcDictionary: BooksId = WindowId.Dictionaries; break;
                                    // Library index topics open nothing here, yet the method still
                                    // returns true.
                                    case TModuleCode.mcLibraryIndex: NoAction = true; break;
                                }
                                if (NoAction) break;
                                InitPaint = FormMain.Form_Main.SelectWindowsTabForModule(BooksId, LinkDB.ModuleAbr);
                                InitPaint = new Paint(InitPaint, false);
                                InitPaint.ProcessBook(LinkDB, LinkIndex);
                                break;
                            case TNoteType.Img:
                                // An image that fails to load shows no form. Images leave
                                // InitPaint null, so no repaint follows.
                                if (!FormMain.Form_Image.LoadImage(LinkDB.ModuleAbr, LinkIndex, G.EmptyString)) break;
                                Common.ModalFormShow(FormMain.Form_Image, Owner);
                                break;
                        }
                    }
                } else {
                    InitPaint = FormMain.Form_Main.SelectWindowsTabForModule(WindowId.HypertextXrefs, User.DefaultVersion);
                    InitPaint = new Paint(InitPaint, false);
                    // A non-zero first verse means the link named verses, which are listed as
                    // cross references in the default version.
                    InitPaint.ProcessCrossReferences(LinkDB, Verses, User.DefaultVersion, false);
                }
            }
            // Repaints only when a view tab was set up above.
            if (InitPaint != null) { Paint.Refresh(); InitPaint = null; }
            LinkDB = null; DB = null;
            return Result;
        }

        public static bool ProcessHypertext(StringBuilder HyperLink, Form Owner) {
            bool Result = false;
            if (HyperLink.Length == 0) return Result;
            char Code = HyperLink[0];
            // Strip Font Style
            if ((HyperLink.Length > 2) && (Code == '{')) {
                HyperLink.Remove(0, 1); HyperLink.Remove(HyperLink.Length - 1, 1);
            }
            while ((HyperLink.Length > 0) && (HyperLink[0] >= G.FCBase)) HyperLink.Remove(0, 1);
            switch (Code) {
                case G.FCOlbBold: case G.FCOlbBoldUnderline: case G.FCFootnote: case G.FCVerseHighlight:
                    Result = ProcessLink(HyperLink, Owner); break;
                case G.FCStrongsNumbers:
                    // Strong's number links are reported as handled whatever the lexicon lookup
                    // returns.
                    Result = Paint.ProcessLexicon(HyperLink); Result = true;
                    break;
                default:
                    Result = ProcessLink(HyperLink, Owner);
                    if (!Result) Result = Paint.ProcessDictionary(HyperLink);
                    break;
            }
            return Result;
        }

        private static bool ProcessIndices(string ModuleAbr, int ModuleIndex) {
            bool Result = false;
            // The loaded checks are tried first, where any result but -1 opens a form. Only when
            // both return -1 is the note's text read and tested. The forms here are owned by the
            // main form, whichever form held the link.
            if (FormLibrary.IsLibraryLoaded(ModuleAbr, ModuleIndex) != -1) {
                FormLibrary LibraryForm = FormLibrary.FormLibraryInitialize(ModuleAbr, ModuleIndex);
                Common.ModalFormShow(LibraryForm, FormMain.Form_Main);
                LibraryForm = null; Result = true;
            } else if (FormBook.IsBookIndexLoaded(ModuleAbr, ModuleIndex) != -1) {
                FormBook BookForm = FormBook.FormBookInitialize(ModuleAbr, ModuleIndex);
                Common.ModalFormShow(BookForm, FormMain.Form_Main);
                BookForm = null; Result = true;
            }
            if (!Result) { // Check the text of the Note
                Database DB = DBConfiguration.GetDatabaseForModule(ModuleAbr);
                StringBuilder SB = DB.GetTextForNote(ModuleIndex);
                if (FormLibrary.IsLibrary(SB)) {
                    FormLibrary LibraryForm = FormLibrary.FormLibraryInitialize(ModuleAbr, ModuleIndex);
                    Common.ModalFormShow(LibraryForm, FormMain.Form_Main);
                    LibraryForm = null; Result = true;
                } else if (FormBook.IsIndex(SB)) {
                    FormBook BookForm = FormBook.FormBookInitialize(ModuleAbr, ModuleIndex);
                    Common.ModalFormShow(BookForm, FormMain.Form_Main);
                    BookForm = null; Result = true;
                }
                DB = null; SB = null;
            }
            return Result;
        }
    }
}
