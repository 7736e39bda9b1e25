/*
 * Tests the commentary, notes, themes and cross-reference tabs through the toolbar, the commentary
 * dialog and taps on the painted text. Private members are reached by reflection: Call finds an
 * instance method on an object or a static method on a Type, Field reads a non-public instance
 * field, and CurrentPassage and SetPassage read and write the current verse number kept as a
 * static property of User. Tap pages the window down until a character index is on screen, then
 * sends mouse down and up over the text control that holds it. The tests share the current
 * passage, and the two that write a user's note file delete it in finally.
 */
using System;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Xunit;

namespace ValteTia.Tests
{
    public class NotesTests
    {
        /// <summary>
        /// Found by name in the program's assembly; if the type is absent this is null and every
        /// use of it throws.
        /// </summary>
        private static readonly Type User = typeof(FormMain).Assembly.GetType("ValteTia.User");

        private static object Call(object Target, string Method, params object[] Args)
        {
            // A Type target means a static method of that type, invoked with a null instance; any
            // other target uses its runtime type and itself as instance.
            Type Type = Target as Type ?? Target.GetType();
            return Type.GetMethod(Method, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static)
                .Invoke(Target is Type ? null : Target, Args);
        }

        private static T Field<T>(object Target, string Name)
        {
            // Only non-public instance fields are searched, so public fields and private fields
            // declared on base classes are not found.
            return (T)Target.GetType().GetField(Name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Target);
        }

        private static int CurrentPassage
        {
            get { return (int)User.GetProperty("CurrentPassage", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static).GetValue(null); }
        }

        /// <summary>Opens the commentary dialog as the View Commentary button does, picks the module, types the passage and presses OK.</summary>
        private static void ShowCommentary(string ModuleAbr, string Passage)
        {
            Ui.Run(() =>
            {
                Ui.Main.ToolBar_ButtonClick(ButtonId.ViewCommentary);
                // IndexOf gives -1 when the module is not listed, which leaves no module selected.
                ComboBox Modules = Field<ComboBox>(FormMain.Form_Commentary, "VersionList");
                Modules.SelectedIndex = Modules.Items.IndexOf(ModuleAbr);
                Field<ComboBox>(FormMain.Form_Commentary, "InputPassage").Text = Passage;
                Call(FormMain.Form_Commentary, "CmdOK_Click", null, EventArgs.Empty);
            });
            Ui.Pump();
        }

        private static System.Collections.IList TextControls(Paint Paint)
        {
            // The Paint's TextBox object holds the list of text controls for the lines on screen.
            return Field<System.Collections.IList>(Field<object>(Paint, "TextBox"), "TextControl");
        }

        private static int Get(object Control, string Name)
        {
            // GetField with only a name finds public fields; the value is converted because the
            // fields may not be int.
            return Convert.ToInt32(Control.GetType().GetField(Name).GetValue(Control));
        }

        /// <summary>
        /// Taps the window's canvas on the text at Index of what the window shows, as a user's
        /// stylus would, paging down first until that text is on the screen.
        /// </summary>
        private static void Tap(WindowId Window, int Index)
        {
            Paint Paint = Ui.Run(() => Ui.Main.FindPaintClass(Window));
            // At most 20 pages are tried; if the index is never reached, the tap falls on whatever
            // the last page shows.
            for (int Page = 0; Page < 20; Page++)
            {
                System.Collections.IList Controls = Ui.Run(() => TextControls(Paint));
                // The index is on screen once the last control starts after it; for example a last
                // control at SelStart 400 and an Index of 350 stops the paging.
                if (Controls.Count > 0 && Get(Controls[Controls.Count - 1], "SelStart") > Index) break;
                Ui.Run(() => { Paint.Canvas_KeyDown(Keys.Down, false, false, false); });
                Ui.Pump();
            }
            Ui.Run(() =>
            {
                // X and Y end as the position of the last control starting at or before Index, the
                // one that holds it; if the first control already starts after Index they stay 0,
                // 0.
                int X = 0, Y = 0;
                foreach (object Control in TextControls(Paint))
                {
                    if (Get(Control, "SelStart") > Index) break;
                    X = Get(Control, "X"); Y = Get(Control, "Y");
                }
                // Two pixels inside the control's corner, so the point falls on its text; down
                // then up at one point makes a tap.
                MouseEventArgs E = new MouseEventArgs(MouseButtons.Left, 1, X + 2, Y + 2, 0);
                Paint.Canvas_MouseDown(Ui.Main, E);
                Paint.Canvas_MouseUp(Ui.Main, E);
            });
            Ui.Pump();
        }

