using System;
using System.Collections.Generic;
using System.Text;

namespace ValteTia
{
    /// <summary>
    /// Search of a Bible's verse vectors. The search text is made into a list of search control
    /// entries: each search word is an operand, numbered from 1, with one entry for each range of
    /// tokens it stands for (a word is its two tokens, plain and capitalised; a wildcard word one
    /// entry for each run of words of the word list that it matches; a Strong's number its one
    /// token; a word not in the word list an entry whose LowWordId is above its HighWordId; the
    /// AnyWords token an entry of 0 to 0). An entry with operand number 0 is an operator (& and, |
    /// or, ~ not, @ near: within five words), its character in LowWordId and HighWordId. The
    /// operators work from left to right. Between two operators, the operands of a word search must
    /// each be in the verse; those of a phrase search must follow each other, where * is any one
    /// word and AnyWords any run of words. A Strong's number is found in the Strong's numbers that
    /// follow a word.
    /// </summary>
    public partial class Database
    {
        public struct TSearchCtl
        {
            public int OperandNumber;
            public int LowWordId;
            public int HighWordId;
        }

        public static readonly string AnyWords = "...";

        private const string SearchOperators = "&|~@";
        private const char AndOperator = '&';
        private const char OrOperator = '|';
        private const char NotOperator = '~';
        private const char WildWord = '*';
        private const char WildCharacter = '?';
        private const int AnyWordsId = 0;
        private const int OperatorNumber = 0;
        // Two words are near when at most this many word places apart.
        private const int NearWords = 5;

        // The last search, which CheckVerseTextForWordOrPhrase reads.
        private TSearchCtl[] SearchCtlList = new TSearchCtl[0];
        // The words of the verse being checked: the vector index of each word, and the word place
        // of each vector index (a Strong's number belongs to the word before it).
        private int[] WordIndex;
        private int[] WordPlace;
        private int WordCount;

        /// <summary>
        /// Lists, count first, each verse from LowerVerseRange to UpperVerseRange that the search
        /// text finds; false when there is none. A search text with AnyWords is a phrase search.
        /// </summary>
        public bool ExecuteSearch(StringBuilder SearchString, int LowerVerseRange, int UpperVerseRange, ref bool PhraseSearch,
            out int[] SearchVerses, out TSearchCtl[] SearchCtl, object Reserved, out bool SearchIsAllStrongs,
            out int SearchCtlHead, out int SearchCtlEnd)
        {
            SearchCtl = MakeSearchCtl(SearchString, ref PhraseSearch, out SearchIsAllStrongs);
            SearchCtlList = SearchCtl;
            SearchCtlHead = 0;
            SearchCtlEnd = SearchCtl.Length - 1;
            List<int> Verses = new List<int>();
            Verses.Add(0);
            if (SearchCtl.Length > 0 && NoteType == TNoteType.Vsn)
            {
                ActivateText();
                int Upper = Math.Min(UpperVerseRange, FDBVersion.TotalVerses);
                for (int Verse = Math.Max(LowerVerseRange, 1); Verse <= Upper; Verse++)
                {
                    if (CheckVerseTextForWordOrPhrase(GetBinaryTextVectorForVerse(Verse), SearchCtlHead, SearchCtlEnd, PhraseSearch) > 0)
                        Verses.Add(Verse);
                }
                Suspend();
            }
            Verses[0] = Verses.Count - 1;
            SearchVerses = Verses.ToArray();
            return SearchVerses[0] > 0;
        }

        /// <summary>
        /// Checks the verse against the last search, marks each token found by negating it, and
        /// gives the number of tokens marked: 0 when the verse is not found.
        /// </summary>
        public int CheckVerseTextForWordOrPhrase(int[] TextVector, int SearchCtlHead, int SearchCtlEnd, bool PhraseSearch)
        {
            FindWordPlaces(TextVector);
            List<int> Found = null;
            char Operator = AndOperator;
            for (int Head = SearchCtlHead; Head <= SearchCtlEnd; Head++)
            {
                if (SearchCtlList[Head].OperandNumber == OperatorNumber)
                {
                    Operator = (char)SearchCtlList[Head].LowWordId;
                    continue;
                }
                int End = Head;
                while (End < SearchCtlEnd && SearchCtlList[End + 1].OperandNumber != OperatorNumber) End++;
                List<int> Hits = new List<int>();
                if (PhraseSearch)
                {
                    for (int Place = 0; Place < WordCount; Place++)
                        FindPhrase(TextVector, Head, End, Place, Hits);
                }
                else
                {
                    FindWords(TextVector, Head, End, Hits);
                }
                Found = Found == null ? Hits : Combine(Found, Operator, Hits);
                Head = End;
            }
            if (Found == null) return 0;
            foreach (int Index in Found)
                TextVector[Index] = -Math.Abs(TextVector[Index]);
            return Found.Count;
        }

