/*
 * Parses hypertext link strings into verse lists, note numbers and the database they point to.
 * ProcessHyperLink reads the leading verb and either passes a cross reference straight to
 * VerseList or lets CaseParseHyperLink handle an optional modifier or module, a trailing ' @@ '
 * modifier and a numeric or textual target, which lead to ProcessNumericCommand or
 * ProcessNonNumericCommand. VerseList normalizes a passage with PrepareHypertextString and
 * CombineBookNumberWithBookName. It then walks the tokens through ActionTable, a state table keyed
 * by the types of the previous and next token, and collects verse numbers into Verses. Verses
 * holds its count in slot 0 and is replaced by a larger array when full, so callers pass it by ref
 * and keep the array that comes back. Static StringBuilder buffers are shared by all these
 * methods, so only one parse may run at a time.
 */
using System;
using System.Text;

namespace ValteTia
{
    internal static class DBHyperText
    {
        /// <summary>
        /// Zero is both the empty count written to Verses[0] and the ToVerse of a range whose end
        /// is not parsed yet.
        /// </summary>
        public const int RangeOfVerses = 0;

        /// <summary>
        /// Actions picked by ActionTable for a token pair; atColNum, atDshBk and atDshNum have no
        /// case in VerseList, so those pairs just move on to the next token.
        /// </summary>
        private const int atError = 0;
        private const int atBkNum = 1;
        private const int atBkDsh = 2;
        private const int atNumBk = 3;
        private const int atNumNum = 4;
        private const int atNumCol = 5;
        private const int atNumDsh = 6;
        private const int atColNum = 7;
        private const int atDshBk = 8;
        private const int atDshNum = 9;
        private const int atEnd = 10;
        private const int atVrsn = 11;
        /// <summary>
        /// Verse value meaning "through the chapter's last verse"; ToNumber returns it for
        /// EndOfChapter, while -1 elsewhere marks a chapter, verse or number as not set.
        /// </summary>
        private const int LastVerseInChapterValue = -2;
        private const char EndOfChapter = '@';

        /// <summary>
        /// Token types from VerseListTokenType; their values index the rows and columns of
        /// ActionTable, so their order must match it.
        /// </summary>
        private const int ttBook = 0;
        private const int ttNumber = 1;
        private const int ttColon = 2;
        private const int ttDash = 3;
        private const int ttEnd = 4;
        private const int ttVersion = 5;

        private enum TCommand
        {
            Undefined,
            See,
            CrossReference,
            Number,
            Comment
        }

        /// <summary>
        /// Work buffers shared by every call. ProcessNonNumericCommand passes _Item to VerseList,
        /// which rewrites it, so VerseList and its helpers work only in _PreviousItem and
        /// _NextItem.
        /// </summary>
        private static StringBuilder _Command = new StringBuilder();
        private static StringBuilder _Item = new StringBuilder(16);
        /// <summary>
        /// Separates a link from its modifier; ExtractHyperLinkModifier moves the text after it
        /// into the modifier.
        /// </summary>
        private static readonly string LocateStringDelimiter = " @@ ";
        
        /// <summary>
        /// Matched against the lowered first token; HyperTextVerbTypes gives the command for the
        /// verb at the same index, so both arrays need the same length and order.
        /// </summary>
        private static readonly string[] HyperTextVerbs = 
        {
            "see", "zie", "siehe", "voir", "==>", "exec", "goto", "vide", "#", "*"
        };

        private static readonly TCommand[] HyperTextVerbTypes = 
        {
            TCommand.See, TCommand.See, TCommand.See, TCommand.See, TCommand.See, 
            TCommand.See, TCommand.See, TCommand.See, TCommand.CrossReference, TCommand.Comment
        };

        /// <summary>
        /// Each modifier's note type sits at the same index in HyperTextVerbModifierTypes; both
        /// hold 34 entries and must be kept in step.
        /// </summary>
        private static readonly string[] HyperTextVerbModifiers = 
        {
            "definition", "definitie", "définition", "d‚finition", "ñòàòüþ", 
            "topic", "onderwerp", "artikel", "thema", "thème", "thŠme", 
            "figure", "figuur", 
            "table", "tabel", 
            "map", "kaart", 
            "picture", "afbeelding", "foto", "carte", "image", 
            "diagram", "êàðòó", "ðèñóíîê", "êàðòó", 
            "note", "notitie", "commentaar", "notiz", "êîììåíòàðèé", 
            "passage", "bibelstelle", "ñòèõ"
        };

