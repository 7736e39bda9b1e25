namespace ValteTia
{
    using System;
    using System.Windows.Forms;
    using System.Drawing;
    using System.Text;
    using System.IO;
    using System.Diagnostics;
    using Microsoft.WindowsCE.Forms;

    public static class Common
    {
        private const char EqualSign = '=';
        private const char CR = '\r';			// Carriage Return
        private const char FF = '\f';			// Form feed
        private const char DoubleQuote = '"';
        private const char Blank = ' ';
        private const char Comma = ',';
        private const char EndLine = '\uFF47';		// End of line markup character
        private const char BeginText = '\uFF4E';	// Begin text markup character
        private static StringBuilder _Number = new StringBuilder();
        /// <summary>
        /// Locked data subfolder of database folder
        /// </summary>
        public static readonly string LockedDataPath = "Unlock";
        private static StringBuilder _NoteFileName = new StringBuilder(6);
        private static StringBuilder _NotePathName = new StringBuilder(64);
        public static int ModalFormCount = 0;

        /// <summary>
        /// User message ids handled by MsgWindow; the values are the G.WM_* ids that the forms post.
        /// </summary>
        public enum UserMessage
        {
            FormSearchPerform = G.WM_FormSearch,
            FormPassageSelectLower = G.WM_FormSearchSetLowerRange,
            FormPassageSelectUpper = G.WM_FormSearchSetUpperRange,
            FormSearchSetFocus = G.WM_FormSearchSetInputFocus,
            FormPassageSelect = G.WM_FormPassageShowPassage,
            FormCommentarySelect = G.WM_FormPassageShowCommentary,
            FormBookmarks = G.WM_FormBookmark,
            FormLibraryExit = G.WM_FormLibrary,
            FormPaintInvalidate = G.WM_PaintTextBox,
            FormBookSelect = G.WM_FormBook,
            FormMainOpenHyperlink = G.WM_Hypertext,
            FormPaintShowEntry = G.WM_FormSelectItem,
            FormMainLibrary = G.WM_FormLibraryOpen,
            FormMainOpenLibrary = G.WM_FormLibraryView,
            FormMainSearch = G.WM_FormSearchShow
        }

        /// <summary>
        /// Allocate a string builder.
        /// </summary>
        /// <param name="Size">Size allocation.</param>
        /// <param name="Tag">Tag for debug reporting.</param>
        /// <returns>Returns an instance of a string builder.</returns>
        public static StringBuilder AllocateSB(int Size, string Tag)
        {
            StringBuilder SB = null;

            // If allocation throws, a collection is forced and the allocation retried once. The
            // retry is made only if GarbageCollect's reported figure exceeds Size. The result is
            // null if the retry is not attempted. The Tag is not used.
            try
            {
                SB = new StringBuilder(Size);
            }
            catch
            {
                if (GarbageCollect() > Size)
                {
                    SB = new StringBuilder(Size);
                }
                else
                {
                    SB = null;
                }
            }
            return SB;
        }

        /// <summary>
        /// Compare this string with Any Character Wildcard
        /// </summary>
        /// <param name="SB1">String compared can contain Question Marks which are matched ANY case-sensitive character.</param>
        /// <param name="SB2">String to be compared</param>
        /// <returns>Returns a 32-bit signed integer indicating the lexical relationship between the two comparands.
        /// Value Condition Less than zero - This instance is less than strB. "A" [compareTo] "B".  The Question Mark matches any character.
        /// Zero - This instance is equal to strB. Greater than zero - This instance is greater than strB.</returns>
        public static int AnyCharacterCompare(StringBuilder SB1, StringBuilder SB2)
        {
            // The shorter side is padded with blanks, so "ab" and "ab " compare equal. A '?' in
            // SB1 matches any character in SB2, including the blank padding. A '?' in SB2 is
            // compared literally.
            int MaxIndex = Math.Max(SB1.Length, SB2.Length);
            int result = 0;

            for (int I = 0; result == 0 && I < MaxIndex; I++)
            {
                char C1 = I >= SB1.Length ? Blank : SB1[I];
                char C2 = I >= SB2.Length ? Blank : SB2[I];
                if (C1 != '?')
                    result = C1.CompareTo(C2);
            }
            return result;
        }

        /// <summary>
        /// Append subset of characters from SB2 to the end of SB1
        /// </summary>
        /// <param name="SB1">StringBuilder to which the characters are appended.</param>
        /// <param name="SB2">StringBuilder from which the characters are copied.</param>
        /// <param name="Start">Start position in SB2 from which to copy characters.</param>
        /// <param name="Length">Length of the subset of SB2 to copy to the end of SB1.</param>
        /// <returns>Returns the appended StringBuilder SB1.</returns>
        public static StringBuilder Append(StringBuilder SB1, StringBuilder SB2, int Start, int Length)
        {
            int End = Start + Length;

            for (int I = Start; I < End; I++)
            {
                char C = SB2[I];
                SB1.Append(C);
            }
            return SB1;
        }

        /// <summary>
        /// Assign a string to a StringBuilder.
        /// </summary>
        /// <param name="SB">String builder to be receive the string.</param>
        /// <param name="S">String to assign to the string builder.</param>
        /// <returns>Returns the assigned string builder.</returns>
        public static StringBuilder Assign(StringBuilder SB, string S)
        {
            SB.Length = 0;
            SB.Append(S);
            return SB;
        }

        /// <summary>
        /// Assign and substitute the contents of the StringBuilders from SB2 to SB1.
        /// </summary>
        /// <param name="SB1">String builder to be receive the other string builder.</param>
        /// <param name="SB2">String builder which will be substituted for SB1.</param>
        /// <returns>Returns the assigned string builder.</returns>
        public static StringBuilder Assign(StringBuilder SB1, StringBuilder SB2)
        {
            SB1.Length = 0;
            SB1.Append(SB2);
            return SB1;
        }

        /// <summary>
        /// Assign StringBuilder substring as assignment to another StringBuilder
        /// </summary>
        /// <param name="SB1">String builder to which the characters are assigned.</param>
        /// <param name="SB2">String builder from which the characters are copied.</param>
        /// <param name="Start">Start position in SB2 from which to copy characters.</param>
        /// <param name="Length">Length of the subset of characters from SB2 to be copied to SB1.</param>
        /// <returns>Returns the StringBuilder SB1.</returns>
        public static StringBuilder Assign(StringBuilder SB1, StringBuilder SB2, int Start, int Length)
        {
            SB1.Length = 0;
            Common.Append(SB1, SB2, Start, Length);
            return SB1;
        }

        /// <summary>
        /// Return character designated by Offset.  No exception thrown if offset beyond end of string.
        /// </summary>
        /// <param name="S">String</param>
        /// <param name="Offset">Character position where 0 is the start of the string</param>
        /// <returns>Character at Offset position or Space if Offset is beyond end of string.</returns>
        public static char Character(string S, int Offset)
        {
            // A negative Offset is not caught here and throws.
            if (Offset < S.Length)
                return S[Offset];
            return Blank;
        }

        /// <summary>
        /// Return character designated by Offset.  No exception thrown if offset beyond end of string.
        /// </summary>
        /// <param name="SB">String</param>
        /// <param name="Offset">Character position where 0 is the start of the string</param>
        /// <returns>Character at Offset position or Space if Offset is beyond end of string.</returns>
        public static char Character(StringBuilder SB, int Offset)
        {
            if (Offset < SB.Length)
                return SB[Offset];
            return Blank;
        }

        /// <summary>
        /// Compare whole of StringBuilder to a string.
        /// </summary>
        /// <param name="SB">String builder to be compared</param>
        /// <param name="S">String to which SB should be compared</param>
        /// <returns>Returns the lexical relationship between the two comparands.</returns>
        public static int Compare(StringBuilder SB, string S)
        {
            // Uses the longer of the two lengths so the whole of both is compared. Equality still
            // ignores trailing blanks.
            return Compare(SB, 0, Math.Max(SB.Length, S.Length), S);
        }

        /// <summary>
        /// Compare whole of StringBuilder to a string.
        /// </summary>
        /// <param name="SB">String builder to be compared</param>
        /// <param name="Start">Start offset in SB for comparison</param>
        /// <param name="S">String to which SB should be compared</param>
        /// <returns></returns>
        public static int Compare(StringBuilder SB, int Start, string S)
        {
            // Only S.Length characters starting at Start are compared, so this is a prefix test.
            // SB may continue past the match.
            return Compare(SB, Start, S.Length, S);
        }

        /// <summary>
        /// Compare the Length part of the StringBuilder to the string.
        /// </summary>
        /// <param name="SB">String builder to be compared</param>
        /// <param name="Start">Start offset in SB for comparison</param>
        /// <param name="Length">Maximum length to compare. Note, if the string is shorter, a space will be assumed beyond the end.</param>
        /// <param name="S">String to which SB should be compared</param>
        /// <returns></returns>
        public static int Compare(StringBuilder SB, int Start, int Length, string S)
        {
            // Characters past the end of either side count as blanks. Length therefore decides how
            // much is compared: with Length 3, "ab" equals "ab ". The comparison is ordinal by
            // char code and case-sensitive.
            int I = Start;
            int R = 0;

            for (int J = 0; R == 0 && J < Length; J++)
            {
                char C1 = I >= SB.Length ? Blank : SB[I++];
                char C2 = J >= S.Length ? Blank : S[J];
                R = C1.CompareTo(C2);
            }
            return R;
        }

        /// <summary>
        /// Compare whole of StringBuilder to another StringBuilder.
        /// </summary>
        /// <param name="SB1">String builder to be compared</param>
        /// <param name="SB2">String builder to which SB1 should be compared</param>
        /// <returns>Returns the lexical relationship between the two comparands.</returns>
        public static int Compare(StringBuilder SB1, StringBuilder SB2)
        {
            return Compare(SB1, 0, Math.Max(SB1.Length, SB2.Length), SB2);
        }

        /// <summary>
        /// Compare the leading Length part of the StringBuilder to another StringBuilder.
        /// </summary>
        /// <param name="SB1">String builder to be compared</param>
        /// <param name="Length">Maximum length to compare.</param>
        /// <param name="SB2">String builder to which SB1 should be compared</param>
        /// <returns>Returns the lexical relationship between the two comparands.</returns>
        public static int Compare(StringBuilder SB1, int Length, StringBuilder SB2)
        {
            return Compare(SB1, 0, Length, SB2);
        }

        /// <summary>
        /// Compare the Length part of the StringBuilder to another StringBuilder.
        /// </summary>
        /// <param name="SB1">String builder to be compared</param>
        /// <param name="Start">Start offset in SB1 for comparison</param>
        /// <param name="Length">Maximum length to compare. Note, beyond the end of either string builder a space will be assumed.</param>
        /// <param name="SB2">String builder to which SB1 should be compared</param>
        /// <returns>Returns the lexical relationship between the two comparands.</returns>
        public static int Compare(StringBuilder SB1, int Start, int Length, StringBuilder SB2)
        {
            // A negative Start is clamped to 0. The other Compare overloads do not do this.
            Start = Math.Max(Start, 0);
            int I = Start;
            int R = 0;

            for (int J = 0; R == 0 && J < Length; J++)
            {
                char C1 = I >= SB1.Length ? Blank : SB1[I++];
                char C2 = J >= SB2.Length ? Blank : SB2[J];
                R = C1.CompareTo(C2);
            }
            return R;
        }

        /// <summary>
        /// Uses a less efficient method for comparing StringBuilder to a character.
        /// </summary>
        /// <param name="SB">StringBuilder</param>
        /// <param name="c">Character</param>
        public static bool CompareEquals(StringBuilder SB, char c)
        {
            if (SB.Length != 1)
                return false;
            return SB[0] == c;
        }

        /// <summary>
        /// Compare this Module Abreviation StringBuilder to another, with case conversion
        /// </summary>
        /// <param name="SB1">Module Abreviation to be compared</param>
        /// <param name="Start">Start of Module Abreviation</param>
        /// <param name="Length">Length of Module Abreviation</param>
        /// <param name="SB2">Other Module Abreviation to be compared</param>
        /// <returns>Returns a 32-bit signed integer indicating the lexical relationship between the two comparands.
        /// Value Condition Less than zero - This instance is less than strB. "A" [compareTo] "B".
        /// Zero - This instance is equal to strB. Greater than zero - This instance is greater than strB.</returns>
        public static int CompareModuleAbr(StringBuilder SB1, int Start, int Length, StringBuilder SB2)
        {
            int I = Start;
            int result = 0;

            for (int J = 0; result == 0 && J < Length; J++)
            {
                // Both sides are lowered with char.ToLower and padded with blanks, so
                // abbreviations differing only in case are equal.
                char C1 = I >= SB1.Length ? Blank : char.ToLower(SB1[I++]);
                char C2 = J >= SB2.Length ? Blank : char.ToLower(SB2[J]);
                result = C1.CompareTo(C2);
            }
            return result;
        }

        /// <summary>
        /// Compare two Module Abreviation strings
        /// </summary>
        /// <param name="ModuleAbr1"></param>
        /// <param name="ModuleAbr2"></param>
        /// <returns></returns>
        public static bool CompareModuleAbr(string ModuleAbr1, string ModuleAbr2)
        {
            return CompareText(ModuleAbr1, ModuleAbr2);
        }

        /// <summary>
        /// Case-insensitive string comparison.
        /// </summary>
        /// <param name="S1"></param>
        /// <param name="S2"></param>
        /// <returns></returns>
        public static bool CompareText(string S1, string S2)
        {
            return 0 == string.Compare(S1, S2, true);
        }

        /// <summary>
        /// Compare two StringBuilders with overlap.
        /// </summary>
        /// <param name="SB1">String Builder 1</param>
        /// <param name="SB2">String Builder 2</param>
        /// <returns>Returns a 32-bit signed integer indicating the lexical relationship between the two comparands.
        /// Value Condition Less than zero - This instance is less than strB. "A" [compareTo] "B".
        /// Zero - This instance is equal to strB. Greater than zero - This instance is greater than strB.</returns>
        public static int CompareText(StringBuilder SB1, StringBuilder SB2)
        {
            return CompareText(SB1, 0, SB1.Length, SB2, SB2.Length);
        }

        public static int CompareText(StringBuilder SB1, StringBuilder SB2, int SB2_Length)
        {
            return CompareText(SB1, 0, SB1.Length, SB2, SB2_Length);
        }

        /// <summary>
        /// Case-insensitive comparison using DBFontsMap.ToLocalLower. SB1 is read only as far as
        /// the smaller of SB1_Start + SB1_Length and its own length, and both sides are treated as
        /// padded with blanks. The loop runs up to the larger of SB2_Length and End1, so an
        /// SB2_Length shorter than SB2 limits how much of SB2 takes part. Trailing blanks therefore
        /// never affect equality: "ab" equals "ab  ".
        /// </summary>
        private static int CompareText(StringBuilder SB1, int SB1_Start, int SB1_Length, StringBuilder SB2, int SB2_Length)
        {
            int A = SB1_Start;
            int result = 0;
            int End1 = Math.Min(SB1_Start + SB1_Length, SB1.Length);
            // End1 is an absolute index, not a length. It matches the number of characters read
            // only while SB1_Start is 0, which holds for both public callers.
            int End2 = Math.Max(SB2_Length, End1);

            for (int I = 0; result == 0 && I < End2; I++)
            {
                char C1 = A >= End1 ? Blank : SB1[A++];
                char C2 = I >= SB2.Length ? Blank : SB2[I];
                C1 = DBFontsMap.ToLocalLower(C1);
                C2 = DBFontsMap.ToLocalLower(C2);
                result = C1.CompareTo(C2);
            }
            return result;
        }

        /// <summary>
        /// Delete instances of multiple blanks in StringBuilder of ASCII string
        /// </summary>
        /// <param name="SB">StringBuilder to be edited.</param>
        public static void DeleteRunsOfBlanks(StringBuilder SB)
        {
            if (SB.Length > 0)
            {
                int I = 1;
                char LastChar = SB[0];
                int SB_Length = SB.Length;
                for (int J = 1; J < SB_Length; J++)
                {
                    char C = SB[J];
                    // Only the blank itself is collapsed. Runs of tabs or other characters are
                    // copied unchanged.
                    if (LastChar != C || C != Blank)
                    {
                        SB[I++] = C;
                        LastChar = C;
                    }
                }
                SB.Length = I;
            }
        }

        /// <summary>
        /// Dispose of an array of strings.
        /// </summary>
        /// <param name="Strings">Strings to free.</param>
        public static void FreeAndNullStringArray(ref string[] Strings)
        {
            if (Strings != null)
            {
                // Clearing each slot also helps any other reference that still holds the same
                // array.
                for (int I = Strings.GetLowerBound(0); I <= Strings.GetUpperBound(0); I++)
                    Strings[I] = null;
                Strings = null;
            }
        }

        /// <summary>
        /// Convert a number array encoded string with the following format
        /// to an an integer array.
        /// Example: 7 1 1 0 1 1 12 17
        /// Note that the size of the array (7 in examle) is
        /// the first element in the array.
        /// </summary>
        /// <param name="Name">Name prefix preceding the number array.</param>
        /// <param name="SB">String builder holding the number array to be converted.</param>
        /// <returns></returns>
        public static int[] FromString(string Name, StringBuilder SB)
        {
            int Start = Name.Length;
            Common.Token(SB, 1, _Number);
            // The first blank-separated token after the name is taken as the element count N, and
            // the array gets N+1 slots, with slot 0 holding N itself. Token 1 is used because the
            // name prefix is token 0. This works only when the name contains no blank or comma.
            int[] M = new int[ToInt(_Number) + 1];
            int K = 0;
            int Length = SB.Length;

            // A number is stored only when a blank follows it, so the text must end with a
            // trailing blank, as ToString(Name, int[]) writes it. Without one, the last number is
            // dropped and its slot stays 0. Runs of blanks would give empty numbers for ToInt.
            for (int I = Start; I < Length; I++)
            {
                if (SB[I] == Blank)
                {
                    M[K++] = Common.ToInt(SB, Start, I - Start);
                    Start = I + 1;
                }
            }
            return M;
        }

        /// <summary>
        /// Force a garbage collection.
        /// </summary>
        /// <returns>Returns number of bytes in use after collection.</returns>
        public static int GarbageCollect()
        {
            GC.Collect();
            // Passing true lets finalizers run before measuring. The long byte count is cast to
            // int.
            return (int)GC.GetTotalMemory(true);
        }

        /// <summary>
        /// Get the special program folder.
        /// </summary>
        /// <returns>Returns the program folder path.</returns>
        public static string GetProgramsFolder()
        {
            return System.Environment.GetFolderPath(System.Environment.SpecialFolder.Programs);
        }

        /// <summary>
        /// Determine if point is is rectangle defined by two opposite corners.
        /// </summary>
        /// <param name="X1">X1 position in rectangle.</param>
        /// <param name="Y1">Y1 position in rectangle.</param>
        /// <param name="X2">X2 position in rectangle, opposite corner of X1.</param>
        /// <param name="Y2">Y2 position in rectangle, opposite corner of Y1.</param>
        /// <param name="ClickX">X position of point.</param>
        /// <param name="ClickY">Y position of point.</param>
        /// <returns>Returns true if point is in rectangle.</returns>
        public static bool IsInRectangle(int X1, int Y1, int X2, int Y2, int ClickX, int ClickY)
        {
            // Edges count as inside. X1 and Y1 must be the smaller coordinates, or no point
            // matches.
            if (X1 <= ClickX && ClickX <= X2 && Y1 <= ClickY && ClickY <= Y2)
                return true;
            return false;
        }

        /// <summary>
        /// Determine of string contains a string representation of a decimal number.
        /// </summary>
        /// <param name="s">Input string.</param>
        /// <returns>Returns true if string is a valid representation of a number.</returns>
        public static bool IsNumber(string S)
        {
            for (int I = 0; I < S.Length; I++)
            {
                if (!Char.IsDigit(S[I])) return false;
            }

            // An empty string is not a number. Char.IsDigit also accepts non-ASCII Unicode digits,
            // which ToInt's C - '0' does not convert correctly.
            return S.Length > 0;
        }

        /// <summary>
        /// Determine of string contains a string representation of a decimal number.
        /// </summary>
        /// <param name="s">Input string.</param>
        /// <returns>Returns true if string is a valid representation of a number.</returns>
        public static bool IsNumber(StringBuilder SB)
        {
            for (int I = 0; I < SB.Length; I++)
            {
                if (!Char.IsDigit(SB[I])) return false;
            }

            return SB.Length > 0;
        }

        public static bool IsUserTextModuleName(StringBuilder Module)
        {
            // A user text module name is one starting with '_'. An empty name is never one.
            if (Module.Length <= 0)
                return false;
            return Module[0] == '_';
        }

        /// <summary>
        /// Determine if a pointer has an even address.
        /// </summary>
        /// <param name="p">Pointer to be checked.</param>
        /// <returns>Returns true if the pointer address is even.</returns>
        public unsafe static bool IsValidCharacterPointer(void* p)
        {
            // Only the low bit of the address matters here. Truncating a wider pointer to int
            // leaves that bit unchanged.
            int v = (int)p;
            return (0 == (v & 1));
        }

        /// <summary>
        /// Count the number of lines in the subsequent user text notes string buildsr.
        /// </summary>
        /// <param name="SB">Subsequent user text notes</param>
        /// <returns>Returns the number of text display lines in the subsequent user text notes string builder.</returns>
        public static int LineCount(StringBuilder Text)
        {
            int LineCount = 0;
            int Length = Text.Length;

            for (int I = 0; I < Length; I++)
            {
                if (Text[I] == EndLine)
                {
                    LineCount++;
                }
            }
            return LineCount;
        }

        /// <summary>
        /// Return an array of offsets to the start of each line of subsequent user text notes.
        /// </summary>
        /// <param name="Text">Notes text</param>
        /// <returns>Returns a integer array of offsets within Text of each line.</returns>
        public static int[] Lines(StringBuilder Text)
        {
            int CountEndLine = Common.LineCount(Text);
            int[] LinePos = new int[CountEndLine];
            int J = 0;
            // The first line starts after the optional begin-text markup. Each later line starts
            // right after an end-of-line mark. Text after the last mark gets no entry, so the
            // array has exactly LineCount entries.
            int I = StartOfNoteText(Text);
            int Length = Text.Length;

            for (int K = 0; K < Length; K++)
            {
                if (Text[K] == EndLine)
                {
                    LinePos[J++] = I;
                    I = K + 1;
                }
            }
            return LinePos;
        }

        /// <summary>
        /// Get the path of the locked data folder of a module.
        /// </summary>
        /// <param name="DBPath">Database folder path.</param>
        /// <param name="ModuleAbr">Module abreviation.</param>
        /// <returns>Returns the locked data path of the module.</returns>
        public static string GetLockedDBPath(string DBPath, string ModuleAbr)
        {
            return Path.Combine(Path.Combine(DBPath, Common.LockedDataPath), ModuleAbr);
        }

        /// <summary>
        /// Look for string match in array of strings.
        /// </summary>
        /// <param name="Word">Ordinal index of matching string or -1 if not found.</param>
        /// <param name="Words"></param>
        /// <returns></returns>
        public static int LookupWord(string Word, string[] Words)
        {
            for (int I = Words.GetLowerBound(0); I <= Words.GetUpperBound(0); I++)
            {
                // Exact, case-sensitive match. Compare in the StringBuilder overloads ignores
                // trailing blanks instead.
                if (Word == Words[I]) return I;
            }
            return -1;
        }

        /// <summary>
        /// Look for string match in array of strings.
        /// </summary>
        /// <param name="Word">Ordinal index of matching string or -1 if not found.</param>
        /// <param name="Words"></param>
        /// <returns></returns>
        public static int LookupWord(StringBuilder Word, string[] Words)
        {
            for (int I = Words.GetLowerBound(0); I <= Words.GetUpperBound(0); I++)
            {
                if (Compare(Word, Words[I]) == 0) return I;
            }
            return -1;
        }

        /// <summary>
        /// Look for string match in array of strings. The lookup method iterates until null string.
        /// </summary>
        /// <param name="Word">Ordinal index of matching string or -1 if not found.</param>
        /// <param name="Words"></param>
        /// <returns></returns>
        public static int LookupWord(StringBuilder Word, Database.DelegateLookup LookupMethod)
        {
            int I = 0;
            // Iterates ranks from 0 until the delegate returns null, so the delegate must return
            // null at some rank or the loop never ends.
            for (;;)
            {
                string S = LookupMethod(I);
                if (S == null) break;
                if (Compare(Word, S) == 0) return I;
                I++;
            }
            return -1;
        }

        /// <summary>
        /// Look for string match in array of strings.
        /// </summary>
        /// <param name="Word">String builder to search for.</param>
        /// <param name="Length">Length of string from string builder to search for.</param>
        /// <param name="Words">Array of strings to search for match.</param>
        /// <returns>Returns ordinal index of matching string or -1 if not found.</returns>
        public static int LookupWordPrefix(StringBuilder Word, int Length, string[] Words)
        {
            for (int I = Words.GetLowerBound(0); I <= Words.GetUpperBound(0); I++)
            {
                // Only the first Length characters of Word take part. A shorter entry is padded
                // with blanks, so it matches only if Word has blanks there.
                if (Compare(Word, 0, Length, Words[I]) == 0) return I;
            }
            return -1;
        }

        /// <summary>
        /// Look for string match in array of strings. The lookup method iterates until null string.
        /// </summary>
        /// <param name="Word">String builder to search for.</param>
        /// <param name="Length">Length of string from string builder to search for.</param>
        /// <param name="LookupMethod">Method which returns string for integer rank or null for out of range</param>
        /// <returns>Returns ordinal index of matching string or -1 if not found.</returns>
        public static int LookupWordPrefix(StringBuilder Word, int Length, Database.DelegateLookup LookupMethod)
        {
            int I = 0;
            for (;;)
            {
                string S = LookupMethod(I);
                if (S == null) break;
                if (Compare(Word, 0, Length, S) == 0) return I;
                I++;
            }
            return -1;
        }

        public static void MakeCompiledModuleNameFromUserTextModuleName(StringBuilder Module)
        {
            // Drops the first character without checking it, so the caller must have a user text
            // name, one starting with '_'.
            Module.Remove(0, 1);
        }

        public static void MakeUserTextModuleNameFromCompiledModuleName(StringBuilder Module)
        {
            // Prefixes '_', the marker that IsUserTextModuleName checks.
            // MakeCompiledModuleNameFromUserTextModuleName removes it again.
            G._c[0] = '_';
            Module.Insert(0, G._c);
        }

        /// <summary>
        /// Make note file name from note number by replacing leading zero with designated character.
        /// </summary>
        /// <param name="PrefixCharacter">Character to put in place of leading zero.</param>
        /// <param name="NoteNumber">Note number to convert.</param>
        /// <returns>Returns formatted note file name.</returns>
        public static StringBuilder MakeNoteFileName(char PrefixCharacter, int NoteNumber)
        {
            // Builds the name in a shared buffer. The returned builder is overwritten by the next
            // call, so callers that keep the name must copy it, as MakeNoteFileNameString does.
            _NoteFileName.Length = 0;
            // Adding 100000 gives a fixed six-digit number with leading zeros. Note 42 becomes
            // "100042", and the prefix then replaces the leading 1, for example "N00042". This
            // holds for note numbers 0 through 899999. At 900000 and above the sum has seven
            // digits and the name grows.
            _NoteFileName.Append(NoteNumber + 100000);
            _NoteFileName[0] = PrefixCharacter;
            return _NoteFileName;
        }

        public static StringBuilder MakeNotePathName(string ModuleAbr, int NoteNumber)
        {
            // Also a shared buffer. The path stays empty when the module abbreviation is not
            // found.
            _NotePathName.Length = 0;
            if (DBConfiguration.FindModuleAbr(ModuleAbr))
            {
                // The folder digits are appended straight onto ModulePath, so any separator has to
                // come from ModulePath itself.
                _NotePathName.Append(DBConfiguration.ModulePath);
                if (!DBConfiguration.ModuleBinary)
                {
                    // For non-binary modules, notes are grouped into folders of 3000, each named
                    // by its starting thousand in two digits. For 7500: 7500/3000*3000 = 6000,
                    // then 6000/1000 = 6, then 6 + 100 = 106, and Substring(1, 2) gives "06". For
                    // 14000 the steps give 12000, then 112, then "12". Adding 100 keeps the
                    // leading zero for values under 10. The two digits hold only while the
                    // thousands value stays under 100.
                    NoteNumber = NoteNumber / 3000 * 3000;
                    NoteNumber /= 1000; NoteNumber += 100;
                    _NotePathName.Append(NoteNumber.ToString().Substring(1, 2));
                }
            }
            return _NotePathName;
        }

        /// <summary>
        /// Make note file name from note number by replacing leading zero with designated character.
        /// </summary>
        /// <param name="PrefixCharacter">Character to put in place of leading zero.</param>
        /// <param name="NoteNmbr">Note number to convert.</param>
        /// <returns>Returns formatted note file name in string format.</returns>
        public static string MakeNoteFileNameString(char PrefixCharacter, int NoteNmbr)
        {
            return MakeNoteFileName(PrefixCharacter, NoteNmbr).ToString();
        }

        /// <summary>This method is called when a form is shown as a modal form.
        /// This method sets the parent, the enable status and the form result status.
        /// In addition it changes the cursor to the normal pointer from the wait hour glass.
        /// </summary>
        /// <param name="Form">Form to be set to modal.</param>
        /// <param name="Owner">Form or control parent opening the modal form.</param>
        public static void ModalFormShow(Form Form, Form Owner)
        {
            // The counter goes up before anything can fail, and only ModalFormEnd brings it down.
            // A show that throws leaves it raised.
            ModalFormCount++;
            try
            {
                // Collects before showing, so memory freed by the previous screen is reclaimed.
                // The wait cursor covers that pause and the Show call.
                GarbageCollect();
                Cursor.Current = Cursors.WaitCursor;
                // Show does not block, so the caller continues at once. The result arrives later
                // through the owner's DialogResult or a posted message.
                Form.Owner = Owner;
                Form.Enabled = true;
                // The owner's result is reset here, and ModalFormEnd sets it when the form closes.
                // The owner thus always holds the result of the last modal form.
                Owner.DialogResult = DialogResult.None;
                FormMain.Form_Main.SetCaption(Form.Text);
                Form.Show();
                Cursor.Current = Cursors.Default;
            }
            catch (Exception x)
            {
                Debug.ShowError(x, "Modal Form");
            }
        }

        /// <summary>
        /// This sets the DialogResult for the parent so it can have a pending message.
        /// It hides the modal dialog and posts any message to FormMain.
        /// </summary>
        /// <param name="Form">Modal form ending.</param>
        /// <param name="MsgId">Message id to be sent to FormMain.</param>
        /// <param name="Result">Dialog result status.</param>
        public static void ModalFormEnd(Form Form, int MsgId, DialogResult Result)
        {
            // Restores the caption saved by SetCaption in ModalFormShow, and hides and disables
            // the form rather than disposing it.
            Form.Owner.DialogResult = Result;
            Form.Owner.Text = FormMain.Form_Main.RestoreCaption();
            Form.Visible = false;
            Form.Enabled = false;
            // The owner takes the keyboard back from the hidden form and is repainted whole, as
            // when a full-screen form is hidden.
            Form.Owner.Focus();
            Form.Owner.Invalidate(true);
            // With no message, the owner is brought back directly. The main form gets a canvas
            // refresh, and any other owner is made visible. With a message, the refresh is left to
            // whatever handles the posted message.
            if (MsgId == -1)
            {
                if (FormMain.Form_Main == Form.Owner)
                {
                    FormMain.Form_Main.CanvasDoRefresh = true;
                }
                else
                {
                    Form.Owner.Visible = true;
                }
            }
            else
            {
                Common.PostUserMessage(MsgId);
                FormMain.Form_Main.CanvasDoRefresh = false;
            }
            Common.GarbageCollect();
            ModalFormCount--;
        }

        /// <summary>
        /// Convert Pascal string from HTML offset to a character pointer to a byte-sized length prefix, plus the string.
        /// </summary>
        /// <param name="p">Character pointer to Pascal string.</param>
        /// <returns>Return string.</returns>
        public unsafe static string PascalStringToString(byte* p)
        {
            // The first byte is the byte count, and the text starts right after it. For a prefix
            // of 5, the characters sit at p+1 through p+5.
            byte* q = p; p++;
            int Length = *q;									// Length in bytes.
            // Temporarily writes a terminator after the text, because the sbyte* string
            // constructor reads up to the first zero. The saved byte is put back below so the
            // caller's buffer ends up as it was. The buffer must be writable, and the byte after
            // the text must lie inside it.
            byte SaveChar = p[Length];
            p[Length] = 0;
            // Each byte becomes one char. An embedded zero byte ends the string early.
            string S = new string((sbyte*)p);					// Byte offsets are converted to two byte characters.
            p[Length] = SaveChar;
            return S;
        }

        /// <summary>
        /// Reads a byte-length-prefixed UTF-16 little-endian string. The prefix counts bytes, so a
        /// prefix of 6 gives 3 characters. An odd prefix drops its last byte. The result is built
        /// in the shared SBU buffer, then copied out by ToString.
        /// </summary>
        public unsafe static string PascalUnicodeStringToString(byte* p)
        {
            byte* q = p; p++;
            // Setting Length both sizes the buffer and sets the loop bound used below.
            SBU.Length = *q / 2;
            for (int I = 0; I < SBU.Length; I++)
            {
                SBU[I] = Common.ToChar(p);
                p += 2;
            }
            return SBU.ToString();
        }

        /// <summary>
        /// Position of character c in StringBuilder.
        /// </summary>
        /// <param name="c">Character to search for.</param>
        /// <param name="SB">StringBuilder to search.</param>
        /// <returns>Position of match if found, -1 if not found</returns>
        public static int Pos(char c, StringBuilder SB)
        {
            return Pos(c, SB, 0, SB.Length);
        }

        /// <summary>
        /// Position of character c in StringBuilder.
        /// </summary>
        /// <param name="c">Character to search for.</param>
        /// <param name="SB">StringBuilder to search.</param>
        /// <param name="StartIndex">Start position at which to begin search.</param>
        /// <returns>Position of match if found, -1 if not found</returns>
        public static int Pos(char c, StringBuilder SB, int StartIndex)
        {
            return Pos(c, SB, StartIndex, SB.Length);
        }

        /// <summary>
        /// Position of character c in StringBuilder.
        /// </summary>
        /// <param name="c">Character to search for.</param>
        /// <param name="SB">StringBuilder to search.</param>
        /// <param name="Start">Substring start position in StringBuilder at which to begin searching .</param>
        /// <param name="Length">Maximum length of substring in StringBuilder to search.</param>
        /// <returns>Position of match if found, -1 if not found</returns>
        public static int Pos(char c, StringBuilder SB, int Start, int Length)
        {
            int Result = -1;
            // The search range is clipped to the builder. If Start is beyond the end, the result
            // is -1.
            int End = Math.Min(Start + Length, SB.Length);
            for (int I = Start; I < End; I++)
            {
                if (c == SB[I])
                {
                    Result = I;
                    break;
                }
            }
            return Result;
        }

        /// <summary>
        /// Position of string S in StringBuilder.
        /// </summary>
        /// <param name="S">String to search for.</param>
        /// <param name="SB">StringBuilder to search.</param>
        /// <returns>Position of match if found, -1 if not found</returns>
        public static int Pos(string S, StringBuilder SB)
        {
            return Pos(S, SB, 0, SB.Length);
        }

        /// <summary>
        /// Position of string S in StringBuilder.
        /// </summary>
        /// <param name="S">String to search for.</param>
        /// <param name="SB">StringBuilder to search.</param>
        /// <param name="Start">Start position at which to begin search.</param>
        /// <returns>Position of match if found, -1 if not found</returns>
        public static int Pos(string S, StringBuilder SB, int Start)
        {
            return Pos(S, SB, Start, SB.Length);
        }

        /// <summary>
        /// Position of string S in StringBuilder.
        /// </summary>
        /// <param name="S">String to search for.</param>
        /// <param name="SB">StringBuilder to search.</param>
        /// <param name="Start">Substring start position in StringBuilder at which to begin searching .</param>
        /// <param name="Length">Maximum length of substring in StringBuilder to search.</param>
        /// <returns>Position of match if found, -1 if not found</returns>
        public static int Pos(string S, StringBuilder SB, int Start, int Length)
        {
            int Result = -1;

            if (S.Length > 0)
            {
                // Jumps to the first occurrence of the first character. If there is none, this
                // returns -1 without scanning further.
                Start = Common.Pos(S[0], SB, Start, Length);
                if (Start >= 0)
                {
                    // The window end stays tied to the first-character hit, not to the caller's
                    // Start. Length is counted again from that hit, so matches may be reported
                    // past Start + Length, as long as they fit in SB.
                    int End = Math.Min(SB.Length, Start + Length);
                    while (Start + S.Length <= End)
                    {
                        // Compare with the string overload checks S.Length characters, so a match
                        // has to lie fully inside SB, as the loop condition ensures.
                        if (Common.Compare(SB, Start, S) == 0)
                        {
                            Result = Start;
                            break;
                        }
                        Start++;
                    }
                }
            }
            return Result;
        }

        /// <summary>
        /// Position of string S in StringBuilder.
        /// </summary>
        /// <param name="SB1">String builder containing substring to search for.</param>
        /// <param name="SB2">StringBuilder to search.</param>
        /// <returns>Position of match if found, -1 if not found</returns>
        public static int Pos(StringBuilder SB1, StringBuilder SB2)
        {
            return Pos(SB1, SB2, 0, SB2.Length);
        }

        /// <summary>
        /// Position of string SB1 in StringBuilder.
        /// </summary>
        /// <param name="SB1">String builder containing substring to search for.</param>
        /// <param name="SB2">StringBuilder to search.</param>
        /// <param name="Start">Start position at which to begin search.</param>
        /// <returns>Position of match if found, -1 if not found</returns>
        public static int Pos(StringBuilder SB1, StringBuilder SB2, int Start)
        {
            return Pos(SB1, SB2, Start, SB2.Length);
        }

        /// <summary>
        /// Position of string S in StringBuilder.
        /// </summary>
        /// <param name="SB1">String builder containing substring to search for.</param>
        /// <param name="SB2">StringBuilder to search.</param>
        /// <param name="Start">Substring start position in StringBuilder at which to begin searching .</param>
        /// <param name="Length">Maximum length of substring in StringBuilder to search.</param>
        /// <returns>Position of match if found, -1 if not found</returns>
        public static int Pos(StringBuilder SB1, StringBuilder SB2, int Start, int Length)
        {
            int Result = -1;

            if (SB1.Length > 0)
            {
                Start = Pos(SB1[0], SB2, Start, Length);
                if (Start >= 0)
                {
                    // Same windowing as the string overload: the range starts at the first hit of
                    // SB1's first character.
                    int End = Math.Min(SB2.Length, Start + Length);
                    while (Start + SB1.Length <= End)
                    {
                        if (Compare(SB2, Start, SB1.Length, SB1) == 0)
                        {
                            Result = Start;
                            break;
                        }
                        Start++;
                    }
                }
            }
            return Result;
        }

        /// <summary>
        /// Post a user message to the form handle.  Post will return immediately and not wait for the message destination to accept it.
        /// </summary>
        /// <param name="MsgId">Message id to be posted.</param>
        public static void PostUserMessage(int MsgId)
        {
            // -1 means "no message" throughout this file, matching ModalFormEnd.
            if (MsgId != -1)
            {
                WinMsg.HWnd = FormMain.MsgWin.Hwnd;
                WinMsg.Msg = MsgId;
                // WParam is cleared so a key code left over from PostKeyCodeLater is not delivered
                // with this message.
                WinMsg.WParam = (IntPtr)0;
                Microsoft.WindowsCE.Forms.MessageWindow.PostMessage(ref WinMsg);
            }
        }

        /// <summary>
        /// Post a key code to the form handle.  Post will return immediately and not wait for the message destination to accept it.
        /// </summary>
        /// <param name="HWnd">Window handle to which the key messages will be posted.</param>
        /// <param name="KeyCode">Key code posted as key down followed by key up.</param>
        public static void PostKeyCodeLater(IntPtr HWnd, Keys KeyCode)
        {
            WinMsg.HWnd = HWnd;
            // 256 and 257 are the Windows WM_KEYDOWN and WM_KEYUP messages. Both carry the same
            // WParam key code, so the target sees one full key press. Both are posted, so they are
            // handled later, in that order.
            WinMsg.Msg = 256;
            WinMsg.WParam = (IntPtr)(int)KeyCode;
            Microsoft.WindowsCE.Forms.MessageWindow.PostMessage(ref WinMsg);
            WinMsg.Msg = 257;
            Microsoft.WindowsCE.Forms.MessageWindow.PostMessage(ref WinMsg);
        }

        /// <summary>
        /// Replace substring
        /// </summary>
        /// <param name="SB1">String builder containing substring to be replaced by SB2.</param>
        /// <param name="Start">Start of substring to be replaced.</param>
        /// <param name="Length">Length of substring to be replaced by SB2.</param>
        /// <param name="SB2">Characters to be inserted at Start in SB1.</param>
        public static void Replace(StringBuilder SB1, int Start, int Length, StringBuilder SB2)
        {
            // A Length running past the end is clipped. Start must still be within the builder.
            if (Start + Length > SB1.Length)
                Length = SB1.Length - Start;
            SB1.Remove(Start, Length);
            int MaxIndex = SB2.Length;
            for (int I = 0; I < MaxIndex; I++)
            {
                // Inserts one character at a time through the shared one-character array G._c.
                G._c[0] = SB2[I];
                SB1.Insert(Start++, G._c);
            }
        }

        /// <summary>
        /// Replace substring
        /// </summary>
        /// <param name="SB">String builder containing substring to be replaced by string S.</param>
        /// <param name="Start">Start of substring to be replaced.</param>
        /// <param name="Length">Length of substring to be replaced by SB2.</param>
        /// <param name="S">Characters to be inserted at Start in SB.</param>
        public static void Replace(StringBuilder SB, int Start, int Length, string S)
        {
            if (Start + Length > SB.Length)
                Length = SB.Length - Start;
            SB.Remove(Start, Length);
            int MaxIndex = S.Length;
            for (int I = 0; I < MaxIndex; I++)
            {
                G._c[0] = S[I];
                SB.Insert(Start++, G._c);
            }
        }

        /// <summary>
        /// Replace String
        /// </summary>
        /// <param name="SB"></param>
        /// <param name="FromString"></param>
        /// <param name="ToString"></param>
        public static void ReplaceString(StringBuilder SB, string FromString, string ToString)
        {
            // An empty FromString is ignored, because every position would match it.
            int I = FromString.Length > 0 ? Common.Pos(FromString, SB) : -1;
            if (I >= 0)
            {
                while (I < SB.Length)
                {
                    if (SB[I] == FromString[0])
                    {
                        if (Common.Compare(SB, I, FromString) == 0)
                        {
                            Common.Replace(SB, I, FromString.Length, ToString);
                            // Skips past the inserted text, so a ToString that contains FromString
                            // is not matched again. Example: with FromString "a" and ToString
                            // "aa", the text "a" becomes "aa", not an endless expansion.
                            I += ToString.Length;
                        }
                        else
                        {
                            I++;
                        }
                    }
                    else
                    {
                        I++;
                    }
                }
            }
        }

        /// <summary>
        /// Replace FromChar with ToChar
        /// </summary>
        /// <param name="SB">StringBuilder to be translated.</param>
        /// <param name="FromChar">Character to be replaced in SB by the ToChar character.</param>
        /// <param name="ToChar">Character used to replace FromChar character in SB.</param>
        public static void ReplaceString(StringBuilder SB, char FromChar, char ToChar)
        {
            int I;

            // Every pass rescans from the start, so FromChar equal to ToChar would loop forever.
            while ((I = Common.Pos(FromChar, SB)) >= 0)
                SB[I] = ToChar;
        }

        /// <summary>
        /// Reverse the string.
        /// </summary>
        /// <param name="s">Input string</param>
        /// <returns>Returns a reversed string.</returns>
        public static string ReverseString(string Data)
        {
            int I = 0; int J = Data.Length - 1;
            StringBuilder SB = new StringBuilder(Data);

            while (I < J)
            {
                char Ch = Data[I];
                SB[I++] = SB[J];
                SB[J--] = Ch;
            }
            return SB.ToString();
        }

        /// <summary>
        /// Reverse the string in place.
        /// </summary>
        /// <param name="SB">Input string builder</param>
        /// <returns>Returns a reversed string builder.</returns>
        public static void ReverseString(StringBuilder SB)
        {
            int I = 0; int J = SB.Length - 1;

            while (I < J)
            {
                char Ch = SB[I];
                SB[I++] = SB[J];
                SB[J--] = Ch;
            }
        }

        /// <summary>
        /// Send a application message to the form handle.
        /// </summary>
        /// <param name="MsgId">Message id to be sent.</param>
        public static void SendUserMessage(int MsgId)
        {
            if (MsgId != -1)
            {
                WinMsg.HWnd = FormMain.MsgWin.Hwnd;
                WinMsg.Msg = MsgId;
                // WParam is not set here, so the receiver sees whatever the last post left in it:
                // zero after PostUserMessage, or a key code after PostKeyCodeLater. Unlike
                // PostMessage, SendMessage waits for the message to be handled.
                Microsoft.WindowsCE.Forms.MessageWindow.SendMessage(ref WinMsg);
            }
        }

        /// <summary>
        /// Initialize form defaults for menu and controls as appropriate
        /// </summary>
        /// <param name="Form">Form with menu items to be initialized.</param>
        public static void SetFormDefaults(Form Form)
        {
            Form.MinimizeBox = true;
            Form.ControlBox = false;
            // Forms start disabled and Cancelled. ModalFormShow enables them, and ModalFormEnd
            // sets the real result.
            Form.Enabled = false;
            Form.FormBorderStyle = FormBorderStyle.FixedSingle;
            Form.KeyPreview = true;
            Form.DialogResult = DialogResult.Cancel;
            if (Form.Menu != null)
            {
                System.Windows.Forms.MainMenu MM = Form.Menu;
                foreach (System.Windows.Forms.MenuItem MI in MM.MenuItems)
                {
                    // Only the top-level menu items are passed on. Any submenus are left to
                    // AssignDefaultCmdButtonCaptions.
                    SysMessages.AssignDefaultCmdButtonCaptions(MI);
                }
            }
            // Iterates the controls without changing them.
            foreach (Control C in Form.Controls)
            {
            }
        }

        /// <summary>
        /// Count the offset to the start of subsequent user text notes based on leading markup.
        /// </summary>
        /// <param name="Text">Subsequent user text notes.</param>
        /// <returns>Returns the offset to the start of the subsequent user text notes beyond any leading RTF characters.</returns>
        public static int StartOfNoteText(System.Text.StringBuilder Text)
        {
            int Index = 0;
            // Only one leading begin-text markup character is skipped. The offset is therefore 0
            // or 1.
            if (Text.Length > 0 && Text[0] == BeginText)
            {
                Index = 1;
            }
            return Index;
        }

        /// <summary>
        /// Return the sum of the integers in the array.
        /// </summary>
        /// <param name="Array">Integer array to be summed.</param>
        /// <returns>Returns the sum of the integers in the array.</returns>
        public static int SumIntArray(int[] Array)
        {
            int Sum = 0;
            // The sum can overflow silently in an unchecked context.
            for (int I = Array.GetLowerBound(0); I <= Array.GetUpperBound(0); I++)
            {
                Sum += Array[I];
            }
            return Sum;
        }

        /// <summary>
        /// Convert a string to a floating point number.
        /// </summary>
        /// <param name="SB">String Builder containing alpha-numeric string</param>
        /// <returns>Returns a float containing the value.</returns>
        public static float ToFloat(StringBuilder SB)
        {
            // Uses float.Parse with the current culture's format, and throws on text that is not a
            // number.
            return (float.Parse(SB.ToString()));
        }

        /// <summary>
        /// Convert a string to a number.  Error out if non-digit is present.
        /// </summary>
        /// <param name="S">Numeric string</param>
        /// <returns>Returns a integer containing the value of the string.</returns>
        public static int ToInt(string S)
        {
            return ToInt(S, 0, S.Length);
        }

        /// <summary>
        /// Convert a string to a number.  Error out if non-digit is present.
        /// </summary>
        /// <param name="S">Numeric string</param>
        /// <param name="Start">Start offset in S</param>
        /// <param name="Length">Maximum length to be converted</param>
        /// <returns>Returns a integer containing the value of the string.</returns>
        public static int ToInt(string S, int Start, int Length)
        {
            int I = 0;

            // A non-digit is reported through Debug.SignalError, but the loop goes on. If
            // execution returns, the result is built from the digits alone.
            for (int J = Start; J < Start + Length; J++)
            {
                char C = S[J];
                if (Char.IsDigit(C))
                {
                    I = I * 10 + (C - '0');
                }
                else
                {
                    Debug.SignalError("StringBuilderToInt: Invalid Number: " + S.Substring(Start, Length));
                }
            }
            // A zero length is reported too, since the loop would otherwise quietly give 0.
            if (Length < 1)
            {
                Debug.SignalError("StringBuilderToInt: Invalid Number, Zero length: " + S.Substring(Start, Length));
            }
            return I;
        }

        /// <summary>
        /// Convert a StringBuilder to a number.  Error out if non-digit is present.
        /// </summary>
        /// <param name="SB">Numeric StringBuilder</param>
        /// <returns>Returns an integer containing the value of the string.</returns>
        public static int ToInt(StringBuilder SB)
        {
            return ToInt(SB, 0, SB.Length);
        }

        /// <summary>
        /// Convert a StringBuilder to a number.  Error out if non-digit is present.
        /// </summary>
        /// <param name="SB">Numeric StringBuilder</param>
        /// <param name="Start">Start offset in S</param>
        /// <param name="Length">Maximum length to be converted</param>
        /// <returns>Returns an integer containing the value of the string.</returns>
        public static int ToInt(StringBuilder SB, int Start, int Length)
        {
            // int.MinValue marks failure, so text that really holds that value would also be
            // reported as invalid.
            int I = ToIntDef(SB, Start, Length, int.MinValue);
            if (I == int.MinValue)
            {
                Debug.SignalError("StringBuilderToInt: Invalid Number: " + SB.ToString(Start, Length));
            }
            return I;
        }

        /// <summary>
        /// Convert a StringBuilder to a number.  Return Undefined value if non-digit is present.
        /// </summary>
        /// <param name="SB">Numeric StringBuilder</param>
        /// <param name="Start">Start offset in S</param>
        /// <param name="Length">Maximum length to be converted</param>
        /// <param name="Undefined">Number to be returned when StringBuilder contains non-digit characters</param>
        /// <returns>Returns an integer containing the value of the string or the Undefined value.</returns>
        public static int ToIntDef(StringBuilder SB, int Start, int Length, int Undefined)
        {
            // Accepts one optional leading '-'. A lone "-" gives 0, and an empty span gives 0, not
            // Undefined. There is no overflow check, so long digit runs wrap around.
            int I = 0; bool sign = true;

            for (int J = Start; J < Start + Length; J++)
            {
                char C = SB[J];
                if (Char.IsDigit(C))
                {
                    I = I * 10 + (C - '0');
                }
                else if (J == Start && C == '-')
                {
                    sign = false;
                }
                else
                {
                    return Undefined;
                }
            }
            if (!sign)
                I = -I;
            return I;
        }

        /// <summary>
        /// Convert two little-endian bytes to a Unicode character.
        /// </summary>
        /// <param name="p">Pointer to the two bytes.</param>
        /// <returns>Return character.</returns>
        public unsafe static char ToChar(byte* p)
        {
            // The low byte comes first. Bytes 41 00 give 'A', and bytes 00 41 give U+4100.
            return (char)((*(p + 1) << 8) + *p);
        }

        /// <summary>
        /// Little-endian 24-bit value. Bytes 01 02 03 give 0x030201 = 197121. The result is always
        /// non-negative and at most 16777215.
        /// </summary>
        public unsafe static int ToInt24(byte* p)
        {
            return (*(p + 2) << 16) + (*(p + 1) << 8) + *p;
        }

        /// <summary>
        /// Little-endian 32-bit value. Bytes 01 02 03 04 give 0x04030201. If the fourth byte is
        /// 0x80 or more, the shift moves it into the sign bit and the result is negative.
        /// </summary>
        public unsafe static int ToInt32(byte* p)
        {
            return (*(p + 3) << 24) + (*(p + 2) << 16) + (*(p + 1) << 8) + *p;
        }

        /// <summary>
        /// Little-endian 16-bit value returned as an int, so it ranges from 0 to 65535 and is never
        /// negative.
        /// </summary>
        public unsafe static int ToUInt16(byte* p)
        {
            return (*(p + 1) << 8) + *p;
        }

        /// <summary>
        /// Writes the format that FromString reads: the name, then p[0] through p[p[0]], each
        /// followed by a blank. p[0] must be the count of elements after it. A null array gives
        /// just the name.
        /// </summary>
        public static StringBuilder ToString(string Name, int[] p)
        {
            // Element 0 is read as the count, so a non-null array must have at least one element.
            int N = p == null ? 0 : p[0];
            // The capacity is only a starting estimate of about six characters per element. The
            // builder grows past it if the numbers are longer.
            int Size = (N * 6) + Name.Length;			// ((2 digits + space)+ three times reps
            StringBuilder SB = new StringBuilder(Size);
            SB.Append(Name);
            if (p != null)
            {
                // The bound comes from p[0], not from p.Length, so p[0] must not exceed p.Length -
                // 1.
                for (int I = 0; I <= p[0]; I++)
                {
                    SB.Append(p[I]);
                    SB.Append(' ');
                }
            }
            return SB;
        }

        /// <summary>
        /// Token separated by blanks or comman in a number array.
        /// </summary>
        /// <param name="S">String to be tokenized.</param>
        /// <param name="TokenId">Token number.</param>
        public static string Token(string S, int TokenId)
        {
            int TokenStart;
            int TokenLength = TokenSubstring(S, TokenId, out TokenStart);
            // A length of 0, from either a missing token or an empty quoted token, gives
            // G.EmptyString.
            if (TokenLength <= 0)
                return G.EmptyString;
            return S.Substring(TokenStart, TokenLength);
        }

        /// <summary>
        /// Token separated by blanks or comman in a number array.
        /// </summary>
        /// <param name="SB">String to be tokenized.</param>
        /// <param name="TokenId">Token number.</param>
        public static void Token(StringBuilder SB, int TokenId, StringBuilder SBToken)
        {
            int TokenStart;
            // When no token is found, TokenStart may be -1, but the length is then 0, so the copy
            // loop does nothing and SBToken comes out empty.
            int TokenLength = TokenSubstring(SB, TokenId, out TokenStart);
            SBToken.Length = 0;
            int End = TokenStart + TokenLength;
            for (int I = TokenStart; I < End; I++)
            {
                SBToken.Append(SB[I]);
            }
        }

        public static int TokenSubstring(string S, int TokenId, out int TokenStart)
        {
            return TokenSubstring(S, 0, TokenId, out TokenStart);
        }

        /// <summary>
        /// Returns the length of token number TokenId (counting from 0) and sets TokenStart to its
        /// offset. Blanks, commas, CR, form feed and the end-of-line markup all separate tokens,
        /// and runs of them count as one separator. Reaching the end-of-line markup before the
        /// token ends the search and returns 0. A quoted token returns its inner text without the
        /// quotes, and an empty pair of quotes still counts as a token of length 0. On not found,
        /// the return value is 0, and TokenStart is -1 or the start of a partial token.
        /// </summary>
        public static int TokenSubstring(string S, int Start, int TokenId, out int TokenStart)
        {
            TokenStart = -1;	// Set TokenStart to undefined.
            int TokenEnd = -1;

            int Length = S.Length;
            int I = Start;
            while (I < Length)
            {
                char C = S[I];
                switch (C)
                {
                    case Blank:
                    case Comma:
                    case FF:
                    case CR:
                    case EndLine:
                        if (TokenStart >= 0)
                        {						// Check if End of Token.
                            if (--TokenId < 0)
                            {
                                TokenEnd = I;
                                I = TokenEnd - TokenStart;
                                return I;
                            }
                            TokenStart = -1;
                        }
                        if (C == EndLine)
                            return 0;				// Abort if End of Record Found
                        I++;
                        break;

                    case DoubleQuote:					// Handle double quoted strings.
                        if (TokenStart == -1)
                        {	// Discount outside the quotes for length.
                            int QuotedLength = 0;
                            // Measures up to the closing quote. If no closing quote exists, the
                            // token runs to the end of the text.
                            for (int J = I + 1; J < Length; J++)
                            {
                                if (S[J] == DoubleQuote) break;
                                QuotedLength++;
                            }
                            if (--TokenId < 0)
                            {
                                TokenStart = I + 1;
                                return QuotedLength;
                            }
                            I += QuotedLength + 2;
                        }
                        else
                            I++;
                        break;

                    default:
                        if (TokenStart == -1)
                            TokenStart = I;
                        I++;
                        break;
                }
            }
            // A token that runs to the end of the text is accepted here only when the count has
            // reached it. This string version accepts TokenId <= 0, while the StringBuilder
            // version requires exactly 0.
            if (TokenStart != -1 && TokenId <= 0)
            {
                TokenEnd = Length;
                I = TokenEnd - TokenStart;
                return I;
            }

            return 0;
        }

        public static int TokenSubstring(StringBuilder SB, int TokenId, out int TokenStart)
        {
            return TokenSubstring(SB, 0, TokenId, out TokenStart);
        }

        /// <summary>
        /// Same rules as the string version, except for the final end-of-text check, which requires
        /// TokenId == 0.
        /// </summary>
        public static int TokenSubstring(StringBuilder SB, int Start, int TokenId, out int TokenStart)
        {
            TokenStart = -1;	// Set TokenStart to undefined.
            int TokenEnd = -1;

            int Length = SB.Length;
            int I = Start;
            while (I < Length)
            {
                char C = SB[I];
                switch (C)
                {
                    case Blank:
                    case Comma:
                    case FF:
                    case CR:
                    case EndLine:
                        if (TokenStart >= 0)
                        {						// Check if End of Token.
                            if (--TokenId < 0)
                            {
                                TokenEnd = I;
                                I = TokenEnd - TokenStart;
                                return I;
                            }
                            TokenStart = -1;
                        }
                        if (C == EndLine)
                            return 0;				// Abort if End of Record Found
                        I++;
                        break;

                    case DoubleQuote:					// Handle double quoted strings.
                        if (TokenStart == -1)
                        {	// Discount outside the quotes for length.
                            int QuotedLength = 0;
                            for (int J = I + 1; J < Length; J++)
                            {
                                if (SB[J] == DoubleQuote) break;
                                QuotedLength++;
                            }
                            if (--TokenId < 0)
                            {
                                TokenStart = I + 1;
                                return QuotedLength;
                            }
                            I += QuotedLength + 2;
                        }
                        else
                            I++;
                        break;

                    default:
                        if (TokenStart == -1)
                            TokenStart = I;
                        I++;
                        break;
                }
            }
            if (TokenStart != -1 && TokenId == 0)
            {
                TokenEnd = Length;
                I = TokenEnd - TokenStart;
                return I;
            }

            return 0;
        }

        /// <summary>
        /// String translation from left to right using the same-sized character arrays.  In place replacement.
        /// </summary>
        /// <param name="SB">String builder to be translated.</param>
        /// <param name="ToString">String containing characters to be inserted into the string builder.</param>
        /// <param name="FromString">String containing characters to be removed from string builder.</param>
        public static void Translate(StringBuilder SB, string ToString, string FromString)
        {
            // Unequal lengths are only reported. The loop then indexes ToString by FromString's
            // length.
            if (ToString.Length != FromString.Length)
            {
                Debug.SignalError("Translate: Unequal replacement strings : <" + ToString + "> <" + FromString);
            }
            int MaxIndex = FromString.Length;
            // The replacements run one after another over the whole builder, so a character
            // produced by an earlier pair can be changed again by a later one. With From "ab" and
            // To "bc", "a" becomes "b" and then "c".
            for (int I = 0; I < MaxIndex; I++)
            {
                SB.Replace(FromString[I], ToString[I]);
            }
        }

        /// <summary>
        /// Trim blanks from left and right of string builder
        /// </summary>
        /// <param name="SB">String builder to be trimmed.</param>
        /// <returns></returns>
        public static StringBuilder Trim(StringBuilder SB)
        {
            // Trimming the end first makes the later Remove at the start shift fewer characters.
            TrimEnd(SB);
            TrimStart(SB);
            return SB;
        }

        /// <summary>
        /// Trim blanks from left end of string builder
        /// </summary>
        /// <param name="SB">String builder to be trimmed.</param>
        public static void TrimStart(StringBuilder SB)
        {
            int I = SB.Length;				// Initial value if all blanks
            int MaxIndex = SB.Length;
            for (int J = 0; J < MaxIndex; J++)
            {
                if (!Char.IsWhiteSpace(SB[J]))
                {
                    I = J;
                    break;
                }
            }
            SB.Remove(0, I);
        }

        public static int TrimStartPos(StringBuilder SB, int Start, int Length)
        {
            // When the span is all whitespace, this returns Start, so callers cannot tell an empty
            // span from one that starts with text.
            int TrimPos = Start;				// Initial value if all blanks

            int I = Start + Length;
            for (int J = Start; J < I; J++)
            {
                if (!Char.IsWhiteSpace(SB[J]))
                {
                    TrimPos = J;
                    break;
                }
            }
            return TrimPos;
        }


        /// <summary>
        /// Trim blanks from right end of string builder
        /// </summary>
        /// <param name="SB">String builder to be trimmed.</param>
        public static void TrimEnd(StringBuilder SB)
        {
            int I = 0;
            for (int J = SB.Length - 1; J >= 0; J--)
            {
                if (!Char.IsWhiteSpace(SB[J]))
                {
                    I = J + 1;
                    break;
                }
            }
            SB.Length = I;
        }

        public static int TrimEndPos(StringBuilder SB, int Start, int Length)
        {
            // When the span is all whitespace, this returns the span's last index. For Length 0 it
            // returns Start - 1.
            int TrimPos = Start + Length - 1;				// Initial value if all blanks

            for (int I = TrimPos; I >= Start; I--)
            {
                if (!Char.IsWhiteSpace(SB[I]))
                {
                    TrimPos = I;
                    break;
                }
            }
            return TrimPos;
        }

        /// <summary>
        /// Search string builder instance for characters that are not
        /// in the Verify set.
        /// </summary>
        /// <param name="SB">String builder to be verified.</param>
        /// <param name="Characters">Set of characters which are accepted.</param>
        /// <returns>Returns -1 if only good characters found in SB, otherwise returns index of first unacceptable character.</returns>
        public static int Verify(StringBuilder SB, string Characters)
        {
            // Checks the whole builder. For an empty builder IndexEnd is -1, so the result is -1
            // (all good).
            return Verify(SB, 0, SB.Length - 1, Characters);
        }

        /// <summary>
        /// Search string builder instance for characters that are not
        /// in the Verify set.
        /// </summary>
        /// <param name="SB">String builder to be verified.</param>
        /// <param name="IndexStart">Search start index within the string builder, inclusive.</param>
        /// <param name="IndexEnd">Search end index within string builder, inclusive.</param>
        /// <param name="Characters">Set of characters which are accepted.</param>
        /// <returns>Returns -1 if only good characters found in SB in the index span, otherwise returns index of first unacceptable character.</returns>
        public static int Verify(StringBuilder SB, int IndexStart, int IndexEnd, string Characters)
        {
            // IndexEnd is inclusive.
            for (int I = IndexStart; I <= IndexEnd; I++)
            {
                if (Characters.IndexOf(SB[I]) == -1) return I;
            }
            return -1;
        }

        /// <summary>
        /// Shared scratch buffer behind PascalUnicodeStringToString. Each call overwrites it, so a
        /// nested or concurrent conversion would corrupt the text of the outer one.
        /// </summary>
        private static StringBuilder SBU = new StringBuilder(10);	// local temporary string for conversion to Unicode, usage has no recursion.

        // Used for accessing the MessageBox queue for form interprocess communication with messages.
        static Microsoft.WindowsCE.Forms.Message WinMsg = Microsoft.WindowsCE.Forms.Message.Create((IntPtr)0, 0, (IntPtr)0, (IntPtr)0);
    }
}
