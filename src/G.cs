/*
 * Holds program-wide constants and lookup tables. It defines window message ids counted up from
 * WM_USER, paragraph and font style codes in a run of characters starting at FCFormatBase, and a
 * flags enum for combined font styles. It also defines text markers and the moduli used to pack
 * two numbers into one int. The static constructor fills Numbers with the text of 0 through
 * MaximumNumberofVerses and FormatCodeNames with one name per code offset. FormatCodeToString
 * reads FormatCodeNames, and FCFontStyleToString spells out a set of style flags.
 */
using System;
using ValteTia;
using ValteTia.Resources;


namespace ValteTia
{
  public static class G
  {
    // Public constants

    public const int WM_User = 0 + 1024; //( = $400 = WM_USER). 
      // Bottom of Reserved Microsoft Region.  

    public const int WM_FormSearch = WM_User;
    /// <summary>
    /// Each message gets its own id counted up from WM_User; for example, WM_FormBook is 1033, the
    /// id FormBook passes when it closes with a pick. New ids must go past WM_User + 14 so that
    /// none collide.
    /// </summary>
    public const int WM_FormSearchSetLowerRange = WM_User + 1;
    public const int WM_FormSearchSetUpperRange = WM_User + 2;
    public const int WM_FormSearchSetInputFocus = WM_User + 3;
    public const int WM_FormPassageShowPassage = WM_User + 4;
    public const int WM_FormPassageShowCommentary = WM_User + 5;
    public const int WM_FormBookmark = WM_User + 6;
    public const int WM_FormLibrary = WM_User + 7;
    public const int WM_PaintTextBox = WM_User + 8;
    public const int WM_FormBook = WM_User + 9;
    public const int WM_Hypertext = WM_User + 10;
    public const int WM_FormSelectItem = WM_User + 11;
    public const int WM_FormLibraryOpen = WM_User + 12;
    public const int WM_FormLibraryView = WM_User + 13;
    public const int WM_FormSearchShow = WM_User + 14;

    // File constants
    public const int UShortSize = 2;
    /// <summary>
    /// Byte widths that match the C# ushort and int types.
    /// </summary>
    public const int IntSize = 4;

    // Integer Constants
    public const int Undefined = -1;

    public const int MaximumSearchVerses = 256;
    public const int MaximumXrefVerses = 128;
    public const int MinimumArrayAllocation = 32;


    // Format Codes
    public const string FormatCodes = "&+=-~^;.!$\\_%@";


    // Format Codes File
    public const int HangingIndentValue = 3;


    // Constants for Paragraph Formatting
    public const char FCFormatBase = '\xff40';
    // "｀" Undefined Paragraph Style String
    public const char FCUndefinedParagraph = FCFormatBase;
    // "a" HangingIndent
    public const char FCHangingIndentParagraph = '\xff41';
    // "a" PoetryFormat
    public const char FCPoetryFormatParagraph = FCHangingIndentParagraph;
    // "b" QuotedParagraph
    public const char FCQuotedParagraph = '\xff42';
    // "c" FootnoteParagraph
    public const char FCFootnoteParagraph = '\xff43';
    // "d" BlockParagraph
    public const char FCBlockParagraph = '\xff44';
    // "e" IndentedParagraph
    public const char FCIndentedParagraph = '\xff45';
    // "f" FixedFormatParagraph
    public const char FCFixedFormatParagraph = '\xff46';
    /// <summary>
    /// Paragraph styles run from FCHangingIndentParagraph to FCFixedFormatParagraph. FCFormatBase
    /// itself is the undefined style and lies outside this range.
    /// </summary>
    public const char LowestParagraphStyleCode = FCHangingIndentParagraph;
    public const char HighestParagraphStyleCode = FCFixedFormatParagraph;


    // Constants for FontStyle &Formatting