        private static readonly TNoteType[] HyperTextVerbModifierTypes = 
        {
            TNoteType.Grk, TNoteType.Grk, TNoteType.Grk, TNoteType.Grk, TNoteType.Grk,
            TNoteType.Tpc, TNoteType.Tpc, TNoteType.Tpc, TNoteType.Tpc, TNoteType.Tpc, TNoteType.Tpc,
            TNoteType.Img, TNoteType.Img,
            TNoteType.Img, TNoteType.Img,
            TNoteType.Img, TNoteType.Img,
            TNoteType.Img, TNoteType.Img, TNoteType.Img, TNoteType.Img, TNoteType.Img,
            TNoteType.Img, TNoteType.Img, TNoteType.Img, TNoteType.Img,
            TNoteType.Nts, TNoteType.Nts, TNoteType.Nts, TNoteType.Nts, TNoteType.Nts,
            TNoteType.Vsn, TNoteType.Vsn, TNoteType.Vsn
        };

        
        /// <summary>
        /// Indexed by the integer value of the TMedia that MultiMediaType returns, so its order has
        /// to follow that enum's.
        /// </summary>
        private static readonly TNoteType[] MultiMediaTypes = {TNoteType.ntUndefined, TNoteType.Img, TNoteType.SMP, TNoteType.MMP};
        private static readonly string AVIVideo = ".avi";
        private static readonly string JPeg = ".jpg";
        private static readonly string MPeg = ".mpg";
        private static readonly string MPeg3 = ".mp3";
        private static readonly string WaveFile = ".wav";
        
        /// <summary>
        /// Paired by index with MediaTypes; .mpg, .mp3 and .wav all give mtSound.
        /// </summary>
        private static readonly string[] MediaFileTypes = { AVIVideo, JPeg, MPeg, MPeg3, WaveFile };
        private static readonly TMedia[] MediaTypes = { TMedia.mtVideo, TMedia.mtImage, TMedia.mtSound, TMedia.mtSound, TMedia.mtSound };

        /// <summary>
        /// PrepareHypertextString deletes the space in each slash-space pair, so '/ ABC' becomes
        /// the single token '/ABC', which VerseListTokenType types as a version.
        /// </summary>
        private static readonly string VersionMarkers = "/ ";
        /// <summary>
        /// Deleted from a passage before it is tokenized.
        /// </summary>
        private static readonly string[] Comments = {"cf.", "ff.", "f.", "f;", "f,", "&c"};
        /// <summary>
        /// Appended to each nonempty prepared passage so that the last token is '$', which is typed
        /// as the end.
        /// </summary>
        private static readonly string EndOfText = " $";
        
        /// <summary>
        /// Rows are the previous token's type and columns the next token's, both in tt order: Book,
        /// Number, Colon, Dash, End, Version. For 'Gen 1 : 3 $' the pairs give atBkNum, atNumCol,
        /// atColNum and atNumNum.
        /// </summary>
        private static readonly int[,] ActionTable = {
            {atError, atBkNum, atError, atBkDsh, atBkDsh,atError},
            {atNumBk, atNumNum, atNumCol, atNumDsh, atNumNum, atNumBk},
            {atError, atColNum, atError, atError, atError, atError},
            {atDshBk, atDshNum, atError, atError, atError, atError},
            {atEnd, atEnd, atEnd, atEnd, atEnd, atError},
            {atVrsn, atVrsn, atError, atError, atError, atError}
        };

        private static StringBuilder _PreviousItem = new StringBuilder();
        private static StringBuilder _NextItem = new StringBuilder();

        /// <summary>
        /// Appends FromVerse through ToVerse after growing the array. FromVerse is skipped when it
        /// is already the last entry, so closing a range whose start was stored at the dash adds
        /// only the verses after it.
        /// </summary>
        static private void AddVersesToVerseList(ref int[] Verses, int FromVerse, int ToVerse)
        {
            int Count = ToVerse - FromVerse + 1;
            // A range whose end is still to come (ToVerse 0) stores its first verse alone.
            Verses = ExpandVerseListArray(Verses, Math.Max(Count, 1));
            if (Verses[Verses[0]] != FromVerse) Verses[++Verses[0]] = FromVerse;
            for (int i = FromVerse + 1; i <= ToVerse; ++i) Verses[++Verses[0]] = i;
        }

        /// <summary>
        /// Clears chapter and verse to -1 so the numbers that follow are read as chapter first;
        /// false when the name is no book of DefaultDatabase.
        /// </summary>
        private static bool CaseBookFollowedByNumberOrDash(ref int Book, ref int Chapter, ref int Verse, StringBuilder Item, Database DefaultDatabase)
        {
            Book = DefaultDatabase.GetBookId(Item);
            if (Book == -1) return false;
            Chapter = -1;
            Verse = -1;
            return true;
        }
        
