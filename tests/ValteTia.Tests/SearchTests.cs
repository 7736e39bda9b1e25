/*
 * Tests of searching that drive the search dialog through the main window's toolbar and reach its
 * private controls and handlers by reflection, then check the caption and the text shown in the
 * Search window. Every UI step runs through Ui.Run, and Ui.Pump follows steps whose effects arrive
 * as queued messages, so the asserts see them. Found calls Database.ExecuteSearch directly,
 * without the dialog, and returns the hits as a comma-joined list of passages; Count counts that
 * list. All tests share the one main window and the dialog's history. The constructor hides
 * Strong's numbers and Dispose selects the Versions tab again, so each test starts from the same
 * view.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Xunit;

namespace ValteTia.Tests
{
    /// <summary>
    /// The search dialog filling the Search tab, as the program joins them; then the rules the
    /// search rests on: operators, wildcards, phrases, Strong's numbers, ranges, no hit.
    /// </summary>
    public class SearchTests : IDisposable
    {
        /// <summary>
        /// Lets reflection reach the private and static fields and handlers of the forms as well as
        /// the public ones.
        /// </summary>
        private const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
        private const string WholeBible = "Gen 1:1 - Rev 22:21";
        /// <summary>
        /// Format characters that bracket a highlighted hit word (Highlight) and a verse reference
        /// (Verse) in the shown text; the asserts put one of each on both sides of the marked text.
        /// </summary>
        private static readonly string Highlight = G.FCOlbBold.ToString();
        private static readonly string Verse = G.FCVerseHighlight.ToString();

        /// <summary>Strong's numbers are hidden, as at a first start.</summary>
        public SearchTests()
        {
            Ui.Run(() =>
            {
                // The menu handler flips the option, so it is clicked only when the numbers are
                // on; an unconditional click would turn them on when they were already off.
                if (Field<MenuItem>(Ui.Main, "MenuViewStrongsNumbers").Checked)
                    Click(Ui.Main, "MenuViewStrongs_Click");
            });
            Ui.Pump();
        }

        /// <summary>
        /// The Versions tab is shown again: some tests of other topics take it for granted, and on
        /// the Search tab a change of view options asks for a search.
        /// </summary>
        public void Dispose()
        {
            Ui.Run(() => Ui.Main.SelectWindowsTabForModule(WindowId.FirstWindowId, "AV"));
            Ui.Pump();
        }

        private static T Field<T>(object Target, string Name)
        {
            // A name that matches no field makes GetField return null, so GetValue throws and the
            // test fails at once.
            return (T)Target.GetType().GetField(Name, Any).GetValue(Target);
        }

        private static void Click(object Target, string Method)
        {
            // Handlers are called with a null sender and empty arguments, as their (object,
            // EventArgs) signature takes them.
            Target.GetType().GetMethod(Method, Any).Invoke(Target, new object[] { null, EventArgs.Empty });
        }

        private static FormSearch Form { get { return FormMain.Form_Search; } }
        private static Database AV { get { return Ui.Run(() => DBConfiguration.GetDatabaseForModule("AV")); } }
        private static string Caption { get { return Ui.Run(() => Ui.Main.Text); } }
        /// <summary>
        /// Text of the Search window, with its format characters, as the asserts compare it.
        /// </summary>
        private static string Shown { get { return Ui.ShownText(WindowId.Search); } }

        /// <summary>The Search toolbar button, as key 2 presses it.</summary>
        private static void Open()
        {
            Ui.Run(() => Ui.Main.ToolBar_ButtonClick(ButtonId.Search));
        }

        /// <summary>Types the text and the range in the open dialog, sets the mode and presses Search.</summary>
        private static void Type(string Text, bool Phrase, string Range)
        {
            Ui.Run(() =>
            {
                // Equal texts are taken to mean the dialog is in phrase mode; when that differs
                // from the mode wanted, one click of the toggle switches it.
                if ((Field<Button>(Form, "CmdSearchWordPhrase").Text == Field<string>(Form, "SearchPhraseButtonText")) != Phrase)
                    Click(Form, "CmdWordPhrase_Click");
                // A null range leaves the range the dialog already holds, as a preset or the
                // pickers set it; an empty string clears the box.
                if (Range != null) Field<ComboBox>(Form, "SearchRange").Text = Range;
                Field<ComboBox>(Form, "SearchText").Text = Text;
                Click(Form, "CmdSearch_Click");
            });
            // Lets the messages queued by the search be handled before the caller reads the
            // caption or the shown text.
            Ui.Pump();
        }

        private static void Search(string Text, bool Phrase = false, string Range = WholeBible)
        {
            Open();
            Type(Text, Phrase, Range);
        }

        /// <summary>Chooses an item of the Range tab's list, as a tap does.</summary>
        private static void Choose(string Item)
        {
            Ui.Run(() =>
            {
                ListBox List = Field<ListBox>(Form, "SearchRanges");
                int Index = List.Items.IndexOf(Item);
                // Setting SelectedIndex to the index it already has raises no change, so the list
                // first moves to another item (3 when the wanted index is 2, else 2); the next
                // line then fires the selection handler. Example: the wanted item at 2 and already
                // selected goes 2 → 3 → 2.
                if (List.SelectedIndex == Index)
                    List.SelectedIndex = Index == 2 ? 3 : 2;
                List.SelectedIndex = Index;
            });
        }

        /// <summary>The verses that the search finds, as the dialog's search runs it.</summary>
        private static string Found(string Text, bool Phrase = false, int Lower = 1, int Upper = 31102)
        {
            return Ui.Run(() =>
            {
                Database DB = AV;
                bool P = Phrase;
                // The text goes in as a StringBuilder with the verse-number range Lower to Upper;
                // the phrase flag is passed by reference through a copy, and every output but the
                // verse list is left unused.
                DB.ExecuteSearch(new StringBuilder(Text), Lower, Upper, ref P, out int[] Verses,
                    out Database.TSearchCtl[] Ctl, null, out bool AllStrongs, out int Head, out int End);
                List<string> Passages = new List<string>();
                // Verses[0] holds the number of hits and the hits follow from index 1; with
                // Verses[0] = 2 the result reads like "1Jo 4:9, 1Jo 4:17".
                for (int i = 1; i <= Verses[0]; i++)
                    Passages.Add(DB.VerseNumberToPassage(Verses[i], TPassageFormat.pfVersionAbbreviation, false).ToString());
                return string.Join(", ", Passages);
            });
        }

        private static int Count(string Passages)
        {
            // An empty string would split into one element, so no hits is checked first; otherwise
            // the count is the commas plus one, e.g. "Mat 5:14, Joh 3:19" gives 2.
            return Passages.Length == 0 ? 0 : Passages.Split(',').Length;
        }

        //--- The jobs --------------------------------------------------------------------------

        [Fact]
        public void SearchFillsTheSearchTabWithEachVerseThatHasAHit()
        {
            // Cleared first, so Assert.Empty sees only messages from this search.
            Ui.Messages.Clear();
            Search("light");
            Assert.Equal((int)WindowId.Search, Ui.Run(() => Ui.Main.WndBaseTabSheet.SelectedIndex));
            // The caption reads current hit / number of hits, then the search text.
            Assert.Equal("1/17 light", Caption);
            Assert.StartsWith(Verse + "Gen 1:3" + Verse + " God spoke the word: Let there be " + Highlight + "light" + Highlight + ".", Shown);
            Assert.Contains(Verse + "Joh 1:4" + Verse, Shown);
            Assert.Empty(Ui.Messages);
        }

        [Fact]
        public void ArrowsStepThroughTheHits()
        {
            Search("love");
            // Two presses from hit 1 reach hit 3; one back press returns to hit 2.
            Ui.Run(() => Ui.Main.ToolBar_ButtonClick(ButtonId.ForwardArrow));
            Ui.Run(() => Ui.Main.ToolBar_ButtonClick(ButtonId.ForwardArrow));
            Ui.Pump();
            Assert.Equal("3/22 love", Caption);
            Ui.Run(() => Ui.Main.ToolBar_ButtonClick(ButtonId.BackArrow));
            Ui.Pump();
            Assert.Equal("2/22 love", Caption);
        }

        [Fact]
        public void ASearchWithNoHitShowsTheErrorAndKeepsWhatWasShown()
        {
            Search("love");
            string Before = Shown;
            Ui.Messages.Clear();
            Search("zebra");
            // A search with no hit shows exactly one message, naming the text searched for.
            Assert.Single(Ui.Messages);
            Assert.Contains("Nothing was found for:", Ui.Messages[0]);
            Assert.Contains("zebra", Ui.Messages[0]);
            Assert.Equal("1/22 love", Caption);
            Assert.Equal(Before, Shown);
            // Once the box is closed the keys are the main window's again.
            Ui.Press(Keys.Right);
            Assert.Equal("2/22 love", Caption);
        }

        [Fact]
        public void AnEmptySearchTextActsAsExit()
        {
            Search("love");
            Ui.Messages.Clear();
            // A text of blanks only closes the dialog with no message and leaves the earlier
            // search in place.
            Search("  ");
            Assert.False(Ui.Run(() => Form.Visible));
            Assert.Empty(Ui.Messages);
            Assert.Equal("1/22 love", Caption);
        }

        [Fact]
        public void TheSearchHistoryIsKeptInTheSettings()
        {
            Search("light", false, "Joh 1 - Joh 3");
            Search("darkness", false, WholeBible);
            Open();
            ComboBox Texts = Field<ComboBox>(Form, "SearchText");
            ComboBox Ranges = Field<ComboBox>(Form, "SearchRange");
            // The newest entry is listed first: "darkness" at 0 and "light" at 1.
            Assert.Equal("darkness", Ui.Run(() => (string)Texts.Items[0]));
            Assert.Equal("light", Ui.Run(() => (string)Texts.Items[1]));
            Assert.Equal("Joh 1 - Joh 3", Ui.Run(() => (string)Ranges.Items[1]));
            // Closes the dialog Open showed, without a search.
            Ui.Run(() => Click(Form, "CmdExit_Click"));
            // A search with the range emptied keeps the ranges listed.
            Search("darkness", false, "");
            Open();
            Assert.Equal(WholeBible, Ui.Run(() => (string)Field<ComboBox>(Form, "SearchRange").Items[0]));
            Ui.Run(() => Click(Form, "CmdExit_Click"));
        }

        //--- Ranges ----------------------------------------------------------------------------

        [Fact]
        public void APresetRangeRunsFromTheStartOfItsFirstBookToTheEndOfItsLast()
        {
            Open();
            Choose("Gospels");
            // Choosing a preset writes it into the range box as a range from the first verse of
            // its first book to the last verse of its last book.
            Assert.Equal("Mat 1:1 - Joh 21:25", Ui.Run(() => Field<ComboBox>(Form, "SearchRange").Text));
            // A null range keeps the preset the list wrote.
            Type("light", false, null);
            Assert.Equal("1/10 light", Caption);
            Assert.StartsWith(Verse + "Mat 5:14" + Verse, Shown);
            Assert.Contains(Verse + "Joh 3:21" + Verse, Shown);
        }

        [Fact]
        public void ATypedRangeEndsWithTheLastVerseOfItsUpperPassage()
        {
            Search("light", false, "Joh 1 - Joh 3");
            Assert.Equal("1/8 light", Caption);
            Assert.StartsWith(Verse + "Joh 1:4" + Verse, Shown);
            // Joh 3:21 is found, so a typed upper end of "Joh 3" reaches the last verse of that
            // chapter.
            Assert.Contains(Verse + "Joh 3:21" + Verse, Shown);
        }

        [Fact]
        public void TheRangePickersSetTheEndsOfTheRange()
        {
            Open();
            // Each pair is a picker item and the passage typed into the passage dialog it opens,
            // start first, then end.
            foreach (string[] End in new[] { new[] { "Set Start of Range", "Joh 1:4" }, new[] { "Set End of Range", "Joh 1:8" } })
            {
                Choose(End[0]);
                Ui.Run(() =>
                {
                    // The passage dialog is a separate form; OK on it writes the passage into the
                    // matching end of the search range.
                    Field<ComboBox>(FormMain.Form_Passage, "InputPassage").Text = End[1];
                    Click(FormMain.Form_Passage, "CmdOK_Click");
                });
                Ui.Pump();
            }
            Assert.Equal("Joh 1:4 - Joh 1:8", Ui.Run(() => Field<ComboBox>(Form, "SearchRange").Text));
            Type("light", false, null);
            Assert.Equal("1/4 light", Caption);
            Assert.StartsWith(Verse + "Joh 1:4" + Verse, Shown);
            Assert.DoesNotContain("Joh 1:9", Shown);
        }

        //--- The search rules ------------------------------------------------------------------

        [Fact]
        public void OperatorsWorkFromLeftToRight()
        {
            // A blank between words works like &, and both need every word in the verse.
            Assert.Equal("1Jo 4:9, 1Jo 4:17", Found("love & world"));
            Assert.Equal("1Jo 4:9, 1Jo 4:17", Found("love world"));
            // | finds a verse with either word; ~ keeps the love verses that lack world, so 1Jo
            // 4:9 is gone.
            Assert.Equal(34, Count(Found("love | world")));
            Assert.Equal(20, Count(Found("love ~ world")));
            Assert.DoesNotContain("1Jo 4:9", Found("love ~ world"));
            Assert.Equal("Mat 5:14, Joh 1:9, Joh 3:19", Found("light & world"));
            // @ gives a narrower result than & for the same words: Joh 1:9 drops out.
            Assert.Equal("Mat 5:14, Joh 3:19", Found("light @ world"));
            // Read left to right as (love | darkness) & world, not love | (darkness & world).
            Assert.Equal("Joh 3:19, 1Jo 4:9, 1Jo 4:17", Found("love | darkness & world"));
            // An operator with no word on one side is ignored, so the text finds the same verses
            // as "love".
            Assert.Equal(Found("love"), Found("& love |"));
        }

        [Fact]
        public void WildcardsStandForCharactersAndWholeWordsOnly()
        {
            // A bare word matches only whole words, so "lov" finds nothing.
            Assert.Equal("", Found("lov"));
            string Prefix = Found("lov*");
            Assert.Equal(29, Count(Prefix));
            Assert.Contains("Joh 3:16", Prefix);
            Assert.Contains("Gen 2:9", Prefix);
            // ? stands for a single letter, so "l?ve" gives exactly the hits of "love | live" and
            // misses Joh 3:16, which only "lov*" reaches.
            string Letter = Found("l?ve");
            Assert.Equal(32, Count(Letter));
            Assert.Contains("Gen 3:20", Letter);
            Assert.DoesNotContain("Joh 3:16", Letter);
            Assert.Equal(Found("love | live"), Letter);
            // * may stand inside a word too, and more than once.
            string Inner = Found("l*v*");
            Assert.Equal(53, Count(Inner));
            Assert.Contains("Isa 40:4", Inner);
        }

        [Fact]
        public void APhraseFindsItsWordsInOrderWithTheWildcardsBetween()
        {
            // Without phrase mode the two words may stand anywhere in a verse, giving 15 hits; in
            // phrase mode only the 9 verses with them in order remain.
            Assert.Equal(15, Count(Found("God made")));
            Assert.Equal("Gen 1:1, Gen 1:7, Gen 1:16, Gen 1:21, Gen 1:25, Gen 1:27, Gen 2:4, Gen 2:9, Gen 3:21", Found("God made", true));
            // In phrase mode the words must come in the typed order, so the reversed pair finds
            // nothing.
            Assert.Equal("", Found("world love", true));
            // A lone * in a phrase stands for any one word between the others.
            Assert.Equal(11, Count(Found("the * day", true)));
            Assert.Equal("Gen 1:4, Gen 1:5, Gen 1:18, Joh 1:5, Joh 3:19", Found("light ... darkness", true));
            // Database.AnyWords between the words finds them in that order with any words between.
            Assert.Equal("Joh 3:19", Found("darkness " + Database.AnyWords + " light"));
            Search("God made", true);
            Assert.Contains(Highlight + "God" + Highlight + " " + Highlight + "made" + Highlight + " the heavens", Shown);
            // In phrase mode only the words that stand together as the phrase are highlighted, not
            // a "God" elsewhere in the verse.
            Assert.DoesNotContain(Highlight + "God" + Highlight + " he made", Shown);
        }

        [Fact]
        public void AStrongsNumberFindsItsWordAndShowsOnlyTheNumbersSearchedFor()
        {
            string Hebrew = Found("0430");
            // No verse of John is among the hits for this number.
            Assert.Equal(24, Count(Hebrew));
            Assert.DoesNotContain("Joh", Hebrew);
            Assert.Equal("Joh 1:29, Joh 3:16, Joh 3:17, Joh 3:19", Found("2316 | 25 & world"));
            // Numbers and words mix in both operators and phrases.
            Assert.Equal("Gen 1:1, Gen 1:7, Gen 1:16, Gen 1:21, Gen 1:25, Gen 1:27", Found("0430 made", true));
            Search("25");
            Assert.Equal("1/3 25", Caption);
            // Strong's numbers are hidden, yet the number searched for is shown, between
            // FCStrongsNumbers marks after its word.
            Assert.StartsWith(Verse + "Joh 3:16" + Verse + " God loved" + G.FCStrongsNumbers + "<25>" + G.FCStrongsNumbers + " the world", Shown);
        }
    }
}
