/*
 * Lays out and paints marked-up text on a canvas. Words wrap to the canvas width, and the layout
 * state at the start of every line is cached in LineControl, so a later paint can resume from any
 * line. TextBoxInitial resets that cache and calls Canvas_Paint with no Graphics, which walks the
 * whole text and records every line. Later paints start at LineControl[LineCtlIndex], stop at the
 * bottom of the canvas and record each drawn run's offset and position in TextControl. Key and
 * drag handlers move LineCtlIndex through Refresh. The last mouse position is mapped back through
 * TextControl to a text offset, from which the hypertext properties cut the span or word under it.
 * Format codes that occur in pairs are counted to translate between line indexes and pair indexes.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Drawing;
using System.Windows.Forms;

namespace ValteTia
{
    class TextBox : BaseClass
    {
        /// <summary>
        /// Owner of the canvas: its Canvas client size drives wrapping and line counts, and its
        /// Canvas_KeyDown receives vertical drag gestures.
        /// </summary>
        protected Paint Paint;

        /// <summary>
        /// Set to -1 by TextBoxInitial and to LineControl.Count - 1 after the first full layout
        /// pass; Refresh clamps LineCtlIndex to it.
        /// </summary>
        protected int LineCtlEnd;       // The last index of LineControl
        private int LinesPerIncrement;
        /// <summary>
        /// Whole lines that fit on the canvas, less one, so a page move keeps one line of overlap;
        /// LinesPerIncrement is set to the same value.
        /// </summary>
        private int LinesPerScreen;
        private int InitialTextHeight;
        /// <summary>
        /// Height of the tallest font used so far on the current line; at each new line it drops
        /// back to at least InitialTextHeight.
        /// </summary>
        private int TextHeight;
        /// <summary>
        /// Canvas height rounded down to a whole number of initial-font lines.
        /// </summary>
        private int CanvasHeight;
        /// <summary>
        /// Width of a space in the initial font, used as the unit for indents and for the drag
        /// threshold.
        /// </summary>
        private int SpaceWidth;

        private int MouseDownX;
        private int MouseDownY;
        /// <summary>
        /// Set to -1 on mouse down, so these stay -1 until the button is released.
        /// </summary>
        private int MouseUpX;
        private int MouseUpY;
        /// <summary>
        /// Position of the latest mouse event; SelStart hit-tests with it.
        /// </summary>
        private int MouseX;
        private int MouseY;

        /// <summary>
        /// Font and style for the first line when painting starts without a cached line.
        /// </summary>
        private Fonts InitialFont;
        private G.FCFontStyle InitialStyle;

        /// <summary>
        /// Held by reference, not copied: TextBoxInitial strips leading 'ｇ' codes from the caller's
        /// builder.
        /// </summary>
        protected StringBuilder Text;
        private TNoteType NoteType;
        /// <summary>
        /// User font settings captured at the last TextBoxInitial; Canvas_Paint rebuilds the layout
        /// when they no longer match.
        /// </summary>
        private String Fontname;
        public String ModuleAbr;
        private float Fontsize;

        /// <summary>
        /// One entry per run actually drawn, giving its starting text offset and the top-left point
        /// where it was drawn.
        /// </summary>
        private struct TTextControl
        {                               // Used to record SelStarts at each nth spot
            public int SelStart;
            public short X;
            public short Y;

            public override String ToString()
            {
                return "SelStart: " + SelStart + " (X,Y) " + X + " " + Y;
            }

        } // TTextControl

        /// <summary>
        /// Everything layout needs to resume painting at the start of a cached line: offset, font,
        /// style, paragraph style and indent.
        /// </summary>
        protected struct TLineControl
        {
            public int SelStart;
            public Fonts CurrentFont;
            public G.FCFontStyle CurrentStyle;
            public Char ParagraphStyle;
            public Byte Indent;     // Equal to the number of leading spaces

            public override String ToString()
            {
                return
                    " SelStart: " + SelStart +
                    " Style: " + G.FCFontStyleToString(CurrentStyle) +
                    " Indent: " + Indent +
                    " ParaStyle: " + G.FormatCodeToString(ParagraphStyle);
            }
        }   // TLineControl

        /// <summary>
        /// Refresh moves LineCtlIndex for Top, LineUp, LineDown, PageUp and PageDown; Current and
        /// the two Control actions leave it in place before clamping.
        /// </summary>
        public enum Action { Top, Current, LineUp, LineDown, PageUp, PageDown, ControlPageUp, ControlPageDown, Undefined };

        /// <summary>
        /// Static, so all instances share this run buffer; Canvas_Paint empties it before use.
        /// LineControlToString declares its own local SB that hides it.
        /// </summary>
        private static StringBuilder SB = new StringBuilder(32);

        /// <summary>
        /// Returns false for keys with no action so the caller can handle them; otherwise moves the
        /// top line and repaints.
        /// </summary>
        public bool Canvas_KeyDown(Keys KeyCode, bool Alt, bool Control, bool Shift)
        {
            Action A = Canvas_KeyDownAction(KeyCode, Control);
            if (A == Action.Undefined)
                return false;

            Refresh(A);
            // Qualified with the namespace because the field named Paint hides the type name
            // inside this class.
            ValteTia.Paint.Refresh();

            return true;
        }   // Canvas_KeyDown

        /// <summary>
        /// Up and Down become Control moves only when Control is held and the main form reports a
        /// control-page window; Left and Right page like PageUp and PageDown.
        /// </summary>
        protected Action Canvas_KeyDownAction(Keys KeyCode, bool Control)
        {
            Action A = Action.Undefined;

            switch (KeyCode)
            {
                case Keys.Home: A = Action.Top; break;
                case Keys.Up: if (Control && FormMain.Form_Main.IsControlPageWindow()) A = Action.ControlPageUp; else A = Action.PageUp; break;
                case Keys.Down: if (Control && FormMain.Form_Main.IsControlPageWindow()) A = Action.ControlPageDown; else A = Action.PageDown; break;
                case Keys.Left: A = Action.PageUp; break;
                case Keys.Right: A = Action.PageDown; break;
                case Keys.PageUp: A = Action.PageUp; break;
                case Keys.PageDown: A = Action.PageDown; break;
                case Keys.Return: A = Action.Current; break;
            }   // switch
            
            return A;
        }   // Canvas_KeyDownAction

        /// <summary>
        /// Starts a gesture; MouseUpX and MouseUpY at -1 mark that no release has happened yet.
        /// </summary>
        public void Canvas_MouseDown(object sender, MouseEventArgs e)
        {
            MouseDownX = e.X;
            MouseDownY = e.Y;
            MouseX = e.X;
            MouseY = e.Y;
            MouseUpX = -1;
            MouseUpY = -1;
        }   // Canvas_MouseDown

        public void Canvas_MouseMove(object sender, MouseEventArgs e)
        {
            MouseX = e.X;
            MouseY = e.Y;
        }   // Canvas_MouseMove

        /// <summary>
        /// Classifies the press as a vertical drag, a horizontal drag or a plain click, using the
        /// distance between the press and release points.
        /// </summary>
        public void Canvas_MouseUp(object sender, MouseEventArgs e)
        {
            MouseUpX = e.X;
            MouseUpY = e.Y;
            MouseX = e.X;
            MouseY = e.Y;

            int DeltaX = MouseDownX - MouseUpX;
            int DeltaY = MouseDownY - MouseUpY;
            // Integer distance, truncated; for example a press at (10,50) and release at (13,40)
            // gives deltas (-3,10) and length 10.
            int Length = (int)Math.Sqrt(DeltaX * DeltaX + DeltaY * DeltaY);

            // If user has dragged further than two spaces, then do a page up/dn or a search
            if (Length > 2 * SpaceWidth)
            {
                // Vertical movement dominates, so the drag pages; otherwise it opens the search
                // tool.
                if (Math.Abs(DeltaX) < Math.Abs(DeltaY))
                {
                    // True when released in the left half; with a width of 240, release at X 100
                    // gives 200 < 240.
                    Boolean Control = MouseUpX * 2 < CanvasWidth();
                    // DeltaY > 0 means the pointer moved upward, which is mapped to Keys.Up.
                    if (DeltaY > 0) Paint.Canvas_KeyDown(Keys.Up, false, Control, false);
                    else Paint.Canvas_KeyDown(Keys.Down, false, Control, false);
                }
                else FormMain.Form_Main.ToolBar_ButtonClick(ButtonId.Search);
            }
            else if (e.Button == MouseButtons.Left) Common.PostUserMessage(G.WM_Hypertext);   // Allow LButtonUp logic to work
        }   // Canvas_MouseUp

        private List<TTextControl> TextControl = new List<TTextControl>(256);

        protected List<TLineControl> LineControl = new List<TLineControl>(1024);

        /// <summary>
        /// -1 means no usable line cache; Canvas_Paint then lays out the whole text without
        /// stopping at the bottom of the canvas.
        /// </summary>
        public int LineCtlIndex = -1;

        /// <summary>
        /// With g null it only lays out, without drawing or recording runs. A run is collected in
        /// SB until a space, dash, format code or wrap ends it, then drawn at X0, and X0 advances
        /// by its width.
        /// </summary>
        public void Canvas_Paint(Graphics g)
        {
            if (Text == null) return;

            if (Common.Pos("Moses", Text) > 0)
                if (g != null)
                    Debug.BreakPoint();

            // Font changes from format codes are looked up through this module's database.
            Database DB = DBConfiguration.GetDatabaseForModule(this.ModuleAbr);
            
            // Check for change in user's font preferences
            if (Fontname != User.Fontname || Fontsize != User.NormalFontSize)
            {
                // Read before TextBoxInitial, because that call clears TextControl and rebuilds
                // LineControl; the setter then picks the first new line at or after this offset.
                int I = FirstVisibleLineSelStart;
                TextBoxInitial(DB, Text, NoteType);
                FirstVisibleLineSelStart = I;
            }

            TLineControl LineCtl;
            Canvas_PaintInitial(out LineCtl);

            // Run positions are rebuilt on every paint, so hit tests always match the last painted
            // screen.
            TextControl.Clear();

            Boolean LastIterationFoundChars = false;

            int X0;
            // A line that continues the previous line's paragraph uses the next-line indent; for
            // example style 'ｅ' with Indent 5 starts at 2 space widths.
            if (LineCtlIndex > 0 && LineCtl.ParagraphStyle == LineControl[LineCtlIndex - 1].ParagraphStyle)
                X0 = SetXIndent(GetParagraphIndentForNextLine(LineCtl.ParagraphStyle, LineCtl.Indent));
            else X0 = SetXIndent(LineCtl.Indent);

            int CurrentY = 0;
            int CurrentX = 0;

            int I1 = LineCtl.SelStart;
            int Counter = LineCtlIndex;     // Used to count the number of lines per 1 paragraph
            // On a full pass this appends the starting state as entry 0; from a cached line it
            // only steps the counter over existing entries.
            RecordControlForNewLine(ref LineCtl, ref Counter);

            SB.Length = 0;
            // Starts the parity at 1 when the first character lies inside an open 'ｗ' pair, so the
            // odd/even test below stays aligned when painting from mid-text.
            int VerseNumberIndex = IsInFormattedText(Text, I1 - 1, 'ｗ') ? 1 : 0;

            Boolean ImpliedSpace = false;       // A verse start was encountered next to a word

            // I1 only advances inside the branches; a format code met while SB holds text is read
            // again after the run is flushed.
            while (I1 < Text.Length)
            {
                char C = Text[I1];

                // Convert Greek and Hebrew to Unicode
                if ((LineCtl.CurrentStyle & G.FCFontStyle.Greek) == G.FCFontStyle.Greek)
                    C = DBFontsMap.FromOlbGreekToUnicode(C);
                // Hebrew is converted in place in the shared text, so later paints, hit tests and
                // the hypertext lookups see the converted characters; a converted character is
                // not in the OLB table, so a later paint leaves it as it is.
                if ((LineCtl.CurrentStyle & G.FCFontStyle.Hebrew) == G.FCFontStyle.Hebrew)
                    Text[I1] = C = DBFontsMap.FromOlbHebrewToUnicode(C);

                // 'ｇ' is excluded here and handled by the line-break branch below.
                if (Fonts.IsFormatCode(C) && C != 'ｇ')
                {   // Check for a word-line accumulation - draw it first if so.
                    // A pending run must be drawn in the old font first; I1 is not advanced, so
                    // this code is processed on the next pass through the loop.
                    if (SB.Length > 0)
                        LastIterationFoundChars = true;
                    else
                    {
                        // Check for paragraph style change
                        if (Fonts.IsParagraphStyleCode(C))
                        {
                            LineCtl.ParagraphStyle = C;
                            LineCtl.SelStart = ++I1;
                            LineCtl.Indent = (byte)GetParagraphIndent(Text, LineCtl.SelStart);
                            // X0 is 0 because the leading spaces counted into Indent are then
                            // drawn as ordinary spaces, which produces the indent.
                            X0 = 0;

                            if (LineCtl.ParagraphStyle == 'ｆ')
                                LineCtl.CurrentFont = LineCtl.CurrentFont.FontForNewFontStyle(DB, 'ｊ', ref LineCtl.CurrentStyle);

                        } // if (Fonts.IsParagraphStyleCode(C))
                        else // Within paragraph styling
                        {
                            // Any other format code changes the font and style for the rest of the
                            // text until another code changes it again.
                            LineCtl.CurrentFont = LineCtl.CurrentFont.FontForNewFontStyle(DB, C, ref LineCtl.CurrentStyle);

                            TextHeight = Math.Max(LineCtl.CurrentFont.TextHeight, TextHeight);

                            LineCtl.SelStart = ++I1;

                            SB.Length = 0;
                            CurrentX = 0;
                            
                            if (User.StartVersesOnNewLine && Fonts.IsNewVerseCode(C))
                            {
                                // An odd count marks the first code of a pair. Setting X0 to the
                                // canvas width makes the next drawn character fail the width check
                                // and open a new line, except at the very top with no word
                                // pending.
                                if (++VerseNumberIndex % 2 == 1)
                                {
                                    if (CurrentY == 0 && !ImpliedSpace)
                                        X0 = 0;
                                    else X0 = CanvasWidth();
                                }

                                ImpliedSpace = false;
                            }

                        }   // else
                        continue;
                    }
                }   // if (Fonts.IsFormatCode(C)
                else if (C == ' ' || C == '–' || C == DBTextOpt.AnsiLongDash[0])
                {
                    // Spaces and dashes are appended and then end the run, so each run is a word
                    // plus its trailing separator.
                    CurrentX += LineCtl.CurrentFont.TextWidth(C);
                    LastIterationFoundChars = true;
                    SB.Append(C);
                    ++I1;
                }
                else
                {
                    // Any character less than these are thought to be embedded in a word
                    if (C < G.FCFormatBase)
                    {
                        // Only characters below FCFormatBase are measured and drawn; others are
                        // skipped but still advance I1.
                        ImpliedSpace = true;
                        CurrentX += LineCtl.CurrentFont.TextWidth(C);
                        SB.Append(C);
                    }
                    ++I1;

                    // The character that overflows is already in SB, so the word being built moves
                    // whole to the new line and is drawn at the new X0 when flushed; for example,
                    // with X0 100, CurrentX 45 and width 140, the line breaks.
                    if (CurrentX + X0 > CanvasWidth() || C == 'ｇ')
                    {
                        CurrentY += TextHeight;     // Next line starts

                        if (C == 'ｇ') LineCtl.SelStart += 1;    // New Paragraph - disregard control code

                        // Stops only when painting from a cached line; the full pass keeps going
                        // so every line is recorded.
                        if (CurrentY >= CanvasHeight && LineCtlIndex != -1) break;   // At the end of the screen...

                        X0 = SetXIndent(GetParagraphIndentForNextLine(LineCtl.ParagraphStyle, LineCtl.Indent));

                        TextHeight = Math.Max(LineCtl.CurrentFont.TextHeight, InitialTextHeight);

                        // Caches the state at this new line's start, appending it only beyond the
                        // cached range.
                        RecordControlForNewLine(ref LineCtl, ref Counter);

                        if (C == 'ｇ' && SB.Length > 0)   // Backup to allow new paragraph to be displayed
                            LastIterationFoundChars = true;
                    }   // if (X0 + CurrentX > CanvasWidth())
                }

                if (!LastIterationFoundChars) continue;

                // Draw a line of text

                LastIterationFoundChars = false;

                // Runs below the canvas or starting past its right edge are not drawn or recorded,
                // but layout still advances through them.
                if (CurrentY <= CanvasHeight && g != null && X0 < CanvasWidth())
                {
                    g.DrawString(SB.ToString(), LineCtl.CurrentFont.Font, LineCtl.CurrentFont.Brush, X0, CurrentY);
                    RecordTextControlForToken(LineCtl.SelStart, X0, CurrentY);
                }

                // The next run starts where this one ended.
                X0 += CurrentX;

                LineCtl.SelStart = I1;
                SB.Length = 0;
                CurrentX = 0;

                if (C == 'ｇ')   // New paragraph style means new line - will now handle what is still in SB
                {
                    CurrentY += TextHeight;     // New line
                    ImpliedSpace = false;
                }

            }

            // Initialize LineCtlIndex if no lines were cached or displayed
            if (LineCtlIndex == -1)
            {
                // Runs after the full pass; the expression for LineCtlIndex always yields 0, even
                // when the cache is empty and LineCtlEnd is -1.
                LineCtlEnd = LineControl.Count - 1;
                LineCtlIndex = Math.Max(Math.Min(LineCtlEnd, 0), 0);

                Debug.Dump
                ("Line Control", LineControlToString(), "LineCtl.Txt");
            }


            IO.SaveToFile(LineControlToString(), "\\SD Card\\LineCB.Dat");
            IO.SaveToFile(Text, "\\SD Card\\Text.Dat");
            IO.SaveToFile(TextControlToString(), "\\SD Card\\TextCB.Dat");
        }   // Canvas_Paint

        /// <summary>
        /// Picks the state to start painting from: the cached line at LineCtlIndex, or the initial
        /// font and style with LineCtlIndex reset to -1.
        /// </summary>
        private void Canvas_PaintInitial(out TLineControl LineCtl)
        {
            // An empty cache forces the default start, which makes Canvas_Paint do a full layout
            // pass.
            if (LineControl.Count == 0) LineCtlIndex = -1;

            if (0 <= LineCtlIndex && LineCtlIndex < LineControl.Count)
                LineCtl = LineControl[LineCtlIndex];
            else
            {
                LineCtlIndex = -1;
                LineCtl.SelStart = 0;
                LineCtl.Indent = 0;
                LineCtl.ParagraphStyle = '｀';
                LineCtl.CurrentFont = InitialFont;
                LineCtl.CurrentStyle = InitialStyle;
            }

            // The brush colour comes from the style at the start of the paint: highlight when
            // OlbBold is set, normal otherwise.
            Color C = (LineCtl.CurrentStyle & G.FCFontStyle.OlbBold) == G.FCFontStyle.OlbBold ? User.HighlightColour : User.NormalColour;
            Fonts.SetColour(C);
        }   // Canvas_PaintInitial

        public int CanvasWidth()
        {
            return Paint.Canvas.ClientSize.Width;
        }   // CanvasWidth

        /// <summary>
        /// Releases references to the text and caches; a second call only sets Disposed again.
        /// </summary>
        protected override void Dispose(Boolean Disposing)
        {
            if (!Disposed)
            {
                ModuleAbr = G.EmptyString;
                TextControl.Clear();
                TextControl = null;
                LineControl.Clear();
                LineControl = null;
                Text = null;
                Paint = null;
                InitialFont = null;
                Fontname = null;
            } // if

            Disposed = true;
        }   // Dispose

        private int FirstVisibleLineSelStart
        {
            // The offset of the run drawn at the top-left, or -1 when nothing has been drawn.
            get { return MouseXYToSelStart(0, 0); }
            set
            {
                LineCtlIndex = 0;
                for (int I = 0; I < LineControl.Count; I++)
                    if (value <= LineControl[I].SelStart)
                    {
                        LineCtlIndex = I;
                        break;
                    }
            }
        }   // FirstVisibleLineSelStart

        public int FindFirstVisibleVerseIndex
        {
            get
            {
                // Counts every 'ｗ' code, opening and closing alike, that comes before the top-left
                // run.
                int I = FirstVisibleLineSelStart;

                int J = 0;
                for (int K = 0; K < I; K++)
                    if (Text[K] == 'ｗ')
                        ++J;

                return J;
            }
            // Zero-based over 'ｗ' codes: value 2 selects the third code. With fewer codes, offset
            // 0 is used.
            set
            {
                int I = value;
                int J = 0;
                for (int K = 0; K < Text.Length; K++)
                    if (Text[K] == 'ｗ')
                        if (I-- <= 0)
                        {
                            J = K;
                            break;
                        }

                FirstVisibleLineSelStart = J;
            }
        }   // FindFirstVisibleVerseIndex

        public int FindLineCtlIndexForVerseIndex(int Index)
        {
            // Index 1 becomes 1, which selects the second 'ｗ' code; Index 0 becomes -1, which
            // selects the first.
            Index = Index * 2 - 1;  // Translate from human to computer counting

            for (int I = 0; I < Text.Length; I++)
                if (Text[I] == 'ｗ')
                    if (Index-- <= 0)
                    {
                        // The result is the line just before the first line that starts after the
                        // code, which is the line holding that code; with no such line it is the
                        // last line.
                        for (int J = 0; J <= LineCtlEnd; J++)
                            if (LineControl[J].SelStart > I)
                                return Math.Max(J - 1, 0);
                        return Math.Max(LineCtlEnd, 0);
                    }

            return 0;
        }   // FindLineCtlIndexForVerseIndex

        public int FindVerseNumberIndexForLineCtlIndex(int LineCtlIndex)
        {
            int I = 0;

            if (LineCtlIndex != -1)
            {
                if (LineCtlIndex > LineCtlEnd) LineCtlIndex = LineCtlEnd;
                // Counting runs up to the start of the next line, so codes on the requested line
                // itself are included.
                int J = LineCtlIndex == LineCtlEnd ? Text.Length : LineControl[LineCtlIndex + 1].SelStart;

                if (J <= Text.Length)
                    for (int K = 0; K < J; K++)
                        if (Text[K] == 'ｗ')
                            ++I;
            }   // if (LineCtlIndex != -1)

            // For example, 6 codes give 6 / 2 - 1 = 2; no codes give 0.
            return I == 0 ? 0 : I / 2 - 1;
        }   // FindVerseNumberIndexForLineCtlIndex

        /// <summary>
        /// Disposes the box if there is one and clears the caller's reference.
        /// </summary>
        public static void FreeAndNull(ref TextBox Object)
        {
            if (Object != null) Object.Dispose();
            Object = null;
        }   // FreeAndNull

        /// <summary>
        /// Counts consecutive spaces from Index; for example "   x" gives 3, and an Index at or
        /// past the end gives 0.
        /// </summary>
        private int GetParagraphIndent(StringBuilder Text, Int32 Index)
        {
            int Count = 0;

            for (int I = Index; I < Text.Length; I++)
            {
                if (Text[I] != ' ') break;
                ++Count;
            }

            return Count;
        }   // GetParagraphIndent

        /// <summary>
        /// Indent for the wrapped lines of a paragraph: 'ａ' adds 3, 'ｃ' fixes it at 3, 'ｅ'
        /// subtracts 3 but not below 0, 'ｂ' adds 1, and any other style keeps it.
        /// </summary>
        private int GetParagraphIndentForNextLine(char ParagraphStyle, int Indent)
        {
            int Value = Indent;

            switch (ParagraphStyle)
            {
                case 'ａ': Value = Value + 3; break;
                case 'ｃ': Value = 3; break;
                case 'ｅ': Value = Math.Max(Indent - 3, 0); break;
                case 'ｂ': Value = Value + 1; break;
            }   // switch

            return Value;
        }   // GetParagraphIndentForNextLine

        /// <summary>
        /// Also writes the clamped value back to LineCtlIndex; an empty cache or an index below 0
        /// yields offset 0.
        /// </summary>
        private int GetStartingSelStart()
        {
            if (LineCtlIndex >= LineControl.Count)
                LineCtlIndex = LineControl.Count - 1;
            if (LineCtlIndex < 0)
                return 0;

            return LineControl[LineCtlIndex].SelStart;
        }   // GetStartingSelStart

        /// <summary>
        /// Static and refilled on every read, so the returned builder is overwritten by the next
        /// read from any instance.
        /// </summary>
        static private StringBuilder _Hypertext = new StringBuilder(256);
        /// <summary>
        /// Scans back from the hit offset to the nearest 'ｑ', 'ｒ', 'ｖ', 'ｗ' or 'ｘ' code. If that
        /// code opens a pair, the result runs from it up to the next matching code. Otherwise it
        /// tries a '#' reference, then falls back to HypertextWord.
        /// </summary>
        public StringBuilder HypertextString
        {
            get
            {
                _Hypertext.Length = 0;
                int I = SelStart;

                if (I != -1)
                {
                    int StartSelStart = 0;
                    int EndSelStart = 0;
                    Char FormatCode = 'ｑ';
                    Boolean FormatFound = false;
                    Int32 BrokenReferencePos = -1;

                    for (int J = I; J >= 0; --J)
                    {
                        Char C = Text[J];

                        if (C == 'ｑ' || C == 'ｒ' || C == 'ｖ' || C == 'ｗ' || C == 'ｘ')
                        {
                            // An even count through J means this code closes a pair, so the hit
                            // lies outside any marked span.
                            if (!IsInFormattedText(Text, J, C))
                                break;

                            StartSelStart = J;
                            FormatCode = C;
                            FormatFound = true;
                            break;
                        }

                        // Only a '#' nearer to the hit than any pair code is remembered.
                        if (C == '#' && BrokenReferencePos == -1)
                        {
                            BrokenReferencePos = J;
                        }
                    }   // for (int J = I; J >= 0; --J)

                    if (!FormatFound)
                    {
                        // The span runs from the '#' to two characters before the first later '*'
                        // or 'ｇ'.
                        if (BrokenReferencePos != -1)
                            for (int J = BrokenReferencePos + 1; J < Text.Length; ++J)
                            {
                                Char C = Text[J];

                                if (C == '*' || C == 'ｇ')
                                {
                                    StartSelStart = BrokenReferencePos;
                                    EndSelStart = J - 2;
                                    FormatFound = true;
                                    break;
                                }
                            }

                        if (!FormatFound)
                            return HypertextWord;
                    }
                    else
                        for (int J = I + 1; J < Text.Length; J++)
                        {
                            char C = Text[J];
                            if (C == FormatCode)
                            {
                                EndSelStart = J - 1;
                                break;
                            }
                        }   // for (int J = I + 1; ...

                    // The span includes the opening code but not the closing one, and it is cut to
                    // the buffer's capacity.
                    int L = EndSelStart - StartSelStart + 1;
                    if (L > _Hypertext.Capacity) L = _Hypertext.Capacity;
                    Common.Append(_Hypertext, Text, StartSelStart, L);
                }   // if (I != -1)

                return _Hypertext;
            }
        }   // HypertextString

        /// <summary>
        /// Removes leading and trailing characters that IsLocalTokenCharacter rejects, editing Word
        /// in place.
        /// </summary>
        private StringBuilder HypertextTrim(StringBuilder Word)
        {
            int K = 0;

            for (int I = 0; I < Word.Length; I++)
            {
                Char C = Word[I];
                if (DBFontsMap.IsLocalTokenCharacter(C)) break;
                ++K;
            }
            Word.Remove(0, K);

            K = 0;
            for (int I = Word.Length - 1; I >= 0; --I)
            {
                Char C = Word[I];
                if (DBFontsMap.IsLocalTokenCharacter(C)) break;
                ++K;
            }
            Word.Remove(Word.Length - K, K);

            return Word;
        } // HypertextTrim

        /// <summary>
        /// Static and shared like _Hypertext, so the returned builder changes on the next read.
        /// </summary>
        static private StringBuilder _HyperWord = new StringBuilder(256);
        /// <summary>
        /// Cuts the text around the hit between spaces or format codes, then trims it. For example,
        /// in "in the beginning" a hit at offset 9 finds a space at 6 and the end of the text,
        /// giving offsets 7 to 15: "beginning".
        /// </summary>
        public StringBuilder HypertextWord
        {
            get
            {
                _HyperWord.Length = 0;
                int I = SelStart;

                if (I != -1)
                {
                    I = Math.Min(Text.Length, I);

                    int StartSelStart = 0;
                    int EndSelStart = Text.Length - 1;
                    Char FormatCode = '\0';

                    for (int J = I; J >= 0; --J)
                    {
                        Char C = Text[J];

                        // A format code is kept as the start of the span; the trim step removes it
                        // if it is not a token character.
                        if (Fonts.IsFormatCode(C))
                        {
                            StartSelStart = J;
                            FormatCode = C;
                            break;
                        }
                        if (C == ' ')
                        {
                            StartSelStart = J + 1;
                            break;
                        }
                    }   // for (int J = I; J >= 0; --J)

                    for (int J = I + 1; J < Text.Length; J++)
                    {
                        char C = Text[J];
                        // A closing format code is included at the end, unlike a space.
                        if (C == FormatCode || Fonts.IsFormatCode(C))
                        {
                            EndSelStart = J;
                            break;
                        }
                        if (C == ' ')
                        {
                            EndSelStart = J - 1;
                            break;
                        }
                    }   // for (int J = I + 1; ...

                    int L = EndSelStart - StartSelStart + 1;
                    Common.Append(_HyperWord, Text, StartSelStart, L);
                }   // if (I != -1)

                return HypertextTrim(_HyperWord);
            }
        }   // HypertextWord

        /// <summary>
        /// Counts Code at offsets 0 to End, clamped to the last index; an odd count means End lies
        /// after an opening code. An End of -1 gives false.
        /// </summary>
        private Boolean IsInFormattedText(StringBuilder Text, int End, char Code)
        {
            int I = 0;
            int LastCharIndex = (End >= Text.Length) ? Text.Length - 1 : End;

            for (int J = 0; J <= LastCharIndex; J++)
                if (Text[J] == Code)
                    ++I;

            return (I % 2) == 1;
        }   // IsInFormattedText


        public String LineControlToString()
        {
            StringBuilder SB = new StringBuilder(80 * LineControl.Count);
            for (int I = 0; I < LineControl.Count; I++)
            {
                SB.Append(I.ToString());
                SB.Append(' ');
                SB.Append(LineControl[I].ToString());
                SB.Append("\r\n");
            }

            return SB.ToString();
        }   // LineControlToString

        /// <summary>
        /// Runs are stored in paint order, so Y never decreases along the list. The scan finds the
        /// last row whose top is at or above Y, then walks left along that row to the first run
        /// starting at or left of X.
        /// </summary>
        private int MouseXYToSelStart(int X, int Y)
        {
            for (int I = TextControl.Count - 1; I > 0; --I)
            {
                if (Y >= TextControl[I].Y)
                {
                    int K = TextControl[I].Y;
                    for (int J = I; J >= 0; --J)
                    {
                        // Crossing into the previous row means X lies left of every run in this
                        // row, so this row's first run is used.
                        if (K != TextControl[J].Y)
                            return TextControl[J + 1].SelStart;
                        if (X >= TextControl[J].X)
                            return TextControl[J].SelStart;
                    }
                    break;
                }
            }   // for (int I = TextControl.Count - 1; I > 0 ...

            // A point above the second run's row, or a single run, falls back to the first run; no
            // runs give -1.
            return TextControl.Count > 0 ? TextControl[0].SelStart : -1;
        }   // MouseXYToSelStart

        /// <summary>
        /// Steps Index over lines already cached; outside that range, for example at -1 during a
        /// full pass, appends Control and sets Index to its new position.
        /// </summary>
        private void RecordControlForNewLine(ref TLineControl Control, ref int Index)
        {
            if (0 <= Index && Index < LineControl.Count - 1)
                Index++;
            else
            {
                Index = LineControl.Count;
                LineControl.Add(Control);
            }
        }   // RecordControlForNewLine

        /// <summary>
        /// X and Y are stored as short, so coordinates are kept in 16 bits.
        /// </summary>
        private void RecordTextControlForToken(int SelStart, int CurrentX, int CurrentY)
        {
            TTextControl Control;

            Control.X = (short)CurrentX;
            Control.Y = (short)CurrentY;
            Control.SelStart = SelStart;
            TextControl.Add(Control);
        }   // RecordTextControlForToken

        protected int Refresh(Action Action)
        {
            switch (Action)
            {
                case Action.Top: LineCtlIndex = 0; break;
                case Action.LineUp: LineCtlIndex = LineCtlIndex > 0 ? LineCtlIndex - LinesPerIncrement : 0; break;
                case Action.LineDown: LineCtlIndex += LinesPerIncrement; break;
                case Action.PageUp: LineCtlIndex = LineCtlIndex > LinesPerScreen ? LineCtlIndex - LinesPerScreen : 0; break;
                case Action.PageDown: LineCtlIndex += LinesPerScreen; break;
                case Action.ControlPageUp: break;
                case Action.ControlPageDown: break;
            }   // switch

            if (LineCtlEnd != -1)
                LineCtlIndex = Math.Min(LineCtlIndex, LineCtlEnd);

            // Keeps a full page below the top line; with 100 cached lines and an increment of 9,
            // any index from 91 upward becomes 91.
            if (LineCtlIndex >= LineControl.Count - LinesPerIncrement)
                LineCtlIndex = Math.Max(LineControl.Count - LinesPerIncrement, 0);

            if (LineCtlIndex < -1) LineCtlIndex = -1;

            return LineCtlIndex;
        }   // Refresh

        private int SelStart
        {
            // Offset under the latest mouse position, or -1 when no runs are recorded.
            get { return MouseXYToSelStart(MouseX, MouseY); }
        }   // SelStart

        private int SetXIndent(int Indent)
        {
            return Indent * SpaceWidth;
        }   // SetXIndent

        public TextBox(Paint Paint)
        {
            this.Paint = Paint;
        }   // TextBox

        /// <summary>
        /// Must run before painting: resets the caches, measures the initial font, and lays out the
        /// whole text once.
        /// </summary>
        public void TextBoxInitial(Database DB, StringBuilder Text, TNoteType NoteType)
        {
            while (Text.Length > 0 && Text[0] == 'ｇ')
                Text.Remove(0, 1);

            this.Text = Text;
            this.ModuleAbr = DB.ModuleAbr;
            this.Fontname = User.Fontname;
            this.Fontsize = User.NormalFontSize;
            this.NoteType = NoteType;
            this.LineControl.Clear();
            LineCtlIndex = -1;
            LineCtlEnd = -1;

            InitialFont = Fonts.GetInitialFont(NoteType, out InitialStyle);
            TextHeight = InitialFont.TextHeight;
            SpaceWidth = InitialFont.TextWidth(' ');
            InitialTextHeight = TextHeight;

            CanvasHeight = Paint.Canvas.ClientSize.Height;
            LinesPerScreen = CanvasHeight / TextHeight;
            // For example, a height of 330 with 16-pixel lines gives 20 lines, a CanvasHeight of
            // 320, and a LinesPerScreen of 19.
            CanvasHeight = LinesPerScreen * TextHeight;
            LinesPerScreen -= 1;
            LinesPerIncrement = LinesPerScreen;

            // A null Graphics makes the pass build LineControl for the whole text without drawing.
            Canvas_Paint(null);
        }   // TextBoxInitial


        public String TextControlToString()
        {
            string S = " X=" + MouseX + " Y=" + MouseY + "\r\n";

            for (int I = 0; I < TextControl.Count; I++)
            {
                int Start = TextControl[I].SelStart;
                int Length;
                // The last run's text extends to the end of the buffer; every other run ends where
                // the next one starts.
                if (I == TextControl.Count - 1)
                    Length = Text.Length;
                else
                    Length = TextControl[I + 1].SelStart;
                Length -= Start;

                S = S + I + ". " + TextControl[I].ToString() + " " + Text.ToString(Start, Length) + "\r\n";
            }

            return S;
        }   // TextControlToString

    }   // class TextBox
}   // namespace ValteTia