        /// <summary>
        /// A number just before another book or a module marker. With no chapter yet, it is a whole
        /// chapter, unless the book has one chapter, where it is a verse of chapter 1; once a
        /// chapter is set, it is the verse.
        /// </summary>
        private static void CaseNumberFollowedByBook(int Book, ref int Chapter, ref int Verse, StringBuilder Item, Database DefaultDatabase)
        { 
            int Number = ToNumber(Item);
            if (Chapter == -1)
            {
                if (DefaultDatabase.IsSingleChapterBook(Book))
                {
                    Chapter = 1;
                    Verse = Number;
                }
                else
                {
                    Chapter = Number; Verse = LastVerseInChapterValue;
                }
            }
            else Verse = Number;
        }
        
        /// <summary>
        /// A number followed by another number or the end. In a one-chapter book, any number but 1
        /// or the end-of-chapter value is a verse, so 'B 5' is 1:5, while 'B 1' falls through and
        /// takes the whole chapter. Otherwise an unset chapter takes the number as a whole chapter,
        /// and a set chapter takes it as the verse.
        /// </summary>
        private static void CaseNumberFollowedByNumber(int Book, ref int Chapter, ref int Verse, StringBuilder Item, Database DefaultDatabase)
        {
            int Number = ToNumber(Item);
            if (DefaultDatabase.IsSingleChapterBook(Book) && Number != 1 && Number != LastVerseInChapterValue)
            {
                if (Chapter == -1) Chapter = 1;
                Verse = Number;
            }
            else if (Chapter == -1)
            {
                Chapter = Number;
                Verse = LastVerseInChapterValue;
            }
            else Verse = Number;
        }

        /// <summary>
        /// The number before a colon always becomes the chapter; the verse stays unset until the
        /// number after the colon.
        /// </summary>
        private static void CaseNumberFollowedByColon(ref int Chapter, ref int Verse, StringBuilder Item)
        {
            Chapter = ToNumber(Item);
            Verse = -1;
        }

        /// <summary>
        /// The number before a dash starts a range; with no chapter yet it lies in chapter 1, so 'B
        /// 3-5' reads as 1:3 to 1:5.
        /// </summary>
        private static void CaseNumberFollowedByDash(ref int Chapter, ref int Verse, StringBuilder Item)
        {
            if (Chapter == -1) Chapter = 1;
            Verse = ToNumber(Item);
        }

        /// <summary>
        /// Book, chapter and verse come by value, so the changes below never reach VerseList.
        /// Returns false, failing the parse, when the database has no such verse.
        /// </summary>
        private static bool CaseProcessParsedItem(int Book, int Chapter, int Verse, ref int[] Verses, Database DefaultDatabase, ref bool VerseRangeFlg, 
                                                  bool NextTypeIsDash, ref int FromVerse, ref int ToVerse)
        {
            bool Result = false;
            bool LastVerseInChap = false;
            // The end-of-chapter value starts from verse 1 so that the whole chapter is stored.
            if (Verse == LastVerseInChapterValue) { LastVerseInChap = true; Verse = 1; }
            // A book with no chapter stands for its first verse.
            if (Chapter == -1) { Chapter = 1; Verse = 1; }

            int VerseNumber;

            if ((VerseNumber = DefaultDatabase.BookChapterVerseToVerseNumber(Book, Chapter, Verse, true)) != -1)
            {
                // Whole chapter, first to last verse. This also closes a range left open, as with
                // the ':1-@' that a '$' expands to.
                if (LastVerseInChap)
                {
                    FromVerse = VerseNumber;
                    Verse = DefaultDatabase.LastVerseInChapter(Book, Chapter);
                    ToVerse = DefaultDatabase.BookChapterVerseToVerseNumber(Book, Chapter, Verse, true);
                    VerseRangeFlg = false;
                }
                else if (NextTypeIsDash)
                {
                    // A dash follows, so only the start is stored and the range stays open until
                    // the next item.
                    FromVerse = VerseNumber;
                    ToVerse = RangeOfVerses;
                    VerseRangeFlg = true;
                }
                else if (VerseRangeFlg)
                {
                    // The item after a dash closes the range begun at FromVerse.
                    VerseRangeFlg = false;
                    ToVerse = VerseNumber;
                }
                else
                {
                    FromVerse = VerseNumber;
                    ToVerse = VerseNumber;
                }
                AddVersesToVerseList(ref Verses, FromVerse, ToVerse);
                Result = true;
            }
            return Result;
        }