    public const UInt16 FCBase = '\xff47';
    // "g" New Line
    public const char FCNewLine = '\xff47';
    // "h" VariableFormat
    public const char FCVariableFormat = (char)(FCNewLine + 1);
    // "i" PoetryFormat
    public const char FCPoetryFormat = (char)(FCVariableFormat + 1);
    // "j" FixedFormat
    public const char FCFixedFormat = (char)(FCPoetryFormat + 1);
    // "k" Greek 
    public const char FCGreek = (char)(FCFixedFormat + 1);
    // "l" Hebrew
    public const char FCHebrew = (char)(FCGreek + 1);
    // "m" Latin
    public const char FCLatin = (char)(FCHebrew + 1);
    // "n" Version
    public const char FCVersion = (char)(FCLatin + 1);
    // "o"  Small Font
    public const char FCSmallFont = (char)(FCVersion + 1);
    // "p"  Large Font
    public const char FCLargeFont = (char)(FCSmallFont + 1);
    // "q" OlbBold
    public const char FCOlbBold = (char)(FCLargeFont + 1);
    // "r" OlbBoldUnderline
    public const char FCOlbBoldUnderline = (char)(FCOlbBold + 1);
    // "s"  Underline
    public const char FCUnderline = (char)(FCOlbBoldUnderline + 1);
    // "t" Italic
    public const char FCItalic = (char)(FCUnderline + 1);
    // "u" Bold
    public const char FCBold = (char)(FCItalic + 1);
    // "v" Footnote
    public const char FCFootnote = (char)(FCBold + 1);
    // "w" Verse Highlight
    public const char FCVerseHighlight = (char)(FCFootnote + 1);
    // "x" Strong's Numbers
    public const char FCStrongsNumbers = (char)(FCVerseHighlight + 1);
    /// <summary>
    /// The font style range starts at FCFixedFormat, so FCNewLine, FCVariableFormat and
    /// FCPoetryFormat fall below it.
    /// </summary>
    public const char LowestFontStyleCode = FCFixedFormat;
    public const char HighestFontStyleCode = FCStrongsNumbers;

    public const char EndOfRecordMark = '\x1f'; // char(31)

    public const char FormatMarker = '\\'; // see RTF
    /// <summary>
    /// FormBook packs a module number and a chapter into one int as module * 100000 + chapter, so a
    /// chapter must stay below 100000. For example, 300042 means module 3, chapter 42.
    /// </summary>
    public const int NoteFileModulus = 100000;
    public const int ImageModulus = 1000000;
    public const char CrossReferenceMarker = '#';
    public const char VersionMarker = '/';
    public const char UserCompiledTextModule = '_';
    public const char LineFeed = '\x0A';
    public const char CarriageReturn = '\x0D';
    public const string NewLine = "\r\n";
    public const char CommentIndicator = '*';
    public const string Blank = " ";
    public const char BlankChar = ' ';
    public const string Slash = "/";
    public const int EmptyLength = 0;
    public const int ZeroInt = 0;
    // Codes met in cross-reference notes
    public const char XrefCode = CrossReferenceMarker;
    public const char StarCode = CommentIndicator;
    public const char PCode = FCNewLine;
    public const char QuotationCode = '"';
    public const char RslashCode = FormatMarker;
    /// <summary>
    /// Sizes Numbers to 287 entries, for 0 through 286.
    /// </summary>
    private const int MaximumNumberofVerses = 286;

    /// <summary>
    /// Values can be combined; each named value other than Default is a distinct power of two, from
    /// 1 to 16384.
    /// </summary>
    [Flags]
    public enum FCFontStyle
    {
        Default = 0,  //$00000;

          // Font Styles
        Greek = 1 /*$000001;*/,
        Hebrew = 2 /*$000002;*/,
        Latin = 4 /*$000004;*/,
        Version = 8 /*$000008;*/,
        SmallFont = 16 /*$000010;*/,
        LargeFont = 32 /*$000020;*/,
        Footnote = 64 /*$000040;*/,
        OlbBold = 128 /*$000080;*/,
        OlbBoldUnderline = 256 /*$000100;*/,
        Underline = 512 /*$000200;*/,
        Italic = 1024 /*$000400;*/,
        Bold = 2048 /*$000800;*/,
        VerseHighlight = 4096 /*$001000;*/,
        StrongsNumbers = 8192 /*$002000;*/,
        FixedFont = 16384 /*$004000;*/
    } // FCFontStyle


    /// <summary>
    /// Evaluates to "-1".
    /// </summary>
    public static readonly string UndefinedString = G.Undefined.ToString();
    public static readonly string EmptyString = string.Empty;
    public static readonly string NullString = "*";
    public static readonly string[] Numbers;
    public static char[] _c = new char[1];

    public static readonly string[] FormatCodeNames;


