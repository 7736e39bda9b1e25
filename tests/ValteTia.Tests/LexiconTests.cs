/*
 * Drives the running application through the Ui helpers to check that tapping a verse's words and
 * Strong's numbers opens lexicon and dictionary entries. It also checks Strong's number parsing,
 * the OLB font conversions and dictionary key lookup directly. Most tests set the shown verse with
 * ShowVerse, act on the UI thread through Ui.Run, and let queued work finish with Ui.Pump before
 * asserting. Private members of Paint and the ValteTia.User type are reached by reflection with
 * the Any flags, so renaming them breaks these tests when they run, not when they build.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Xunit;

namespace ValteTia.Tests
{
    /// <summary>Lexicons (Strong's numbers) and dictionaries (word lookups).</summary>
    public class LexiconTests
    {
        /// <summary>
        /// Includes private and static members, since CallPaint and the DctCtl field lookup need
        /// both.
        /// </summary>
        private const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
        /// <summary>
        /// The type is looked up by name. GetType returns null if it is moved or renamed, and
        /// ShowVerse then fails with a null reference.
        /// </summary>
        private static readonly Type User = typeof(FormMain).Assembly.GetType("ValteTia.User");

        private static object CallPaint(string Method, params object[] Args)
        {
            // The target is null, so only static methods of Paint can be called here. The result
            // comes back boxed, and callers cast it.
            return typeof(Paint).GetMethod(Method, Any).Invoke(null, Args);
        }

        /// <summary>Shows AV at the verse on the Versions tab, with Strong's numbers on or off.</summary>
        private static void ShowVerse(int Verse, bool Strongs)
        {
            Ui.Run(() =>
            {
                // The menu is clicked only when its state differs, so the setting ends at Strongs
                // whatever an earlier test left.
                if (Ui.Main.MenuViewStrongsNumbers.Checked != Strongs) Ui.Main.MenuViewStrongsNumbers.PerformClick();
                // CurrentPassage is static, hence the null target.
                User.GetProperty("CurrentPassage").SetValue(null, Verse);
                Ui.Main.SelectWindowsTabForModule(WindowId.FirstWindowId, "AV");
                Paint.Refresh();
            });
            // Lets the messages queued by the refresh run before the caller reads or taps the
            // painted text.
            Ui.Pump();
        }

        private static ListBox SelectItemList { get { return (ListBox)Ui.Get(FormMain.Form_SelectItem, "SelectItem"); } }

        [Fact]
        public void TappingAStrongsNumberOpensItsLexiconEntry()
        {
            ShowVerse(1, true);
            // The tapped text is the painted Strong's number with its toggle characters; a Hebrew
            // number opens the Hebrew lexicon.
            Ui.Tap(WindowId.FirstWindowId, "\uff58<0430>\uff58");
            Assert.Equal(WindowId.Lexicons, Ui.Run(() => Ui.Main.FindCurrentWindow()));
            Assert.Equal("Hebrew", Ui.Run(() => Ui.Main.FindCurrentModuleAbr()));
            // The painted text has the OLB Hebrew letters turned into Unicode.
            Assert.StartsWith("\uff44430  \uff4c\u05D0\u05DC\u05D4\u05D9\u05DD\uff4c  elohim", Ui.ShownText(WindowId.Lexicons));
        }

        [Fact]
        public void TappingAWordShowsItsDictionaryEntry()
        {
            ShowVerse(2, false);
            // With Strong's numbers off, a plain word goes to the dictionary rather than to a
            // lexicon.
            Ui.Tap(WindowId.FirstWindowId, "Spirit");
            Assert.Equal(WindowId.Dictionaries, Ui.Run(() => Ui.Main.FindCurrentWindow()));
            Assert.Equal("Dictionary", Ui.Run(() => Ui.Main.FindCurrentModuleAbr()));
            Assert.Contains("The breath of life", Ui.ShownText(WindowId.Dictionaries));
        }

        [Fact]
        public void TheRightButtonOnAWordLeavesTheWindowAsItWas()
        {
            ShowVerse(2, false);
            Ui.Tap(WindowId.FirstWindowId, "Spirit", MouseButtons.Right);
            // The first window is still current, which shows that the right button opened no
            // entry.
            Assert.Equal(WindowId.FirstWindowId, Ui.Run(() => Ui.Main.FindCurrentWindow()));
        }

        [Fact]
        public void AWordWithSeveralEntriesListsThemAndShowsTheChosenOne()
        {
            ShowVerse(2, false);
            Ui.Tap(WindowId.FirstWindowId, "deep");
            // Two dictionary keys for one word bring up the picker instead of an entry.
            Assert.True(Ui.Run(() => FormMain.Form_SelectItem.Visible));
            Assert.Equal(new[] { "deep (adjective)  [Dictionary]", "deep (noun)  [Dictionary]" },
                Ui.Run(() => { List<string> L = new List<string>(); foreach (object I in SelectItemList.Items) L.Add(I.ToString()); return L.ToArray(); }));
            // Row 1 is the noun entry, whose text is checked below.
            Ui.Run(() => SelectItemList.SelectedIndex = 1);
            Ui.Pump();
            Assert.False(Ui.Run(() => FormMain.Form_SelectItem.Visible));
            Assert.Equal(WindowId.Dictionaries, Ui.Run(() => Ui.Main.FindCurrentWindow()));
            Assert.Contains("The deep: the great waters", Ui.ShownText(WindowId.Dictionaries));
        }

        [Fact]
        public void ARowWithNoEntryInThePickerShowsTheNextEntryAndEndsThePickerOnce()
        {
            // Key 100000 points at note 0 of the Dictionary, which is no entry.
            DctCtl Keys = new DctCtl { Modules = new[] { "PPCDct", "Dictionary" }, _BinaryKeys = new[] { 100000, 100001 }, _TextKeys = new[] { "deep", "deep (adjective)" } };
            Ui.Run(() =>
            {
                // Rows 0 to 1 of the hand-made keys are offered, and row 0's key reaches no entry.
                FormMain.Form_SelectItem.FormInitialSelectItem(Keys, 0, 1);
                Common.ModalFormShow(FormMain.Form_SelectItem, FormMain.Form_Main);
                SelectItemList.SelectedIndex = 0;
            });
            Ui.Pump();
            Assert.False(Ui.Run(() => FormMain.Form_SelectItem.Visible));
            // A modal form count back at 0 shows that the picker's modal show was ended and
            // nothing is left modal.
            Assert.Equal(0, Common.ModalFormCount);
            // The Dictionaries window being current shows that the next row's entry was shown
            // instead.
            Assert.Equal(WindowId.Dictionaries, Ui.Run(() => Ui.Main.FindCurrentWindow()));
        }

        [Fact]
        public void StrongsNumberRulesTellGreekFromHebrew()
        {
            // A leading 0 marks a Hebrew number and adds 10000, so 0430 gives 10430 while 3056
            // stays 3056.
            Func<string, int> Number = Text => Paint.ProcessStrongNumber(new StringBuilder(Text));
            Assert.Equal(3056, Number("3056"));
            Assert.Equal(10430, Number("0430"));
            Assert.Equal(10776, Number("0776"));
            // Empty text, a lone 0, letters, a sign and the painted brackets all give -1.
            foreach (string Bad in new[] { "", "0", "43a", "-5", "<0430>" })
                Assert.Equal(-1, Number(Bad));
            // The lexicon named by the tab gives way to the default one of the number's language.
            Ui.Run(() =>
            {
                Assert.Equal("Hebrew", Paint.GetLexiconForStrongNumber(10430, "Greek").ModuleAbr);
                Assert.Equal("Greek", Paint.GetLexiconForStrongNumber(3056, "Hebrew").ModuleAbr);
                Assert.Equal("Greek", Paint.GetLexiconForStrongNumber(3056, "Greek").ModuleAbr);
            });
        }

        /// <summary>The word between the toggles of each shipped lexicon entry.</summary>
        private static List<string> ShippedWords(string Module, char Toggle)
        {
            List<string> Words = new List<string>();
            Ui.Run(() =>
            {
                Database DB = DBConfiguration.GetDatabaseForModule(Module);
                // Notes run from 0 to TotalVerses, and empty ones are skipped.
                for (int n = 0; n <= DB.DBVersionClass.TotalVerses; n++)
                {
                    string Note = DB.GetTextForNote(n).ToString();
                    if (Note.Length == 0) continue;
                    string[] Parts = Note.Split(Toggle);
                    // Each entry must be its number, two spaces, then the word between two
                    // toggles; the message names the failing module and note.
                    Assert.True(Parts.Length == 3 && Parts[0] == n + "  ", Module + " " + n);
                    Words.Add(Parts[1]);
                }
            });
            return Words;
        }

        [Fact]
        public void OlbFontConversionsRoundTripOnTheShippedWords()
        {
            List<string> Greek = ShippedWords("Greek", '\uff4b');
            Assert.Contains("logov", Greek);
            foreach (string Word in Greek)
            {
                StringBuilder SB = new StringBuilder();
                // The word is converted one character at a time, and the range check below keeps
                // every result between capital alpha and small omega.
                foreach (char C in Word) SB.Append(DBFontsMap.FromOlbGreekToUnicode(C));
                for (int i = 0; i < SB.Length; i++)
                {
                    Assert.InRange(SB[i], '\u0391', '\u03C9');
                    // A sigma that ends the word is the final one, and only there.
                    if (SB[i] == '\u03C2' || SB[i] == '\u03C3')
                        Assert.True((SB[i] == '\u03C2') == (i == SB.Length - 1), Word);
                }
                // Converting back must give the stored word, so the two conversions stay inverse
                // on every shipped word.
                DBFontsMap.ConvertUnicodeToOlbGreek(SB);
                Assert.Equal(Word, SB.ToString());
            }
            const string Finals = "\u05DA\u05DD\u05DF\u05E3\u05E5", NonFinals = "\u05DB\u05DE\u05E0\u05E4\u05E6";
            List<string> Hebrew = ShippedWords("Hebrew", '\uff4c');
            Assert.Contains("alhyM", Hebrew);
            foreach (string Word in Hebrew)
                for (int i = 0; i < Word.Length; i++)
                {
                    char C = DBFontsMap.FromOlbHebrewToUnicode(Word[i]);
                    // Only the Hebrew letters alef to tav and the two shin presentation forms at
                    // FB2A and FB2B are allowed.
                    Assert.True((C >= '\u05D0' && C <= '\u05EA') || C == '\uFB2A' || C == '\uFB2B', Word);
                    bool Last = i == Word.Length - 1;
                    // The five letters that have final forms must take the final form at the end
                    // of a word and the plain form everywhere else.
                    Assert.False(Last ? NonFinals.IndexOf(C) >= 0 : Finals.IndexOf(C) >= 0, Word);
                }
        }

        [Fact]
        public void DictionaryKeySearchFindsEveryMatchAndNoOther()
        {
            Ui.Run(() =>
            {
                // The index from FindDictionary picks the system dictionary's key list out of
                // Paint's private DctCtl list.
                int Index = (int)CallPaint("FindDictionary", FormLibrary.SystemDictionary, 0);
                Assert.NotEqual(-1, Index);
                DctCtl Keys = ((List<DctCtl>)typeof(Paint).GetField("DctCtl", Any).GetValue(null))[Index];
                // word -> the keys found, first to last
                Func<string, string> Find = Word =>
                {
                    StringBuilder SB = new StringBuilder(Word);
                    // Preparation lets "Word,", "(Light." and "spirit's" reach the keys word,
                    // light and spirit, as the cases below require.
                    CallPaint("PrepareWordForLookup", SB);
                    // LocateTextKey gives the first matching key or a negative index, and
                    // FindLastEntry then finds the last key of the same word.
                    int First = (int)CallPaint("LocateTextKey", Keys, SB, true);
                    if (First < 0) return null;
                    int Last = (int)CallPaint("FindLastEntry", Keys, SB, First);
                    StringBuilder Found = new StringBuilder();
                    for (int i = First; i <= Last; i++) Found.Append(Keys.TextKeys(i).ToString()).Append('|');
                    return Found.ToString();
                };
                // The first key, the last key and a word with three entries in the middle.
                Assert.Equal("deep (adjective)  [Dictionary]|deep (noun)  [Dictionary]|", Find("deep"));
                Assert.Equal("word  [Dictionary]|", Find("Word,"));
                Assert.Equal("light (adjective)  [Dictionary]|light (noun)  [Dictionary]|light (verb)  [Dictionary]|", Find("(Light."));
                Assert.Equal("spirit  [Dictionary]|", Find("spirit's"));
                // A prefix of a key, a plural, words outside the keys and a common word all find
                // nothing.
                foreach (string None in new[] { "ligh", "lights", "abc", "zeal", "the" })
                    Assert.Null(Find(None));
                // The key points into the Dictionary module at the entry's note.
                Assert.Equal("Dictionary", Keys.Modules[FormBook.ModuleIndex(Keys.BinaryKeys(0))]);
                // The first key's note is 1 in the Dictionary module.
                Assert.Equal(1, FormBook.BookChapterIndex(Keys.BinaryKeys(0)));
            });
        }
    }
}