        /// <summary>
        /// Switches to the module named after the '/' and appends the negated
        /// DBConfiguration.DatabaseHandle to Verses as one entry, unless it is already the last; an
        /// unknown module gives false.
        /// </summary>
        private static bool CaseChangeDatabases(StringBuilder Item, ref Database DefaultDatabase, ref int[] Verses)
        {
            Item.Remove(0, 1);
            if (DBConfiguration.FindModuleAbr(Item)) DefaultDatabase = DBConfiguration.GetDatabaseForModule(Item);
            else DefaultDatabase = null;
            if (DefaultDatabase == null) return false;
            AddVersesToVerseList(ref Verses, -DBConfiguration.DatabaseHandle, -DBConfiguration.DatabaseHandle);
            return true;
        }

        /// <summary>
        /// Token 1 is tried first as a modifier word, then as a module abbreviation; when it is
        /// neither, the current database's note type applies. A numeric last token goes to
        /// ProcessNumericCommand as a note number, and any other target goes to
        /// ProcessNonNumericCommand as text.
        /// </summary>
        static private bool CaseParseHyperLink(StringBuilder HyperLink, StringBuilder HyperLinkModifier, ref Database HyperLinkDatabase, ref int VerseNumber, ref TNoteType MediaType, ref int[] Verses)
        {
            MediaType = TNoteType.ntUndefined;
            Common.Token(HyperLink, 1, _Item);
            TNoteType NoteType = NoteVerbModifierType(_Item, HyperLinkDatabase);
            // A passage, such as "Gen 1:1", runs from the token after the verb, or after the
            // modifier or module that follows the verb, to the end.
            int PassageToken = 2;

            if (NoteType == TNoteType.ntUndefined)
            {
                Database VirtualDatabase = ModifierIsDatabase(_Item, ref HyperLinkDatabase);

                if (VirtualDatabase != null)
                {
                    HyperLinkDatabase = VirtualDatabase;
                    VirtualDatabase = null;
                    NoteType = HyperLinkDatabase.NoteType;
                }
                else
                {
                    NoteType = HyperLinkDatabase.NoteType;
                    PassageToken = 1;
                }
            }
            // The modifier is split off before the last token is looked up, so text after ' @@ '
            // never counts as the target.
            ExtractHyperLinkModifier(HyperLink, HyperLinkModifier);
            FindLastTokenInHyperLink(HyperLink, _Item);
            // ProcessNonNumericCommand accepts WE and Doc links with no further check, so their
            // target is carried only in the modifier.
            if (NoteType == TNoteType.WE || NoteType == TNoteType.Doc) Common.Assign(HyperLinkModifier, _Item);
            
            if (!Common.IsNumber(_Item))
            {
                if (Common.TokenSubstring(HyperLink, PassageToken, out int PassageStart) > 0) Common.Assign(_Item, HyperLink.ToString(PassageStart, HyperLink.Length - PassageStart));
                return ProcessNonNumericCommand(_Item, NoteType, HyperLinkModifier, ref MediaType, ref HyperLinkDatabase, ref VerseNumber, ref Verses);
            }

            MediaType = NoteType;
            return ProcessNumericCommand(_Item, HyperLinkModifier, ref HyperLinkDatabase, ref MediaType, ref VerseNumber, ref Verses);
        }

        /// <summary>
        /// Joins a numeral to the next word when only the joined form is a book, so '1 Sam' becomes
        /// '1Sam' if GetBookId finds '1Sam' but not 'Sam'. Space runs are first cut to one, so the
        /// character removed is the single space before the merged word.
        /// </summary>
        private static void CombineBookNumberWithBookName(StringBuilder SB, Database DefaultDatabase)
        {
            Common.Trim(SB);
            for (int i = SB.Length - 2; i >= 0; --i)
                if (SB[i] == SB[i+1] && SB[i] == ' ') SB.Remove(i, 1);
            
            Common.Token(SB, 0, _PreviousItem);
            int Counter = 1;
            while (true)
            {
                Common.Token(SB, Counter, _NextItem);
                if (_NextItem.Length == 0) break;
                if (Common.IsNumber(_PreviousItem) && DefaultDatabase.ClassDBFontsMap.IsAlpha(_NextItem) && DefaultDatabase.GetBookId(_NextItem) == -1)
                {
                    _PreviousItem.Append(_NextItem);
                    if (DefaultDatabase.GetBookId(_PreviousItem) != -1)
                    {
                        int End;
                        Common.TokenSubstring(SB, Counter, out End);
                        SB.Remove(End - 1, 1);
                        // The merged token now sits at Counter - 1; with the increment below, the
                        // next read is the token that followed it.
                        Counter--;
                    }
                }
                Common.Assign(_PreviousItem, _NextItem);
                Counter++;
            }
        }
        
