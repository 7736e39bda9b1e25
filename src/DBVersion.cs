using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace ValteTia
{
    /// <summary>
    /// The header of a module, read from its version file: plain "Name=Value" lines. A Bible
    /// adds one "Book=" line a book, in canonical order:
    /// abbreviation|name|other names, blank separated|verse count of each chapter, blank separated.
    /// For a text module the file sits in the "00" folder beside the module path.
    /// </summary>
    public class DBVersion : BaseClass
    {
        public static readonly string _VersionDatFileName = "Version.Dat";
        private const char NameSeparator = '=';
        private const char FieldSeparator = '|';
        private static readonly string True = "T";
        private static readonly string RomanDigits = "IVXLC";
        private static readonly int[] RomanValues = { 1, 5, 10, 50, 100 };

        private TModuleCode FModuleCode = TModuleCode.mcUndefined;
        private string FModuleTitle = G.EmptyString;
        private int FModuleNoteIndex;
        private bool FIsModuleBinary;
        private int FTotalVerses;
        private int FStrongsBase = int.MaxValue;
        private bool FFootNotesFlg;
        private bool FStrongsNumbersFlg;
        private bool FAlternateReadingsFlg;
        public string FontName;
        public List<string> BookAbbreviations = new List<string>();
        public List<string> BookNames = new List<string>();
        public List<string> BookOtherNames = new List<string>();
        // For each book, the verse number before each chapter's first verse; the last entry
        // closes the book.
        public List<int[]> ChapterBases = new List<int[]>();

        public DBVersion(string DirectoryFullName)
        {
            FIsModuleBinary = IO.FileExists(Path.Combine(DirectoryFullName, Database._TextFileName));
            if (!FIsModuleBinary)
                DirectoryFullName += DBConfiguration.ModuleControlSuffix;
            List<string> Lines;
            if (IO.LoadFromFile(out Lines, Path.Combine(DirectoryFullName, _VersionDatFileName)))
                foreach (string Line in Lines)
                {
                    int Separator = Line.IndexOf(NameSeparator);
                    if (Separator > 0)
                        SetValue(Line.Substring(0, Separator).Trim(), Line.Substring(Separator + 1).Trim());
                }
            Lines = null;
        }

        private void SetValue(string Name, string Value)
        {
            switch (Name)
            {
                case "ModuleCode": FModuleCode = (TModuleCode)Common.ToInt(Value); break;
                case "ModuleTitle": FModuleTitle = Value; break;
                case "ModuleNoteIndex": FModuleNoteIndex = Common.ToInt(Value); break;
                case "TotalVerses": FTotalVerses = Common.ToInt(Value); break;
                case "StrongsBase": FStrongsBase = Common.ToInt(Value); break;
                case "FootNotes": FFootNotesFlg = Value == True; break;
                case "StrongsNumbers": FStrongsNumbersFlg = Value == True; break;
                case "AlternateReadings": FAlternateReadingsFlg = Value == True; break;
                case "FontName": FontName = Value; break;
                case "Book": AddBook(Value.Split(FieldSeparator)); break;
            }
        }

        private void AddBook(string[] Fields)
        {
            BookAbbreviations.Add(Fields[0]);
            BookNames.Add(Fields[1]);
            BookOtherNames.Add(Fields[2]);
            string[] Counts = Fields[3].Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            int[] Bases = new int[Counts.Length + 1];
            Bases[0] = FTotalVerses;
            for (int c = 0; c < Counts.Length; c++)
                Bases[c + 1] = Bases[c] + Common.ToInt(Counts[c]);
            FTotalVerses = Bases[Counts.Length];
            ChapterBases.Add(Bases);
        }

        protected override void Dispose(bool Disposing)
        {
            if (!Disposed)
            {
                BookAbbreviations = null;
                BookNames = null;
                BookOtherNames = null;
                ChapterBases = null;
            }
            Disposed = true;
        }

        public TModuleCode ModuleCode { get { return FModuleCode; } }
        public string ModuleTitle { get { return FModuleTitle; } }
        public int ModuleNoteIndex { get { return FModuleNoteIndex; } }
        public bool IsModuleBinary { get { return FIsModuleBinary; } }
        /// <summary>The verses of a Bible; the largest note number of any other module.</summary>
        public int TotalVerses { get { return FTotalVerses; } }
        public int TotalBooks { get { return BookAbbreviations.Count; } }
        /// <summary>Tokens from here up are Strong's numbers; Hebrew ones add Paint.OTStrongsBase.</summary>
        public int StrongsBase { get { return FStrongsBase; } }
        public bool FootNotesFlg { get { return FFootNotesFlg; } }
        public bool StrongsNumbersFlg { get { return FStrongsNumbersFlg; } }
        public bool AlternateReadingsFlg { get { return FAlternateReadingsFlg; } }

        public string DefaultBookAbbreviation(int Book)
        {
            return BookAbbreviations[Book];
        }

        /// <summary>
        /// Turns an item written wholly in upper-case Roman numerals, such as "II" in "II Kings",
        /// into Arabic digits in place. Any other item is left alone.
        /// </summary>
        public static void RomanNumeralsToArabic(StringBuilder Item)
        {
            int Value = 0;
            for (int i = 0; i < Item.Length; i++)
            {
                int Digit = RomanDigits.IndexOf(Item[i]);
                if (Digit < 0) return;
                int Next = i + 1 < Item.Length ? RomanDigits.IndexOf(Item[i + 1]) : -1;
                // A smaller numeral before a larger one is taken away, as in IV.
                Value += (Next > Digit) ? -RomanValues[Digit] : RomanValues[Digit];
            }
            if (Value > 0)
                Common.Assign(Item, Value.ToString());
        }
    }
}
