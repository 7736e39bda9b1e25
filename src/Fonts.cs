/*
 * Keeps a cache of screen fonts, each paired with a table of measured character widths, and
 * switches between them as format codes toggle text styles. FindFont returns a cached entry or
 * builds a new one, whose constructor measures every character once with the main form's Graphics.
 * TextWidth then sums widths from those tables without drawing again. FontForNewFontStyle flips
 * bits in a running FCFontStyle value and asks FindFont for the matching font. All instances share
 * one static brush, so a colour change affects text drawn with any font.
 */
namespace ValteTia {
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Text;
    using FCFontStyle = ValteTia.G.FCFontStyle;

    internal class Fonts : BaseClass {
        public string Fontname; // used for find
        /// <summary>
        /// Recently used fonts sit near the front. Dispose removes its own entry, so the list holds
        /// only fonts that have not been disposed.
        /// </summary>
        private static List<Fonts> ActiveFonts;
        /// <summary>
        /// One-character strings for codes 0-255, built once in the static constructor and reused
        /// for every measurement.
        /// </summary>
        private static readonly string[] Letters;   // Virtual memory reduction
        private static readonly string GreekFontName;
        private static readonly string HebrewFontName;
        private Font FontData;
        private static SolidBrush FontBrush;
        private readonly int LetterHeight;
        private FCFontStyle OlbStyle;
        private int AverageWidth;
        private int[] LetterWidth = new int[256];
        /// <summary>
        /// Parallel to DBTextOpt.AnsiChars: index i holds the width measured for
        /// DBTextOpt.AnsiCharStrings[i]. Both arrays must list the same characters in the same
        /// order for TextWidth to find them.
        /// </summary>
        private int[] AnsiLetterWidth = new int[DBTextOpt.AnsiChars.Length];

        /// <summary>
        /// Returns the Size reported by a Font built with the system font name at FontSize, with
        /// the user's bold setting applied.
        /// </summary>
        public static float AdjustFontSize(float FontSize) {
            Font F = new Font(User.SystemFontname, FontSize, GetFontStyle(FontStyle.Regular));
            FontSize = F.Size; F.Dispose(); F = null;
            return FontSize;
        }

        public SolidBrush Brush {
            get { return FontBrush; }
        }

        public void DeleteFont(string FontName) {
            // Walks backwards because Dispose removes the entry from ActiveFonts, and the bounds
            // check skips a slot the list no longer has. Matching uses the Name of the built Font,
            // not the requested Fontname.
            for (int i = ActiveFonts.Count - 1; i >= 0; i--) {
                if (i >= ActiveFonts.Count) continue;
                Fonts F = ActiveFonts[i];
                if (F.FontData.Name == FontName) F.Dispose();
            }
        }

        protected override void Dispose(bool Disposing) {
            if (!Disposed) {
                LetterWidth = null;
                FontData.Dispose(); FontData = null;
                ActiveFonts.Remove(this);
                AnsiLetterWidth = null;
                Fontname = null;
            }
            Disposed = true;
        }

        public static Fonts FindFont(string Fontname, float FontSize, FontStyle Style, FCFontStyle OlbStyle) {
            int i; Fonts IFonts;
            for (i = 0; i < ActiveFonts.Count; i++) { IFonts = ActiveFonts[i];
                if ((IFonts.OlbStyle == OlbStyle) && (IFonts.FontData.Size == FontSize) && (IFonts.Fontname == Fontname)) {
                    // A hit at position 7 or later is moved to the front, while positions 0-6 keep
                    // their order. The key is OlbStyle, the Font's Size and the requested name;
                    // FontStyle is not compared.
                    if (i > 6) { ActiveFonts.RemoveAt(i); ActiveFonts.Insert(0, IFonts); }
                    return IFonts;
                }
            }
            Fonts NewFont = new Fonts(Fontname, FontSize, Style, OlbStyle);
            ActiveFonts.Insert(0, NewFont);
            return NewFont;
        }

        static Fonts() {
            ActiveFonts = new List<Fonts>(32);
            Letters = new string[256];
            GreekFontName = "Times New Roman";
            HebrewFontName = "Times New Roman";
            FontBrush = new SolidBrush(User.NormalColour);
            for (int i = 0; i <= 255; i++) Letters[i] = new String((char)i, 1);
            // Leaves the shared brush black; SetColour later changes it for every font.
            FontBrush = new SolidBrush(System.Drawing.Color.Black);
        }