        private static void Step(ButtonId Button)
        {
            Ui.Run(() => Ui.Main.ToolBar_ButtonClick(Button));
            Ui.Pump();
        }

        private static void SetPassage(int VerseNumber)
        {
            User.GetProperty("CurrentPassage", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, VerseNumber);
        }

        private static string ShowTab(WindowId Window, string ModuleAbr)
        {
            // The static Paint.Refresh redraws after the tab is chosen, so the text read
            // afterwards is the new tab's.
            Ui.Run(() => { Ui.Main.SelectWindowsTabForModule(Window, ModuleAbr); Paint.Refresh(); });
            Ui.Pump();
            return Ui.ShownText(Window);
        }

        /// <summary>
        /// Verse numbers count from Gen 1:1 as 1 across the whole Bible; Joh 1:5 is Joh 1:1 plus 4.
        /// </summary>
        private const int Gen_1_1 = 1, Gen_1_3 = 3, Joh_1_1 = 26046, Joh_1_5 = 26050, Joh_3_16 = 26137;

        [Fact]
        public void CommentaryDialogShowsTheNoteLaidOutAndTheArrowsStepThroughNotes()
        {
            // The count before the test; the last assertion requires that nothing added a message.
            int Messages = Ui.Messages.Count;
            ShowCommentary("Commentary", "Joh 1:1");
            string Shown = Ui.ShownText(WindowId.Commentaries);
            Assert.Equal(WindowId.Commentaries, Ui.Run(() => Ui.Main.FindCurrentWindow()));
            Assert.StartsWith("\uff41I. THE WORD\uff41", Shown);
            Assert.Contains("\uff41  a. In the beginning", Shown);
            // The note's table is laid out with box-drawing characters.
            Assert.Contains("\uff46\u250c\u2500\u2500", Shown);
            Assert.Contains("\uff46\u2502 1     \u2502 God     \u2502 The Word \u2502\uff46", Shown);
            // Forward steps from the note at Joh 1:1 to the next note, at Joh 3:16; back returns.
            Step(ButtonId.ForwardArrow);
            Assert.Equal(Joh_3_16, CurrentPassage);
            Assert.StartsWith("\uff41III. THE GIFT OF THE SON", Ui.ShownText(WindowId.Commentaries));
            Step(ButtonId.BackArrow);
            Assert.Equal(Joh_1_1, CurrentPassage);
            Assert.Equal(Messages, Ui.Messages.Count);
        }

        [Fact]
        public void ThemesTabShowsTheThemeOfThePassageAndStepsToTheNext()
        {
            // Gen 1:3 falls under the CREATION theme; forward moves to the next theme.
            SetPassage(Gen_1_3);
            Assert.StartsWith("\uff44CREATION\uff44", ShowTab(WindowId.Themes, "ThemeIndex"));
            Step(ButtonId.ForwardArrow);
            Assert.StartsWith("\uff44THE SHEPHERD\uff44", Ui.ShownText(WindowId.Themes));
        }

