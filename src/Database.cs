/*
 * Opens one module and turns its records into display text. The constructor only stores the path.
 * Open reads the DBVersion header, fills the lower-cased book-name lookup lists and, for a binary
 * module, loads the block index, plus the word list and TextOpt cache for a Bible. Verse and
 * passage numbers are converted through the header's ChapterBases arrays. Record reads go through
 * RecordOffset, which loads the whole text file into TextData on first use until Suspend lets it
 * go. Verse text is appended to the shared VerseText buffer, so callers clear it with
 * GetTextForVerseClear before building a new page.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace ValteTia
{
    /// <summary>
    /// One open module. A binary module keeps its records in the text file, found through the
    /// block index; record n + 1 is verse n of a Bible, or note n of any other module. A Bible's
    /// record is a run of 32-bit tokens: below WordBase a character, from WordBase up a word of
    /// the word list (two tokens a word, the odd one capitalised), from StrongsBase up a Strong's
    /// number, Hebrew ones with Paint.OTStrongsBase added. A note's record is UTF-8 text with a
    /// line feed after each line. A text module keeps each note in a file of its own.
    /// </summary>
    public partial class Database : BaseClass
    {
        public delegate string DelegateLookup(int Rank);

        public static readonly string _TextFileName = "Text.Dat";
        private static readonly string IndexFileName = "Text.Idx";
        private static readonly string WordsFileName = "Words.Dat";
        private static readonly string TextOptFileName = "TextOpt.Dat";
        private const char NoteFilePrefix = 'N';
        private static readonly string NoteFileSuffix = ".Txt";
        private const int WordBase = 128;
        private const char FootnoteBegin = '{';
        private const char FootnoteEnd = '}';
        private const char AlternateBegin = '<';
        private const char AlternateEnd = '>';
        private const char HebrewStrongsPrefix = '0';
        private const char LineEnd = '\n';

        private string FModulePath;
        private string FModuleAbr;
        private DBVersion FDBVersion;
        private DBFontsMap FDBFontsMap = new DBFontsMap();
        private DBIndexRead TextIndex;
        private DBTextOpt TextOpt;
        /// <summary>
        /// The whole text file, loaded by ActivateText; record offsets from TextIndex point into
        /// it.
        /// </summary>
        private byte[] TextData;
        private string[] Words;
        /// <summary>
        /// BookKeys and BookKeyIds are parallel: the key at a position names the book index at the
        /// same position, so several keys map to one book.
        /// </summary>
        private List<string> BookKeys = new List<string>();
        private List<int> BookKeyIds = new List<int>();
        /// <summary>
        /// Shared output buffer: each verse call appends to it and returns it, so text from earlier
        /// verses stays until GetTextForVerseClear.
        /// </summary>
        private StringBuilder VerseText = new StringBuilder(1024);
        private StringBuilder _Key = new StringBuilder(32);
        private int FHandle;
        private bool IncludeFootNotesFlg;
        private bool IncludeAlternateReadingsFlg;

        public int UserCount;
        public bool IncludeStrongsNumbersFlg;

        public Database(string ModulePath)
        {
            FModulePath = ModulePath;
            FModuleAbr = Path.GetFileName(ModulePath);
        }

        public bool Open()
        {
            // The header must be read before anything else, since NoteType and every versification
            // method read FDBVersion.
            FDBVersion = new DBVersion(FModulePath);
            for (int Book = 0; Book < FDBVersion.TotalBooks; Book++)
            {
                AddBookKey(FDBVersion.BookAbbreviations[Book], Book);
                AddBookKey(FDBVersion.BookNames[Book], Book);
                // Splitting on single blanks gives empty items for an empty field or doubled
                // blanks; AddBookKey drops them.
                foreach (string Name in FDBVersion.BookOtherNames[Book].Split(' '))
                    AddBookKey(Name, Book);
            }
            // A text module keeps each note in its own file, so it needs no index, word list or
            // cached text.
            if (!FDBVersion.IsModuleBinary)
                return true;
            TextIndex = new DBIndexRead(Path.Combine(FModulePath, IndexFileName));
            // A missing or unreadable index leaves DBIndex null and the module fails to open.
            if (TextIndex.DBIndex == null)
                return false;
            if (NoteType == TNoteType.Vsn)
            {
                List<string> WordList;
                if (!IO.LoadFromFile(out WordList, Path.Combine(FModulePath, WordsFileName)))
                    return false;
                Words = WordList.ToArray();
                TextOpt = new DBTextOpt(Path.Combine(FModulePath, TextOptFileName));
            }
            return true;
        }

        private void AddBookKey(string Name, int Book)
        {
            // Empty names are skipped so they never match an empty lookup key.
            if (Name.Length == 0) return;
            BookKeys.Add(Name.ToLowerInvariant());
            BookKeyIds.Add(Book);
        }

        public static void Close(ref Database DB)
        {
            // Takes the caller's variable by reference so it is always left null, even when it
            // already was.
            if (DB != null) DB.Dispose();
            DB = null;
        }

        protected override void Dispose(bool Disposing)
        {
            if (!Disposed)
            {
                // The header and book names stay: a form may still hold a closed module and read
                // its name and versification.
                DBIndexRead.FreeAndNull(ref TextIndex);
                if (TextOpt != null) TextOpt.Dispose();
                TextOpt = null; TextData = null; Words = null;
            }
            Disposed = true;
        }

        public string ModuleAbr { get { return FModuleAbr; } }
        public string ModulePath { get { return FModulePath; } }
        public DBVersion DBVersionClass { get { return FDBVersion; } }
        public TNoteType NoteType { get { return ModuleCodeToNoteType(FDBVersion.ModuleCode); } }
        public DBFontsMap ClassDBFontsMap { get { return FDBFontsMap; } }
        /// <summary>
        /// Falls back to the user's font when the header names none.
        /// </summary>
        public string FontName { get { return G.IsStringAssigned(FDBVersion.FontName) ? FDBVersion.FontName : User.Fontname; } }
        public int Handle { set { FHandle = value; } }
        public int Index { get { return DBConfiguration.HandleToIndex(FHandle); } }
        /// <summary>
        /// Builds a new array on each read, so changes to it do not reach the header.
        /// </summary>
        public string[] BooknameAbbreviations { get { return FDBVersion.BookAbbreviations.ToArray(); } }

        public static string ModuleCodeToString(TModuleCode ModuleCode)
        {
            return ModuleCode.ToString();
        }

        public static TNoteType ModuleCodeToNoteType(TModuleCode ModuleCode)
        {
            // A Bible, non-standard Bible, Apocrypha or Koran gives Vsn in both its binary and
            // text forms; any code not listed gives ntUndefined.
            switch (ModuleCode)
            {
                case TModuleCode.mcBible:
                case TModuleCode.mcNonStdBible:
                case TModuleCode.mcApocrypha:
                case TModuleCode.mcKoran:
                case TModuleCode.mcBibleText:
                case TModuleCode.mcNonStdBibleText:
                case TModuleCode.mcApocryphaText:
                case TModuleCode.mcKoranText:
                    return TNoteType.Vsn;
                case TModuleCode.mcGreek: return TNoteType.Grk;
                case TModuleCode.mcHebrew: return TNoteType.Heb;
                case TModuleCode.mcTopics:
                case TModuleCode.mcBook:
                case TModuleCode.mcDictionary:
                case TModuleCode.mcLibraryIndex:
                    return TNoteType.Tpc;
                case TModuleCode.mcNotes:
                case TModuleCode.mcThemes:
                    return TNoteType.Nts;
                case TModuleCode.mcImages: return TNoteType.Img;
                case TModuleCode.mcLocked: return TNoteType.Lck;
                case TModuleCode.mcMMPlayer: return TNoteType.MMP;
                case TModuleCode.mcSPlayer: return TNoteType.SMP;
                case TModuleCode.mcExplorer: return TNoteType.WE;
                case TModuleCode.mcDocument: return TNoteType.Doc;
                default: return TNoteType.ntUndefined;
            }
        }

        /// <summary>A Greek Strong's number is written in digits with no leading zero.</summary>
        public static bool IsValidStrongsGreekNumber(StringBuilder Number)
        {
            // For example "3056" passes and "0430" fails.
            return Common.IsNumber(Number) && Number[0] != HebrewStrongsPrefix;
        }

        /// <summary>A Hebrew Strong's number is written in digits after a leading zero.</summary>
        public static bool IsValidStrongsHebrewNumber(StringBuilder Number)
        {
            // For example "0430" passes, while a lone "0" fails on length.
            return Number.Length > 1 && Common.IsNumber(Number) && Number[0] == HebrewStrongsPrefix;
        }

        #region Versification
        public int GetBookId(StringBuilder BookName)
        {
            // Keys are stored lower-cased, so the name is lower-cased into the reused _Key before
            // the lookup.
            Common.Assign(_Key, BookName.ToString().ToLowerInvariant());
            // LookupWord reads keys by rank through BookKey, which gives null once the rank passes
            // the last key.
            int Rank = Common.LookupWord(_Key, BookKey);
            // The rank indexes the parallel BookKeyIds list to give the book.
            return Rank == -1 ? -1 : BookKeyIds[Rank];
        }

        private string BookKey(int Rank)
        {
            return Rank < BookKeys.Count ? BookKeys[Rank] : null;
        }

        public bool IsStandardBibleFormat()
        {
            // A standard Bible has 66 books; IsValidVerseNumberForLockedProgram relies on this to
            // find the Old Testament.
            return FDBVersion.TotalBooks == 66;
        }

        public bool IsSingleChapterBook(int Book)
        {
            return LastChapterInBook(Book) == 1;
        }

        public int LastChapterInBook(int Book)
        {
            // Bases has one entry more than the book has chapters; for a book of chapters of 31
            // and 25 verses starting after verse 0, Bases is {0, 31, 56}, so the last chapter is
            // 2.
            return FDBVersion.ChapterBases[Book].Length - 1;
        }

        public int LastVerseInChapter(int Book, int Chapter)
        {
            int[] Bases = FDBVersion.ChapterBases[Book];
            // Chapter is 1-based: with Bases {0, 31, 56}, chapter 2 has 56 - 31 = 25 verses.
            return Bases[Chapter] - Bases[Chapter - 1];
        }

        public bool IsValidVerseNumber(int VerseNumber)
        {
            return 1 <= VerseNumber && VerseNumber <= FDBVersion.TotalVerses;
        }

        public int BookChapterVerseToVerseNumber(int Book, int Chapter, int Verse, bool Flag)
        {
            if (Book < 0 || Book >= FDBVersion.TotalBooks) return -1;
            if (Chapter < 1 || Chapter > LastChapterInBook(Book)) return -1;
            if (Verse < 1 || Verse > LastVerseInChapter(Book, Chapter)) return -1;
            // With Bases {0, 31, 56}, chapter 2 verse 3 gives 31 + 3 = 34; any out-of-range part
            // gives -1.
            return FDBVersion.ChapterBases[Book][Chapter - 1] + Verse;
        }

        public bool VerseNumberToBookChapterVerse(int VerseNumber, out int Book, out int Chapter, out int Verse)
        {
            // The out values are set first so they hold defaults when the number is rejected.
            Book = 0; Chapter = 1; Verse = VerseNumber;
            if (!IsValidVerseNumber(VerseNumber) || FDBVersion.TotalBooks == 0) return false;
            // Stops at the first book whose closing base reaches the verse; the last book is taken
            // without a test.
            for (Book = 0; Book < FDBVersion.TotalBooks - 1; Book++)
                if (VerseNumber <= FDBVersion.ChapterBases[Book][LastChapterInBook(Book)]) break;
            int[] Bases = FDBVersion.ChapterBases[Book];
            // Verse 34 with Bases {0, 31, 56}: 34 > 31 moves to chapter 2, where the loop ends,
            // and the verse is 34 - 31 = 3.
            for (Chapter = 1; Chapter < Bases.Length - 1; Chapter++)
                if (VerseNumber <= Bases[Chapter]) break;
            Verse = VerseNumber - Bases[Chapter - 1];
            return true;
        }

        public StringBuilder VerseNumberToPassage(int VerseNumber, TPassageFormat Format, bool Flag)
        {
            StringBuilder SB = new StringBuilder(32);
            if (!VerseNumberToBookChapterVerse(VerseNumber, out int Book, out int Chapter, out int Verse))
            {
                // A module with no books, such as a note module, shows the bare number; a rejected
                // verse in a Bible gives an empty result.
                if (FDBVersion.TotalBooks == 0) SB.Append(VerseNumber);
                return SB;
            }
            switch (Format)
            {
                case TPassageFormat.pfStandardAbbreviation:
                case TPassageFormat.pfVersionAbbreviation:
                    SB.Append(FDBVersion.BookAbbreviations[Book]); SB.Append(' ');
                    break;
                case TPassageFormat.pfStandardBookname:
                case TPassageFormat.pfVersionBookname:
                    SB.Append(FDBVersion.BookNames[Book]); SB.Append(' ');
                    break;
            }
            // Every format but pfVerse adds "chapter:verse", so a formats not listed above gives
            // "2:3" with no book.
            if (Format != TPassageFormat.pfVerse)
            {
                SB.Append(Chapter); SB.Append(':');
            }
            SB.Append(Verse);
            return SB;
        }

        public string VerseNumberRangeToPassage(int Lower, int Upper, TPassageFormat Format)
        {
            // For example "Gen 1:1 - Gen 1:5" in an abbreviated format.
            return VerseNumberToPassage(Lower, Format, false).ToString() + " - " + VerseNumberToPassage(Upper, Format, false).ToString();
        }

        public int PassageToVerseNumber(string Passage)
        {
            return PassageToVerseNumber(new StringBuilder(Passage));
        }

        /// <summary>Gives the first verse of the passage, or -1 when it does not parse.</summary>
        public int PassageToVerseNumber(StringBuilder Passage)
        {
            int[] Verses = new int[G.MinimumArrayAllocation];
            int VerseNumber = 1;
            Database DB = this;
            StringBuilder SB = new StringBuilder(Passage.ToString());
            // VerseList takes DB by reference and may change it; a passage that leaves it on any
            // other module, or gives no verses, is rejected.
            if (!DBHyperText.VerseList(SB, ref VerseNumber, ref DB, ref Verses) || DB != this || Verses[0] < 1)
                return -1;
            // Verses[0] holds the count, so the first verse is at position 1.
            return Verses[1];
        }

        /// <summary>
        /// The locked program reads the New Testament; the Old Testament of a standard Bible
        /// takes the unlocked program (OT+NT).
        /// </summary>
        public bool IsValidVerseNumberForLockedProgram(int VerseNumber)
        {
            if (!IsValidVerseNumber(VerseNumber)) return false;
            if (!DBConfiguration.IsPocketPCLocked() || !IsStandardBibleFormat()) return true;
            // ChapterBases[38] closes with the last verse of the 39th book, so only verses after
            // it pass when the program is locked.
            return VerseNumber > FDBVersion.ChapterBases[OldTestamentBooks - 1][LastChapterInBook(OldTestamentBooks - 1)];
        }
        private const int OldTestamentBooks = 39;
        #endregion Versification

        #region Verse text
        public void SetDBAttributes()
        {
            // Each part is shown only when the user asks for it and the module has it.
            IncludeStrongsNumbersFlg = User.ViewStrongsNumbers && FDBVersion.StrongsNumbersFlg;
            IncludeFootNotesFlg = User.ViewFootnotes && FDBVersion.FootNotesFlg;
            IncludeAlternateReadingsFlg = User.ViewAlternateReadings && FDBVersion.AlternateReadingsFlg;
        }

        /// <summary>True when the view options differ from those the text was last made with.</summary>
        public bool TestDBAttributes()
        {
            return IncludeStrongsNumbersFlg != (User.ViewStrongsNumbers && FDBVersion.StrongsNumbersFlg) ||
                IncludeFootNotesFlg != (User.ViewFootnotes && FDBVersion.FootNotesFlg) ||
                IncludeAlternateReadingsFlg != (User.ViewAlternateReadings && FDBVersion.AlternateReadingsFlg);
        }

        /// <summary>Loads the records into memory until Suspend lets them go.</summary>
        public void ActivateText()
        {
            if (TextData == null)
                TextData = IO.ReadFileIntoMemory(Path.Combine(FModulePath, _TextFileName), 0);
        }

        public void Suspend()
        {
            TextData = null;
        }

        public void GetTextForVerseClear()
        {
            VerseText.Length = 0;
        }

        public int[] GetBinaryTextVectorForVerse(int VerseNumber)
        {
            int Size;
            int Offset = RecordOffset(VerseNumber, out Size);
            // Vector[0] holds the token count; a 12-byte record gives 3 tokens and a vector of
            // length 4, an empty record gives {0}.
            int[] Vector = new int[Size / G.IntSize + 1];
            Vector[0] = Size / G.IntSize;
            for (int c = 1; c <= Vector[0]; c++, Offset += G.IntSize)
                Vector[c] = BitConverter.ToInt32(TextData, Offset);
            return Vector;
        }

        private int RecordOffset(int Record, out int Size)
        {
            Size = 0;
            // Returns offset 0 and size 0 for a record out of range or a module with no index, so
            // callers read nothing.
            if (TextIndex == null || Record < 1 || Record > TextIndex.IndexSize) return 0;
            // The text must be in memory before an offset into it is used.
            ActivateText();
            return TextIndex.IndexOffsetPrimary(Record, out Size);
        }

        /// <summary>
        /// Writes the verse's tokens as text, leaving out what the view options hide. A negative
        /// token is a search hit and is shown in the highlight colour.
        /// </summary>
        public StringBuilder GetTextForVerseFromBinaryVector(int[] TextVector, int VerseNumber)
        {
            // Only the part appended for this verse is converted at the end, so earlier verses in
            // the buffer are not passed through again.
            int Start = VerseText.Length;
            int Hidden = 0;
            for (int c = 1; c <= TextVector[0]; c++)
            {
                // The sign only marks a search hit; the absolute value is the token.
                int Token = Math.Abs(TextVector[c]);
                bool Hit = TextVector[c] < 0;
                if (Token < WordBase)
                {
                    char C = (char)Token;
                    // The count goes up before the append and down after it, so with that option
                    // off both the opening and closing brackets are hidden with what lies between;
                    // footnotes and alternate readings share one count.
                    if ((C == FootnoteBegin && !IncludeFootNotesFlg) || (C == AlternateBegin && !IncludeAlternateReadingsFlg)) Hidden++;
                    if (Hidden == 0) VerseText.Append(C);
                    // Math.Max keeps an unmatched closing bracket from driving the count below
                    // zero.
                    if ((C == FootnoteEnd && !IncludeFootNotesFlg) || (C == AlternateEnd && !IncludeAlternateReadingsFlg)) Hidden = Math.Max(Hidden - 1, 0);
                }
                else if (Hidden > 0)
                {
                }
                else if (Token >= FDBVersion.StrongsBase)
                {
                    // A hit is shown even when Strong's numbers are turned off, so the match stays
                    // visible.
                    if (IncludeStrongsNumbersFlg || Hit)
                    {
                        // For example StrongsBase + 3056 becomes "<3056>" between the Strong's
                        // format codes; a Hebrew token also loses Paint.OTStrongsBase and is
                        // written with a leading zero, such as "<0430>".
                        Token -= FDBVersion.StrongsBase;
                        // The brackets are the delimiters that Paint.ProcessLexicon strips from a tapped span.
                        VerseText.Append(G.FCStrongsNumbers);
                        VerseText.Append('<');
                        if (Token >= Paint.OTStrongsBase) { VerseText.Append(HebrewStrongsPrefix); Token -= Paint.OTStrongsBase; }
                        VerseText.Append(Token);
                        VerseText.Append('>');
                        VerseText.Append(G.FCStrongsNumbers);
                    }
                }
                else
                {
                    // A matched word is wrapped in the bold format code.
                    if (Hit) VerseText.Append(G.FCOlbBold);
                    VerseText.Append(TokenToWord(Token));
                    if (Hit) VerseText.Append(G.FCOlbBold);
                }
            }
            // The conversion is skipped when at most one character was added.
            if (VerseText.Length - Start > 1)
            {
                // The new part is copied out, converted, and written back over itself.
                StringBuilder Text = new StringBuilder(VerseText.ToString(Start, VerseText.Length - Start));
                DBTextOpt.ConvertToWindowsToken(Text, TNoteType.Vsn);
                VerseText.Length = Start;
                VerseText.Append(Text);
            }
            return VerseText;
        }

        private string TokenToWord(int Token)
        {
            bool Capital;
            // The TextOpt cache is tried first; a miss falls back to the word list.
            string Word = TextOpt.LookupTokenIdInTextOptCache(Token, out Capital);
            if (Word == null)
            {
                // Two tokens share a word: with WordBase 128, token 130 is Words[1] and token 131
                // is Words[1] with a capital.
                Word = Words[(Token - WordBase) / 2];
                Capital = (Token - WordBase) % 2 == 1;
            }
            // Only the first letter is upper-cased.
            return Capital ? char.ToUpperInvariant(Word[0]) + Word.Substring(1) : Word;
        }

        /// <summary>The verse marked as a verse number in the given format, then its text.</summary>
        public StringBuilder GetTextAndPassageForVerseFromBinaryVector(int[] TextVector, int VerseNumber, TPassageFormat Format)
        {
            VerseText.Append(G.FCVerseHighlight);
            VerseText.Append(VerseNumberToPassage(VerseNumber, Format, false));
            VerseText.Append(G.FCVerseHighlight);
            VerseText.Append(G.Blank);
            return GetTextForVerseFromBinaryVector(TextVector, VerseNumber);
        }
        #endregion Verse text

        #region Notes
        /// <summary>A note module maps verses or keys to the notes it has.</summary>
        public bool IsIndexMap()
        {
            // Every module except a Bible holds notes keyed by verse or number.
            return NoteType != TNoteType.Vsn;
        }

        public bool IsNoteForVerseNumber(int VerseNumber)
        {
            if (!FDBVersion.IsModuleBinary)
                return IO.FileExists(NoteFileName(VerseNumber));
            int Size;
            // Note n is record n + 1; a note is present when that record has a nonzero size.
            RecordOffset(VerseNumber + 1, out Size);
            return Size > 0;
        }

        /// <summary>
        /// The nearest note at or before the verse in its chapter, which covers it; else the verse
        /// itself. The chapter is the default version's.
        /// </summary>
        public int FindVerseWithNote(int VerseNumber)
        {
            // The chapter comes from the default version, since a note module may have no books of
            // its own.
            Database Version = DBConfiguration.GetDatabaseForModule(User.DefaultVersion);
            Version.VerseNumberToBookChapterVerse(VerseNumber, out int Book, out int Chapter, out int Verse);
            // VerseNumber - Verse is the verse before the chapter's first, so verse 34 as chapter
            // 2 verse 3 checks 34, 33 and 32; when the verse cannot be placed, Verse stays the
            // verse number and the walk runs down to 1.
            for (int Note = VerseNumber; Note > VerseNumber - Verse; Note--)
                if (IsNoteForVerseNumber(Note)) return Note;
            return VerseNumber;
        }

        private string NoteFileName(int NoteNumber)
        {
            // The folder comes from the module abbreviation and note number, the file name from
            // the 'N' prefix, the number and ".Txt".
            return Path.Combine(Common.MakeNotePathName(FModuleAbr, NoteNumber).ToString(),
                Common.MakeNoteFileNameString(NoteFilePrefix, NoteNumber) + NoteFileSuffix);
        }

        /// <summary>The note's lines, each ended by a blank and the line end code.</summary>
        public StringBuilder GetTextForNote(int NoteNumber)
        {
            StringBuilder SB = null;
            if (!FDBVersion.IsModuleBinary)
            {
                if (IO.FileExists(NoteFileName(NoteNumber)))
                    IO.LoadFromFile(out SB, NoteFileName(NoteNumber));
                // A text module's note file is returned as it is read; a missing file gives an
                // empty builder.
                return SB ?? new StringBuilder();
            }
            int Size;
            // Note n is record n + 1, as in IsNoteForVerseNumber.
            int Offset = RecordOffset(NoteNumber + 1, out Size);
            SB = new StringBuilder(Size + 16);
            if (Size == 0) return SB;
            // Trailing line feeds are trimmed first so no empty last line is added; "ab \ncd\n"
            // gives "ab", blank, new line code, "cd", blank, new line code.
            foreach (string Line in Encoding.UTF8.GetString(TextData, Offset, Size).TrimEnd(LineEnd).Split(LineEnd))
            {
                // TrimEnd(null) removes trailing white space from each line.
                SB.Append(Line.TrimEnd(null));
                SB.Append(G.Blank);
                SB.Append(G.FCNewLine);
            }
            return SB;
        }
        #endregion Notes

        /// <summary>
        /// Copies a verse list, count first, into Destination, growing it when it is too short.
        /// </summary>
        public static int[] CopyVerseList(int[] Destination, int[] Source)
        {
            // Source[0] is the count, so a list of 3 verses needs length 4; a longer Destination
            // is reused and its extra entries keep their values.
            if (Destination == null || Destination.Length < Source[0] + 1)
                Destination = new int[Source[0] + 1];
            Array.Copy(Source, Destination, Source[0] + 1);
            // Destination may be a new array, so the caller must keep the returned one.
            return Destination;
        }
    }
}