        public Font Font {
            get { return FontData; }
        }

        private Fonts(string Fontname, float FontSize, FontStyle Style, FCFontStyle OlbStyle) {
            this.OlbStyle = OlbStyle;
            this.Fontname = Fontname;
            FontData = new Font(Fontname, FontSize, GetFontStyle(Style));
            Size MySize;
            Graphics gr = FormMain.Form_Main.CreateGraphics();
            // Control codes 0-31 get zero width and are not measured.
            for (int i = 0; i <= 31; i++) { LetterWidth[i] = 0; }
            AverageWidth = 0;
            for (int i = 32; i <= 255; i++) {
                SizeF MyWidth = gr.MeasureString(Letters[i], FontData);
                // LetterHeight ends up as the tallest height measured over all characters,
                // including the extra characters measured below.
                MySize = MyWidth.ToSize(); LetterHeight = Math.Max(MySize.Height, LetterHeight);
                LetterWidth[i] = MySize.Width; AverageWidth += LetterWidth[i];
            }
            for (int i = AnsiLetterWidth.GetLowerBound(0); i <= AnsiLetterWidth.GetUpperBound(0); i++) {
                MySize = gr.MeasureString(DBTextOpt.AnsiCharStrings[i], FontData).ToSize();
                LetterHeight = Math.Max(MySize.Height, LetterHeight);
                AnsiLetterWidth[i] = MySize.Width; AverageWidth += AnsiLetterWidth[i];
            };
            // Divides by the 224 measured codes 32-255 plus the extra characters.
            AverageWidth /= 224 + AnsiLetterWidth.Length;
            gr.Dispose();
        }

        public new static void FreeAndNull(ref Fonts Object) {
            if (Object != null) Object.Dispose(); Object = null;
        }

        public static void FreeAndNullAllFonts() {
            while (ActiveFonts.Count > 0) {
                // Takes fonts from the end and removes each before disposing it, so the Remove
                // inside Dispose finds nothing. The loop ends when the list is empty.
                Fonts F = ActiveFonts[ActiveFonts.Count - 1];
                ActiveFonts.Remove(F); FreeAndNull(ref F);
            }
        }

