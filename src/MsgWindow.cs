/*
 * Handles the application's own window messages, those numbered from FormSearchPerform upward, and
 * passes every message on to the base handler. Each such message runs in two passes. The first
 * switch collects what the dialog that just finished returns: database, note number, search
 * settings or book choice. The second switch acts on it, usually through the main form's current
 * Paint object followed by Paint.Refresh. Common.ModalFormCount is raised for the whole handling
 * and lowered at its end. A wait cursor shows meanwhile, except for the two paint messages.
 */
using System.Text;
using System.Windows.Forms;
using Microsoft.WindowsCE.Forms;

namespace ValteTia
{
    public class MsgWindow : MessageWindow
    {
        protected override void WndProc(ref Microsoft.WindowsCE.Forms.Message Msg)
        {
            // Every message the switches handle must be numbered at or above FormSearchPerform, or
            // it falls to the plain base call below.
            if (Msg.Msg >= (int)Common.UserMessage.FormSearchPerform)
            {
                // Repainting and showing a dictionary entry skip the wait cursor. The matching
                // test at the end restores the cursor only for the other messages.
                if ((Msg.Msg != (int)Common.UserMessage.FormPaintInvalidate) && (Msg.Msg != (int)Common.UserMessage.FormPaintShowEntry))
                {
                    Cursor.Current = Cursors.WaitCursor;
                }
                Common.ModalFormCount++;
                Database Database = null;
                // -1 and empty strings mean not set, for messages whose first-pass case does not
                // fill these values.
                int CurrentNoteNmbr = -1;
                int NewSearchType = -1;
                int NewSearchRange = -1;
                string NewSearchPattern = G.EmptyString;
                bool NewWholeWordsOnly = false;
                int NewBookSectionNmbr = -1;
                string NewBookModuleAbr = G.EmptyString;
                string NewModuleAbr = G.EmptyString;
                // Default form and Paint for hypertext and tab handling. Some cases replace them
                // with the form returned by a dialog or the Paint of a newly selected tab.
                Form NewForm = FormMain.Form_Main;
                Paint NewPaint = FormMain.Form_Main.FindCurrentPaintClass();
                switch (Msg.Msg)
                {
                    case (int)Common.UserMessage.FormPassageSelect:
                    case (int)Common.UserMessage.FormPassageSelectLower:
                    case (int)Common.UserMessage.FormPassageSelectUpper:
                        FormMain.Form_Passage.FormPassageTerminate(out Database, out CurrentNoteNmbr);
                        break;

                    case (int)Common.UserMessage.FormCommentarySelect:
                        FormMain.Form_Commentary.FormPassageTerminate(out Database, out CurrentNoteNmbr);
                        break;

                    case (int)Common.UserMessage.FormSearchPerform:
                        // The search tab for the chosen module is selected here, so the second
                        // pass runs the search in that tab's Paint.
                        FormMain.Form_Search.FormSearchTerminate(out Database, out NewSearchType, out NewSearchRange, out NewSearchPattern, out NewWholeWordsOnly);
                        NewPaint = FormMain.Form_Main.SelectWindowsTabForModule(WindowId.Search, Database.ModuleAbr);
                        break;

                    case (int)Common.UserMessage.FormBookSelect:
                        NewForm = FormBook.FormBookTerminate(out NewBookModuleAbr, out NewModuleAbr, out NewBookSectionNmbr);
                        // The module abbreviation returned by FormBookTerminate replaces the book
                        // abbreviation. The image test, the database lookup and the tab choice in
                        // the second pass all use it.
                        NewBookModuleAbr = NewModuleAbr;
                        // Image modules get no database lookup; they are loaded by the image form
                        // in the second pass.
                        if (!FormImage.IsImage(NewBookModuleAbr))
                        {
                            Database = DBConfiguration.GetDatabaseForModule(NewBookModuleAbr);
                        }
                        break;
                }
                switch (Msg.Msg)
                {
                    case (int)Common.UserMessage.FormBookmarks:
                        ProcBookmark.ProcessBookmark(FormMain.PreviousSelectedIndex);
                        break;

                    case (int)Common.UserMessage.FormPassageSelect:
                        if (NewPaint != null)
                        {
                            NewPaint.ProcessPassage(Database, CurrentNoteNmbr, true);
                            Paint.Refresh();
                        }
                        break;

                    case (int)Common.UserMessage.FormCommentarySelect:
                        if (NewPaint != null)
                        {
                            NewPaint.ProcessCommentary(Database, CurrentNoteNmbr);
                            Paint.Refresh();
                        }
                        break;

                    case (int)Common.UserMessage.FormSearchPerform:
                        if (NewPaint != null)
                        {
                            if (NewPaint.ProcessSearch(Database, NewSearchType, NewSearchRange, NewSearchPattern, NewWholeWordsOnly))
                            {
                                Paint.Refresh();
                            }
                            else
                            {
                                SysMessages.ShowErrorMessage(TMessageId.ErrorSearchListEmpty, NewSearchPattern, Text);
                                // An empty search result is reported with the pattern, and a
                                // history entry is popped.
                                History.Pop(History.Trace.Pop_FormMain_WndProc);
                            }
                        }
                        break;

                    case (int)Common.UserMessage.FormMainSearch:
                        FormMain.Form_Main.ToolBar_ButtonClick(ButtonId.Search);
                        break;

                    case (int)Common.UserMessage.FormPassageSelectLower:
                        FormMain.Form_Search.ProcessSetLowerRange(Database, CurrentNoteNmbr);
                        break;

                    case (int)Common.UserMessage.FormPassageSelectUpper:
                        FormMain.Form_Search.ProcessSetUpperRange(Database, CurrentNoteNmbr);
                        break;

                    case (int)Common.UserMessage.FormSearchSetFocus:
                        FormMain.Form_Search.ProcessSetInputFocus();
                        break;

                    case (int)Common.UserMessage.FormPaintInvalidate:
                        FormMain.Form_Main.Canvas.Invalidate();
                        break;

                    case (int)Common.UserMessage.FormLibraryExit:
                        StringBuilder HypertextCommand;
                        NewForm = FormLibrary.FormLibraryTerminate(out HypertextCommand);
                        // When the library's hypertext command cannot be processed, a history
                        // entry is popped.
                        if (!ProcHypertext.ProcessHypertext(HypertextCommand, NewForm))
                        {
                            History.Pop(History.Trace.Pop_FormMain_Library);
                        }
                        HypertextCommand = null;
                        break;

                    case (int)Common.UserMessage.FormMainLibrary:
                        FormLibrary.FormLibraryOpen();
                        break;

                    case (int)Common.UserMessage.FormMainOpenLibrary:
                        FormMain.Form_Main.ToolBar_ButtonClick(ButtonId.ViewLibrary);
                        break;

                    case (int)Common.UserMessage.FormBookSelect:
                        if (FormImage.IsImage(NewBookModuleAbr))
                        {
                            // Images load through DBConfiguration.MapModuleAbr, with the selected
                            // section number as the note number. The image form is shown modally
                            // only when loading succeeded.
                            if (FormMain.Form_Image.LoadImage(DBConfiguration.MapModuleAbr, NewBookSectionNmbr, G.EmptyString))
                            {
                                Common.ModalFormShow(FormMain.Form_Image, FormMain.Form_Main);
                            }
                        }
                        else
                        {
                            // Dictionaries and other books open in different tabs. The Paint of
                            // the chosen tab then shows the selected section, and it refreshes
                            // only when ProcessBook reports success.
                            if (DBConfiguration.IsDictionary(NewBookModuleAbr))
                            {
                                NewPaint = FormMain.Form_Main.SelectWindowsTabForModule(WindowId.Dictionaries, NewBookModuleAbr);
                            }
                            else
                            {
                                NewPaint = FormMain.Form_Main.SelectWindowsTabForModule(WindowId.Books, NewBookModuleAbr);
                            }
                            if (NewPaint != null)
                            {
                                if (NewPaint.ProcessBook(Database, NewBookSectionNmbr))
                                {
                                    Paint.Refresh();
                                }
                            }
                        }
                        break;

                    case (int)Common.UserMessage.FormMainOpenHyperlink:
                        if (NewPaint != null)
                        {
                            HypertextCommand = NewPaint.HypertextString;
                            // The hyperlink string is tried first. When it is non-empty but cannot
                            // be processed, the word under it is tried instead; an empty string
                            // tries nothing.
                            if ((HypertextCommand.Length > 0) && !ProcHypertext.ProcessHypertext(HypertextCommand, NewForm))
                            {
                                HypertextCommand = NewPaint.HypertextWord;
                                ProcHypertext.ProcessHypertext(HypertextCommand, NewForm);
                            }
                            HypertextCommand = null;
                        }
                        break;

                    case (int)Common.UserMessage.FormPaintShowEntry:
                        if (NewPaint != null)
                        {
                            NewBookSectionNmbr = FormMain.Form_SelectItem.GetSelectedItem(out NewBookModuleAbr);
                            // -1 means no item was selected, so no entry is shown.
                            if (NewBookSectionNmbr != -1)
                            {
                                Paint.ShowDictionaryEntry(NewBookModuleAbr, NewBookSectionNmbr);
                            }
                        }
                        break;
                }
                // The base handler runs for every message in this range as well, after the
                // switches.
                base.WndProc(ref Msg);
                NewSearchPattern = null;
                NewBookModuleAbr = null;
                NewModuleAbr = null;
                Database = null;
                NewPaint = null;
                NewForm = null;
                // The locals are cleared before Common.GarbageCollect runs.
                Common.GarbageCollect();
                if ((Msg.Msg != (int)Common.UserMessage.FormPaintInvalidate) && (Msg.Msg != (int)Common.UserMessage.FormPaintShowEntry))
                {
                    Cursor.Current = Cursors.Default;
                }
                // Lowered only after all handling and the cursor restore, matching the increment
                // at the start.
                Common.ModalFormCount--;
            }
            else
            {
                base.WndProc(ref Msg);
            }
        }
    }
}