        #region Search text
        private TSearchCtl[] MakeSearchCtl(StringBuilder SearchString, ref bool PhraseSearch, out bool SearchIsAllStrongs)
        {
            List<TSearchCtl> Ctl = new List<TSearchCtl>();
            StringBuilder Word = new StringBuilder(32);
            string S = SearchString.ToString();
            int Operand = 0;
            SearchIsAllStrongs = true;
            for (int I = 0; I < S.Length; )
            {
                if (string.CompareOrdinal(S, I, AnyWords, 0, AnyWords.Length) == 0)
                {
                    PhraseSearch = true;
                    AddSearchCtl(Ctl, ++Operand, AnyWordsId, AnyWordsId);
                    I += AnyWords.Length;
                }
                else if (SearchOperators.IndexOf(S[I]) >= 0)
                {
                    // An operator stands only after an operand; one in any other place is dropped.
                    if (Ctl.Count > 0 && Ctl[Ctl.Count - 1].OperandNumber != OperatorNumber)
                        AddSearchCtl(Ctl, OperatorNumber, S[I], S[I]);
                    I++;
                }
                else if (IsSearchWordCharacter(S[I]))
                {
                    Word.Length = 0;
                    while (I < S.Length && IsSearchWordCharacter(S[I]))
                        Word.Append(DBFontsMap.ToLocalLower(S[I++]));
                    SearchIsAllStrongs &= AddWordSearchCtl(Ctl, ++Operand, Word);
                }
                else
                {
                    I++;
                }
            }
            if (Ctl.Count > 0 && Ctl[Ctl.Count - 1].OperandNumber == OperatorNumber)
                Ctl.RemoveAt(Ctl.Count - 1);
            SearchIsAllStrongs &= Operand > 0;
            return Ctl.ToArray();
        }

        private static bool IsSearchWordCharacter(char C)
        {
            return DBFontsMap.IsLocalTokenCharacter(C) || C == WildWord || C == WildCharacter;
        }

        private static void AddSearchCtl(List<TSearchCtl> Ctl, int OperandNumber, int LowWordId, int HighWordId)
        {
            TSearchCtl Entry;
            Entry.OperandNumber = OperandNumber;
            Entry.LowWordId = LowWordId;
            Entry.HighWordId = HighWordId;
            Ctl.Add(Entry);
        }

        /// <summary>
        /// Adds the entries of one search word; true when it is a Strong's number. A word that is
        /// not in the word list gets an entry that finds nothing.
        /// </summary>
        private bool AddWordSearchCtl(List<TSearchCtl> Ctl, int Operand, StringBuilder Word)
        {
            int Count = Ctl.Count;
            int Strongs = FDBVersion.StrongsNumbersFlg ? Paint.ProcessStrongNumber(Word) : -1;
            if (Strongs >= 0)
            {
                AddSearchCtl(Ctl, Operand, FDBVersion.StrongsBase + Strongs, FDBVersion.StrongsBase + Strongs);
                return true;
            }
            string Pattern = Word.ToString();
            int Prefix = Pattern.IndexOfAny(new char[] { WildWord, WildCharacter });
            if (Prefix < 0)
            {
                int Rank = Common.LookupWord(Word, WordLookup);
                if (Rank >= 0)
                    AddSearchCtl(Ctl, Operand, WordBase + 2 * Rank, WordBase + 2 * Rank + 1);
            }
            else
            {
                int Rank = Prefix == 0 ? 0 : Common.LookupWordPrefix(Word, Prefix, WordLookup);
                for (; Rank >= 0 && Rank < Words.Length && Common.Compare(Word, 0, Prefix, Words[Rank]) == 0; Rank++)
                {
                    if (!IsWildMatch(Pattern, 0, Words[Rank], 0))
                        continue;
                    // A word next to the last one found widens its entry.
                    if (Ctl.Count > Count && Ctl[Ctl.Count - 1].HighWordId == WordBase + 2 * Rank - 1)
                    {
                        TSearchCtl Last = Ctl[Ctl.Count - 1];
                        Last.HighWordId = WordBase + 2 * Rank + 1;
                        Ctl[Ctl.Count - 1] = Last;
                    }
                    else
                    {
                        AddSearchCtl(Ctl, Operand, WordBase + 2 * Rank, WordBase + 2 * Rank + 1);
                    }
                }
            }
            if (Ctl.Count == Count)
                AddSearchCtl(Ctl, Operand, 1, 0);
            return false;
        }

        private string WordLookup(int Rank)
        {
            return Words != null && Rank < Words.Length ? Words[Rank] : null;
        }

        /// <summary>* matches any run of characters, ? any one character.</summary>
        private static bool IsWildMatch(string Pattern, int P, string Word, int W)
        {
            for (; P < Pattern.Length; P++, W++)
            {
                if (Pattern[P] == WildWord)
                {
                    for (int Rest = W; Rest <= Word.Length; Rest++)
                        if (IsWildMatch(Pattern, P + 1, Word, Rest)) return true;
                    return false;
                }
                if (W >= Word.Length || (Pattern[P] != WildCharacter && Pattern[P] != Word[W]))
                    return false;
            }
            return W == Word.Length;
        }
        #endregion Search text

