using System;
using System.Text;
using System.Collections.Generic;
namespace ValteTia {
/// <summary>Summary description for Format.</summary>
internal static class Format
{
/// <summary>
/// CRFormat and FormatCodeVariable are the same character, so a variable code also acts as a line
/// break.
/// </summary>
private const char CRFormat = 'ｇ';
private const char FormatCodeVariable = 'ｇ';
private const char BoldFormat = 'ｑ';
private const char FormatCodeOutlineIndent = 'ａ';
private const char FormatCodeStartSingleQuote = 'ｂ';
private const char FormatCodeStartDoubleQuote = 'ｃ';
private const char FormatCodeNormalVerse = 'ｄ';
private const char FormatCodeVerseBlockStart = 'ｅ';
private const char FormatCodeVariableStart = 'ｈ';
private const char FormatCodePoetryStart = 'ｉ';
private const char FormatCodeFixedStart = 'ｊ';
/// <summary>
/// The same character as FormatCodeOutlineIndent. Poetry lines and outline paragraphs are told
/// apart only by the surrounding state.
/// </summary>
private const char FormatCodePoetryLine = 'ａ';
private const char FormatCodeFixedLine = 'ｆ';
private const int StringWidth = 3;
private const int HalfCharacterWidth = 2;
private static readonly string LineBreak1 = "++++";
private static readonly string LineBreak2 = "\\break";
private static StringBuilder WorkArea = new StringBuilder(4096);
private static StringBuilder Header = new StringBuilder();
private static readonly string[] RomanHeaders = new string[] { "I.", "II.", "III.", "IV.", "V.", "VI.", "VII.", "VIII.", "IX.", "X.", "XI.", "XII." };
private static List<LineControl> _LC = new List<LineControl>(256);

/// <summary>My tests suggest there are a lot of bold codes in this style of text.
/// This causes the formatted fonts to display bold.  So I just strip them out.
/// The good thing is that this line below appears commonly in the modules
/// I looked at, and I have 11 columns where I can use this instead of the character.
/// These are double wide characters in the formatted fonts.
/// I may need to re-visit this in the future if these double wide character
/// codes start appearing in the text.</summary>
private static void CopyAreaDroppingRedundantBoldCodes(StringBuilder SB, StringBuilder WorkArea)
{
   // A run of BoldFormat, space, BoldFormat, '#' is collapsed. The earlier BoldFormat and the
   // space already appended are removed by shrinking SB by 2.
   SB.Length = 0;
   SB.Capacity = WorkArea.Length;
   for (int Index = 0; Index < WorkArea.Length; Index++)
   {
      char Ch = WorkArea[Index];
      if (Ch == BoldFormat)
      {
         // Index > 2 makes sure both looked-back characters exist. A match at Index 2 is not
         // checked.
         if ((Index > 2))
         {
            char NextChar = (Index + 1 < WorkArea.Length) ? WorkArea[Index + 1] : ' ';
            if (
                (WorkArea[Index - 2] == Ch) &&
                (WorkArea[Index - 1] == ' ') &&
                (NextChar == '#'))
            {
               // This is the sequence we are looking for to strip out the
               // redundant double bold codes.
               WorkArea[Index + 1] = ' ';	// A little tidyness, this will be removed next loop.
               SB.Length = SB.Length - 2;  // Does not trash the memory, just readjusts the length.
               if (WorkArea[Index + 1] == '#') WorkArea[Index + 1] = ' ';
               else Ch = ' ';
            }
         }
      }
      SB.Append(Ch);
   }   // for
}

private static void CopyLine(ref StringBuilder SB1, StringBuilder SB2, int Start, int Length)
{
   for (int Loop = Start; Loop < Start + Length; Loop++)
   {
      char ch = SB2[Loop];
      SB1.Append(ch);
      // The copy stops after the first line-break code, so an embedded break ends the line early.
      if (ch == CRFormat) break;
   }
}

/// <summary>This routine joins the lines of a paragraph into one line, enclosed by the format code.</summary>
private static void CopyParagraphToOneLine(ref StringBuilder WorkArea, StringBuilder SB, char FormatCode, List<LineControl> LC, int Start, int End)
{
   LineControl LineControl = LC[Start];
   WorkArea.Append(FormatCode);
   Common.Append(WorkArea, SB, LineControl.Start, LineControl.Length);
   // Continuation lines are trimmed and joined with single spaces, so the paragraph reflows as one
   // line.
   for (int Loop = Start + 1; Loop <= End; Loop++)
   {
      LineControl = LC[Loop];
      int TrimStartPos = Common.TrimStartPos(SB, LineControl.Start, LineControl.Length);
      int TrimEndPos = Common.TrimEndPos(SB, LineControl.Start, LineControl.Length);
      WorkArea.Append(' ');
      CopyLine(ref WorkArea, SB, TrimStartPos, TrimEndPos - TrimStartPos + 1);
   }
   WorkArea.Append(FormatCode);
   WorkArea.Append(FormatCodeVariable);
}

private static int FindEndOfParagraph(List<LineControl> LC, int Start, int End, int LineIndent, char ParagraphType)
{
   // Result starts at the first line, so a one-line paragraph returns Start itself.
   int Result = Start++;

   switch (ParagraphType)
   {
      case FormatCodeStartSingleQuote:
         for (int Index = Start; Index <= End; Index++)
         {
            if (LC[Index].Length == 0) break;
            Result = Index;
         }
         break;
      case FormatCodeStartDoubleQuote:
         for (int Index = Start; Index <= End; Index++)
         {
            if ((LC[Index].Length == 0) || (LC[Index].IndentType == TIndent.Footnote)) break;
            Result = Index;
         }
         break;
      default:
         for (int Index = Start; Index <= End; Index++)
         {
            LineControl LineControl = LC[Index];
            // Default paragraphs end at a blank line, at an outline line, or where the indent
            // moves more than 2 columns from LineIndent.
            if ((Math.Abs(LineControl.Indent - LineIndent) > 2) || (LineControl.Length == 0) || (LineControl.IndentType != TIndent.None)) break;
            Result = Index;
         }
         break;
   }
   return Result;
}

private static int FindEndOfVariableFormat(List<LineControl> LC, int Index)
{
   // If every line from Index on is variable, the area runs to the last line.
   int Result = LC.Count - 1;

   for (int Loop = Index; Loop < LC.Count; Loop++)
   {
      if (LC[Loop].State != FormatState.Variable) break;
      Result = Loop;
   }
   return Result;
}

/// <summary>Format the verse number.</summary>
public static string FormatCaption(string ModuleAbr, int Chapter)
{
   return ModuleAbr + " " + Chapter.ToString();
}

public static string FormatCaption(int VerseNumber)
{
   Database Database = DBConfiguration.GetDatabaseForModule(User.DefaultVersion);  // Default version must be there!
   StringBuilder SB = Database.VerseNumberToPassage(VerseNumber, TPassageFormat.pfVersionAbbreviation, false);   // Does not modify the SB object
   Database = null;
   return SB.ToString();
}

/// <summary>Replace the break codes with 0 length code, indents greater than zero, convert to logical indents.</summary>
private static void FormatVariableBreakCodes(StringBuilder SB, List<LineControl> LC, int StartIndex, int EndIndex)
{
   for (int Loop = StartIndex; Loop <= EndIndex; Loop++)
   {
      LineControl LineControl = LC[Loop];
      // Lines made only of a "++++" or "\break" marker become blank lines, which act as paragraph
      // breaks.
      if ((Common.Compare(SB, LineControl.Start, LineBreak1) == 0) || (Common.Compare(SB, LineControl.Start, LineBreak2) == 0))
      {
         LineControl.Length = 0;
      }
      // Removes one column of indent. A positive indent is assumed to start with a leading
      // character.
      if (LineControl.Indent > 0)
      {
         LineControl.Length--;
         LineControl.Start++;
         LineControl.Indent--;
      }
      LC[Loop] = LineControl;
   }
}

/// <summary>Format the text for a variable format area into paragraphs.</summary>
private static void FormatVariableState(ref StringBuilder WorkArea, StringBuilder SB, List<LineControl> LC, int StartIndex, int EndIndex)
{
   FormatVariableBreakCodes(SB, LC, StartIndex, EndIndex);
   int Loop = StartIndex;
   while (Loop <= EndIndex)
   {
      LineControl LineControl = LC[Loop];
      if (LineControl.Length == 0)
      {  // Add another format code here to equal a <CR>
         // A blank line becomes a line break only when text follows it, so runs of blank lines
         // collapse into one.
         if ((Loop < EndIndex) && (LC[Loop + 1].Length > 0)) WorkArea.Append(FormatCodeVariable);
      }
      else {
         char FirstChar = SB[LineControl.Start + LineControl.Indent];
         // The last line is compared against indent 0.
         byte NextIndent = Loop == EndIndex ? (byte)0 : LC[Loop + 1].Indent;
         // The paragraph type tells us what the start code for this section.
         char ParagraphType = GetParagraphType(FirstChar, LineControl.Indent, LineControl.IndentType, NextIndent);
         int EndOfParagraph = FindEndOfParagraph(LC, Loop, EndIndex, NextIndent, ParagraphType);
         CopyParagraphToOneLine(ref WorkArea, SB, ParagraphType, LC, Loop, EndOfParagraph);
         Loop = EndOfParagraph;
      }
      Loop++;
   }
}

private static char GetParagraphType(char FirstChar, int Indent, TIndent IndentType, int NextIndent)
{
   char Result;

   switch (FirstChar)
   {
      case '\u201C':
         Result = FormatCodeStartSingleQuote;
         break;
      case 'ｖ':
         Result = FormatCodeStartDoubleQuote;
         break;
      default:
         // Where no quote marker is present, the indent compared with the next line decides the
         // type. For example, 6 against 3 gives a verse block start.
         if (IndentType != TIndent.None) Result = FormatCodeOutlineIndent;
         else if (Indent > NextIndent) Result = FormatCodeVerseBlockStart;
         else if (Indent < NextIndent) Result = FormatCodeOutlineIndent;
         else Result = FormatCodeNormalVerse;
         break;
   }
   return Result;
}

/// <summary>This routine takes a single paragraph and formats it by decoding the character position
/// convention I used to tell what kind of indentation exists when using FPC.</summary>
public static void InsertFormatCodes(StringBuilder SB, StringBuilder FormattedText)
{
	StringBuilder SourceBuffer;
   List<LineControl> LC;

   if ((SB == null) || (SB.Length == 0))
   {
      FormattedText.Length = 0;
      return;
   }

   // Resize may return a new, larger buffer. Resetting the length afterwards reuses the old one
   // when it was already big enough.
   WorkArea = Resize(WorkArea, SB.Length);
   WorkArea.Length = 0;

   SourceBuffer = SB;
   LC = LineIndents(SourceBuffer);
   // The original text has to be passed here so that the table conversion lines up with the
   // LineControl offsets.
   FormatTable.ConvertTablesToUnicode(SourceBuffer, LC);    // Must pass the original text for proper black line indexes.

   int Index = 0;
   FormatState CurrentState = FormatState.Variable;
   while (Index < LC.Count)
   {
      LineControl LineControl = LC[Index];
      // DEBUG BREAKPOINT DEBUG BREAKPOINT DEBUG BREAKPOINT DEBUG BREAKPOINT DEBUG BREAKPOINT DEBUG BREAKPOINT DEBUG BREAKPOINT DEBUG BREAKPOINT DEBUG BREAKPOINT
      if (Index == 190) Debug.BreakPoint();
      // DEBUG BREAKPOINT DEBUG BREAKPOINT DEBUG BREAKPOINT DEBUG BREAKPOINT DEBUG BREAKPOINT DEBUG BREAKPOINT DEBUG BREAKPOINT DEBUG BREAKPOINT DEBUG BREAKPOINT
      if (LineControl.State != CurrentState)
      {
         CurrentState = LineControl.State;
         WorkArea.Append(FormatCodeVariable);   // Append a <cr> through the variable format control code
         ++Index;
         continue;
      }
      switch (LineControl.State)
      {
         case FormatState.Poetry:
            WorkArea.Append(FormatCodePoetryLine);
            CopyLine(ref WorkArea, SourceBuffer, LineControl.Start, LineControl.Length);
            WorkArea.Append(FormatCodePoetryLine);
            WorkArea.Append(FormatCodeVariable);
            break;
         case FormatState.Fixed:
            WorkArea.Append(FormatCodeFixedLine);
            CopyLine(ref WorkArea, SourceBuffer, LineControl.Start, LineControl.Length);
            WorkArea.Append(FormatCodeFixedLine);
            WorkArea.Append(FormatCodeVariable);
            break;
         default:      // At this point we just ignore the tabular format, the words just wrap around the view window
            int EndOfVariableFormat = FindEndOfVariableFormat(LC, Index);
            FormatVariableState(ref WorkArea, SourceBuffer, LC, Index, EndOfVariableFormat);
            Index = EndOfVariableFormat;
            break;
      }
      ++Index;
   }

   // Bold-code cleanup runs last, over the whole assembled output.
   CopyAreaDroppingRedundantBoldCodes(FormattedText, WorkArea);
}

/// <summary>The hanging indent can be the entire first word of a line, search until we
/// find a space character, and make sure there is at least one character in the
/// output header.  Then check for the last chararcter being a period or right paren,
/// either could be a potential candidate for a header.</summary>
private static TIndent IsHangingIndent(StringBuilder SB, int Index)
{
   TIndent Result = TIndent.None;
   int Offset;

   Header.Length = 0;
   char ch;
   for (Offset = Index; Offset < SB.Length; Offset++)
   { // Copy the header into the buffer.
      ch = SB[Offset];
      if (ch == ' ') break;
      else Header.Append(ch);
   }
   // A line beginning with a space, or an empty line, has no header and so no hanging indent.
   if (Header.Length == 0) return Result;
   int HeaderLength = Header.Length - 1;
   ch = Header[HeaderLength];
   if (Header[0] == '{' && ch == 'ｖ') return TIndent.Footnote; // This is the beginning of the footnote text "{del's}"
   if (ch != '.' && ch != ')') return Result;
   int NumberVerify = Common.Verify(Header, "0123456789");
   // A header that is all digits and longer than 3 characters, such as "1234.", is treated as a
   // number rather than an outline label.
   if (NumberVerify == HeaderLength && Header.Length > 3) Result = TIndent.None; // The header is just a version number.
   else if (IsOutlineHeader(Header)) Result = TIndent.Hanging;
   else if (IsRomanNumeralHeader(Header)) Result = TIndent.Hanging;
   return Result;
}

/// <summary>The outline is 1. a. (1) (a), etc.</summary>
private static bool IsOutlineHeader(StringBuilder Header)
{
   bool Digit = DBFontsMap.IsLocalDigit(Header[0]);
   bool Result = true;
   // Digits and lowercase letters have to alternate, ignoring the final punctuation. For example,
   // "1a2." passes and "1b." passes.
   for (int Index = 1; Index < Header.Length-1; Index++)
   {
      char Ch = Header[Index];
      Result = Digit ? DBFontsMap.IsLocalLower(Ch) : DBFontsMap.IsLocalDigit(Ch);
      if (!Result) break;
      Digit = !Digit;
   }
   return Result;
}

private static bool IsRomanNumeralHeader(StringBuilder Header)
{
   bool Result = false;
   if (Header[Header.Length-1] == '.')
   {
      for (int Loop = RomanHeaders.GetLowerBound(0); Loop <= RomanHeaders.GetUpperBound(0); Loop++)
      {
         if (Common.Compare(Header, RomanHeaders[Loop]) == 0)
         {
            Result = true;
            break;
         }
      }
   }
   return Result;
}

/// <summary>This routine returns the number of leading space characters.</summary>
private static byte LeadingSpaces(StringBuilder SB, int Index, out int NonBlankIndex)
{
   char Ch;
   byte Result = 0;
   for (int Loop = Index; Loop < SB.Length; Loop++)
   {
      NonBlankIndex = Loop;
      Ch = SB[Loop];
      // A line that reaches a break before any text counts as 0 indent.
      if (Ch == CRFormat) return 0;
      if (Fonts.IsFormatCode(Ch)) continue;
      if (Ch != ' ') return Result;
      Result++;
   }
   // When the end of the buffer is reached, NonBlankIndex is set to SB.Length, and IsHangingIndent
   // then sees an empty header.
   NonBlankIndex = SB.Length;
   return 0;
}

/// <summary>This routine accepts an input string with format codes included and returns
/// an array that describes the input string.  We start by searching for 
/// format change codes, any variable format codes turned off are
/// turned back on.  Then leading spaces which describe the paragraph structure
/// are counted, and we start constructing our format structure.</summary>
private static List<LineControl> LineIndents(StringBuilder SB)
{
   LineControl CurrentLine;
   int NonBlankIndex;
   FormatState CurrentState = FormatState.Variable;
   int CurrentIndex = 0;

   _LC.Clear();
   // Guarantees a trailing break so that the last line is also recorded.
   if ((SB.Length > 0) && (SB[SB.Length-1] != CRFormat)) SB.Append(FormatCodeVariable);
   for (int SBIndex = 0; SBIndex < SB.Length; SBIndex++)
   {
      if (SB[SBIndex] == CRFormat)
      {
         CurrentLine.Start = CurrentIndex;
         // The -1 drops the character just before the break. It is clamped so that empty lines get
         // length 0.
         CurrentLine.Length = (short)Math.Max((SBIndex - CurrentIndex - 1), 0);
         CurrentLine.Indent = LeadingSpaces(SB, CurrentIndex, out NonBlankIndex);
         CurrentLine.IndentType = IsHangingIndent(SB, NonBlankIndex);
         CurrentLine.Indent = RoundIndent(CurrentLine.Indent);
         CurrentState = LineState(SB, CurrentIndex, CurrentState);   // Potentially changes the state of the format
         CurrentLine.State = CurrentState;
         _LC.Add(CurrentLine);
         CurrentIndex = SBIndex + 1;
      }
   }
   return _LC;
}

private static FormatState LineState(StringBuilder SB, int Index, FormatState CurrentLineState)
{
   // State codes are looked for only in the first 3 characters of a line.
   int Count = Index + 3 >= SB.Length ? SB.Length : Index + 3;

   for (int Loop = Index; Loop < Count; Loop++)
   {
      switch (SB[Loop])
      {
         case FormatCodeVariableStart: return FormatState.Variable;
         case FormatCodePoetryStart: return FormatState.Poetry;
         case FormatCodeFixedStart: return FormatState.Fixed;
         // A plain break code in that window keeps the current state.
         case FormatCodeVariable: return CurrentLineState;
      }
   }
   return CurrentLineState;
}

private static string LineControlToString(List<LineControl> LC, StringBuilder SB)
{
   string Result = G.EmptyString;

   for (int Loop = 0; Loop <= LC.Count - 1; Loop++)
   {
      LineControl SaveLineControl = LC[Loop];
      Result += Loop.ToString() + " " + SaveLineControl.ToString();
      Result += SB.ToString(SaveLineControl.Start, SaveLineControl.Length) + "\r\n";
   }
   return Result;
}

/// <summary>Resize the line formatting buffer to accomodate large output lines.</summary>
private static StringBuilder Resize(StringBuilder WorkArea, int Size)
{
   if (Size > WorkArea.Capacity)
   {
      int Capacity = WorkArea.Capacity;
      do
      {
         // The capacity is doubled until it fits. For example, 4096 with a size of 9000 gives
         // 16384.
         Capacity *= 2;
      }
      while (Capacity < Size);
      return new StringBuilder(Capacity);
   }
   else return WorkArea;
}

/// <summary>This attempts to line up the output indentions on letter boundaries.</summary>
private static byte RoundIndent(byte Indent)
{
   // The indent is rounded to the nearest multiple of 3, with ties going down. For example, 4
   // gives 3 and 5 gives 6.
   return (byte)((Indent + StringWidth - HalfCharacterWidth) / StringWidth * StringWidth);
}

} // Class Format
}