        [Fact]
        public void XrefsTabListsTheVersesTheCurrentVerseRefersTo()
        {
            // Joh 1:1 refers to Gen 1:1, 1:3 and 2:4 as single verses, so Gen 1:4, between them,
            // isn't listed.
            SetPassage(Joh_1_1);
            string Shown = ShowTab(WindowId.Xrefs, "AV");
            Assert.StartsWith("\uff57Gen 1:1\uff57 In the beginning", Shown);
            Assert.Contains("\uff57Gen 1:3\uff57", Shown);
            Assert.Contains("\uff57Gen 2:4\uff57", Shown);
            Assert.DoesNotContain("\uff57Gen 1:4\uff57", Shown);
        }

        [Fact]
        public void TappingAReferenceInANoteListsItsVersesOnTheHypertextTab()
        {
            ShowCommentary("Commentary", "Joh 1:1");
            // Plus 3 puts the tap inside the reference text rather than on its first character.
            Tap(WindowId.Commentaries, Ui.ShownText(WindowId.Commentaries).IndexOf("#Gen 1:1-3") + 3);
            Assert.Equal(WindowId.HypertextXrefs, Ui.Run(() => Ui.Main.FindCurrentWindow()));
            string Shown = Ui.ShownText(WindowId.HypertextXrefs);
            Assert.StartsWith("\uff57Gen 1:1\uff57 In the beginning", Shown);
            Assert.Contains("\uff57Gen 1:3\uff57", Shown);
        }

        [Fact]
        public void AReferenceInAUsersNoteEndsAtItsLineAndMayListManyVerses()
        {
            // The reference stops at its line, not at the link below; Joh 3, Joh 4 and Joh 13
            // have 36 + 54 + 38 = 128 verses.
            string Note = System.IO.Path.Combine(Ui.Run(() => DBConfiguration.UDPath), "Notes24", "N26138.Txt");
            // Joh 3:17 is verse 26138, which names the file; a blank line separates the reference
            // from the link below it.
            System.IO.File.WriteAllLines(Note, new[] { "Read #Joh 3; Joh 4; Joh 13", "", "Then \uff51see Gen 1:1\uff51." });
            try
            {
                ShowCommentary("Notes", "Joh 3:17");
                // Plus 3 lands inside the reference, past its mark.
                Tap(WindowId.Commentaries, Ui.ShownText(WindowId.Commentaries).IndexOf("#Joh") + 3);
                Assert.Equal(WindowId.HypertextXrefs, Ui.Run(() => Ui.Main.FindCurrentWindow()));
                Assert.StartsWith("\uff57Joh 3:1\uff57", Ui.ShownText(WindowId.HypertextXrefs));
                Assert.Contains("\uff57Joh 13:1\uff57", Ui.ShownText(WindowId.HypertextXrefs));
            }
            finally
            {
                System.IO.File.Delete(Note);
            }
        }

        [Fact]
        public void ForwardToAReferencesLastVerseShowsItsLine()
        {
            // Joh 13:1 has no text here, so its line is the last one.
            Ui.Run(() => Call(typeof(FormMain).Assembly.GetType("ValteTia.ProcHypertext"), "ProcessHypertext", new StringBuilder("#Joh 1:1; Joh 13:1"), Ui.Main));
            // Forward from the first of two references moves to the second, its last verse.
            Step(ButtonId.ForwardArrow);
            // The caption counts the references: the second of two.
            Assert.StartsWith("2/2", Ui.Run(() => Ui.Main.Text));
            Paint Links = Ui.Run(() => Ui.Main.FindPaintClass(WindowId.HypertextXrefs));
            // The window is scrolled to its last line control.
            Assert.Equal(Ui.Run(() => Field<int>(Field<object>(Links, "TextBox"), "LineCtlEnd")), Ui.Run(() => Links.LineCtlIndex));
        }

        [Fact]
        public void TextModuleShowsTheUsersNoteFromItsFile()
        {
            ShowCommentary("Notes", "Joh 3:16");
            // The whole shown text, with the note's marks around it.
            Assert.Equal("\uff41Learn this verse by heart. Then read 1 John 4:9 with it.\uff41\uff47", Ui.ShownText(WindowId.Commentaries));
        }

