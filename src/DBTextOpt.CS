using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace ValteTia
{
    public partial class DBTextOpt : BaseClass
    {
        private const int ArrayBase = 128;

        private const int ArrayMembers = 896;
        private const int HotTokenSize = 10;

        private const int HotTokenSizeU = 19;

        public const char Quote = '\'';
        #region Local Variables

        private const char AsciiClosingQuote = '\'';

        private const char Ascii2ClosingQuote = '\u0091';

        private const char AsciiOpeningQuote = '`';

        private const char Ascii2OpeningQuote = '\u0092';
        public const char AsciiDash = '-';

        private const char Ascii2Dash = '\u0096';

        private const char AsciiParaGraphMarker = '\u0014';

        private const char AsciiItalicOn = '[';
        private const char AsciiItalicOff = ']';

        private const char AnsiOpeningQuote = '‘';

        public const char AnsiClosingQuote = '’';

        public const char AnsiOpeningDoubleQuoteChar = '“';

        public const char AnsiDash = '–';

        public const char AnsiLongDashChar = '—';

        private const char AnsiParaGraphMarker = '¶';
        private const char AnsiItalicOn = 'ｔ';

        private const char AnsiItalicOff = 'ｔ';

        private unsafe struct TTextOpt
        {
            public int Count;

            public fixed int Keys[ArrayMembers];

            public fixed byte CaseTables[ArrayMembers];

            public fixed byte PascalStrings[ArrayMembers * HotTokenSize];
        }

        private unsafe struct TTextOptU
        {
            public int Count;

            public fixed int Keys[ArrayMembers];

            public fixed byte CaseTables[ArrayMembers];

            public fixed byte PascalUnicodeStrings[ArrayMembers * HotTokenSizeU];
        }
        #endregion

        private int[] Key;
        private bool[] CaseTable;
        private string[] Words;

        /// <summary>
        /// Highly optimized ToWindowsToken - Returns the same string if it didn't change
        /// </summary>
        /// <returns> Windows version of the token.
        /// </returns>
        public static string ConvertToWindowsToken(string token, TNoteType noteType)
        {
            _token.Length = 0;
            _token.Append(token);
            ConvertToWindowsToken(_token, noteType);
            //Return the same string if it didn't change
            return Common.Compare(_token, token) == 0 ? token : _token.ToString();
        }

        public static void ConvertToWindowsToken(StringBuilder token, TNoteType noteType)
        {
            char saved = token[1];
            token[1] = '*';
            Common.ReplaceString(token, Ascii2Dash, AsciiDash);
            //Replace ASCII characters with ANSI characters
            Common.ReplaceString(token, AsciiLongDash, AnsiLongDash);
            token = BTFormatCodes(token);
            Common.ReplaceString(token, Ascii2ClosingDoubleQuote, AsciiClosingDoubleQuote);
            Common.ReplaceString(token, Ascii2OpeningDoubleQuote, AsciiOpeningDoubleQuote);
            Common.ReplaceString(token, Ascii2ClosingQuote, AsciiClosingQuote);
            Common.ReplaceString(token, Ascii2OpeningQuote, AsciiOpeningQuote);
            // Convert the ASCII quote to matched smart open and closing quotes
            Common.ReplaceString(token, AsciiOpeningDoubleQuote, AnsiOpeningDoubleQuote);
            Common.ReplaceString(token, AsciiOpeningQuote, AnsiOpeningQuote);
            Common.ReplaceString(token, AsciiClosingDoubleQuote, AnsiClosingDoubleQuote);
            Common.ReplaceString(token, AsciiClosingQuote, AnsiClosingQuote);

            if (noteType == TNoteType.Vsn)
            {
                // Replace with font
                Common.ReplaceString(token, AsciiItalicOn, AnsiItalicOn);
                Common.ReplaceString(token, AsciiItalicOff, AnsiItalicOff);
                Common.ReplaceString(token, AsciiSmallFontOn, AnsiSmallFontOn);
                Common.ReplaceString(token, AsciiSmallFontOff, AnsiSmallFontOff);
            }

            Common.ReplaceString(token, AsciiDitto, AnsiDitto);
            Common.ReplaceString(token, AsciiDash, AnsiDash);

            //Replace Footnote markers
            Common.ReplaceString(token, AsciiFootnoteBeginMarker, AnsiFootnoteBeginMarker);
            Common.ReplaceString(token, AsciiFootnoteEndMarker, AnsiFootnoteEndMarker);
            Common.ReplaceString(token, G.EndOfRecordMark, 'ｇ');
            Common.ReplaceString(token, OldFootnoteBegin, NewFootnoteBegin);
            Common.ReplaceString(token, OldFootnoteEnd, NewFootnoteEnd);
            token[1] = saved;
        }

        private const string AsciiDitto = "...";
        private const string AsciiOpeningDoubleQuote = "``";
        private const string Ascii2OpeningDoubleQuote = "\u0093";
        private const string AsciiClosingDoubleQuote = "''";

        private const string Ascii2ClosingDoubleQuote = "\u0094";
        private const string AsciiLongDash = "--";
        private const string AsciiSmallFontOn = "<<";

        private const string AsciiSmallFontOff = ">>";

        private static readonly string AsciiFootnoteBeginMarker = "{";

        private static readonly string AsciiFootnoteEndMarker = "}";

        private const string AnsiDitto = "…";

        private const string AnsiOpeningDoubleQuote = "“";

        private const string AnsiClosingDoubleQuote = "”";
        public static readonly string AnsiLongDash = "—";

        private static readonly string AnsiSmallFontOn = "ｏ";

        private static readonly string AnsiSmallFontOff = "ｏ";

        private static readonly string AnsiFootnoteBeginMarker = "ｖ" + "{";

        private static readonly string AnsiFootnoteEndMarker = "}" + "ｖ";

        public static readonly string[] AnsiCharStrings =
        {
            AnsiDitto,
            "‘",
            "’",
            AnsiOpeningDoubleQuote,
            AnsiClosingDoubleQuote,
            "–",
            AnsiLongDash
        };

        public static readonly char[] AnsiChars =
        {
            AnsiDitto[0],
            '‘',
            '’',
            AnsiOpeningDoubleQuote[0],
            AnsiClosingDoubleQuote[0],
            '–',
            AnsiLongDash[0]
        };

        private static StringBuilder _token = new StringBuilder(32);

        private const string OldFootnoteBegin = "{" + "ｑ";
        private const string OldFootnoteEnd = "ｑ" + "}";
        private static readonly string NewFootnoteBegin = "ｑ" + "{";
        private static readonly string NewFootnoteEnd = "}" + "ｑ";
        private static readonly char[] AsciiChars =
        {
            AnsiDitto[0],
            AsciiClosingQuote,
            '\'',
            AsciiClosingDoubleQuote[0],
            AsciiClosingDoubleQuote[0],
            AsciiDash,
            AsciiLongDash[0]
        };

        /// <summary>
        /// Convert escaped BT format codes into internal marker characters
        /// </summary>
        public static StringBuilder BTFormatCodes(StringBuilder word)
        {
            StringBuilder retval = word;

            int backSlashPos = Common.Pos('\\', retval);
            if (backSlashPos < 0) // No backslash in this string
                return retval;

            // XLat BT 4.0 escaped codes
            for (int i = backSlashPos; i < retval.Length - 1; i++)
            {
                if (retval[i] == '\\')
                {
                    int n = G.FormatCodes.IndexOf(retval[i + 1]);
                    if (n >= 0)
                    {
                        retval.Remove(i, 1);
                        retval[i] = (char) (G.FCBase + n); // 65351
                    }
                }
            }
            return retval;
        }

        static unsafe DBTextOpt()
        {
            AsciiFootnoteBeginMarker = char.ToString('{');
            AsciiFootnoteEndMarker = char.ToString('}');
            AnsiSmallFontOn = char.ToString('ｏ');
            AnsiSmallFontOff = char.ToString('ｏ');
            AnsiFootnoteBeginMarker = char.ToString('ｖ') + char.ToString('{');
            AnsiFootnoteEndMarker = char.ToString('}') + char.ToString('ｖ');
            AnsiCharStrings = new[]
            {
                AnsiDitto,
                AnsiOpeningQuote.ToString(),
                AnsiClosingQuote.ToString(),
                AnsiOpeningDoubleQuote,
                AnsiClosingDoubleQuote,
                AnsiDash.ToString(),
                AnsiLongDash
            };
            AnsiChars = new[]
            {
                AnsiDitto[0],
                AnsiOpeningQuote,
                AnsiClosingQuote,
                AnsiOpeningDoubleQuote[0],
                AnsiClosingDoubleQuote[0],
                AnsiDash,
                AnsiLongDash[0]
            };
            if (sizeof(TTextOpt) != 4 + 3584 + 896 + 8960)
                Debug.SignalError("DBTextOpt: TTextOpt structure mismatch");

            if (sizeof(TTextOptU) != 4 + 3584 + 896 + 17024)
                Debug.SignalError("DBTextOpt: TTextOptU structure mismatch");
        }

        public unsafe DBTextOpt(String filePath)
        {
            InitializeDataStructures();
            if (IO.FileExists(filePath))
            {
                byte[] byteBuffer = IO.ReadFileIntoMemory(filePath, 1);
                if (IO.FileLength(filePath) == sizeof(TTextOpt))
                {
                    ConvertDataStructureToCS(byteBuffer);
                }
                else
                {
                    ConvertDataStructureToCSU(byteBuffer);
                }
            }
        }

        private unsafe void ConvertDataStructureToCS(byte[] Buffer)
        {
            fixed (byte* p = Buffer)
            {
                TTextOpt* TextOpt = (TTextOpt*)p;
                AllocateDataStructures(TextOpt->Count, TextOpt->Keys, TextOpt->CaseTables);
                for (int i = 0; i < Words.Length; i++)
                    Words[i] = Common.PascalStringToString(TextOpt->PascalStrings + i * HotTokenSize);
            }
        }

        private unsafe void ConvertDataStructureToCSU(byte[] Buffer)
        {
            fixed (byte* p = Buffer)
            {
                TTextOptU* TextOpt = (TTextOptU*)p;
                AllocateDataStructures(TextOpt->Count, TextOpt->Keys, TextOpt->CaseTables);
                for (int i = 0; i < Words.Length; i++)
                    Words[i] = Common.PascalUnicodeStringToString(TextOpt->PascalUnicodeStrings + i * HotTokenSizeU);
            }
        }

        private unsafe void AllocateDataStructures(int Count, int* Keys, byte* CaseTables)
        {
            Key = new int[Count];
            CaseTable = new bool[Count];
            Words = new string[Count];
            for (int i = 0; i < Count; i++)
            {
                Key[i] = Keys[i];
                CaseTable[i] = CaseTables[i] != 0;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (!Disposed)
            {
                InitializeDataStructures();
            }
            Disposed = true;
        }

        private void InitializeDataStructures()
        {
            Key = null;
            CaseTable = null;
            Words = null;
        }

        public int LookupTokenInTextOptCache(StringBuilder token)
        {
            int retval = -1;
            if (Words != null)
            {
                int low = Words.GetLowerBound(0), high = Words.GetUpperBound(0);
                while (high - low > 1)
                {
                    int index = (high + low)/2;
                    if (Common.Compare(token, Words[index]) >= 0)
                    {
                        low = index;
                    }
                    else
                    {
                        high = index;
                    }
                }

                if (Common.Compare(token, Words[low]) == 0)
                {
                    retval = Key[low];
                }
                else if (Common.Compare(token, Words[high]) == 0)
                {
                    retval = Key[high];
                }
            }
            return retval;
        }

        public string LookupTokenIdInTextOptCache(int tokenId, out bool _case)
        {
            string retval = null;
            _case = false;
            if (Key != null)
            {
                int index = Array.BinarySearch(Key, tokenId);
                if (index >= Key.GetLowerBound(0))
                {
                    _case = !CaseTable[index];
                    retval = Words[index];
                }
            }
            return retval;
        }

        public static void FreeAndNull(ref DBTextOpt Object)
        {
            if (Object != null) Object.Dispose();
            Object = null;
        }

        /// <summary>
        /// This function designed to work for switch statements ONLY,
        /// so we don't have to waste tons of time writing extra cases
        /// for ANSI characters...
        /// </summary>
        public static char MapAnsiToAsciiForSwitchStatement(char c)
        {
            char retval = c;
            if (c > 256)
            {
                for (int i = AnsiChars.GetLowerBound(0); i <= AnsiChars.GetUpperBound(0); i++)
                {
                    if (AnsiChars[i] == c)
                    {
                        retval = AsciiChars[i];
                        break;
                    }
                }
            }
            return retval;
        }
    }
}
