/*
 * Extends the text box with numbered passages: the text's 'ｗ' code pairs are numbered from
 * StartingVerseNumber. Key moves are turned into a passage number that is stored in
 * User.CurrentPassage. A number outside the loaded range VerseLoadLow to VerseLoadHigh asks Paint
 * to process that passage again. Control moves jump to the previous or next number whose verse
 * part is 1.
 */
using System;
using System.Text;
using System.Windows.Forms;

namespace ValteTia
{
    class TextBoxEx : TextBox
    {
        /// <summary>
        /// Number given to the first code pair in the loaded text; line and pair indexes are offset
        /// by it.
        /// </summary>
        private int StartingVerseNumber;
        private int VerseLoadLow;
        private int VerseLoadHigh;

        /// <summary>
        /// Hides the base method without overriding it, so a call through a TextBox reference runs
        /// the base version.
        /// </summary>
        public bool Canvas_KeyDown(Keys KeyCode, bool Alt, bool Control, bool Shift)
        {
            Action A = Canvas_KeyDownAction(KeyCode, Control);
            if (A == Action.Undefined)
                return false;

            // Control moves start from the stored current passage rather than from the top line.
            int VerseNo = User.CurrentPassage;
            Database DB = DBConfiguration.GetDatabaseForModule(this.ModuleAbr);

            switch (A)
            {
                case Action.ControlPageDown: VerseNo = FindNextChapter(DB, VerseNo); break;
                case Action.ControlPageUp: VerseNo = FindPreviousChapter(DB, VerseNo); break;
                default:
                    Refresh(A);
                    // Other moves take the number of the pair on the new top line.
                    if (LineCtlIndex != -1)
                        VerseNo = StartingVerseNumber + FindVerseNumberIndexForLineCtlIndex(LineCtlIndex);
                    break;
            }   // switch

            if (LineCtlIndex != -1)
            {
                // Only numbers outside the loaded range trigger a reload.
                if (VerseNo < VerseLoadLow || VerseNo > VerseLoadHigh)
                    Paint.ProcessPassage(DB, VerseNo, false);

                User.CurrentPassage = VerseNo;
                ValteTia.Paint.Refresh();
            }   // if LineCtlIndex != -1

            // Returns true for any mapped key, even when no line is cached and nothing changes.
            return true;
        }   // Canvas_KeyDown

        public int FindLineCtlIndexForVerseNumber(int VerseNumber)
        {
            // For example, with StartingVerseNumber 100, number 103 gives index 4, which the base
            // method maps to the eighth 'ｗ' code.
            int Index = VerseNumber - this.StartingVerseNumber + 1;
            return FindLineCtlIndexForVerseIndex(Index);
        }   // FindLineCtlIndexForVerseNumber

        public int FindVerseNumberForLineCtlIndex(int LineCtlIndex)
        {
            return FindVerseNumberIndexForLineCtlIndex(LineCtlIndex) + StartingVerseNumber;
        } // FindVerseNumberForLineCtlIndex

        /// <summary>
        /// Scans upward for the first number whose verse part is 1; returns VerseNo unchanged if it
        /// reaches TotalVerses first.
        /// </summary>
        private int FindNextChapter(Database DB, int VerseNo)
        {
            int Candidate = VerseNo;

            while (++VerseNo < DB.DBVersionClass.TotalVerses)
            {
                int B, C, V;
                DB.VerseNumberToBookChapterVerse(VerseNo, out B, out C, out V);
                if (V == 1) { Candidate = VerseNo; break; }
            }

            return Candidate;
        }   // FindNextChapter

        /// <summary>
        /// Scans downward for the nearest number whose verse part is 1, stopping at 1; if none is
        /// found, returns VerseNo.
        /// </summary>
        private int FindPreviousChapter(Database DB, int VerseNo)
        {
            int Candidate = VerseNo;

            while (--VerseNo >= 1)
            {
                int B, C, V;
                DB.VerseNumberToBookChapterVerse(VerseNo, out B, out C, out V);
                if (V == 1) { Candidate = VerseNo; break; }
            }

            return Candidate;
        }   // FindPreviousChapter

        public static void FreeAndNull(ref TextBoxEx Object)
        {
            if (Object != null)
            {
                Object.ModuleAbr = null;
                Object.Dispose();
            }
            Object = null;
        }   // FreeAndNull

        public TextBoxEx(Paint Paint) : base(Paint) { }

        /// <summary>
        /// Stores the numbering and loaded range before the base initialisation, which lays out the
        /// text.
        /// </summary>
        public void TextBoxInitialEx(Database DB, StringBuilder Text, TNoteType NoteType, int StartingVerseNumber, int VerseLoadLow, int VerseLoadHigh)
        {
            this.StartingVerseNumber = StartingVerseNumber;
            this.VerseLoadLow = VerseLoadLow;
            this.VerseLoadHigh = VerseLoadHigh;
            this.ModuleAbr = DB.ModuleAbr;
            TextBoxInitial(DB, Text, NoteType);
        }   // TextBoxInitialEx

    }   // class TextBoxEx
}   // namespace ValteTia
