using System;
using System.Text;

namespace ValteTia
{
    /// <summary>
    /// Character classes, lower casing and the OLB Greek and Hebrew font encodings.
    ///
    /// Greek and Hebrew module text is stored as ASCII letters, one letter for each Greek or Hebrew
    /// letter, inside the Greek (U+FF4B) and Hebrew (U+FF4C) format code toggles. Characters not
    /// in a table (blanks, digits, punctuation, format codes, unused letters) are the same in both
    /// encodings.
    ///
    /// OLB Greek (a capital letter is the upper case ASCII letter; 'j' and 'V' are unused):
    ///   a alpha   U+03B1   b beta    U+03B2   g gamma   U+03B3   d delta   U+03B4
    ///   e epsilon U+03B5   z zeta    U+03B6   h eta     U+03B7   q theta   U+03B8
    ///   i iota    U+03B9   k kappa   U+03BA   l lambda  U+03BB   m mu      U+03BC
    ///   n nu      U+03BD   x xi      U+03BE   o omicron U+03BF   p pi      U+03C0
    ///   r rho     U+03C1   s sigma   U+03C3   v final sigma U+03C2  t tau U+03C4
    ///   u upsilon U+03C5   f phi     U+03C6   c chi     U+03C7   y psi     U+03C8
    ///   w omega   U+03C9
    ///   A-I, K-U, W-Z as the lower case letters, U+0391-U+03A9.
    ///
    /// OLB Hebrew (upper case marks the final forms; other letters are unused):
    ///   a aleph   U+05D0   b bet     U+05D1   g gimel   U+05D2   d dalet   U+05D3
    ///   h he      U+05D4   w vav     U+05D5   z zayin   U+05D6   x het     U+05D7
    ///   j tet     U+05D8   y yod     U+05D9   k kaf     U+05DB   K final kaf U+05DA
    ///   l lamed   U+05DC   m mem     U+05DE   M final mem U+05DD n nun     U+05E0
    ///   N final nun U+05DF s samekh  U+05E1   e ayin    U+05E2   p pe      U+05E4
    ///   P final pe U+05E3  c tsadi   U+05E6   C final tsadi U+05E5 q qof   U+05E7
    ///   r resh    U+05E8   f sin     U+FB2B   v shin    U+FB2A   t tav     U+05EA
    /// </summary>
    public class DBFontsMap
    {
        // The tables are parallel: the character at a position in one string is the same letter as
        // the character at that position in the other.
        private const string OlbGreek = "abgdezhqiklmnxoprsvtufcywABGDEZHQIKLMNXOPRSTUFCYW";
        private const string UnicodeGreek =
            "\u03B1\u03B2\u03B3\u03B4\u03B5\u03B6\u03B7\u03B8\u03B9\u03BA\u03BB\u03BC\u03BD" +
            "\u03BE\u03BF\u03C0\u03C1\u03C3\u03C2\u03C4\u03C5\u03C6\u03C7\u03C8\u03C9" +
            "\u0391\u0392\u0393\u0394\u0395\u0396\u0397\u0398\u0399\u039A\u039B\u039C\u039D" +
            "\u039E\u039F\u03A0\u03A1\u03A3\u03A4\u03A5\u03A6\u03A7\u03A8\u03A9";

        private const string OlbHebrew = "abgdhwzxjykKlmMnNsepPcCqrfvt";
        private const string UnicodeHebrew =
            "\u05D0\u05D1\u05D2\u05D3\u05D4\u05D5\u05D6\u05D7\u05D8\u05D9\u05DB\u05DA\u05DC" +
            "\u05DE\u05DD\u05E0\u05DF\u05E1\u05E2\u05E4\u05E3\u05E6\u05E5\u05E7\u05E8\uFB2B" +
            "\uFB2A\u05EA";

        private const char Apostrophe = '\'';

        public static char ToLocalLower(char C)
        {
            return Char.ToLowerInvariant(C);
        }

        /// <summary>
        /// Lower-cases SB in place.
        /// </summary>
        public static void ToLocalLower(StringBuilder SB)
        {
            for (int I = 0; I < SB.Length; I++)
                SB[I] = ToLocalLower(SB[I]);
        }

        public static bool IsLocalDigit(char C)
        {
            return Char.IsDigit(C);
        }

        /// <summary>
        /// The format codes are full width lower case letters to Char, so they are excluded here and
        /// in IsLocalAlpha.
        /// </summary>
        public static bool IsLocalLower(char C)
        {
            return Char.IsLower(C) && !Fonts.IsFormatCode(C);
        }

        public static bool IsLocalAlpha(char C)
        {
            return Char.IsLetter(C) && !Fonts.IsFormatCode(C);
        }

        /// <summary>
        /// A character that belongs to a word: a letter, a digit or the ASCII apostrophe.
        /// </summary>
        public static bool IsLocalTokenCharacter(char C)
        {
            return IsLocalAlpha(C) || IsLocalDigit(C) || C == Apostrophe;
        }

        /// <summary>
        /// Converts the Unicode Greek letters of SB to OLB Greek in place.
        /// </summary>
        public static void ConvertUnicodeToOlbGreek(StringBuilder SB)
        {
            for (int I = 0; I < SB.Length; I++)
            {
                int Index = UnicodeGreek.IndexOf(SB[I]);
                if (Index >= 0) SB[I] = OlbGreek[Index];
            }
        }

        public static char FromOlbGreekToUnicode(char C)
        {
            int Index = OlbGreek.IndexOf(C);
            return Index >= 0 ? UnicodeGreek[Index] : C;
        }

        public static char FromOlbHebrewToUnicode(char C)
        {
            int Index = OlbHebrew.IndexOf(C);
            return Index >= 0 ? UnicodeHebrew[Index] : C;
        }

        /// <summary>
        /// True when SB is not empty and all its characters are letters.
        /// </summary>
        public bool IsAlpha(StringBuilder SB)
        {
            for (int I = 0; I < SB.Length; I++)
            {
                if (!IsLocalAlpha(SB[I])) return false;
            }
            return SB.Length > 0;
        }

        /// <summary>
        /// Lower-cases SB in place.
        /// </summary>
        public void ToLower(StringBuilder SB)
        {
            ToLocalLower(SB);
        }
    }
}