        /// <summary>
        /// Returns Array itself when there is room, or else a larger copy of its count and entries;
        /// slot 0 must already hold the count.
        /// </summary>
        private static int[] ExpandVerseListArray(int[] Array, int SizeToBeAdded)
        {
            int[] NewArray = Array;
            if (SizeToBeAdded + Array[0] >= Array.Length) 
            {
                // The array is grown to the next power of two of at least 128 that is above the
                // count plus max(SizeToBeAdded, 32), as slot 0 holds the count; with 100 stored
                // and 50 to add that is 150, which gives 256.
                int NewArraySize = Array[0] + Math.Max(SizeToBeAdded, 32);
                int IncrementSizeBy = 128;
                for (; IncrementSizeBy <= NewArraySize; IncrementSizeBy *= 2) ;
                
                NewArray = new int[IncrementSizeBy];
                for (int i = 0; i <= Array[0]; ++i) NewArray[i] = Array[i];
            }
            return NewArray;
        }

        /// <summary>
        /// Appends everything after the first ' @@ ' to HyperLinkModifier and cuts HyperLink there;
        /// a delimiter at position 0 is left alone.
        /// </summary>
        private static void ExtractHyperLinkModifier(StringBuilder HyperLink, StringBuilder HyperLinkModifier)
        {
            int Pos = Common.Pos(LocateStringDelimiter, HyperLink);
            if (Pos > 0) 
            {
                for (int i = Pos + LocateStringDelimiter.Length; i < HyperLink.Length; ++i) HyperLinkModifier.Append(HyperLink[i]);
                HyperLink.Length = Pos;
                Common.Trim(HyperLink);
                Common.Trim(HyperLinkModifier);
            }
        }

        /// <summary>
        /// Reads tokens until one comes back empty, then rereads the one before it; with only token
        /// 0 present, Item gets token 0.
        /// </summary>
        private static void FindLastTokenInHyperLink(StringBuilder HyperLink, StringBuilder Item)
        {
            int i = 1;
            while (true)
            {
                Common.Token(HyperLink, i, Item);
                if (Item.Length == 0)
                {
                    Common.Token(HyperLink, --i, Item);
                    return;
                }
                i++;
            }
        }

        /// <summary>
        /// Keeps DB when it already has the wanted note type; otherwise it looks up the user's
        /// default Greek or Hebrew lexicon. Other types keep Module empty. Null comes back when the
        /// module is not found, and ProcessNumericCommand turns that into failure.
        /// </summary>
        private static Database GetDatabaseForNoteType(Database DB, TNoteType NoteType)
        {
            Database Result = null;
            if (DB.NoteType != NoteType) 
            {
                string Module = G.EmptyString;
                switch (NoteType)
                {
                    case TNoteType.Grk:
                        Module = User.DefaultGreekLexicon;
                        break;
                    case TNoteType.Heb:
                        Module = User.DefaultHebrewLexicon;
                        break;
                }
                if (DBConfiguration.FindModuleAbr(Module)) Result = DBConfiguration.GetDatabaseForModule(Module);
                Module = null;
            }
            else Result = DB;
            return Result;
        }

        /// <summary>
        /// Lowers Item in place, then maps it to a listed verb's command, to CrossReference for any
        /// other token starting with '#', to Number, or to Undefined.
        /// </summary>
        private static TCommand NoteCommand(StringBuilder Item, Database DefaultDatabase)
        {
            DefaultDatabase.ClassDBFontsMap.ToLower(Item);
            for (int i = HyperTextVerbs.GetLowerBound(0); i <= HyperTextVerbs.GetUpperBound(0); ++i)
                if (Common.Compare(Item, HyperTextVerbs[i]) == 0) return HyperTextVerbTypes[i];
            
            if (Item.Length > 0 && Item[0] == '#') return TCommand.CrossReference;
            if (Common.IsNumber(Item)) return TCommand.Number;
            return TCommand.Undefined;
        }

        /// <summary>
        /// Lowers the token in place and returns the note type of a listed modifier, or
        /// ntUndefined.
        /// </summary>
        private static TNoteType NoteVerbModifierType(StringBuilder VerbModifier, Database DefaultDatabase)
        {
            DefaultDatabase.ClassDBFontsMap.ToLower(VerbModifier);
            for (int i = HyperTextVerbModifiers.GetLowerBound(0); i <= HyperTextVerbModifiers.GetUpperBound(0); ++i)
                if (Common.Compare(VerbModifier, HyperTextVerbModifiers[i]) == 0) return HyperTextVerbModifierTypes[i];
            
            return TNoteType.ntUndefined;
        }

        /// <summary>
        /// HyperLinkDatabase is taken by ref but never changed here; the caller assigns the result.
        /// </summary>
        private static Database ModifierIsDatabase(StringBuilder Module, ref Database HyperLinkDatabase)
        {
            Database Result = null;
            if (DBConfiguration.FindModuleAbrExt(Module)) { Result = DBConfiguration.GetDatabaseForModule(Module); }
            return Result;
        }

