/*
 * Tests reading on the Versions tab: keys sent to FormMain_KeyDown, menu and toolbar handlers
 * called directly, and results read from the window caption, the shown text and static properties
 * of User. The later tests call Database and DBVersion methods directly for the passage,
 * versification and locked-program rules. Key, View, TypePassage and GoTo build on each other, and
 * each UI step is followed by Ui.Pump before anything is checked. The tests share the current
 * passage, the View flags, the clipboard and the bookmark file, so many begin with View(false,
 * false, false) and GoTo to set a known state.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Xunit;

namespace ValteTia.Tests
{
    /// <summary>
    /// Reading the Bible on the Versions tab: go to a passage, move, history, view options, copy,
    /// shut down and the settings kept; then the passage and versification rules they rest on.
    /// </summary>
    public class ReadingTests
    {
        /// <summary>
        /// Methods and fields of any visibility, instance or static.
        /// </summary>
        private const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
        private static readonly Type User = typeof(FormMain).Assembly.GetType("ValteTia.User");
        // Verse numbers of AV (standard versification): Mal 4:6 ends the Old Testament.
        private const int Malachi4v6 = 23145, John3v16 = 26137, Romans8v28 = 28145;

        private static object Call(object Target, string Method, params object[] Args)
        {
            // The method is looked up on the target's runtime type and invoked on the target
            // itself, so a Type object can't be used here for a static call.
            return Target.GetType().GetMethod(Method, Any).Invoke(Target, Args);
        }

        private static T Field<T>(object Target, string Name)
        {
            return (T)Target.GetType().GetField(Name, Any).GetValue(Target);
        }

        private static object UserValue(string Name)
        {
            return User.GetProperty(Name, Any).GetValue(null);
        }

        /// <summary>
        /// Fetched again on every access.
        /// </summary>
        private static Database AV { get { return Ui.Run(() => DBConfiguration.GetDatabaseForModule("AV")); } }

        private static string Caption { get { return Ui.Run(() => Ui.Main.Text); } }

        private static void Key(Keys Key)
        {
            // The main form is both target and sender, with a KeyEventArgs for the key alone.
            Ui.Run(() => Call(Ui.Main, "FormMain_KeyDown", Ui.Main, new KeyEventArgs(Key)));
            Ui.Pump();
        }

        /// <summary>Sets the View menu's Strong's, footnotes and alternate readings items through their clicks.</summary>
        private static void View(bool Strongs, bool Footnotes, bool Alternates)
        {
            string[] Items = { "MenuViewStrongsNumbers", "MenuViewFootNotes", "MenuViewAlternateReadings" };
            string[] Clicks = { "MenuViewStrongs_Click", "MenuViewFootNotes_Click", "MenuViewAlternates_Click" };
            bool[] On = { Strongs, Footnotes, Alternates };
            Ui.Run(() =>
            {
                for (int i = 0; i < Items.Length; i++)
                {
                    // Each item is first set to the opposite of the wanted state and then its
                    // click handler runs; the test relies on the handler bringing it to the wanted
                    // state.
                    Field<MenuItem>(Ui.Main, Items[i]).Checked = !On[i];
                    Call(Ui.Main, Clicks[i], null, EventArgs.Empty);
                }
            });
            Ui.Pump();
        }

        /// <summary>The key 1 opens the passage dialog; the passage is typed and OK pressed.</summary>
        private static void TypePassage(string Passage)
        {
            // The key 1 opens the dialog; the typed text goes into InputPassage and OK is clicked.
            Key(Keys.D1);
            Ui.Run(() =>
            {
                Field<ComboBox>(FormMain.Form_Passage, "InputPassage").Text = Passage;
                Call(FormMain.Form_Passage, "CmdOK_Click", null, EventArgs.Empty);
            });
            Ui.Pump();
        }

        private static void GoTo(string Passage)
        {
            // AV is put on the first window first, so the passage is shown on the Versions tab.
            Ui.Run(() => Ui.Main.SelectWindowsTabForModule(WindowId.FirstWindowId, "AV"));
            TypePassage(Passage);
        }

        /// <summary>The text the Versions tab shows for one verse of the chapter shown.</summary>
        private static string ShownVerse(int Verse)
        {
            string Text = Ui.ShownText(WindowId.FirstWindowId);
            // Verse numbers sit between two marks, so the mark, 1, mark pattern of verse 1 doesn't
            // match verse 16; the text runs from this verse's mark to the next verse's, or to the
            // end for the last verse, and is empty if the verse isn't shown.
            int Start = Text.IndexOf("\uff57" + Verse + "\uff57");
            int End = Text.IndexOf("\uff57" + (Verse + 1) + "\uff57");
            return Start < 0 ? G.EmptyString : Text.Substring(Start, (End < 0 ? Text.Length : End) - Start);
        }

        [Fact]
        public void TypedPassageIsShownAndNamedInTheCaption()
        {
            View(false, false, false);
            GoTo("Jn 3:16");
            // The dialog is neither visible nor holding the focus after OK.
            Assert.False(Ui.Run(() => FormMain.Form_Passage.Visible || FormMain.Form_Passage.ContainsFocus));
            Assert.Equal("Joh 3:16", Caption);
            Assert.Equal(John3v16, (int)UserValue("CurrentPassage"));
            Assert.Contains("God loved the world so greatly", ShownVerse(16));
        }

        [Fact]
        public void GetTabsGivesTheSelectedTabsAndModule()
        {
            Ui.Run(() =>
            {
                Ui.Main.SelectWindowsTabForModule(WindowId.Commentaries, "Notes");
                int Major, Minor;
                string ModuleAbr;
                Ui.Main.GetTabs(out Major, out Minor, out ModuleAbr);
                Assert.Equal((int)WindowId.Commentaries, Major);
                // Notes is tab 1 of the commentary tabs.
                Assert.Equal(1, Minor);
                Assert.Equal("Notes", ModuleAbr);
            });
        }

        [Fact]
        public void PassageDialogShowsItsTabsBelowTheInputRowAndAPageOfRowsInTheBookPage()
        {
            Key(Keys.D1);
            try
            {
                Ui.Run(() =>
                {
                    FormPassage Form = FormMain.Form_Passage;
                    // The tab panel starts at or below the bottom of the input row.
                    Assert.True(Field<Panel>(Form, "PanelTabControl").Top >= Field<Panel>(Form, "PanelInputArea").Bottom);
                    // A page of rows, rows times font height, must fit within the book canvas.
                    int Rows = Field<int>(Form, "NumberOfRows") * Field<int>(Form, "FontHeight");
                    Assert.True(Rows <= Field<Panel>(Form, "SelectBookCanvas").Height);
                });
            }
            finally
            {
                // Exit runs in finally so the dialog is closed even when an assertion fails.
                Ui.Run(() => Call(FormMain.Form_Passage, "CmdExit_Click", null, EventArgs.Empty));
            }
        }

        [Fact]
        public void OldTestamentPassageIsRefusedByTheLockedProgram()
        {
            GoTo("Jn 3:16");
            Ui.Messages.Clear();
            // The locked program refuses an Old Testament passage: the message names it, the
            // dialog stays open and the current passage stays at John 3:16.
            TypePassage("Gen 1");
            try
            {
                Assert.Equal(new[] { "Select Passage: This copy of ValteTia cannot show this passage:  <Gen 1>" }, Ui.Messages);
                Assert.True(Ui.Run(() => FormMain.Form_Passage.Visible));
                Assert.Equal(John3v16, (int)UserValue("CurrentPassage"));
            }
            finally
            {
                Ui.Run(() => Call(FormMain.Form_Passage, "CmdExit_Click", null, EventArgs.Empty));
                Ui.Messages.Clear();
            }
        }

        [Fact]
        public void PassageThatDoesNotParseKeepsTheDialogOpen()
        {
            GoTo("Jn 3:16");
            Ui.Messages.Clear();
            // John 3 has no verse 99; the dialog stays open with the message.
            TypePassage("Jn 3:99");
            try
            {
                Assert.Equal(new[] { "Select Passage: This passage could not be found:  <Jn 3:99>" }, Ui.Messages);
                Assert.True(Ui.Run(() => FormMain.Form_Passage.Visible));
            }
            finally
            {
                Ui.Run(() => Call(FormMain.Form_Passage, "CmdExit_Click", null, EventArgs.Empty));
                Ui.Messages.Clear();
            }
        }

        [Fact]
        public void ArrowKeysStepAVerseAndPageKeysScroll()
        {
            GoTo("Jn 3:16");
            // Right steps one verse; the toolbar back arrow returns to the verse before.
            Key(Keys.Right);
            Assert.Equal("Joh 3:17", Caption);
            Ui.Run(() => Ui.Main.ToolBar_ButtonClick(ButtonId.BackArrow));
            Ui.Pump();
            Assert.Equal("Joh 3:16", Caption);
            int Line = Ui.Run(() => Ui.Main.FindPaintClass(WindowId.FirstWindowId).LineCtlIndex);
            // In this state the Down key and PageDown move the same number of lines: PageUp
            // returns to Line and PageDown reaches Down again.
            Key(Keys.Down);
            int Down = Ui.Run(() => Ui.Main.FindPaintClass(WindowId.FirstWindowId).LineCtlIndex);
            Key(Keys.PageUp);
            Assert.Equal(Line, Ui.Run(() => Ui.Main.FindPaintClass(WindowId.FirstWindowId).LineCtlIndex));
            Key(Keys.PageDown);
            Assert.True(Down > Line);
            Assert.Equal(Down, Ui.Run(() => Ui.Main.FindPaintClass(WindowId.FirstWindowId).LineCtlIndex));
        }

        [Fact]
        public void ArrowKeysStillStepAfterAToolbarClick()
        {
            GoTo("Jn 3:16");
            Ui.Run(() =>
            {
                // Here a click on the toolbar gives it the focus before the click is handled.
                ToolBar Bar = Field<ToolBar>(Ui.Main, "ToolBar");
                // The toolbar takes the focus before the click is handled; the two-argument
                // overload of ToolBar_ButtonClick is chosen by its parameter types.
                Bar.Focus();
                typeof(FormMain).GetMethod("ToolBar_ButtonClick", Any, null, new[] { typeof(object), typeof(ToolBarButtonClickEventArgs) }, null)
                    .Invoke(Ui.Main, new object[] { Bar, new ToolBarButtonClickEventArgs(Field<ToolBarButton>(Ui.Main, "ToolBtnForward")) });
            });
            Ui.Pump();
            Assert.Equal("Joh 3:17", Caption);
            // The key must still step a verse after the toolbar had the focus.
            Ui.Press(Keys.Right);
            Assert.Equal("Joh 3:18", Caption);
        }

        [Fact]
        public void FirstLetterOfATabCaptionSelectsThatTab()
        {
            GoTo("Jn 3:16");
            // The commentary tab shows its module at the passage: its text is made again.
            Ui.Run(() => Field<StringBuilder>(Ui.Main.FindPaintClass(WindowId.Commentaries), "ChapterText").Length = 0);
            // C selects the Commentaries tab and V the Versions tab again, at the same passage.
            Key(Keys.C);
            Assert.Equal((int)WindowId.Commentaries, Ui.Run(() => Ui.Main.WndBaseTabSheet.SelectedIndex));
            Assert.NotEmpty(Ui.ShownText(WindowId.Commentaries));
            Key(Keys.V);
            Assert.Equal((int)WindowId.FirstWindowId, Ui.Run(() => Ui.Main.WndBaseTabSheet.SelectedIndex));
            Assert.Equal("Joh 3:16", Caption);
        }

        [Fact]
        public void BackHistoryReturnsToThePassageBeforeTheJumpUntilReset()
        {
            GoTo("Jn 3:16");
            GoTo("Rom 8:28");
            // The key 0 goes back in history to the passage before the jump.
            Key(Keys.D0);
            Assert.Equal("Joh 3:16", Caption);
            GoTo("Rom 8:28");
            // After the history reset there is nothing to go back to, so the passage stays at
            // Romans 8:28.
            Ui.Run(() => Ui.Main.MenuHistory_Click(null, EventArgs.Empty));
            Key(Keys.D0);
            Assert.Equal(Romans8v28, (int)UserValue("CurrentPassage"));
            // The reset frees the open modules; the next passage opens them again.
            GoTo("Jn 3:16");
            Assert.Equal("Joh 3:16", Caption);
        }

        [Fact]
        public void ViewMenuShowsAndHidesStrongsFootnotesAndAlternateReadings()
        {
            View(false, false, false);
            GoTo("Jn 1:5");
            // With all three off, verse 5 is plain text ending in a blank.
            Assert.Equal("\uff575\uff57 The light shines in the darkness, and the darkness has not put it out. ", ShownVerse(5));
            View(true, true, true);
            // Strong's numbers and alternate readings appear between their own marks.
            Assert.Contains("light\uff58<5457>\uff58 shines", ShownVerse(5));
            Assert.Contains("put it out\uff4for, has not understood it\uff4f", ShownVerse(5));
            GoTo("Jn 3:16");
            Assert.Contains("Some readers take verses 16 to 21", ShownVerse(16));
            View(false, false, false);
            // Turning the items off removes the footnote and every Strong's mark from the verse.
            Assert.DoesNotContain("Some readers", ShownVerse(16));
            Assert.DoesNotContain("\uff58", ShownVerse(16));
        }

        [Fact]
        public void CopyPutsTheVerseAndItsReferenceOnTheClipboard()
        {
            View(false, false, false);
            GoTo("Jn 3:17");
            Ui.Run(() =>
            {
                // The item is found by its position in the context menu.
                MenuItem Copy = Field<ContextMenu>(Ui.Main, "PopupContextMenu").MenuItems[(int)TCtxtMsg.cntxCopyRef];
                Call(Ui.Main, "PopupContextMenuItem_Click", Copy, EventArgs.Empty);
            });
            // The verse text, then its reference in parentheses.
            Assert.Equal("God did not send his Son into the world to condemn the world, but so that the world might be saved through him. (Joh 3:17)",
                Ui.Run(() => Clipboard.GetText()));
        }

        [Fact]
        public void AnEmptyClipboardReadsAsNoText()
        {
            Ui.Run(() => Clipboard.Clear());
            // An empty clipboard gives "" rather than null.
            Assert.Equal("", Ui.Run(() => typeof(FormMain).Assembly.GetType("ValteTia.ClipBoard").GetMethod("GetText").Invoke(null, null)));
        }

        [Fact]
        public void ShutDownAsksFirstAndCancelKeepsTheProgramOpen()
        {
            Ui.Messages.Clear();
            // Cancel answers the next question; OK is restored in finally so later questions are
            // answered OK.
            Ui.Answer = DialogResult.Cancel;
            try
            {
                Ui.Run(() => Call(Ui.Main, "MenuShutDown_Click", null, EventArgs.Empty));
            }
            finally
            {
                Ui.Answer = DialogResult.OK;
            }
            // Exactly one question was asked, and the main form stays visible.
            Assert.Equal(new[] { "Shut Down: Close ValteTia now? " }, Ui.Messages);
            Ui.Messages.Clear();
            Assert.True(Ui.Run(() => Ui.Main.Visible));
        }

        [Fact]
        public void SettingsSavedAtShutDownAreRestoredByTheNextLoad()
        {
            View(false, false, false);
            GoTo("Jn 3:16");
            string Bookmark = (string)User.GetField("CurrentBookmarkName", Any).GetValue(null);
            try
            {
                // What FormMain_Closed does after Shut Down is answered OK.
                View(false, true, false);
                // The overload without parameters is chosen by Type.EmptyTypes.
                Ui.Run(() => User.GetMethod("SaveUserSettings", Type.EmptyTypes).Invoke(null, null));
                // The bookmark file holds the saved passage as a line of its own.
                Assert.Contains("40CurrentPassage=" + John3v16, File.ReadAllLines(FormBookmark.GetBookmarkPath(Bookmark)));
                GoTo("Rom 8:28");
                View(false, false, false);
                // What the next start does.
                Assert.True(Ui.Run(() => FormBookmark.LoadUserSettings(Bookmark)), "loaded");
                Assert.True((bool)UserValue("ViewFootnotes"), "footnotes");
                Assert.Equal(John3v16, (int)UserValue("CurrentPassage"));
            }
            finally
            {
                View(false, false, false);
                // Saved again with all View items off, so the bookmark file doesn't keep footnotes
                // on for later tests.
                Ui.Run(() => User.GetMethod("SaveUserSettings", Type.EmptyTypes).Invoke(null, null));
            }
        }

        [Fact]
        public void PassagesParseToTheirFirstVerse()
        {
            // A range gives its first verse; a chapter alone gives its verse 1; Jude 25 works
            // without a chapter; a chapter or verse out of range, an unknown book and the empty
            // string give -1.
            Assert.Equal(John3v16, AV.PassageToVerseNumber("Jn 3:16"));
            Assert.Equal(John3v16, AV.PassageToVerseNumber(new StringBuilder("John 3:16-18")));
            Assert.Equal(1, AV.PassageToVerseNumber("Gen 1"));
            Assert.Equal(30698, AV.PassageToVerseNumber("Jude 25"));
            Assert.Equal(-1, AV.PassageToVerseNumber("Gen 51"));
            Assert.Equal(-1, AV.PassageToVerseNumber("Gen 1:32"));
            Assert.Equal(-1, AV.PassageToVerseNumber("Hezekiah 1:1"));
            Assert.Equal(-1, AV.PassageToVerseNumber(""));
        }

        [Fact]
        public void VersificationFollowsTheStandardBible()
        {
            Database DB = AV;
            Assert.True(DB.IsStandardBibleFormat());
            // Books are found by full name or by abbreviation, in any letter case.
            int Psalms = DB.GetBookId(new StringBuilder("Psalms")), Jude = DB.GetBookId(new StringBuilder("jd"));
            Assert.Equal(150, DB.LastChapterInBook(Psalms));
            Assert.Equal(176, DB.LastVerseInChapter(Psalms, 119));
            Assert.True(DB.IsSingleChapterBook(Jude));
            Assert.False(DB.IsSingleChapterBook(Psalms));
            // Book ids count from 0: 65 with 22:21 gives 31102, the last verse, and 31103 is
            // invalid.
            Assert.Equal(31102, DB.BookChapterVerseToVerseNumber(65, 22, 21, true));
            Assert.Equal(-1, DB.BookChapterVerseToVerseNumber(Psalms, 151, 1, true));
            Assert.False(DB.IsValidVerseNumber(31103));
            int Book, Chapter, Verse;
            // The verse after Mal 4:6 is book 39, chapter 1, verse 1; Malachi itself is book 38.
            Assert.True(DB.VerseNumberToBookChapterVerse(Malachi4v6 + 1, out Book, out Chapter, out Verse));
            Assert.Equal(new[] { 39, 1, 1 }, new[] { Book, Chapter, Verse });
            Assert.True(DB.VerseNumberToBookChapterVerse(Malachi4v6, out Book, out Chapter, out Verse));
            Assert.Equal(new[] { 38, 4, 6 }, new[] { Book, Chapter, Verse });
        }

        [Fact]
        public void LockedProgramReadsOnlyTheNewTestament()
        {
            // Only New Testament verses pass: Mal 4:6 fails, the next verse passes, and 31103,
            // past the end, fails.
            Assert.False(AV.IsValidVerseNumberForLockedProgram(Malachi4v6));
            Assert.True(AV.IsValidVerseNumberForLockedProgram(Malachi4v6 + 1));
            Assert.False(AV.IsValidVerseNumberForLockedProgram(31103));
        }

        [Fact]
        public void VerseNumbersAreWrittenInEachPassageFormat()
        {
            // The array is indexed by each enum value's integer, so it needs one entry per value,
            // in declaration order.
            string[] Expected = { "16", "3:16", "Joh 3:16", "Joh 3:16", "John 3:16", "John 3:16" };
            foreach (TPassageFormat Format in Enum.GetValues(typeof(TPassageFormat)))
                Assert.Equal(Expected[(int)Format], AV.VerseNumberToPassage(John3v16, Format, false).ToString());
            // A range is written as two passages joined by " - ".
            Assert.Equal("Joh 3:16 - Joh 3:18", AV.VerseNumberRangeToPassage(John3v16, John3v16 + 2, TPassageFormat.pfVersionAbbreviation));
            // Verse 0 is written as the empty string.
            Assert.Equal(G.EmptyString, AV.VerseNumberToPassage(0, TPassageFormat.pfVersionAbbreviation, false).ToString());
        }

        [Fact]
        public void RomanNumeralsBecomeArabic()
        {
            // Whole numerals convert; Job and Ivy stay as they are, so a word that merely starts
            // with numeral letters is not converted.
            foreach (string[] Case in new[] { new[] { "IV", "4" }, new[] { "CXIX", "119" }, new[] { "II", "2" }, new[] { "Job", "Job" }, new[] { "Ivy", "Ivy" } })
            {
                StringBuilder Item = new StringBuilder(Case[0]);
                DBVersion.RomanNumeralsToArabic(Item);
                Assert.Equal(Case[1], Item.ToString());
            }
        }
    }
}