    /// <summary>
    /// To STring for G.FCFontStyle
    /// Debuging use only
    /// Spread FCFormatStyle values into a string
    /// </summary>
    /// <param name="Style"></param>
    /// <returns>string or "Default"</returns>
    public static string FCFontStyleToString(G.FCFontStyle Style)
    {
        // Each set flag appends its name with a leading space, and Trim removes the first one at
        // the end. Greek | Bold (2049) gives "Greek Bold". A value of 0, or one with only bits
        // outside the enum such as 32768, gives "Default".
        string Font = G.EmptyString;
        if ((((int)(G.FCFontStyle.Greek) & (int)Style)) == (int)G.FCFontStyle.Greek)
            Font += " Greek";
        if ((((int)(G.FCFontStyle.Hebrew) & (int)Style)) == (int)G.FCFontStyle.Hebrew)
            Font += " Hebrew";
        if ((((int)(G.FCFontStyle.Latin) & (int)Style)) == (int)G.FCFontStyle.Latin)
            Font += " Latin";
        if ((((int)(G.FCFontStyle.Version) & (int)Style)) == (int)G.FCFontStyle.Version)
            Font += " Version";
        if ((((int)(G.FCFontStyle.SmallFont) & (int)Style)) == (int)G.FCFontStyle.SmallFont)
            Font += " SmallFont";
        if ((((int)(G.FCFontStyle.LargeFont) & (int)Style)) == (int)G.FCFontStyle.LargeFont)
            Font += " LargeFont";
        if ((((int)(G.FCFontStyle.Footnote) & (int)Style)) == (int)G.FCFontStyle.Footnote)
            Font += " Footnote";
        if ((((int)(G.FCFontStyle.OlbBold) & (int)Style)) == (int)G.FCFontStyle.OlbBold)
            Font += " OlbBold";
        if ((((int)(G.FCFontStyle.OlbBoldUnderline) & (int)Style)) == (int)G.FCFontStyle.OlbBoldUnderline)
            Font += " OlbBoldUnderline";
        if ((((int)(G.FCFontStyle.Underline) & (int)Style)) == (int)G.FCFontStyle.Underline)
            Font += " Underline";
        if ((((int)(G.FCFontStyle.Italic) & (int)Style)) == (int)G.FCFontStyle.Italic)
            Font += " Italic";
        if ((((int)(G.FCFontStyle.Bold) & (int)Style)) == (int)G.FCFontStyle.Bold)
            Font += " Bold";
        if ((((int)(G.FCFontStyle.VerseHighlight) & (int)Style)) == (int)G.FCFontStyle.VerseHighlight)
            Font += " VerseHighlight";
        if ((((int)(G.FCFontStyle.StrongsNumbers) & (int)Style)) == (int)G.FCFontStyle.StrongsNumbers)
            Font += " StrongsNumbers";
        if ((((int)(G.FCFontStyle.FixedFont) & (int)Style)) == (int)G.FCFontStyle.FixedFont)
            Font += " FixedFont";
        if (!IsStringAssigned(Font))
            return "Default";
        return Font.Trim();
    } // FCFontStyleToString


    /// <summary>
    /// Returns the string of 'FormatCodeNames' element selected by
    /// the code minus FCFormatBase.
    /// </summary>
    /// <param name="Code">
    /// Format code to identify.
    /// </param>
    /// <returns>
    /// Format code name.
    /// </returns>
    public static string FormatCodeToString(char Code)
    {
        // Subtracting FCFormatBase turns a code into a position in FormatCodeNames: FCNewLine
        // gives 7 and FCStrongsNumbers gives 24. The mask keeps the result between 0 and 255, so a
        // code below FCFormatBase wraps to a high position. Any position above 24 raises
        // IndexOutOfRangeException.
        int idx = (Code - FCFormatBase) & 0xff;
        return FormatCodeNames[idx];
    } // FormatCodeToString


    /// <summary>
    /// Returns true if the string is assigned and not empty, otherwise false.
    /// </summary>
    /// <param name="S">
    /// A string to test. 
    /// </param>
    public static bool IsStringAssigned(string S)
    {
        // Null and zero-length strings both give false.
        return (S != null && S != EmptyString && S.Length > 0);
    }


    static G()
    {
        // Numbers[i] is i.ToString() for every i from 0 through 286.
        Numbers = new string[MaximumNumberofVerses + 1];

        // Names are ordered by code offset from FCFormatBase: 0 to 6 are paragraph styles, 7 is
        // NewLine, and the list ends at 24 with StrongsNumbers. Entry 22, named FootnoteIndicator,
        // belongs to FCFootnote. A new code needs a name at its matching position.
        FormatCodeNames = new string[] {"UndefinedParagraph", "HangingIndentParagraph", "QuotedParagraph",
                "FootnoteParagraph", "BlockParagraph", "IndentedParagraph", "FixedFormatParagraph", "NewLine",
                "VariableFormat", "PoetryFormat", "FixedFormat", "Greek", "Hebrew", "Latin", "Version", "SmallFont",
                "LargeFont", "OlbBold", "OlbBoldUnderline", "Underline", "Italic", "Bold", "FootnoteIndicator",
                "VerseHighlight", "StrongsNumbers"};
        for (int i = 0; i <= MaximumNumberofVerses; i++)
        {
            Numbers[i] = i.ToString();
        }
    } // G()

  } // G
} // ValteTia