        /// <summary>
        /// A sound modifier ending in .wav gives MMP instead of SMP.
        /// </summary>
        private static TNoteType MultiMediaNoteType(StringBuilder MediaType)
        {
            TNoteType Result = MultiMediaTypes[(int)MultiMediaType(MediaType)];
            if (Result == TNoteType.SMP &&
                Common.Compare(MediaType, (MediaType.Length - WaveFile.Length), WaveFile) == 0) Result = TNoteType.MMP;
            return Result;
        }

        /// <summary>
        /// Lowers MediaType in place, so the caller's modifier stays lowercased. The name must be
        /// longer than the extension, so '.jpg' alone gives mtUndefined and 'map.jpg' gives
        /// mtImage.
        /// </summary>
        private static TMedia MultiMediaType(StringBuilder MediaType)
        {
            DBFontsMap.ToLocalLower(MediaType);
            for (int i = MediaFileTypes.GetLowerBound(0); i <= MediaFileTypes.GetUpperBound(0); ++i)
                if (MediaType.Length > MediaFileTypes[i].Length && 
                    Common.Compare(MediaType, (MediaType.Length - MediaFileTypes[i].Length), MediaFileTypes[i]) == 0) return MediaTypes[i];
            return TMedia.mtUndefined;
        }

        /// <summary>
        /// Steps run in order, each relying on the previous ones, and SB is changed in place.
        /// </summary>
        private static void PrepareHypertextString(StringBuilder SB)
        {
            // En dashes count as dashes. Text from the first '*' on is cut and text before the
            // first '#' is dropped, but only when that character is not at position 0.
            SB.Replace('–', '-');
            int Pos = Common.Pos('*', SB);
            if (Pos > 0) SB.Length = Pos;
            Pos = Common.Pos('#', SB);
            if (Pos > 0) SB.Remove(0, Pos);
            while ((Pos = Common.Pos(VersionMarkers, SB)) >= 0) SB.Remove(Pos + 1, 1);
            
            // remove trailing 'f'
            while (SB.Length > 0)
            {
                if (SB[SB.Length - 1] != 'f') break;
                SB.Length = SB.Length - 1;
            }

            // Reference words go before punctuation is translated, while their dots and commas are
            // still in place to match.
            foreach (string Item in Comments) Common.ReplaceString(SB, Item, String.Empty);
            Common.Translate(SB, ":|         ", ".\",'#\\(){};");
            // A '$' written in the passage becomes ':1-@', verse 1 through the chapter's end, so
            // 'B 3$' covers chapter 3. This runs before EndOfText is appended, so that marker's
            // '$' survives.
            Common.ReplaceString(SB, "$", ":1-@");
            // Spacing colons and dashes makes each of them its own token.
            Common.ReplaceString(SB, ":", " : ");
            Common.ReplaceString(SB, "-", " - ");
            
            Pos = Common.Pos('*', SB);
            if (Pos > 0) SB.Length = Pos - 1;
            if (SB.Length > 0) SB.Append(EndOfText);
        }

        /// <summary>
        /// Braces count as spaces, and the default database, an empty Verses and an empty modifier
        /// are set before the first token picks the handling. Cross references parse the whole link
        /// as a passage in the user's default version, while comments and unknown verbs give false.
        /// </summary>
        public static bool ProcessHyperLink(StringBuilder HyperLink, StringBuilder HyperLinkModifier, Database DefaultDatabase, out Database HyperLinkDatabase, ref int VerseNumber, out TNoteType MediaType, ref int[] Verses)
        {
            bool Result = false;
            Common.Translate(HyperLink, "  ", "{}");
            Common.Trim(HyperLink);
            HyperLinkDatabase = DefaultDatabase;
            Verses[0] = RangeOfVerses;
            HyperLinkModifier.Length = 0;
            Common.Token(HyperLink, 0, _Command);
            MediaType = TNoteType.ntUndefined;
            switch (NoteCommand(_Command, DefaultDatabase))
            {
                case TCommand.CrossReference:
                    HyperLinkDatabase = DBConfiguration.GetDatabaseForModule(User.DefaultVersion);
                    Result = VerseList(HyperLink, ref VerseNumber, ref HyperLinkDatabase, ref Verses);
                    break;
                case TCommand.See:
                    Result = CaseParseHyperLink(HyperLink, HyperLinkModifier, ref HyperLinkDatabase, ref VerseNumber, ref MediaType, ref Verses);
                    break;
                case TCommand.Number:
                    Result = CaseParseHyperLink(HyperLink, HyperLinkModifier, ref HyperLinkDatabase, ref VerseNumber, ref MediaType, ref Verses);
                    break;
                case TCommand.Undefined:
                    break;
                case TCommand.Comment:
                    break;
            }
            return Result;
            
        }