        /// <summary>
        /// Starts from this font's name, size and FontStyle and changes only what Code selects; a
        /// Code outside the switch returns the font for the unchanged settings. Style is toggled in
        /// place, so the same code twice undoes itself: a first FCGreek sets the Greek flag and
        /// picks Times New Roman, and a second clears it again.
        /// </summary>
        public Fonts FontForNewFontStyle(Database DB, char Code, ref FCFontStyle Style) {
            string FontName = Font.Name; FontStyle UserStyle = Font.Style;
            float FontSize = Font.Size;
            switch (Code) {
                case G.FCFixedFormat: // Fixed Size Font
                    FontName = SetFontName(User.FixedFontname, ref Style, FCFontStyle.FixedFont);
                    break;
                case G.FCGreek: // Greek
                    FontName = SetFontName(GreekFontName, ref Style, FCFontStyle.Greek);
                    break;
                case G.FCHebrew: // Hebrew
                    FontName = SetFontName(HebrewFontName, ref Style, FCFontStyle.Hebrew);
                    // Hebrew toggles two separate flags, Hebrew for the name and LargeFont for the
                    // size, and each flips on its own.
                    FontSize = SetFontSize(User.LargeFontSize, User.NormalFontSize, ref Style, FCFontStyle.LargeFont);
                    break;
                case G.FCLatin: // Italic Toggle
                    SetFontStyle(ref UserStyle, FontStyle.Italic, ref Style, FCFontStyle.Latin);
                    break;
                case G.FCVersion: // Version
                    FontName = SetFontName(DB.FontName, ref Style, FCFontStyle.Version);
                    break;
                case G.FCSmallFont: // Small Toggle
                    FontSize = SetFontSize(User.SmallFontSize, User.NormalFontSize, ref Style, FCFontStyle.SmallFont);
                    break;
                case G.FCLargeFont: // Large Toggle
                    FontSize = SetFontSize(User.LargeFontSize, User.NormalFontSize, ref Style, FCFontStyle.LargeFont);
                    break;
                case G.FCStrongsNumbers: //  Small Strongs Number Toggle:
                    // GetPreviousFontSize reads Style before SetFontSize toggles it, because
                    // arguments are evaluated left to right. Turning Strong's numbers off inside a
                    // footnote therefore stays at the small size.
                    FontSize = SetFontSize(User.SmallFontSize, GetPreviousFontSize(Style, FCFontStyle.Footnote), ref Style, FCFontStyle.StrongsNumbers);
                    break;
                case G.FCFootnote:  // Footnote Style
                    FontSize = SetFontSize(User.SmallFontSize, GetPreviousFontSize(Style, FCFontStyle.StrongsNumbers), ref Style, FCFontStyle.Footnote);
                    break;
                case G.FCVerseHighlight:  // Small Verse Highlight
                    SetFontStyle(ref UserStyle, FontStyle.Bold, ref Style, FCFontStyle.Bold);
                    FontSize = SetFontSize(User.SmallFontSize, User.NormalFontSize, ref Style, FCFontStyle.VerseHighlight);
                    break;
                case G.FCOlbBold: // Old Testament Bold Style
                    // Only the flag and the shared brush colour change here: the highlight colour
                    // when turned on, the normal colour when turned off.
                    Style = SetFontStyleBold(Style);
                    break;
                case G.FCOlbBoldUnderline: // New Testament Bold Style
                    SetFontStyle(ref UserStyle, FontStyle.Underline, ref Style, FCFontStyle.Underline);
                    Style = SetFontStyleBold(Style);
                    break;
                case G.FCUnderline:  // Underline Toggle
                    SetFontStyle(ref UserStyle, FontStyle.Underline, ref Style, FCFontStyle.Underline);
                    break;
                case G.FCItalic:  // Italic Start  from Latin font
                    SetFontStyle(ref UserStyle, FontStyle.Italic, ref Style, FCFontStyle.Italic);
                    break;
                case G.FCBold:  // Bold Start 
                    SetFontStyle(ref UserStyle, FontStyle.Bold, ref Style, FCFontStyle.Bold);
                    break;
            }
            // FindFont's key has no FontStyle, but every FontStyle change above comes with a Style
            // flag toggle, so Style still tells those fonts apart.
            return FindFont(FontName, FontSize, UserStyle, Style);
        }

        public static FontStyle GetFontStyle(FontStyle Style) {
            // Applies the user's bold-screen-text setting to every font built here. Bold therefore
            // stays in Font.Style and carries into FontForNewFontStyle.
            if (User.BoldScreenText) Style |= FontStyle.Bold;
            return Style;
        }

        public static Fonts GetInitialFont(TNoteType NoteType, out FCFontStyle Style) {
            Style = FCFontStyle.Default;
            return FindFont(User.Fontname, User.NormalFontSize, FontStyle.Regular, FCFontStyle.Default);
        }

        /// <summary>
        /// Gives the size to return to when a small style is turned off: large if LargeFont is set,
        /// else small if SmallFont or the other small style is set, else normal.
        /// </summary>
        private static float GetPreviousFontSize(FCFontStyle Style, FCFontStyle SmallStyle) {
            float Result = User.NormalFontSize;
            if ((Style & FCFontStyle.LargeFont) == FCFontStyle.LargeFont) Result = User.LargeFontSize;
            else if ((Style & FCFontStyle.SmallFont) == FCFontStyle.SmallFont) Result = User.SmallFontSize;
            else if ((Style & SmallStyle) == SmallStyle) Result = User.SmallFontSize;
            return Result;
        }

        public static bool IsFixedFormatFont(FCFontStyle Style) {
            return ((Style & FCFontStyle.FixedFont) == FCFontStyle.FixedFont);
        }

        public static bool IsFontStyleCode(char Code) { return (Code >= G.LowestFontStyleCode) && (Code <= G.HighestFontStyleCode); }
        public static bool IsFormatCode(char Code) { return (Code >= G.FCFormatBase); }

        public static bool IsNewVerseCode(char Code) { return (Code == G.FCVerseHighlight); }

