/*
 * Tests of bookmarks, the Customize dialog, Help and hibernation, run through the main window and
 * its menus, with private fields, properties and handlers of User, SysHelp, FormBookmark and
 * FormCustomize reached by reflection. Bookmarks are files in DBConfiguration.BookmarkPath named
 * by GetBookmarkPath; the tests read and edit these files to check what was written and to make a
 * load fail. Tests that change shared settings, the Strong's option or files put them back in
 * finally blocks, since all tests use the one main window and the same settings. Help and
 * hibernation run outside the UI call, so WaitFor polls until their result shows up.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace ValteTia.Tests
{
    /// <summary>
    /// Bookmarks, Customize, Help and Hibernate, each as the program joins them; then the rules they
    /// rest on: bookmark names, the newest bookmark at start, Exit in Customize, a missing help
    /// viewer, hibernating with a dialog open.
    /// </summary>
    public class SettingsTests
    {
        private const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
        /// <summary>
        /// Both types are looked up by name in the program's assembly and used only through
        /// reflection.
        /// </summary>
        private static readonly Type User = typeof(FormMain).Assembly.GetType("ValteTia.User");
        private static readonly Type SysHelp = typeof(FormMain).Assembly.GetType("ValteTia.SysHelp");

        /// <summary>The main form is made first: User and FormBookmark read what it sets up.</summary>
        public SettingsTests()
        {
            Ui.Run(() => { });
        }

        private static T Field<T>(object Target, string Name)
        {
            // Takes either an object or a Type: for a Type it reads a static field, passing null
            // as the target, e.g. Field<FormBookmark>(typeof(FormMain), "Form_Bookmark").
            Type Type = Target as Type ?? Target.GetType();
            return (T)Type.GetField(Name, Any).GetValue(Target is Type ? null : Target);
        }

        private static object UserValue(string Name)
        {
            // Reads a static property of User by name, public or not.
            return User.GetProperty(Name, Any).GetValue(null);
        }

        private static void Click(object Form, string MenuItem)
        {
            // PerformClick raises the menu item's Click as a tap does; the pump then lets the
            // dialog's queued work finish.
            Ui.Run(() => Field<MenuItem>(Form, MenuItem).PerformClick());
            Ui.Pump();
        }

        private static bool WaitFor(Func<bool> Condition)
        {
            // Polls up to 100 times, 50 ms apart (about five seconds), then tests once more, so
            // the result is the state at return.
            for (int i = 0; i < 100 && !Condition(); i++)
                Thread.Sleep(50);
            return Condition();
        }

        //--- Bookmarks ------------------------------------------------------------------------

        private static FormBookmark Bookmarks { get { return Field<FormBookmark>(typeof(FormMain), "Form_Bookmark"); } }

        /// <summary>The Bookmark toolbar button opens the dialog on the given tab.</summary>
        private static void OpenBookmarks(int Tab)
        {
            Ui.Run(() =>
            {
                Ui.Main.ToolBar_ButtonClick(ButtonId.Bookmark);
                // The tabs used here are 0 to load, 1 to create and 2 to delete.
                Field<TabControl>(Bookmarks, "BookmarkTabs").SelectedIndex = Tab;
            });
        }

        private static void CreateBookmark(string Name)
        {
            OpenBookmarks(1);
            Ui.Run(() => Field<ComboBox>(Bookmarks, "CreateBookmark").Text = Name);
            Click(Bookmarks, "CmdOK");
        }

        private static string[] BookmarkFiles()
        {
            return Directory.GetFiles(DBConfiguration.BookmarkPath, "*" + FormBookmark.BookmarkExtension);
        }

        private static void ShowFootnotes(bool Show)
        {
            // The menu item flips the option, so it is clicked only when the value differs from
            // the one wanted.
            if ((bool)UserValue("ViewFootnotes") != Show)
                Click(Ui.Main, "MenuViewFootNotes");
        }

        [Fact]
        public void BookmarkIsCreatedLoadedAndDeleted()
        {
            Ui.Run(() => Ui.Main.SelectWindowsTabForModule(WindowId.FirstWindowId, "AV"));
            ShowFootnotes(true);
            CreateBookmark("Test Versions");
            Assert.True(File.Exists(FormBookmark.GetBookmarkPath("Test Versions")));
            // Creating a bookmark also makes it the current one.
            Assert.Equal("Test Versions", FormBookmark.CurrentBookmark);

            Ui.Run(() => Ui.Main.SelectWindowsTabForModule(WindowId.Commentaries, "Commentary"));
            ShowFootnotes(false);
            CreateBookmark("Test Commentaries");

            // Tapping a bookmark on the Load tab loads it (message 1030).
            OpenBookmarks(0);
            Ui.Run(() => Field<ListBox>(Bookmarks, "SelectBookmark").SelectedItem = "Test Versions");
            Ui.Pump();
            Assert.Equal("Test Versions", FormBookmark.CurrentBookmark);
            // Loading brings back the tab and footnote option saved with it, though the
            // Commentaries tab with footnotes off was in use.
            Assert.Equal((int)WindowId.FirstWindowId, Ui.Run(() => Ui.Main.WndBaseTabSheet.SelectedIndex));
            Assert.True((bool)UserValue("ViewFootnotes"));
            Assert.False(Ui.Run(() => Bookmarks.Visible));

            OpenBookmarks(2);
            // Choosing an item on the Delete tab selects it only; the file goes when OK is
            // pressed.
            Ui.Run(() => Field<ListBox>(Bookmarks, "DeleteBookmark").SelectedItem = "Test Commentaries");
            Click(Bookmarks, "CmdOK");
            Assert.False(File.Exists(FormBookmark.GetBookmarkPath("Test Commentaries")));
            Assert.False(Ui.Run(() => Field<ListBox>(Bookmarks, "SelectBookmark").Items.Contains("Test Commentaries")));
        }

        [Fact]
        public void BookmarkNamesAreTrimmedAndEmptyOrExistingNamesMakeNone()
        {
            CreateBookmark("  Rule A  ");
            // The name is trimmed before the file is named.
            Assert.True(File.Exists(FormBookmark.GetBookmarkPath("Rule A")));
            CreateBookmark("Rule B");
            CreateBookmark("Rule A");
            // An existing name makes no new bookmark and leaves the current one as it was.
            Assert.Equal("Rule B", FormBookmark.CurrentBookmark);
            CreateBookmark("   ");
            Assert.Equal("Rule B", FormBookmark.CurrentBookmark);
            // No bookmark file has a name that is blank once trimmed.
            Assert.DoesNotContain(BookmarkFiles(), F => Path.GetFileNameWithoutExtension(F).Trim() == "");
        }

        [Fact]
        public void ABookmarkThatFailsToLoadIsDroppedAndTheOneInUseStays()
        {
            CreateBookmark("Load Fails");
            CreateBookmark("Load Other");
            CreateBookmark("Load Current");
            string Failing = FormBookmark.GetBookmarkPath("Load Fails");
            // A module's note number that is not a number: the load fails.
            File.WriteAllText(Failing, System.Text.RegularExpressions.Regex.Replace(File.ReadAllText(Failing), @"(46ModuleStatusInfo=\S+) \S+", "$1 x"));
            OpenBookmarks(2);
            // Choosing an item on the Delete tab without OK must not delete it; the Load tab
            // choice then starts the load that fails.
            Ui.Run(() =>
            {
                Field<ListBox>(Bookmarks, "DeleteBookmark").SelectedItem = "Load Other";
                Field<TabControl>(Bookmarks, "BookmarkTabs").SelectedIndex = 0;
                Field<ListBox>(Bookmarks, "SelectBookmark").SelectedItem = "Load Fails";
            });
            Ui.Pump();
            // The failed load shows a message; it is cleared so later tests do not see it.
            Ui.Messages.Clear();
            Assert.True(File.Exists(FormBookmark.GetBookmarkPath("Load Other")));
            Assert.Equal("Load Current", FormBookmark.CurrentBookmark);
            Assert.False(Ui.Run(() => Field<ListBox>(Bookmarks, "SelectBookmark").Items.Contains("Load Fails")));
            // The file of the failed bookmark is still there until the settings are next saved;
            // this save removes it.
            Ui.Run(() => User.GetMethod("SaveUserSettings", Type.EmptyTypes).Invoke(null, null));
            Assert.False(File.Exists(Failing));
        }

        [Fact]
        public void ANewBookmarkFormAfterTheOldOneIsFreedListsTheBookmarks()
        {
            CreateBookmark("Freed Form");
            Ui.Run(() =>
            {
                // As Shut Down frees the form; the Bookmark button then makes a new one.
                FieldInfo Form = typeof(FormMain).GetField("Form_Bookmark", Any);
                FormBookmark Old = (FormBookmark)Form.GetValue(null);
                // FreeAndNull takes the field's value by ref and sets it to null; the result is
                // written back so the static field is null.
                FormBookmark.FreeAndNull(ref Old);
                Form.SetValue(null, Old);
            });
            OpenBookmarks(0);
            // The new form must read the bookmark folder again to list the bookmark made before.
            Assert.True(Ui.Run(() => Field<ListBox>(Bookmarks, "SelectBookmark").Items.Contains("Freed Form")));
            Click(Bookmarks, "CmdExit");
        }

        [Fact]
        public void TheBookmarkWrittenLastIsTheOneLoadedAtStart()
        {
            string Current = FormBookmark.CurrentBookmark;
            CreateBookmark("Start Older");
            CreateBookmark("Start Newer");
            // A write time one day ahead makes the older bookmark the newest file.
            File.SetLastWriteTime(FormBookmark.GetBookmarkPath("Start Older"), DateTime.Now.AddDays(1));
            try
            {
                // The start reads the bookmark folder again, as the program does when it starts.
                Ui.Run(() => typeof(FormBookmark).TypeInitializer.Invoke(null, null));
                Assert.Equal("Start Older", FormBookmark.CurrentBookmark);
            }
            finally
            {
                // The future-dated file is removed and the setup run again, so later tests get the
                // bookmark they had.
                File.Delete(FormBookmark.GetBookmarkPath("Start Older"));
                Ui.Run(() => typeof(FormBookmark).TypeInitializer.Invoke(null, null));
                FormBookmark.CurrentBookmark = Current;
            }
        }

        [Fact]
        public void ABookmarkWhoseHistoryIsBadKeepsItsSettingsForTheNextSave()
        {
            CreateBookmark("History Bad");
            CreateBookmark("History Next");
            string Bad = FormBookmark.GetBookmarkPath("History Bad");
            string[] Lines = File.ReadAllLines(Bad);
            // Index 15 is the line keyed 15TabHistory; the load of the bookmark then meets a
            // history it cannot read.
            Lines[15] = "15TabHistory=Bad";
            File.WriteAllLines(Bad, Lines);
            OpenBookmarks(0);
            Ui.Run(() => Field<ListBox>(Bookmarks, "SelectBookmark").SelectedItem = "History Bad");
            Ui.Pump();
            CreateBookmark("History Saved");
            string Saved = File.ReadAllText(FormBookmark.GetBookmarkPath("History Saved"));
            // A bookmark saved after the bad load still holds the background, written as its ARGB
            // number, and the font name ended by a newline.
            Assert.Contains("08BackgroundColour=" + ((Color)UserValue("BackgroundColour")).ToArgb(), Saved);
            Assert.Contains("10Fontname=" + UserValue("Fontname") + "\n", Saved);
        }

        //--- Customize ------------------------------------------------------------------------

        private static FormCustomize Customize { get { return Field<FormCustomize>(typeof(FormMain), "Form_Customize"); } }

        /// <summary>The Customize menu item opens the dialog.</summary>
        private static void OpenCustomize()
        {
            Click(Ui.Main, "MenuCustomise");
        }

        /// <summary>Sets the dialog's fonts, size, background and verse option, then presses OK.</summary>
        private static void CustomizeAndOK(string Font, int Size, Color Background, bool VersesOnNewLines)
        {
            OpenCustomize();
            Ui.Run(() =>
            {
                FormCustomize Form = Customize;
                Field<TrackBar>(Form, "FontSize").Value = Size;
                ListBox Fonts = Field<ListBox>(Form, "Fontnames");
                Fonts.SelectedItem = Font;
                Field<Button>(Form, "CmdColourBackground").PerformClick();
                // A tap on the palette square of the colour: squares are laid out in rows of 12.
                Color[] Colours = Field<Color[]>(typeof(FormCustomize), "Colours");
                // The colour is found in the palette by ARGB value to get its square.
                int Square = Field<int>(Form, "SquareSize"), Index = Array.FindIndex(Colours, C => C.ToArgb() == Background.ToArgb());
                // Column is Index % 12 and row Index / 12, with 2 pixels added to land inside the
                // square; with index 14 and squares of 20 the tap is at (42, 22).
                MouseEventArgs Tap = new MouseEventArgs(MouseButtons.Left, 1, (Index % 12) * Square + 2, (Index / 12) * Square + 2, 0);
                typeof(FormCustomize).GetMethod("ColourPanel_MouseUp", Any).Invoke(Form, new object[] { null, Tap });
                Field<CheckBox>(Form, "OptVerseStart").Checked = VersesOnNewLines;
            });
            Click(Customize, "CmdOK");
        }

        private static List<string> FontsInUse()
        {
            Type Fonts = typeof(FormMain).Assembly.GetType("ValteTia.Fonts");
            List<string> Names = new List<string>();
            foreach (object F in Field<IList>(Fonts, "ActiveFonts"))
                Names.Add(Field<string>(F, "Fontname") + " " + Field<Font>(F, "FontData").Size);
            return Names;
        }

        [Fact]
        public void CustomizeOKAppliesToTheCanvasAndKeepsTheSettings()
        {
            Ui.Run(() => Ui.Main.SelectWindowsTabForModule(WindowId.FirstWindowId, "AV"));
            string Font = (string)UserValue("Fontname");
            int Size = (int)(float)UserValue("NormalFontSize");
            Color Background = (Color)UserValue("BackgroundColour");
            bool NewLines = (bool)UserValue("StartVersesOnNewLine");
            Color Yellow = Color.FromArgb(255, 255, 128), Green = Color.FromArgb(128, 255, 128);
            // Yellow is used unless it is already the background, then green, so the change is
            // always seen.
            Color NewBackground = Background.ToArgb() == Yellow.ToArgb() ? Green : Yellow;
            try
            {
                CustomizeAndOK("Verdana", 14, NewBackground, !NewLines);
                Assert.False(Ui.Run(() => Customize.Visible));
                Assert.Equal("Verdana", UserValue("Fontname"));
                // Compared to zero decimal places.
                Assert.Equal(14F, (float)UserValue("NormalFontSize"), 0);
                Assert.Equal(!NewLines, (bool)UserValue("StartVersesOnNewLine"));
                Assert.Equal(NewBackground.ToArgb(), Ui.Run(() => Ui.Main.Canvas.BackColor.ToArgb()));
                // The fonts were dropped, and the canvas paints with the new one.
                Ui.Run(() => Ui.Main.Canvas.Refresh());
                Assert.Contains(Ui.Run(() => FontsInUse()), F => F == "Verdana 14");
                // OK writes the settings to the file of the bookmark in use.
                string Settings = File.ReadAllText(FormBookmark.GetBookmarkPath(Field<string>(User, "CurrentBookmarkName")));
                Assert.Contains("10Fontname=Verdana", Settings);
                Assert.Contains("08BackgroundColour=" + NewBackground.ToArgb(), Settings);
            }
            finally
            {
                // Puts back the font, size, background and verse option read before the test.
                CustomizeAndOK(Font, Size, Background, NewLines);
            }
        }

        [Fact]
        public void CustomizeExitKeepsNothingAndTheDialogOpensOnTheSavedSize()
        {
            float Size = (float)UserValue("NormalFontSize");
            OpenCustomize();
            Ui.Run(() => Field<TrackBar>(Customize, "FontSize").Value = 17);
            Click(Customize, "CmdExit");
            // Exit drops the size moved to 17, and the dialog shows the saved size again when
            // reopened.
            Assert.Equal(Size, (float)UserValue("NormalFontSize"));
            OpenCustomize();
            Assert.Equal((int)Size, Ui.Run(() => Field<TrackBar>(Customize, "FontSize").Value));
            Assert.DoesNotContain("1601", Ui.Run(() => Field<Label>(Customize, "Date").Text));
            Click(Customize, "CmdExit");
        }

        [Fact]
        public void TheAboutTabAloneRefreshesTheMemoryFigure()
        {
            OpenCustomize();
            try
            {
                Ui.Run(() =>
                {
                    Label Memory = Field<Label>(Customize, "Memory");
                    TabControl Tabs = Field<TabControl>(Customize, "TabControl");
                    // The label is emptied so a refresh can be told from old text: the Options tab
                    // leaves it empty and the About tab fills it.
                    Memory.Text = "";
                    Tabs.SelectedTab = Field<TabPage>(Customize, "TabOptions");
                    Assert.Equal("", Memory.Text);
                    Tabs.SelectedTab = Field<TabPage>(Customize, "TabAbout");
                    Assert.Contains("K 4096K (.Net)", Memory.Text);
                });
            }
            finally
            {
                Click(Customize, "CmdExit");
            }
        }

        //--- Help -----------------------------------------------------------------------------

        private static int HelpProcess()
        {
            // PI is a static field of SysHelp whose HelpProcess holds the viewer's process id, or
            // -1 when none runs.
            object PI = SysHelp.GetField("PI", Any).GetValue(null);
            return (int)PI.GetType().GetField("HelpProcess").GetValue(PI);
        }

        private static void EndHelp()
        {
            // SysHelp.FreeAndNull is static and takes no arguments.
            Ui.Run(() => SysHelp.GetMethod("FreeAndNull", Any).Invoke(null, null));
        }

        [Fact]
        public void HelpStartsTheViewerOnThePageAndShutDownEndsIt()
        {
            Click(Ui.Main, "MenuHelp");
            int Pid = HelpProcess();
            Assert.NotEqual(-1, Pid);
            try
            {
                // The viewer waits, as its window stays open, once it has shown the page.
                Assert.True(WaitFor(() => File.ReadAllText("/proc/" + Pid + "/cmdline").StartsWith("sleep")));
            }
            finally
            {
                // What Shut Down does before it closes the main window.
                EndHelp();
            }
            // Ending help ends the process, so its /proc folder is gone, and clears the id to -1.
            Assert.False(Directory.Exists("/proc/" + Pid));
            Assert.Equal(-1, HelpProcess());
        }

        [Fact]
        public void HelpWithNoViewerStartsNothingAndLeavesNothingToEnd()
        {
            string Viewer = Path.Combine(Path.GetDirectoryName(typeof(FormMain).Assembly.Location), "PegHelp.Exe");
            // The viewer file is moved aside, so Help finds no viewer; finally moves it back.
            File.Move(Viewer, Viewer + ".away");
            try
            {
                Click(Ui.Main, "MenuHelp");
                Assert.Equal(-1, HelpProcess());
                EndHelp();
                Assert.Equal(-1, HelpProcess());
            }
            finally
            {
                File.Move(Viewer + ".away", Viewer);
            }
        }

        //--- Hibernate ------------------------------------------------------------------------

        /// <summary>The device's low-memory event, as the stand-in raises it: SIGUSR1 to the process.</summary>
        private static void Hibernate()
        {
            // kill -USR1 signals this test process; WaitForExit only waits for kill, the program's
            // handling comes later.
            Process.Start("kill", "-USR1 " + Process.GetCurrentProcess().Id).WaitForExit();
        }

        private static string SettingsFile()
        {
            return FormBookmark.GetBookmarkPath(Field<string>(User, "CurrentBookmarkName"));
        }

        [Fact]
        public void HibernateSavesTheSettingsAndRestoresTheCaption()
        {
            // The settings file is deleted, so its presence afterwards shows hibernation saved.
            File.Delete(SettingsFile());
            // Strong's numbers are switched, so the file holds a changed value; finally switches
            // them back.
            Click(Ui.Main, "MenuViewStrongsNumbers");
            try
            {
                bool Strongs = (bool)UserValue("ViewStrongsNumbers");
                // The caption is changed, so its restoring to "ValteTia" can be seen.
                Ui.Run(() => Ui.Main.Text = "Gen 1:1");
                Hibernate();
                // The caption is restored after the settings are saved.
                Assert.True(WaitFor(() => Ui.Run(() => Ui.Main.Text) == "ValteTia"));
                // On failure the message gives Common.ModalFormCount, the number of dialogs
                // counted open.
                Assert.True(File.Exists(SettingsFile()), "Not saved; dialogs counted open: " + Common.ModalFormCount);
                // The option is saved as T or F.
                Assert.Contains("05ViewStrongsNumbers=" + (Strongs ? "T" : "F"), File.ReadAllText(SettingsFile()));
            }
            finally
            {
                Click(Ui.Main, "MenuViewStrongsNumbers");
            }
        }

        [Fact]
        public void ClosingAllFilesEndsWhenAFileIsListedTwice()
        {
            IO File = new IO();
            string Messages = Path.Combine(DBConfiguration.HDPath, "Messages.Eng");
            // The same file is opened twice, so it is listed twice among the open files.
            Assert.True(File.Open(Messages, eFileMode.InputText) && File.Open(Messages, eFileMode.InputText));
            // Run on a background thread that cannot keep the process alive; Join gives it ten
            // seconds to end.
            Thread Close = new Thread(IO.CloseAllOpenFiles) { IsBackground = true };
            Close.Start();
            Assert.True(Close.Join(10000));
        }

        [Fact]
        public void HibernateWithADialogOpenSavesNothing()
        {
            File.Delete(SettingsFile());
            Click(Ui.Main, "MenuViewStrongsNumbers");
            // An open Bookmark dialog counts as a dialog, so hibernation saves nothing though the
            // caption is still restored.
            OpenBookmarks(0);
            try
            {
                Hibernate();
                Assert.True(WaitFor(() => Ui.Run(() => Ui.Main.Text) == "ValteTia"));
                Ui.Pump();
                Assert.False(File.Exists(SettingsFile()));
            }
            finally
            {
                // Closes the dialog and switches Strong's numbers back.
                Click(Bookmarks, "CmdExit");
                Click(Ui.Main, "MenuViewStrongsNumbers");
            }
        }
    }
}