        [Fact]
        public void AUsersNoteWithHalfWidthCharactersIsShown()
        {
            // Gen 1:3 is verse 3, which names this file.
            string Note = System.IO.Path.Combine(DBConfiguration.UDPath, "Notes00", "N00003.Txt");
            // The word is wrapped in marks from the half-width range; the test needs the word
            // itself to be shown.
            System.IO.File.WriteAllText(Note, "The light \uff62first\uff63.\n");
            try
            {
                SetPassage(Gen_1_3);
                Assert.Contains("first", ShowTab(WindowId.Commentaries, "Notes"));
            }
            finally
            {
                System.IO.File.Delete(Note);
            }
        }

        // The rules the jobs rest on.

        [Fact]
        public void AReferenceWithNoBookTakesTheVersesBookAndChapter()
        {
            SetPassage(Gen_1_3);
            // Gen 1:3's references without a book name resolve to Gen 1, so Gen 1:14 and 1:16 are
            // listed; Joh 1:5 names its book.
            string Shown = ShowTab(WindowId.Xrefs, "AV");
            Assert.StartsWith("\uff57Gen 1:14\uff57", Shown);
            Assert.Contains("\uff57Gen 1:16\uff57", Shown);
            Assert.Contains("\uff57Joh 1:5\uff57", Shown);
            Assert.DoesNotContain("\uff57Gen 1:17\uff57", Shown);
        }

        [Fact]
        public void ASeeLinkOpensTheNoteOfThePassageItNamesInAnotherBook()
        {
            ShowCommentary("Commentary", "Joh 1:1");
            // Plus 5 puts the tap inside the link text.
            Tap(WindowId.Commentaries, Ui.ShownText(WindowId.Commentaries).IndexOf("see Gen 1:1") + 5);
            Assert.Equal(Gen_1_1, CurrentPassage);
            Assert.StartsWith("\uff41I. THE CREATION OF THE WORLD", Ui.ShownText(WindowId.Commentaries));
        }

        [Fact]
        public void ForwardFromTheLastNoteKeepsItAndBackThenStepsToTheNoteBefore()
        {
            ShowCommentary("Commentary", "Joh 3:16");
            // Joh 3:16 holds the last note, so forward stays there; back then goes to Joh 1:1.
            Step(ButtonId.ForwardArrow);
            Assert.Equal(Joh_3_16, CurrentPassage);
            Step(ButtonId.BackArrow);
            Assert.Equal(Joh_1_1, CurrentPassage);
        }

        [Fact]
        public void BackFromAVerseThatTheShownNoteCoversStepsToTheNoteBeforeIt()
        {
            ShowCommentary("Commentary", "Joh 1:1");
            // Joh 1:5 lies in the range the Joh 1:1 note covers, so that note is shown; back then
            // steps before it, to Gen 1:3.
            SetPassage(Joh_1_5);
            Assert.StartsWith("\uff41I. THE WORD", ShowTab(WindowId.Commentaries, "Commentary"));
            Step(ButtonId.BackArrow);
            Assert.Equal(Gen_1_3, CurrentPassage);
        }

        [Fact]
        public void AVerseShowsTheNoteBeforeItInItsChapterOnly()
        {
            Database Notes = Ui.Run(() => DBConfiguration.GetDatabaseForModule("Notes"));
            // Gen 1:30 has no note of its own, so the nearest earlier verse with a note in the
            // chapter, Gen 1:27, is returned; Joh 1:5 has a note and returns itself.
            Assert.Equal(27, Ui.Run(() => Notes.FindVerseWithNote(30)));
            Assert.Equal(Joh_1_5, Ui.Run(() => Notes.FindVerseWithNote(Joh_1_5)));
        }
    }
}