        /// <summary>
        /// A Strong's number that fails for its own language but fits the other one switches
        /// NoteType. Hebrew numbers are offset by Paint.OTStrongsBase, and a number above
        /// G.ImageModulus is reduced modulo it and treated as an image.
        /// </summary>
        private static bool ProcessNumericCommand(StringBuilder HyperLink, StringBuilder HyperLinkModifier, ref Database HyperLinkDatabase, ref TNoteType NoteType, ref int VerseNumber, ref int[] Verses)
        {
            bool Result = false;
            switch (NoteType)
            {
                case TNoteType.Grk: 
                    if (!Database.IsValidStrongsGreekNumber(HyperLink)) 
                    { 
                        if (Database.IsValidStrongsHebrewNumber(HyperLink)) { NoteType = TNoteType.Heb; Result = true; } 
                    }
                    else Result = true;
                    break;
                case TNoteType.Heb: 
                    if (!Database.IsValidStrongsHebrewNumber(HyperLink))
                    {
                        if (Database.IsValidStrongsGreekNumber(HyperLink)) { NoteType = TNoteType.Grk; Result = true; }  
                    }
                    else Result = true;
                    break;

                case TNoteType.Img:
                    Result = true;
                    break;

                case TNoteType.Tpc:
                    Result = true; 
                    break;
                
                case TNoteType.Nts:
                    // Without a media file in the modifier, the note counts as a topic and
                    // succeeds only when the link's database holds that note type.
                    if (MultiMediaType(HyperLinkModifier) == TMedia.mtUndefined) NoteType = TNoteType.Tpc;
                    Result = NoteType == HyperLinkDatabase.NoteType;
                    break;
            }
            if (Result)
            {
                VerseNumber = Common.ToInt(HyperLink);
                switch (NoteType)
                {
                    case TNoteType.Grk:
                        HyperLinkDatabase = GetDatabaseForNoteType(HyperLinkDatabase, NoteType);
                        Result = HyperLinkDatabase != null;
                        break;
                    case TNoteType.Heb:
                        HyperLinkDatabase = GetDatabaseForNoteType(HyperLinkDatabase, NoteType);
                        Result = HyperLinkDatabase != null;
                        VerseNumber = VerseNumber + Paint.OTStrongsBase;
                        break;
                }
                if (VerseNumber > G.ImageModulus)
                {
                    VerseNumber = VerseNumber % G.ImageModulus;
                    NoteType = TNoteType.Img;
                }
                // A numeric link returns its target in VerseNumber, so Verses is left empty.
                Verses[0] = RangeOfVerses;
                if (MultiMediaType(HyperLinkModifier) != TMedia.mtUndefined)
                {
                    NoteType = MultiMediaNoteType(HyperLinkModifier);
                    HyperLinkModifier.Length = 0;
                }
            }
            return Result;
        }

        /// <summary>
        /// Greek notes need a number, so they fail here. Version and note links parse their text in
        /// the user's default version and return the first verse in VerseNumber with Verses
        /// emptied; the database VerseList ends on is not passed back.
        /// </summary>
        static private bool ProcessNonNumericCommand(StringBuilder Command, TNoteType NoteType, StringBuilder HyperLinkModifier, ref TNoteType MediaType, ref Database HyperLinkDatabase, ref int VerseNumber, ref int[] Verses)
        {
            Database NewHyperLinkDatabase;
            switch (NoteType)
            {
                case TNoteType.Grk:
                    return false;
                
                case TNoteType.WE:
                case TNoteType.Doc:
                    return true;

                case TNoteType.Vsn:
                case TNoteType.Nts:
                    NewHyperLinkDatabase = DBConfiguration.GetDatabaseForModule(User.DefaultVersion);
                    if (VerseList(Command, ref VerseNumber, ref NewHyperLinkDatabase, ref Verses))
                    {
                        VerseNumber = Verses[1];
                        Verses[0] = RangeOfVerses;
                        if (MultiMediaType(HyperLinkModifier) != TMedia.mtUndefined)
                        {
                            MediaType = MultiMediaNoteType(HyperLinkModifier);
                            HyperLinkModifier.Length = 0;
                        }
                        return true;
                    }
                    else return false;               
            }
            return false;
        }