        public static bool IsParagraphStyleCode(char Code) { return ((Code >= G.LowestParagraphStyleCode) && (Code <= G.HighestParagraphStyleCode)); }

        public static bool IsValidFont(Fonts Font) {
            // Compares references, so a font that was disposed, and so removed from the cache,
            // reports false.
            foreach (Fonts F in ActiveFonts) if (F == Font) return true;
            return false;
        }

        public static bool IsVGAScreen() {
            int x = FormMain.Form_Main.Width;
            int y = FormMain.Form_Main.Height;
            // Orders the sides so x is the shorter and y the longer, which makes the test
            // independent of orientation: 240x320 gives false, 480x640 gives true.
            if (x > y)
                { y = x; x = FormMain.Form_Main.Height; }
            bool Result = false;
            if ((x > 240) && (y > 320)) Result = true;
            return Result;
        }

        public static void SetColour(System.Drawing.Color Colour) {
            FontBrush.Color = Colour;
        }

        private static string SetFontName(string FontName, ref FCFontStyle NewStyle, FCFontStyle StyleFlags) {
            // Turning the flags off restores the default name: User.FixedFontname while FixedFont
            // remains set, otherwise User.Fontname. Turning them on uses FontName.
            if ((NewStyle & StyleFlags) == StyleFlags) {
                NewStyle ^= StyleFlags;
                if (IsFixedFormatFont(NewStyle)) return User.FixedFontname;
                else return User.Fontname;
            } else {
                NewStyle |= StyleFlags;
                return FontName;
            }
        }

        /// <summary>
        /// Returns NormalFontSize when the flags were set and are now cleared, and FontSize when
        /// they are now set.
        /// </summary>
        private static float SetFontSize(float FontSize, float NormalFontSize, ref FCFontStyle NewStyle, FCFontStyle StyleFlags) {
            if ((NewStyle & StyleFlags) == StyleFlags) {
                NewStyle ^= StyleFlags;
                return NormalFontSize;
            } else {
                NewStyle |= StyleFlags;
                return FontSize;
            }
        }

        private static void SetFontStyle(ref FontStyle NewFontStyle, FontStyle FontStyleFlags,
            ref FCFontStyle NewStyle, FCFontStyle StyleFlags) {
            // Flips or sets the FontStyle bit together with its program flag, so one call changes
            // both.
            if ((NewStyle & StyleFlags) == StyleFlags) {
                NewStyle ^= StyleFlags;
                NewFontStyle ^= FontStyleFlags;
            } else {
                NewStyle |= StyleFlags;
                NewFontStyle |= FontStyleFlags;
            }
        }

        private FCFontStyle SetFontStyleBold(FCFontStyle StyleFlags) {
            if ((StyleFlags & FCFontStyle.OlbBold) == FCFontStyle.OlbBold) {
                SetColour(User.NormalColour); StyleFlags ^= FCFontStyle.OlbBold;
            } else { SetColour(User.HighlightColour); StyleFlags |= FCFontStyle.OlbBold; }
            return StyleFlags;
        }

        public int TextHeight {
            get { return LetterHeight; }
        }

        public int TextWidth(char c) {
            // Codes up to 255 come from the measured table first, so the format-code check below
            // only affects higher codes. A character in neither list gets the average width.
            if (c <= LetterWidth.GetUpperBound(0)) return LetterWidth[c];
            if (c >= G.FCFormatBase) return 0;
            for (int i = AnsiLetterWidth.GetLowerBound(0); i <= AnsiLetterWidth.GetUpperBound(0); i++) {
                if (c == DBTextOpt.AnsiChars[i]) return AnsiLetterWidth[i];
            }
            return AverageWidth;
        }

        public int TextWidth(string S) {
            int Result = 0;
            for (int i = 0; i < S.Length; i++) Result += TextWidth(S[i]);
            return Result;
        }

        public int TextWidth(StringBuilder SB) { return TextWidth(SB, 0, SB.Length); }
        public int TextWidth(StringBuilder SB, int StartIndex, int Length) {
            int Result = 0;
            // Sums the characters from StartIndex through StartIndex+Length-1. The StringBuilder
            // indexer throws if that range runs past its end.
            for (int i = StartIndex; i < StartIndex + Length; i++) Result += TextWidth(SB[i]);
            return Result;
        }
    } // TFonts
}