        #region Verse check
        private void FindWordPlaces(int[] TextVector)
        {
            if (WordIndex == null || WordIndex.Length < TextVector[0] + 1)
            {
                WordIndex = new int[TextVector[0] + 1];
                WordPlace = new int[TextVector[0] + 1];
            }
            WordCount = 0;
            for (int c = 1; c <= TextVector[0]; c++)
            {
                int Token = Math.Abs(TextVector[c]);
                WordPlace[c] = -1;
                if (Token >= WordBase && Token < FDBVersion.StrongsBase)
                {
                    WordIndex[WordCount] = c;
                    WordPlace[c] = WordCount++;
                }
                else if (Token >= FDBVersion.StrongsBase && WordCount > 0)
                {
                    WordPlace[c] = WordCount - 1;
                }
            }
            WordIndex[WordCount] = TextVector[0] + 1;
        }

        /// <summary>
        /// The vector index of the word at the place, or of a Strong's number after it, that the
        /// operand's entries from First on hold; 0 when there is none.
        /// </summary>
        private int FindOperandAtPlace(int[] TextVector, int First, int Place)
        {
            for (int c = WordIndex[Place]; c < WordIndex[Place + 1]; c++)
            {
                int Token = Math.Abs(TextVector[c]);
                if (c > WordIndex[Place] && Token < FDBVersion.StrongsBase) continue;
                for (int I = First; I < SearchCtlList.Length && SearchCtlList[I].OperandNumber == SearchCtlList[First].OperandNumber; I++)
                {
                    if (SearchCtlList[I].LowWordId <= Token && Token <= SearchCtlList[I].HighWordId)
                        return c;
                }
            }
            return 0;
        }

        private int NextOperand(int Head)
        {
            int Operand = SearchCtlList[Head].OperandNumber;
            while (Head < SearchCtlList.Length && SearchCtlList[Head].OperandNumber == Operand) Head++;
            return Head;
        }

        private static bool IsAnyWords(TSearchCtl Entry)
        {
            return Entry.LowWordId == AnyWordsId && Entry.HighWordId == AnyWordsId;
        }

        /// <summary>Each operand from Head to End, wherever it is in the verse; all or nothing.</summary>
        private void FindWords(int[] TextVector, int Head, int End, List<int> Hits)
        {
            for (; Head <= End; Head = NextOperand(Head))
            {
                if (IsAnyWords(SearchCtlList[Head])) continue;
                int Count = Hits.Count;
                for (int Place = 0; Place < WordCount; Place++)
                {
                    int c = FindOperandAtPlace(TextVector, Head, Place);
                    if (c > 0) Hits.Add(c);
                }
                if (Hits.Count == Count)
                {
                    Hits.Clear();
                    return;
                }
            }
        }

        /// <summary>The operands from Head to End one after another from the place.</summary>
        private bool FindPhrase(int[] TextVector, int Head, int End, int Place, List<int> Hits)
        {
            if (Head > End) return true;
            if (IsAnyWords(SearchCtlList[Head]))
            {
                for (int Next = Place; Next <= WordCount; Next++)
                    if (FindPhrase(TextVector, NextOperand(Head), End, Next, Hits)) return true;
                return false;
            }
            if (Place >= WordCount) return false;
            int c = FindOperandAtPlace(TextVector, Head, Place);
            if (c == 0) return false;
            int Count = Hits.Count;
            if (!Hits.Contains(c)) Hits.Add(c);
            if (FindPhrase(TextVector, NextOperand(Head), End, Place + 1, Hits)) return true;
            Hits.RemoveRange(Count, Hits.Count - Count);
            return false;
        }

        private List<int> Combine(List<int> Left, char Operator, List<int> Right)
        {
            List<int> Result = new List<int>();
            switch (Operator)
            {
                case AndOperator:
                    if (Left.Count > 0 && Right.Count > 0) { Result.AddRange(Left); Result.AddRange(Right); }
                    break;
                case OrOperator:
                    Result.AddRange(Left); Result.AddRange(Right);
                    break;
                case NotOperator:
                    if (Right.Count == 0) Result.AddRange(Left);
                    break;
                default:
                    AddNear(Result, Left, Right);
                    AddNear(Result, Right, Left);
                    break;
            }
            for (int I = Result.Count - 1; I >= 0; I--)
                if (Result.IndexOf(Result[I]) < I) Result.RemoveAt(I);
            return Result;
        }

        private void AddNear(List<int> Result, List<int> From, List<int> To)
        {
            foreach (int c in From)
                foreach (int d in To)
                    if (Math.Abs(WordPlace[c] - WordPlace[d]) <= NearWords)
                    {
                        Result.Add(c);
                        break;
                    }
        }
        #endregion Verse check
    }
}