        /// <summary>
        /// Returns true once the end is reached with at least one entry, setting DefaultVerseNumber
        /// to the last one. A bad token pair, an unknown book, verse or module, or an empty passage
        /// gives false. DefaultVerseNumber also seeds book and chapter, so '3:16' resolves in its
        /// book and '5' alone is verse 5 of its chapter.
        /// </summary>
        public static bool VerseList(StringBuilder SB, ref int DefaultVerseNumber, ref Database DefaultDatabase, ref int[] Verses)
        {
            int Book, Chapter, Verse, ActionTableIndex;
            bool VerseFoundFlg, ErrorFlg;
            bool VerseRangeFlg;
            int FromVerse, ToVerse;

            Verses[0] = RangeOfVerses;
            PrepareHypertextString(SB);
            CombineBookNumberWithBookName(SB, DefaultDatabase);
            if (SB.Length != 0) 
            { 
                DefaultDatabase.VerseNumberToBookChapterVerse(DefaultVerseNumber, out Book, out Chapter, out Verse);
                Common.Token(SB, 0, _NextItem);
                ActionTableIndex = VerseListTokenType(_NextItem);
                VerseFoundFlg = false;
                ErrorFlg = false;
                VerseRangeFlg = false;
                FromVerse = 0;
                ToVerse = 0;
                int TokenCounter = 1;
                while (true)
                {
                    Common.Assign(_PreviousItem, _NextItem);
                    Common.Token(SB, TokenCounter, _NextItem);
                    // Only tokens from index 1 on pass through RomanNumeralsToArabic; the first
                    // token is typed as read.
                    DBVersion.RomanNumeralsToArabic(_NextItem);
                    // Tmp keeps the previous token's type for the row, and the new type is the
                    // column and carries over to the next round.
                    int Tmp = ActionTableIndex;
                    ActionTableIndex = VerseListTokenType(_NextItem);
                    switch (ActionTable[Tmp, ActionTableIndex])
                    {
                        case atError: ErrorFlg = true; break;
                        case atBkNum: if (!CaseBookFollowedByNumberOrDash(ref Book, ref Chapter, ref Verse, _PreviousItem, DefaultDatabase)) { ErrorFlg = true; } break;
                        case atBkDsh: if (!CaseBookFollowedByNumberOrDash(ref Book, ref Chapter, ref Verse, _PreviousItem, DefaultDatabase)) { ErrorFlg = true; } else VerseFoundFlg = true; break;
                        case atNumBk: CaseNumberFollowedByBook(Book, ref Chapter, ref Verse, _PreviousItem, DefaultDatabase); VerseFoundFlg = true; break;
                        case atNumNum: CaseNumberFollowedByNumber(Book, ref Chapter, ref Verse, _PreviousItem, DefaultDatabase); VerseFoundFlg = true; break;
                        case atNumCol: CaseNumberFollowedByColon(ref Chapter, ref Verse, _PreviousItem); break;
                        case atNumDsh: CaseNumberFollowedByDash(ref Chapter, ref Verse, _PreviousItem); VerseFoundFlg = true; break;
                        // Reached on the pair after '$'; a colon or dash right before '$' is an
                        // error, so a passage cannot end with a range still open.
                        case atEnd: if (Verses[0] > 0) { DefaultVerseNumber = Verses[Verses[0]]; return true; } return false;
                        case atVrsn: if (!CaseChangeDatabases(_PreviousItem, ref DefaultDatabase, ref Verses)) { ErrorFlg = true; } break;
                    }
                    if (VerseFoundFlg)
                    {
                        VerseFoundFlg = false;
                        // ActionTableIndex now holds the next token's type, so a dash right after
                        // the item opens a range.
                        if (!CaseProcessParsedItem(Book, Chapter, Verse, ref Verses, DefaultDatabase, ref VerseRangeFlg, ActionTableIndex == ttDash, ref FromVerse, ref ToVerse)) { ErrorFlg = true; }
                    }
                    if (ErrorFlg) return false;
                    TokenCounter++;
                }
            }
            return false;
        }

        /// <summary>
        /// Digits give their value, the '@' end-of-chapter mark gives LastVerseInChapterValue, and
        /// anything else gives -1.
        /// </summary>
        static private int ToNumber(StringBuilder Number)
        {
            if (Common.IsNumber(Number)) return Common.ToInt(Number);
            if (Common.CompareEquals(Number, EndOfChapter)) return LastVerseInChapterValue;
            return -1;
        }
        
        /// <summary>
        /// Single characters are typed by value, with '@' counting as a number; longer tokens are
        /// numbers, versions when they start with '/', or else book names.
        /// </summary>
        static private int VerseListTokenType(StringBuilder Item)
        {
            if (Item.Length <= 1)
                if (Item.Length == 0) return ttEnd;
                else switch (Item[0]) { case '$': return ttEnd; case '-': return ttDash; case ':': return ttColon; case EndOfChapter: return ttNumber; }
            if (Common.IsNumber(Item)) return ttNumber; 
            if (Item[0] == '/') return ttVersion;
            return ttBook;
        }
    }
}
