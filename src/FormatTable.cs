/*
 * Turns plain-text tables drawn with '+', '=' and '|' into Unicode box-drawing tables, editing the
 * StringBuilder in place without changing its length. Each LineControl gives a line's start and
 * length in the buffer. ConvertTablesToUnicode calls FindTable repeatedly, and each search starts
 * after the previous table's last line, passed back through TableEnd. Every table found is
 * rewritten row by row by ConvertTableToUnicode through FormatLineOfTable.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace ValteTia
{
    static class FormatTable
    {
        private const char HorizontalLine = '=';
        private const char LeftTopCorner = '+';
        private const char VerticalLine = '|';
        private const char LeftCross = '+';
        private const char TopCross = '+';
        private const char UnicodeHorizontalLine = '─';
        private const char UnicodeRightTopCorner = '┐';
        private const char UnicodeRightBottomCorner = '┘';
        private const char UnicodeLeftTopCorner = '┌';
        private const char UnicodeLeftBottomCorner = '└';
        private const char UnicodeVerticalLine = '│';
        private const char UnicodeCentreCross = '┼';
        private const char UnicodeRightCross = '┤';
        private const char UnicodeLeftCross = '├';
        private const char UnicodeTopCross = '┬';
        private const char UnicodeBottomCross = '┴';
        /// <summary>
        /// Top borders and separator rows start with this two-character marker at the table's
        /// indent.
        /// </summary>
        private static readonly string TableMarker = LeftTopCorner.ToString() + HorizontalLine.ToString();

        public static bool ConvertTablesToUnicode(StringBuilder SB, List<LineControl> LC)
        {
            bool Result = false;
            int TableStart;
            int TableIndent;
            int TableEnd = -1;
            while (FindTable(SB, LC, out TableStart, ref TableEnd, out TableIndent))
            {
                Result = true;
                ConvertTableToUnicode(SB, LC, TableStart, TableEnd, TableIndent);
            }
            return Result;
        }

        private static void ConvertTableToUnicode(StringBuilder SB, List<LineControl> LC, int TableStart, int TableEnd, int TableIndent)
        {
            LineControl LineControl = LC[TableStart];
            // The width counts only the '+' and '=' characters of the top line: '+==+===+' gives
            // 8. Every row is then rewritten across that many counted characters.
            int TableFinish = TableWidth(SB, LineControl.Start + TableIndent, LineControl.Length - TableIndent);
            FormatLineOfTable(SB, LineControl.Start + TableIndent, TableFinish, UnicodeLeftTopCorner, UnicodeTopCross, UnicodeRightTopCorner);
            LineControl = LC[TableEnd];
            FormatLineOfTable(SB, LineControl.Start + TableIndent, TableFinish, UnicodeLeftBottomCorner, UnicodeBottomCross, UnicodeRightBottomCorner);
            for (int LineNmbr = TableStart + 1; LineNmbr < TableEnd; LineNmbr++)
            {
                LineControl = LC[LineNmbr];
                // Rows starting with '+' become separators and rows starting with '|' become
                // content rows. The first and last lines were converted above, and other rows are
                // left as they are.
                switch (SB[LineControl.Start + TableIndent])
                {
                    case FormatTable.LeftCross:
                        FormatLineOfTable(SB, LineControl.Start + TableIndent, TableFinish, UnicodeLeftCross, UnicodeCentreCross, UnicodeRightCross);
                        break;

                    case VerticalLine:
                        FormatLineOfTable(SB, LineControl.Start + TableIndent, TableFinish, UnicodeVerticalLine, UnicodeCentreCross, UnicodeVerticalLine);
                        break;
                }
            }
        }

        /// <summary>
        /// A table starts at a line containing '+=' and continues over the following lines. Each
        /// must be longer than the indent, be blank before it, and have '+=' or '|' at it. Runs
        /// shorter than three lines (top, body, bottom) are passed over, and the search goes on
        /// from the next line.
        /// </summary>
        private static bool FindTable(StringBuilder SB, List<LineControl> LC, out int TableBegin, ref int TableEnd, out int TableIndent)
        {
            bool Result = false;
            TableBegin = 0;
            TableIndent = 0;
            for (int LineNmbr = TableEnd + 1; LineNmbr < LC.Count; LineNmbr++)
            {
                LineControl LineControl = LC[LineNmbr];
                int TablePos = Common.Pos(TableMarker, SB, LineControl.Start, LineControl.Length);
                if (TablePos >= 0)
                {
                    TableIndent = TablePos - LineControl.Start;
                    int LastTableRow = -1;
                    for (int TableEndNmbr = LineNmbr + 1; TableEndNmbr < LC.Count; TableEndNmbr++)
                    {
                        LineControl = LC[TableEndNmbr];
                        if ((LineControl.Length <= TableIndent) || !IsBlank(SB, LineControl.Start, TableIndent))
                        {
                            break;
                        }
                        int RowPos = LineControl.Start + TableIndent;
                        char Border = SB[RowPos];
                        if ((Common.Compare(SB, RowPos, TableMarker) != 0) && (Border != FormatTable.VerticalLine))
                        {
                            break;
                        }
                        LastTableRow = TableEndNmbr;
                    }
                    if ((LastTableRow != -1) && ((LastTableRow - LineNmbr + 1) >= 3))
                    {
                        TableBegin = LineNmbr;
                        TableEnd = LastTableRow;
                        Result = true;
                        break;
                    }
                }
            }
            return Result;
        }

        /// <summary>
        /// Writes TableLeft at Start, then walks right: '+' becomes TableMiddle, '=' a horizontal
        /// line and '|' a vertical line. It stops once Width - 2 counted characters are done and
        /// writes TableRight just after the last one. Characters not below G.FCFormatBase are
        /// walked over but not counted. Example: '+==+===+' with width 8 and the top-row arguments
        /// becomes '┌──┬───┐'.
        /// </summary>
        private static void FormatLineOfTable(StringBuilder SB, int Start, int Width, char TableLeft, char TableMiddle, char TableRight)
        {
            int TableEnd = Start + Width - 1;
            SB[Start] = TableLeft;
            int TableNmbr = Start + 1;
            while (Width > 2)
            {
                char NewChar = SB[TableNmbr];
                switch (SB[TableNmbr])
                {
                    case FormatTable.LeftCross:
                        NewChar = TableMiddle;
                        break;

                    case HorizontalLine:
                        NewChar = UnicodeHorizontalLine;
                        break;

                    case VerticalLine:
                        NewChar = UnicodeVerticalLine;
                        break;
                }
                if (NewChar < G.FCFormatBase)
                {
                    Width--;
                }
                SB[TableNmbr] = NewChar;
                TableEnd = TableNmbr;
                TableNmbr++;
            }
            SB[++TableEnd] = TableRight;
        }

        private static bool IsBlank(StringBuilder SB, int Start, int Length)
        {
            bool Result = true;
            // Clamps the end to the buffer length, so a line near the end of the buffer is checked
            // only as far as it exists.
            Length = Math.Min(Start + Length, SB.Length);
            for (int Nmbr = Start; Nmbr < Length; Nmbr++)
            {
                if (SB[Nmbr] != ' ')
                {
                    Result = false;
                    break;
                }
            }
            return Result;
        }

        private static int TableWidth(StringBuilder SB, int Start, int Length)
        {
            int Result = 0;
            for (int Nmbr = Start; Nmbr < Start + Length; Nmbr++)
            {
                switch (SB[Nmbr])
                {
                    case FormatTable.LeftCross:
                    case HorizontalLine:
                        Result++;
                        break;
                }
            }
            return Result;
        }
    }
}
