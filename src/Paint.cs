/*
 * Builds and shows the text of one tab window: a Bible passage, a commentary or theme note, a
 * lexicon or dictionary entry, search hits or cross-references. The text is assembled in
 * ChapterText and handed to a TextBox, or to a TextBoxEx for the FirstWindowId window. The
 * constructor picks a Canvas_Paint* handler by WindowId and stores it in CanvasPaint. Canvas_Paint
 * runs that handler on every repaint. Each handler compares what the window last loaded
 * (CurrentNoteNmbr, search text, module, view settings) with the shared User state and reloads
 * when they differ, so a window is redrawn from its cached text otherwise. Static members hold
 * every live window, the cached dictionaries and the cross-reference and hypertext verse lists
 * shared by all windows.
 */
using System;
using System.Text;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;

namespace ValteTia
{
	/// <summary>
	/// Derives from BaseClass, which supplies the Disposed flag that Dispose checks.
	/// </summary>
	public class Paint : BaseClass
	{
		//Attributes
		private int aPaintId;
		/// <summary>
		/// Size of XrefVerses and HypertextVerses. Element 0 holds the count, so
		/// ProcessCrossReferences keeps the count at 127 or less, leaving room for indexes 1 to 127
		/// in 128 slots.
		/// </summary>
		private const int MaximumCrossReferences = 128;
		/// <summary>
		/// Hebrew Strongs numbers are stored with this offset added, so one int can carry either
		/// language. For example, Hebrew 430 becomes 10430, and ProcessLexicon turns it back into
		/// note 430 of type Heb.
		/// </summary>
		public const int OTStrongsBase = 10000;

		/// <summary>
		/// History of this window's note numbers. Push skips a value equal to the top, and Pop
		/// writes the popped value back into the User state for this kind of window.
		/// </summary>
		private Stack<int> NoteNmbr = new Stack<int>(8);
		/// <summary>
		/// Number of what the window shows now: a verse, Strongs number or book chapter, depending
		/// on WindowId. The paint handlers compare it with the User state to decide whether to
		/// reload.
		/// </summary>
		public int CurrentNoteNmbr = CurrentNoteNmbrUndefined;
		/// <summary>
		/// Passage whose cross-references were last loaded. It is kept apart from CurrentNoteNmbr
		/// because Canvas_PaintXrefs overwrites that field with the verse under the cursor.
		/// </summary>
		public int CurrentXrefNoteNmbr = CurrentNoteNmbrUndefined;
		/// <summary>
		/// Element 0 is the count and elements 1 to count are verse numbers. It is set to null
		/// after a failed search.
		/// </summary>
		public int[] SearchVerses;
		/// <summary>
		/// First verse of the block last loaded by ProcessPassage. ProcPassageFlush sets it to -1,
		/// which no computed load start (always at least 1) can equal, so the next call reloads.
		/// </summary>
		private int _VerseLoadLow = -1;
		/// <summary>
		/// Pending step through a verse list, set from outside this class.
		/// SetLineCtlIndexForButtonVerseAdjustment applies it once on the next paint and then
		/// resets it to 0.
		/// </summary>
		public int ButtonVerseIncrement;
		private const int SystemDictionaryIndex = 0;
		/// <summary>
		/// Value no verse or Strongs number takes, so the next sync comparison after construction
		/// or Flush finds a difference.
		/// </summary>
		private const int CurrentNoteNmbrUndefined = -2147483647;


		/// <summary>
		/// Shared work buffer of ExtractAllXrefsFromNote. The builder that method returns is this
		/// same object, so its contents last only until the next call.
		/// </summary>
		private static StringBuilder CrossReferences = new StringBuilder(512);
		/// <summary>
		/// Shared by all cross-reference windows. Element 0 is the count and then come the verse
		/// numbers. The paint handlers index it with the position of the cursor.
		/// </summary>
		public static int[] XrefVerses = new int[MaximumCrossReferences];
		public static int[] HypertextVerses = new int[MaximumCrossReferences];
		/// <summary>
		/// Module in which HypertextVerses was last formatted. A different module, or the empty
		/// value Flush sets, makes Canvas_PaintHypertextXrefs format the list again.
		/// </summary>
		private static string HypertextModuleAbr = G.EmptyString;
		/// <summary>
		/// Cache of loaded dictionary indexes, one per pair of module abbreviation and module
		/// index. FindDictionary fills it and FreeAndNullAllDictionaries empties it.
		/// </summary>
		private static List<DctCtl> DctCtl = new List<DctCtl>();

		private static StringBuilder SearchString = new StringBuilder(128);

		/// <summary>
		/// Search text whose results this window shows. Canvas_PaintSearch reruns the search when
		/// User.CurrentSearchText differs from it.
		/// </summary>
		private string CurrentSearchText = G.UndefinedString;

		/// <summary>
		/// Every constructed window until its Dispose removes it. FlushAll and FreeAndNullAll walk
		/// this list.
		/// </summary>
		private static List<Paint> ActivePaint = new List<Paint>(64);
		private static Int32 aPaintClassId = 0;

		/// <summary>
		/// Window that owned the tab before a sync window replaced it. Dispose hands the tab back
		/// to it.
		/// </summary>
		private Paint Previous;
		private TabPage TabPage;
		private string ModuleAbr;
		private static FormBook FormBook = null;

		/// <summary>
		/// Text passed to the text box. Each load rebuilds it, either by clearing it and appending,
		/// or through Format.InsertFormatCodes.
		/// </summary>
		private StringBuilder ChapterText = new StringBuilder(4096);

		private TNoteType NoteType;
		private WindowId Id;
		private int ModuleIndex = -1;

		/// <summary>
		/// The constructor creates TextBoxEx for FirstWindowId and TextBox for the other listed
		/// window ids. The forwarding members choose a target by testing TextBoxEx for null.
		/// </summary>
		private TextBox TextBox;
		private TextBoxEx TextBoxEx;

		private delegate bool TCanvasPaint();

		/// <summary>
		/// Handler chosen by WindowId. It returns true when it reloaded the window's text.
		/// </summary>
		private TCanvasPaint CanvasPaint;

		private string Caption;
		private string OriginalCaption;

		/// <summary>
		/// True while the last ProcessBook call met an index note instead of text. It makes
		/// Canvas_PaintBook try again on the next paint.
		/// </summary>
		private bool ItemIsIndex;

		/// <summary>
		/// Both public constructors set this to true after PaintConstructor clears it. When it is
		/// false, the handlers ignore a changed passage, note or Strongs number.
		/// </summary>
		private bool SyncFlg;
		/// <summary>
		/// Copies of the User view settings taken by SetMenuAttributes. TestAttributes compares
		/// them with the current settings to detect a change that needs a reload.
		/// </summary>
		private bool ViewFootNotes;
		private bool ViewStrongsNumbers;
		private bool ViewAlternateReadings;

		//Static Functions
		public static void DeleteFormattingCodes(StringBuilder SB)
		{
			// Replaces line and layout format codes with blanks, then collapses the runs of blanks
			// this leaves. The loop stops before the last character, and every caller here has
			// just appended a blank there.
			for (int c = 0; c < SB.Length - 1; c++)
			{
				if ((SB[c] == G.FCNewLine) ||
					(SB[c] == G.FCVariableFormat) ||
                    (SB[c] == G.FCPoetryFormat) ||
					(SB[c] == G.FCFixedFormat))
				{
					SB[c] = G.Blank[0];
				}
			}
			Common.DeleteRunsOfBlanks(SB);
		}

		/// <summary>
		/// Blanks every character at or above G.FCFormatBase, not just the four layout codes, then
		/// collapses the blank runs.
		/// </summary>
		public static void DeleteAllFormattingCodes(StringBuilder SB)
		{
			for (int c = 0; c < SB.Length - 1; c++)
			{
				if (SB[c] >= G.FCFormatBase)
				{
					SB[c] = G.Blank[0];
				}
			}
			Common.DeleteRunsOfBlanks(SB);
		}

		/// <summary>
		/// Chooses how the passage label of a verse is written by comparing it with the verse
		/// before it. A change of book gives the version abbreviation form, a change of chapter
		/// gives chapter and verse, and otherwise only the verse number is shown.
		/// </summary>
		private TPassageFormat PassageFormatType(Database DB, int VerseNumber, bool FirstVerse)
		{
			int BkNmbr, ChNmbr, VsNmbr;

			DB.VerseNumberToBookChapterVerse(VerseNumber, out BkNmbr, out ChNmbr, out VsNmbr);
			DB.VerseNumberToBookChapterVerse(--VerseNumber, out int BkNmb, out int ChNmb, out int VsNmb);

			TPassageFormat PassageFormat = TPassageFormat.pfVerse;
			if (BkNmbr != BkNmb)
			{
				PassageFormat = TPassageFormat.pfVersionAbbreviation;
			}
			else if (ChNmbr != ChNmb)
			{
				PassageFormat = TPassageFormat.pfChapterVerse;
			}
			return PassageFormat;
		}

		/// <summary>
		/// Loads the text of the chapter holding VerseNumber, together with a margin of verses
		/// around it, into the TextBoxEx. It reloads only when the chapter or the view settings
		/// changed; otherwise it just moves the cursor when asked.
		/// </summary>
		public bool ProcessPassage(Database DB, int VerseNumber, bool RePosition)
		{
			int LockCount = 10;

			// Out-of-range numbers make User.CurrentPassage 1, but the rest of the method still
			// uses the VerseNumber it was given.
			if ((1 <= VerseNumber) && (VerseNumber <= DB.DBVersionClass.TotalVerses))
			{
				User.CurrentPassage = VerseNumber;
			}
			else
			{
				User.CurrentPassage = 1;
			}
			CurrentNoteNmbr = VerseNumber;
            DB.VerseNumberToBookChapterVerse(VerseNumber, out int BkNmbr, out int ChNmbr, out int VsNmbr);

			// Starts two verse numbers before the chapter's first verse, and never below 1. For
			// example, VerseNumber 100 at VsNmbr 5 gives 100 − 5 − 2 + 1 = 94, while verse 1 is
			// 96. Every verse of one chapter gives the same start, so moving inside a chapter
			// causes no reload.
			int VerseLoadLow = Math.Max(VerseNumber - VsNmbr - 2 + 1, 1);
			int overViewLow = 1; //In order to permit the book trackbar to work across the entire bible
			int overViewHigh = DB.DBVersionClass.TotalVerses;
			bool LoadOccurred = false;

			// Reloads when a shown view setting changed or the chapter changed.
			if ((TestAttributes(DB)) ||
				(VerseLoadLow != _VerseLoadLow))
			{
				LoadOccurred = true;
				DB.SetDBAttributes();
				ChapterText.Length = G.EmptyLength;
				_VerseLoadLow = VerseLoadLow;

				DB.ActivateText();

				// Loads from the start through the rest of the version, stopping when a verse
				// number cannot be converted or when LockCount reaches 0.
				for (int c = VerseLoadLow; c <= DB.DBVersionClass.TotalVerses; c++)
				{
					if (!DB.VerseNumberToBookChapterVerse(c, out int BkNum, out int ChNum, out int VsNum))
					{
						break;
					}

					// Records the chapter's first verse as the low end of the overview range.
					if (BkNum == BkNmbr && ChNum == ChNmbr && VsNum == 1)
					{
						overViewLow = c;
					}

					if ((BkNum > BkNmbr) || (ChNum > ChNmbr))
					{
						// The first verse of the following chapter sets overViewHigh to the last
						// verse of the current chapter; it stays at the last verse of the version
						// when no chapter follows.
						if (VsNum == 1 && overViewHigh == DB.DBVersionClass.TotalVerses)
						{
							overViewHigh = c - 1;
						}
						// Every verse past the current chapter uses up one count before it is
						// appended. The tenth one breaks out first, so nine following verses are
						// loaded.
						if (--LockCount == 0)
						{
							break;
						}
					}

					// Each verse is rendered with the label PassageFormatType picks for it, gets a
					// trailing blank and loses its layout codes before joining ChapterText.
					DB.GetTextForVerseClear();
					int[] TextVector = DB.GetBinaryTextVectorForVerse(c);
					StringBuilder SB = DB.GetTextAndPassageForVerseFromBinaryVector(
						TextVector,
						c,
						this.PassageFormatType(DB, c, (c == VerseNumber)));
					SB.Append(G.Blank[0]);
					DeleteFormattingCodes(SB);
					ChapterText.Append(SB);
				}

				// Pairs with DB.ActivateText, which was called before the loop.
				DB.Suspend();
			}

			Caption = Format.FormatCaption(VerseNumber);

			if (LoadOccurred)
			{
				// A fresh load gives the text box the new text, its first verse and the overview
				// bounds. It also forces RePosition so the cursor lands on the requested verse.
				TextBoxEx.TextBoxInitialEx(DB, ChapterText, TNoteType.Vsn, VerseLoadLow, overViewLow, overViewHigh);
				RePosition = true;
			}

			if (RePosition)
			{
				TextBoxEx.LineCtlIndex = TextBoxEx.FindLineCtlIndexForVerseNumber(VerseNumber);
			}

			DB = null;

			return true;
		}

		/// <summary>
		/// Makes the next ProcessPassage call reload, whatever chapter it is given.
		/// </summary>
		private void ProcPassageFlush()
		{
			_VerseLoadLow = -1;
		}

		/// <summary>
		/// Adds missing context to the first cross-reference token at Index. A token starting with
		/// a letter is left alone. A token with ':' or '.' before any letter gets only the book and
		/// a blank. A bare number is written as book, chapter, ':' and the token, and Index moves
		/// past it. For example, "15" with Book "Gen" and Chapter 3 becomes "Gen 3:15".
		/// </summary>
		private static void AddBookAndChaptertoFirstToken(StringBuilder CrossReferences, StringBuilder Note,
				ref int Index, string Book, int Chapter)
		{
			int Start;
			int Length = Common.TokenSubstring(Note, Index, 0, out Start);

			for (int c = Start; c < Start + Length; c++)
			{
				char ch = Note[c];
				if (DBFontsMap.IsLocalAlpha(ch))
				{
					return;
				}
				if (ch == ':' || ch == '.')
				{
					CrossReferences.Append(Book);
					CrossReferences.Append(G.Blank);
					return;
				}
			}
            // Index moves only on this path. In the ':' case the caller's default branch then
            // copies the token itself.
            CrossReferences.Append(Book);
			CrossReferences.Append(G.Blank);
			CrossReferences.Append(Chapter);
			CrossReferences.Append(':');
			Common.Append(CrossReferences, Note, Start, Length);
			Index = Start + Length;
		}
		/// <summary>
		/// Walks the note's codes and collects the text of its cross-references into the shared
		/// CrossReferences buffer, separated by blanks. XrefCode starts a run, and PCode or
		/// RslashCode ends it. Quotation codes switch the book and chapter prefix off and on. Only
		/// the first reference of a group gets that prefix.
		/// </summary>
		private static StringBuilder ExtractAllXrefsFromNote(StringBuilder Note, string Bookname, int Chapter)
		{
			CrossReferences.Length = G.EmptyLength;
            // The leading blank makes sure the default branch always has a last character to look
            // back at.
            CrossReferences.Append(G.Blank);
			bool XrefsFlg = false;
			bool FirstXrefFlg = true;
			bool QuotationFlg = false;

			int c = 0;
			while (c < Note.Length)
			{
				char ch = Note[c++];
				switch (ch)
				{
				// Inside a quotation the run still starts, but no book or chapter is added.
				case G.XrefCode:
					XrefsFlg = true;
					if (!QuotationFlg)
					{
						if (FirstXrefFlg)
						{
							FirstXrefFlg = false;
							AddBookAndChaptertoFirstToken(CrossReferences, Note, ref c, Bookname, Chapter);
						}
					}
					break;

				// Skips from a star to the next PCode or RslashCode. Because c is set to that
				// code's position, the next pass handles it as usual. If no such code follows,
				// reading goes on after the star.
				case G.StarCode:
					if (XrefsFlg)
					{
						for (int d = c; d < Note.Length; d++)
						{
							ch = Note[d];
							if (ch == G.PCode || ch == G.RslashCode)
							{
								c = d;
								break;
							}
						}
					}
					break;

				case G.QuotationCode:
					QuotationFlg = !QuotationFlg;
					break;

				// When the next line holds another unquoted cross-reference, FirstXrefFlg stays
				// false, so its tokens are not prefixed a second time.
				case G.PCode:
					XrefsFlg = false;
                    CrossReferences.Append(G.Blank);
					if (!IsXrefLine(Note, c))
					{
						FirstXrefFlg = true;
					}
					break;

				case G.RslashCode:
					XrefsFlg = false;
                    CrossReferences.Append(G.Blank);
					break;

				default:
					if (XrefsFlg)
					{
						// Drops a blank that would follow a blank. A format code ends the run
						// without being copied.
						if ((ch != G.BlankChar) || (CrossReferences[CrossReferences.Length - 1] != G.BlankChar))
						{
							if (Fonts.IsFormatCode(ch))
							{
								XrefsFlg = false;
							}
							else
							{
								CrossReferences.Append(ch);
							}
						}
					}
					break;
				}
			}
			return CrossReferences;
		}
		/// <summary>
		/// Appends one verse labelled with its version abbreviation, using the same steps as the
		/// loop in ProcessPassage.
		/// </summary>
		private void FormatVerse(Database DB, int Verse)
		{
			DB.GetTextForVerseClear();
			int[] TextVector = DB.GetBinaryTextVectorForVerse(Verse);
			StringBuilder SB = DB.GetTextAndPassageForVerseFromBinaryVector(
				TextVector,
				Verse,
				TPassageFormat.pfVersionAbbreviation);
			SB.Append(G.Blank[0]);
			DeleteFormattingCodes(SB);
			ChapterText.Append(SB);
		}

		/// <summary>
		/// Formats a verse list whose element 0 is the count, reading at most
		/// MaximumCrossReferences entries.
		/// </summary>
		private void FormatVerses(Database DB, int[] Verses)
		{
			ChapterText.Length = 0;
			DB.ActivateText();

			for (int c = 1; c <= Verses[0]; c++)
			{
				if (c > MaximumCrossReferences)
				{
					break;
				}
				int Verse = Verses[c];
                // A zero marks a range: the verses between the entries before and after it are
                // filled in, and the later entry is formatted on its own pass. For example, the
                // list [3, 10, 0, 14] yields 10, 11, 12, 13 and 14.
                if (Verse == 0)
                {
                    Verse = Verses[c - 1] + 1;
                    for (; Verse < Verses[c + 1]; Verse++)
                    {
                        FormatVerse(DB, Verse);
                    }
                }
                else
                {
                    FormatVerse(DB, Verse);
                }
			}
			DB.Suspend();
		}

		private static TPassageFormat PassageFormatType(Database DB, int CurrentVerse, int PreviousVerse)
		{
			int BkNmbr, ChNmbr, VsNmbr;

			DB.VerseNumberToBookChapterVerse(CurrentVerse, out BkNmbr, out ChNmbr, out VsNmbr);
			DB.VerseNumberToBookChapterVerse(PreviousVerse, out int BkNmb, out int ChNmb, out  PreviousVerse);

			TPassageFormat PassageFormat = TPassageFormat.pfVerse;
			return PassageFormat;
		}

		private static bool IsXrefLine(StringBuilder Note, int Index)
		{
			// Precondition: Index points to the first character on the next line to be verified.
			bool Quoted = false;
			for (int c = Index + 1; c < Note.Length; c++)
			{
				switch (Note[c])
				{
				case G.XrefCode:
					if (!Quoted)
					{
						return true;
					}
					break;

				case G.PCode:
					return false;

				case G.QuotationCode:
					Quoted = !Quoted;
					break;
				}
			}
			return false;
		}

		/// <summary>
		/// Fills the window with the cross-references of VerseNumber, for the module codes listed
		/// below. It returns false when there is no system cross-reference database, when no verse
		/// list can be parsed, or when the module code is not listed.
		/// </summary>
		public bool ProcessCrossReferences(Database Version, int VerseNumber)
		{
			bool Return = false;
			Caption = G.EmptyString;

			switch (Version.DBVersionClass.ModuleCode)
			{
			case TModuleCode.mcBible:
			case TModuleCode.mcNotes:
			case TModuleCode.mcXrefs:
			case TModuleCode.mcBibleText:
			case TModuleCode.mcThemes:
				// The book abbreviation and chapter come from the user's default version, which is
				// used to qualify bare verse numbers in the note.
				Database DB = DBConfiguration.GetDatabaseForModule(User.DefaultVersion);
				DB.VerseNumberToBookChapterVerse(VerseNumber, out int BkNmbr, out int ChNmbr, out int VsNmbr);
				string Book = DB.DBVersionClass.DefaultBookAbbreviation(BkNmbr);
				Database XrefDB = DBConfiguration.GetDatabaseForSystemXrefs();

				if (XrefDB != null)
				{
					StringBuilder Text = XrefDB.GetTextForNote(VerseNumber);
					StringBuilder Note = ExtractAllXrefsFromNote(Text, Book, ChNmbr);
					Text = null;

					int TempVerseNumber = VerseNumber;
					// Works on a copy because VerseList takes the number by ref, while the
					// original is still needed for the caption. The parsed list goes straight into
					// the shared XrefVerses.
					if (DBHyperText.VerseList(Note, ref TempVerseNumber, ref DB, ref XrefVerses))
					{
						// The source list here is XrefVerses itself, so the copy loop in the
						// overload writes each element onto itself.
						ProcessCrossReferences(Version, XrefVerses, G.EmptyString, true);
						Return = true;
					}
					Caption = Format.FormatCaption(VerseNumber);
					Note = null;
				}
				Book = null;
				DB = null;
				XrefDB = null;

				return Return;
			}
			return Return;
		}

		/// <summary>
		/// Copies a verse list into the shared array chosen by VerseXrefs, formats the verses and
		/// shows them. Only the hypertext form sets the caption here, to the module abbreviation.
		/// </summary>
		public void ProcessCrossReferences(Database Version, int[] Verses, string ModuleAbr, bool VerseXrefs)
		{
			Caption = G.EmptyString;
			HypertextModuleAbr = ModuleAbr;

			// Changes the caller's array. For example, a count of 200 becomes 127, so indexes 0 to
			// 127 fit the 128-slot arrays.
			if (Verses[0] >= MaximumCrossReferences)
			{
				Verses[0] = MaximumCrossReferences - 1;
			}

			// VerseXrefs picks the target array: XrefVerses when true, HypertextVerses when false.
			for (int c = 0; c <= Verses[0]; c++)
			{
				if (VerseXrefs)
				{
					Paint.XrefVerses[c] = Verses[c];
				}
				else
				{
					Paint.HypertextVerses[c] = Verses[c];
				}
			}
			FormatVerses(Version, Verses);
			if (!VerseXrefs)
			{
				Caption = ModuleAbr;
			}
			TextBox.TextBoxInitial(Version, ChapterText, TNoteType.Vsn);
		}

		/// <summary>
		/// Shows the note attached to VerseNumber. The local ChapterText holds the raw note, and
		/// InsertFormatCodes writes the formatted result into the field of the same name.
		/// </summary>
		public void ProcessCommentary(Database DB, int VerseNumber)
		{
			User.CurrentPassage = VerseNumber;
			CurrentNoteNmbr = VerseNumber;

			StringBuilder ChapterText = DB.GetTextForNote(VerseNumber);
			Caption = Format.FormatCaption(VerseNumber);

			Format.InsertFormatCodes(ChapterText, this.ChapterText);

			TextBox.TextBoxInitial(DB, this.ChapterText, TNoteType.Nts);
			DB = null;
			ChapterText = null;
		}

		/// <summary>
		/// Opens the lexicon entry for a Strongs hyperlink, but only while the current module is a
		/// Bible. It returns false when that is not so, when there is no Lexicons tab, or when no
		/// lexicon opens. It also returns false when the text is not a valid Strongs number,
		/// because ProcessStrongNumber gives -1 for it.
		/// </summary>
		public static bool ProcessLexicon(StringBuilder HyperLink)
		{
			bool processLexReturn = false;

			// Trims the hyperlink's first and last characters in the caller's own builder.
			HyperLink.Remove(0, 1);
			HyperLink.Remove(HyperLink.Length - 1, 1);

			string CurrentModuleAbr = FormMain.Form_Main.FindCurrentModuleAbr();
			Database DB = null;

			if (G.IsStringAssigned(CurrentModuleAbr))
			{
				DB = DBConfiguration.GetDatabaseForModule(CurrentModuleAbr);
			}

			// Any module other than a Bible ends the lookup here.
			if ((DB != null) && (DB.DBVersionClass.ModuleCode != TModuleCode.mcBible))
			{
				DB = null;
			}

			Paint Paint = null;
			int StrongsNmbr = -1;
			if (DB != null)
			{
				StrongsNmbr = ProcessStrongNumber(HyperLink);
				TabPage TabPage = FormMain.Form_Main.FindTabPage(WindowId.Lexicons);
				if (TabPage != null)
				{
					// The lexicon named on the Lexicons tab is used when it fits the number's
					// language. Otherwise the user's default lexicon for that language is used.
					DB = GetLexiconForStrongNumber(StrongsNmbr, TabPage.Text);
					if (DB == null)
					{
						StrongsNmbr = -1;
					}
				}
				else
				{
					StrongsNmbr = -1;
				}

				// A successful lookup saves history, brings the lexicon tab forward, records the
				// number in User and then repaints.
				if (StrongsNmbr != -1)
				{
					History.PushCurrentState(History.Trace.PushCurrentState_ProcLexicon);
					Paint = FormMain.Form_Main.SelectWindowsTabForModule(WindowId.Lexicons, DB.ModuleAbr);
					User.CurrentStrongsNumber = StrongsNmbr;
					processLexReturn = Paint.ProcessLexicon(StrongsNmbr, User.CurrentPassage);
					Refresh();
				}
			}
			CurrentModuleAbr = null;
			DB = null;
			Paint = null;

			return processLexReturn;
		}

		/// <summary>
		/// Numbers at or above OTStrongsBase are Hebrew. The offset is removed only to read the
		/// note. CurrentNoteNmbr and User.CurrentStrongsNumber keep the offset form, so
		/// Canvas_PaintLexicon compares like with like.
		/// </summary>
		public bool ProcessLexicon(int StrongsNumber, int VerseNumber)
		{
			TNoteType NoteType = TNoteType.Grk;
			CurrentNoteNmbr = StrongsNumber;
			User.CurrentStrongsNumber = StrongsNumber;

			if (StrongsNumber >= OTStrongsBase)
			{
				StrongsNumber -= OTStrongsBase;
				NoteType = TNoteType.Heb;
			}

			Database DB = DBConfiguration.GetDatabaseForModule(ModuleAbr);
			StringBuilder Note = DB.GetTextForNote(StrongsNumber);

			Format.InsertFormatCodes(Note, ChapterText);

			Caption = Format.FormatCaption(ModuleAbr, StrongsNumber);
			TextBox.TextBoxInitial(DB, ChapterText, NoteType);
			DB = null;
			Note = null;
			return true;
		}
		/// <summary>
		/// Turns Strongs text into the combined numbering: Greek numbers stay as they are and
		/// Hebrew numbers get OTStrongsBase added. The Greek test runs first, so text that passes
		/// both tests counts as Greek.
		/// </summary>
		public static int ProcessStrongNumber(StringBuilder StrongsNumberText)
		{
			int OTStrongsBase;

			if (Database.IsValidStrongsGreekNumber(StrongsNumberText))
			{
				OTStrongsBase = 0;
			}
			else if (Database.IsValidStrongsHebrewNumber(StrongsNumberText))
			{
				OTStrongsBase = Paint.OTStrongsBase;
			}
			else
			{
				return G.ZeroInt - 1;
			}

			return Common.ToInt(StrongsNumberText) + OTStrongsBase;
		}
		/// <summary>
		/// Keeps CurrentLexicon when its module code matches the number's language. Otherwise it
		/// opens the user's default Hebrew or Greek lexicon. For example, 10430 with a Greek
		/// lexicon open switches to DefaultHebrewLexicon.
		/// </summary>
		public static Database GetLexiconForStrongNumber(Int32 StrongsNumber, string CurrentLexicon)
		{
			Database DB = DBConfiguration.GetDatabaseForModule(CurrentLexicon);

			if ((StrongsNumber >= OTStrongsBase) && (DB.DBVersionClass.ModuleCode != TModuleCode.mcHebrew))
			{
				CurrentLexicon = User.DefaultHebrewLexicon;
			}
			else if ((StrongsNumber < OTStrongsBase) && (DB.DBVersionClass.ModuleCode != TModuleCode.mcGreek))
			{
				CurrentLexicon = User.DefaultGreekLexicon;
			}
			else
			{
				return DB;
			}

			DB = null;

			return DBConfiguration.GetDatabaseForModule(CurrentLexicon);
		}
		/// <summary>
		/// Returns the cache position of the dictionary for the module and index. On a miss it
		/// loads the dictionary, appends it and returns the new last position. It returns -1 when
		/// loading fails.
		/// </summary>
		private static int FindDictionary(string ModuleAbr, int ModuleIndex)
		{
			int Index = -1;
			for (int c = 0; c < DctCtl.Count; c++)
			{
				if (Common.CompareModuleAbr(ModuleAbr, DctCtl[c].ModuleAbr) && (ModuleIndex == DctCtl[c].ModuleIndex))
				{
					Index = c;
				}
			}
			if (Index == -1)
			{
				if (LoadDictionary(ModuleAbr, ModuleIndex, out String[] Modules, out int[] BinaryKeys, out String[] TextKeys, out DBHyperIndex HyperIndex))
				{
					DctCtl NewDctCtl = new DctCtl();

					NewDctCtl.ModuleAbr = ModuleAbr;
					NewDctCtl.ModuleIndex = ModuleIndex;
					NewDctCtl.Modules = Modules;
					NewDctCtl.HyperIndex = HyperIndex;
					NewDctCtl._BinaryKeys = BinaryKeys;
					NewDctCtl._TextKeys = TextKeys;
					DctCtl.Add(NewDctCtl);
					Modules = null;
					BinaryKeys = null;
					TextKeys = null;
					NewDctCtl = null;
					Index = DctCtl.Count - 1;
				}
				else
				{
					Modules = null;
					BinaryKeys = null;
					TextKeys = null;
				}
			}
			return Index;
		}

		/// <summary>
		/// Finds the end of the run of entries that share TextKey, starting after FirstEntry.
		/// Non-primary entries are always included. A primary entry is included only while its key,
		/// compared over its token-character prefix, equals TextKey. When nothing follows,
		/// FirstEntry itself is returned.
		/// </summary>
		private static int FindLastEntry(DctCtl DctCtl, StringBuilder TextKey, int FirstEntry)
		{
			// The post-increment keeps the original index as the answer while the loop starts one
			// entry later.
			int LastEntry = FirstEntry++;
			for (int c = FirstEntry; c < DctCtl.Count(); c++)
			{
				if (DctCtl.IsPrimaryIndexEntry(c))
				{
					StringBuilder TextKey2 = DctCtl.TextKeys(c);
					int Size = SystemDictionaryEntrySize(TextKey2);

					if (Common.CompareText(TextKey, TextKey2, Size) != G.ZeroInt)
					{
						break;
					}
				}
				LastEntry = c;
			}
			return LastEntry;
		}

		/// <summary>
		/// Frees every cached dictionary and then empties the cache, so the next lookup loads
		/// again.
		/// </summary>
		public static void FreeAndNullAllDictionaries()
		{
			for (int c = 0; c < DctCtl.Count; c++)
			{
				ValteTia.DctCtl Dctl = DctCtl[c];
				ValteTia.DctCtl.FreeAndNull(ref Dctl);
				DctCtl[c] = null;
			}
			DctCtl.Clear();
		}

		/// <summary>
		/// Builds a dictionary index for a module from one of two sources: a hyper-index file when
		/// one exists, or otherwise note ModuleIndex of the module. In the note, the leading index
		/// lines list the source modules and each later line holds an integer key and its text key.
		/// It returns true only when at least one entry results.
		/// </summary>
		private static bool LoadDictionary(string ModuleAbr, int ModuleIndex,
				out String[] Modules, out int[] BinaryKeys, out String[] TextKeys, out DBHyperIndex HyperIndex)
		{
			bool Return = false;
            Modules = null;
            BinaryKeys = null;
            TextKeys = null;
			Database DB = null;
			HyperIndex = null;

            if (DBConfiguration.FindModuleAbr(ModuleAbr))
            {
                DB = DBConfiguration.GetDatabaseForModule(ModuleAbr);
            }

            if (DB != null)
			{
				// A hyper-index supplies only the module list, and the key arrays stay null.
				if (DBHyperIndex.IsHyperIndex(ModuleAbr, ModuleIndex))
				{
					HyperIndex = new DBHyperIndex();
					if (HyperIndex.Open(ModuleAbr, ModuleIndex))
					{
						Modules = HyperIndex.Modules();
						Return = true;
					}
					else
					{
						DBHyperIndex.FreeAndNull(ref HyperIndex);
					}
					return Return;
				}

				// LineCtls holds the start position of each line of the note.
				StringBuilder Note = DB.GetTextForNote(ModuleIndex);
				int[] LineCtls = Common.Lines(Note);
				List<string> ModuleList = new List<string>();
				int c;
				int TokenNumber = 0;
				// Counts the leading index lines and stops at the first line that is not one.
				// Token 2 of each index line names a module, and an empty token means this module.
				for (c = 0; c < LineCtls.Length; c++)
				{
					if (!FormBook.IsIndex(Note, LineCtls[c]))
					{
						break;
					}
					TokenNumber = c + 1;
					int Start;
					int Length = Common.TokenSubstring(Note, LineCtls[c], 2, out Start);
					if (Length == 0)
					{
						ModuleList.Add(ModuleAbr);
					}
					else
					{
						ModuleList.Add(Note.ToString(Start, Length));
					}
				}
				Modules = new String[TokenNumber];
				for (c = 0; c < TokenNumber; c++)
				{
					Modules[c] = ModuleList[c];
				}
				ModuleList = null;

				// Every line after the index lines becomes one entry.
				BinaryKeys = new int[LineCtls.Length - TokenNumber];
				TextKeys = new String[LineCtls.Length - TokenNumber];

				int Start2;
				int Length2;
				for (c = TokenNumber; c < LineCtls.Length; c++)
				{
					// Token 0 is the integer key. The text key begins one character after it and
					// ends one character before the next line's start, or before the end of the
					// note on the last line. For example, "42 abc" at position 10 with the next
					// line at 17 gives key 42 and text from 13 with length 17 − 13 − 1 = 3.
					Length2 = Common.TokenSubstring(Note, LineCtls[c], 0, out Start2);
					BinaryKeys[c - TokenNumber] = Common.ToInt(Note, Start2, Length2);
					int Start1 = Start2 + Length2 + 1;
					int Length1;
					if (c == LineCtls.Length - 1)
					{
						Length1 = Note.Length - Start1 - 1;
					}
					else
					{
						Length1 = LineCtls[c + 1] - Start1 - 1;
					}
					TextKeys[c - TokenNumber] = Note.ToString(Start1, Length1);
				}
				LineCtls = null;

				Return = (TextKeys.Length > 0);
				DB = null;
			}
			return Return;
		}

		/// <summary>
		/// Returns the length of the key's leading run of token characters. The run ends at the
		/// first character that is not one, and the whole length is returned when there is none.
		/// </summary>
		private static int SystemDictionaryEntrySize(System.Text.StringBuilder TextKey)
		{
			int EntrySize = TextKey.Length;

			for (int c = 0; c < TextKey.Length; c++)
			{
				if (!DBFontsMap.IsLocalTokenCharacter(TextKey[c]))
				{
					EntrySize = c;
					break;
				}
			}
			return EntrySize;
		}

		/// <summary>
		/// Walks back to the nearest primary entry at or before Index, and returns 0 if none is
		/// found.
		/// </summary>
		private static int LocateClosestTextKey(DctCtl DctCtl, int Index)
		{
			int ClosestTextKey = 0;

			for (int c = Index; c >= 0; c--)
			{
				if (DctCtl.IsPrimaryIndexEntry(c))
				{
					ClosestTextKey = c;
					break;
				}
			}
			return ClosestTextKey;
		}

		/// <summary>
		/// Binary search for the earliest primary entry matching TextKey. The midpoint of each step
		/// is moved back to a primary entry before comparing. A backward scan then collects equal
		/// keys.
		/// </summary>
		private static int LocateTextKey(DctCtl DctCtl, StringBuilder TextKey, bool SystemDictionaryFlg)
		{
			int TopIndex = 0;
			int BottomIndex = DctCtl.Count() - 1;
			int Index;

			// Narrows the range until the two bounds are adjacent, keeping BottomIndex at an entry
			// not below TextKey.
			while ((BottomIndex - TopIndex) > 1)
			{
				Index = (TopIndex + BottomIndex) / 2;
				int Index1 = LocateClosestTextKey(DctCtl, Index);
				if (Common.CompareText(TextKey, DctCtl.TextKeys(Index1)) <= 0)
				{
					BottomIndex = Index;
				}
				else
				{
					TopIndex = Index;
				}
			}

			// A miss returns the negated bottom index, which ProcessDictionary treats as not found
			// when it is below zero.
			int Retn = -BottomIndex;

			// Each pass moves c to a primary entry before comparing. Matches keep going back so
			// the earliest one wins, and the first key found below TextKey stops the scan.
			for (int c = BottomIndex; c >= 0; c--)
			{
				c = LocateClosestTextKey(DctCtl, c);
				StringBuilder TextKey2 = DctCtl.TextKeys(c);
				// The system dictionary compares over the stored key's word prefix. Other
				// dictionaries compare over the whole search word, which makes the lookup a prefix
				// match.
				int Size = SystemDictionaryFlg ? SystemDictionaryEntrySize(TextKey2) : TextKey.Length;

				int Retn2 = Common.CompareText(TextKey, TextKey2, Size);

				if (Retn2 == G.ZeroInt)
				{
					Retn = c;
				}
				else if (Retn2 > G.ZeroInt)
				{
					break;
				}
			}
			return Retn;
		}

		/// <summary>
		/// Normalizes a clicked word in place before a system dictionary lookup.
		/// </summary>
		private static void PrepareWordForLookup(StringBuilder Word)
		{
			// Hyphens are removed, then characters that are not token characters are trimmed from
			// both ends.
			Word.Replace("-", G.EmptyString);

			while (Word.Length > G.EmptyLength)
			{
				if (DBFontsMap.IsLocalTokenCharacter(Word[0]))
				{
					break;
				}
				Word.Remove(0, 1);
			}

			while (Word.Length > G.EmptyLength)
			{
				if (DBFontsMap.IsLocalTokenCharacter(Word[Word.Length - 1]))
				{
					break;
				}
				Word.Remove(Word.Length - 1, 1);
			}
			// Drops a one-letter prefix and its apostrophe, and an apostrophe and the one letter
			// after it at the end. For example, "l'eau" becomes "eau".
			if (Word.Length > 2 && Word[1] == '\'')
			{
				Word.Remove(0, 2);
			}
			if (Word.Length > 2 && Word[Word.Length - 2] == '\'')
			{
				Word.Remove(Word.Length - 2, 2);
			}
			DBFontsMap.ToLocalLower(Word);
		}

		/// <summary>
		/// Looks up a word in the system dictionary and shows its entry. Several matching entries
		/// open a selection form instead. It returns true whenever the dictionary loaded, even
		/// without a match, and false only when the dictionary could not load.
		/// </summary>
		public static bool ProcessDictionary(StringBuilder Word)
		{
            int Index = FindDictionary(FormLibrary.SystemDictionary, 0);
			if (Index != -1)
			{
				PrepareWordForLookup(Word);
				DctCtl SelectedDctCtl = DctCtl[Index];
				// Word has been normalized in place, so the caller's builder changes too.
				int Index2 = LocateTextKey(SelectedDctCtl, Word, true);
				if (Index2 >= 0)
				{
					int Index1 = FindLastEntry(SelectedDctCtl, Word, Index2);
					// More than one entry shares the key, so the user chooses one in a modal form.
					if (Index1 > Index2)
					{
						FormMain.Form_SelectItem.FormInitialSelectItem(SelectedDctCtl, Index2, Index1);
						SelectedDctCtl = null;
						Common.ModalFormShow(FormMain.Form_SelectItem, FormMain.Form_Main);
						return true;
					}
					History.PushCurrentState(History.Trace.PushCurrentState_ProcDictionary);
					// The binary key packs a module position and a book-chapter number. The
					// FormBook helpers split it, and the module position indexes this dictionary's
					// Modules list.
					int ModuleItem = SelectedDctCtl.BinaryKeys(Index2);

					int Module = ValteTia.FormBook.ModuleIndex(ModuleItem);
					int BookChapter = ValteTia.FormBook.BookChapterIndex(ModuleItem);
					string ModuleAbr = SelectedDctCtl.Modules[Module];

					ShowDictionaryEntry(ModuleAbr, BookChapter);
					Refresh();
				}
				SelectedDctCtl = null;

				return true;
			}
			return false;
		}

		/// <summary>
		/// Brings forward the Dictionaries tab for the module and loads the entry into it. Nothing
		/// happens if no window is returned.
		/// </summary>
		public static void ShowDictionaryEntry(string ModuleAbr, int ModuleItem)
		{
			Paint Paint = FormMain.Form_Main.SelectWindowsTabForModule(WindowId.Dictionaries, ModuleAbr);
			if (Paint != null)
			{
				Database DB = DBConfiguration.GetDatabaseForModule(ModuleAbr);
				Paint.ProcessBook(DB, ModuleItem);
				DB = null;
			}
			Paint = null;
		}

		/// <summary>
		/// Runs a search over a verse range and, when it finds something, fills the window with the
		/// matching verses. The search text is first converted for the Greek fonts.
		/// </summary>
		public bool ProcessSearch(
				Database DB,
				int LowerVerseRange,
				int UpperVerseRange,
				string SearchText,
				bool PhraseSearch)
		{
			Common.Assign(SearchString, SearchText);
			DBFontsMap.ConvertUnicodeToOlbGreek(SearchString);

			// A search that finds nothing leaves the window, and the search text it shows, as they were.
			if (DB.ExecuteSearch(SearchString, LowerVerseRange, UpperVerseRange, ref PhraseSearch,
					out int[] Verses, out Database.TSearchCtl[] SearchCtl, null, out bool SearchIsAllStrongs,
					out int SearchCtlHead, out int SearchCtlEnd))
			{
				SearchVerses = Verses;
				CurrentSearchText = SearchText;
				ChapterText.Length = G.EmptyLength;
				Caption = G.EmptyString;
				if (FormatVerses(DB, SearchVerses, SearchIsAllStrongs, PhraseSearch, SearchCtlHead, SearchCtlEnd))
				{
					// The search hits also go into the shared HypertextVerses list.
					Paint.HypertextVerses = Database.CopyVerseList(Paint.HypertextVerses, SearchVerses);
					TextBox.TextBoxInitial(DB, ChapterText, TNoteType.Vsn);
					OriginalCaption = SearchText;
					return true;
				}
			}
			// Copies the shown text back into the User state, so Canvas_PaintSearch does not try
			// the same failing search again on every paint.
			User.CurrentSearchText = CurrentSearchText;
			return false;
		}

		/// <summary>
		/// Compacts the vector in place, keeping only values below StrongsBase and storing the new
		/// count in element 0. For example, [4, 5, 12000, 7, 13000] with base 10000 becomes a count
		/// of 2 followed by 5 and 7.
		/// </summary>
		private void EliminateStrongsNumbersNotInSearch(int[] VerseData, int StrongsBase)
		{
			int Index = 0;
			for (int c = 1; c <= VerseData[0]; c++)
			{
				if (VerseData[c] < StrongsBase)
				{
					VerseData[++Index] = VerseData[c];
				}
			}
			VerseData[0] = Index;
		}

		/// <summary>
		/// Appends each listed verse that really contains the word or phrase, reading at most
		/// G.MaximumSearchVerses entries. It returns true if at least one verse was added.
		/// </summary>
		private bool FormatVerses(
				Database DB,
				int[] VerseList,
				bool SearchIsMixedWordsAndStrongsNumbers,
				bool PhraseSearch,
				int SearchCtlHead,
				int SearchCtlEnd)
		{
			bool Return = false;
			// A search that mixes words and Strongs numbers needs the numbers in the text to test
			// the hits. The old setting is saved here and restored at the end.
			bool IncludeStrongsFlg = DB.IncludeStrongsNumbersFlg;
			if (SearchIsMixedWordsAndStrongsNumbers)
			{
				DB.IncludeStrongsNumbersFlg = true;
			}
			DB.ActivateText();
			for (int c = 1; c <= VerseList[0]; c++)
			{
				if (c > G.MaximumSearchVerses)
				{
					break;
				}
				int Verse = VerseList[c];
				DB.GetTextForVerseClear();
				int[] TextVector = DB.GetBinaryTextVectorForVerse(Verse);

				int HitCount = DB.CheckVerseTextForWordOrPhrase(TextVector, SearchCtlHead, SearchCtlEnd, PhraseSearch);
				if (HitCount > 0)
				{
					if (SearchIsMixedWordsAndStrongsNumbers)
					{
						EliminateStrongsNumbersNotInSearch(TextVector, DB.DBVersionClass.StrongsBase);
					}
					StringBuilder SB = DB.GetTextAndPassageForVerseFromBinaryVector(TextVector, Verse,
							TPassageFormat.pfVersionAbbreviation);
					SB.Append(G.Blank[0]);

					DeleteFormattingCodes(SB);
					ChapterText.Append(SB);
					Return = true;
					SB = null;
				}
				TextVector = null;
			}
			DB.Suspend();
			DB.IncludeStrongsNumbersFlg = IncludeStrongsFlg;
			return Return;
		}
		public static Panel Canvas
		{
			get
			{
				return FormMain.Form_Main.Canvas;
			}
		}
		/// <summary>
		/// Input, hypertext and cursor members forward to TextBoxEx when it exists and to TextBox
		/// otherwise.
		/// </summary>
		public bool Canvas_KeyDown(Keys KeyCode, bool Alt, bool Control, bool Shift)
		{
			if (TextBoxEx != null)
				return TextBoxEx.Canvas_KeyDown(KeyCode, Alt, Control, Shift);
			else
				return TextBox.Canvas_KeyDown(KeyCode, Alt, Control, Shift);
		}
		public void Canvas_MouseDown(object sender, MouseEventArgs e)
		{
			if (TextBoxEx == null)
				TextBox.Canvas_MouseDown(sender, e);
			else
				TextBoxEx.Canvas_MouseDown(sender, e);
		}
		public void Canvas_MouseMove(object sender, MouseEventArgs e)
		{
			if (TextBoxEx == null)
				TextBox.Canvas_MouseMove(sender, e);
			else
				TextBoxEx.Canvas_MouseMove(sender, e);
		}

		public void Canvas_MouseUp(object sender, MouseEventArgs e)
		{
			if (TextBoxEx == null)
				TextBox.Canvas_MouseUp(sender, e);
			else
				TextBoxEx.Canvas_MouseUp(sender, e);
		}

		/// <summary>
		/// Runs the window's handler first, so any reload and caption change happen before the
		/// caption is shown and the text is drawn.
		/// </summary>
		public bool Canvas_Paint(object sender, Graphics g)
		{
			bool Return = CanvasPaint();
			FormCaption();
			if (TextBox == null)
			{
				TextBoxEx.Canvas_Paint(g);
			}
			else
			{
				TextBox.Canvas_Paint(g);
			}
			return Return;
		}
		private static readonly SolidBrush TextColourBrush = new SolidBrush(Color.Red);

		/// <summary>
		/// Reloads the book or dictionary text when the synced note number changed, or while the
		/// last try met an index. An index leaves ItemIsIndex true and CurrentNoteNmbr unchanged,
		/// so the next paint tries again.
		/// </summary>
		private bool Canvas_PaintBook()
		{
			bool Return = false;

			// User.ModuleNoteNmbr holds the note number stored for this module, which ProcessBook
			// and Pop set through User.SetModuleStatus.
			if ((SyncFlg && (User.ModuleNoteNmbr(ModuleIndex) != CurrentNoteNmbr)) || ItemIsIndex)
			{
				Database DB = DBConfiguration.GetDatabaseForModule(ModuleAbr);
				int BookChapter = User.ModuleNoteNmbr(ModuleIndex);
				ItemIsIndex = !ProcessBook(DB, BookChapter);
				DB = null;

				if (ItemIsIndex)
				{
					return Return;
				}
				Return = true;
				CurrentNoteNmbr = BookChapter;
			}
			return Return;
		}

		/// <summary>
		/// Reloads when the synced passage maps to a different note verse.
		/// </summary>
		private bool Canvas_PaintCommentary()
		{
			bool Return = false;

			Database DB = DBConfiguration.GetDatabaseForModule(ModuleAbr);
			int Verse = DB.FindVerseWithNote(User.CurrentPassage);
            // ProcessCommentary overwrites CurrentNoteNmbr with Verse afterwards. Moving to
            // another passage covered by the same note therefore does not reload.
            if (SyncFlg && (Verse != CurrentNoteNmbr))
            {
                CurrentNoteNmbr = User.CurrentPassage;
                ProcessCommentary(DB, Verse);
                Return = true;
            }
            DB = null;
			return Return;
		}

		/// <summary>
		/// Formats the shared hypertext list again when the view settings or the module changed. On
		/// every paint it updates the "position/count" caption and the current verse.
		/// </summary>
		private bool Canvas_PaintHypertextXrefs()
		{
			bool Return = false;

			Database DB = DBConfiguration.GetDatabaseForModule(ModuleAbr);
			// SetMenuAttributes runs first, so the new view settings count as the baseline from
			// now on.
			if ((TestAttributes(DB)) || (ModuleAbr != HypertextModuleAbr))
			{
                SetMenuAttributes();
				DB.SetDBAttributes();
				HypertextModuleAbr = ModuleAbr;
				ProcessCrossReferences(DB, HypertextVerses, ModuleAbr, false);
				Return = true;
			}

			// The +1 turns the text box's index into the list's 1-based position. For example, the
			// cursor on the third of 12 verses gives the caption "3/12".
			int VerseIndex = TextBox.FindVerseNumberIndexForLineCtlIndex(LineCtlIndex) + 1;
			VerseIndex = SetLineCtlIndexForButtonVerseAdjustment(VerseIndex, HypertextVerses[0]);
			Caption = VerseIndex.ToString() + G.Slash[0] + HypertextVerses[0].ToString();
			CurrentNoteNmbr = HypertextVerses[VerseIndex];
			DB = null;
			return Return;
		}

		/// <summary>
		/// Reloads the lexicon entry when the synced Strongs number changed.
		/// </summary>
		private bool Canvas_PaintLexicon()
		{
			bool Return = false;
			Int32 StrongsNumber = User.CurrentStrongsNumber;

			if (SyncFlg && (StrongsNumber != CurrentNoteNmbr))
			{
				DBConfiguration.GetDatabaseForModule(ModuleAbr);
				CurrentNoteNmbr = StrongsNumber;
				ProcessLexicon(CurrentNoteNmbr, User.CurrentPassage);
				Return = true;
			}
			return Return;
		}

		/// <summary>
		/// Reloads the passage when the synced passage changed, when CurrentNoteNmbr is -1, or when
		/// the view settings changed. In every case CurrentNoteNmbr then follows
		/// User.CurrentPassage.
		/// </summary>
		private bool Canvas_PaintPassage()
		{
			bool Return = false;
			Database DB = DBConfiguration.GetDatabaseForModule(ModuleAbr);

			// ProcessPassage also checks the view settings, and reloads only if they or the
			// chapter changed.
			if ((SyncFlg && (CurrentNoteNmbr != User.CurrentPassage)) || (CurrentNoteNmbr == -1) || TestAttributes(DB))
			{
			    if (!ProcessPassage(DB, User.CurrentPassage, false))
			    {
			        DB = null;
			        return Return;
			    }
			    SetMenuAttributes();
			    Return = true;
				// After a load, the cursor is moved only when it is not already on the current
				// verse.
				int verseNumber = TextBoxEx.FindVerseNumberForLineCtlIndex(LineCtlIndex);
				if (verseNumber != CurrentNoteNmbr)
					LineCtlIndex = TextBoxEx.FindLineCtlIndexForVerseNumber(CurrentNoteNmbr);
			}
			CurrentNoteNmbr = User.CurrentPassage;
			DB = null;
			return Return;
		}

		/// <summary>
		/// Runs the pending search when the view settings or the search text changed, then shows
		/// the cursor's position among the hits along with the search text.
		/// </summary>
		private bool Canvas_PaintSearch()
		{
			bool Return = false;

			Database DB = DBConfiguration.GetDatabaseForModule(ModuleAbr);
			if (TestAttributes(DB) || (User.CurrentSearchText != CurrentSearchText))
			{
                SetMenuAttributes();
				DB.SetDBAttributes();
				// With no search form open, a message asks for it to be shown and this paint
				// stops. The search runs on a later paint.
				if (FormMain.Form_Search == null)
				{
					Common.PostUserMessage(G.WM_FormSearchShow);
					return Return;
				}
				else
				{
					FormMain.Form_Search.FormSearchTerminate(out Database SearchDB, out int StartValue, out int StopValue,
							out string SearchText, out bool PhraseSearch);
					// The search runs against this window's module, not against the database the
					// form returns.
					SearchDB = null;
					if (!ProcessSearch(DB, StartValue, StopValue, SearchText, PhraseSearch))
					{
						SearchVerses = null;
						DB = null;
						return Return;
					}
				}
				// ProcessSearch has stored the text in CurrentSearchText. Copying it back makes
				// the two equal, so the next paint does not search again.
				User.CurrentSearchText = CurrentSearchText;
				Return = true;
			}
			// The counter and current verse are updated on every paint while hits exist.
			if ((SearchVerses != null) && (SearchVerses[0] > 0))
			{
				int VerseIndex = TextBox.FindVerseNumberIndexForLineCtlIndex(LineCtlIndex) + 1;
				VerseIndex = SetLineCtlIndexForButtonVerseAdjustment(VerseIndex, SearchVerses[0]);
				this.Caption = VerseIndex.ToString() + G.Slash[0] + SearchVerses[0].ToString() + G.Blank + OriginalCaption;
				CurrentNoteNmbr = SearchVerses[VerseIndex];
			}
			DB = null;
			return Return;
		}

		/// <summary>
		/// Reloads cross-references for the current passage and shows the cursor's position within
		/// them.
		/// </summary>
		private bool Canvas_PaintXrefs()
		{
			bool Return = false;
			Database DB = DBConfiguration.GetDatabaseForModule(ModuleAbr);

			// && binds tighter than ||, so a change in the view settings reloads even when the
			// window is not synced.
			if (SyncFlg && User.CurrentPassage != CurrentXrefNoteNmbr || TestAttributes(DB))
			{
                SetMenuAttributes();
				DB.SetDBAttributes();
				if (!ProcessCrossReferences(DB, User.CurrentPassage))
				{
					DB = null;
					return Return;
				}
				// Keeps the passage caption so that each paint can put the "position/count" prefix
				// in front of it.
				OriginalCaption = Caption;
				CurrentXrefNoteNmbr = User.CurrentPassage;
				Return = true;
			}

			int VerseIndex = TextBox.FindVerseNumberIndexForLineCtlIndex(LineCtlIndex) + 1;
			VerseIndex = SetLineCtlIndexForButtonVerseAdjustment(VerseIndex, XrefVerses[0]);
			Caption = VerseIndex.ToString() + G.Slash[0] + XrefVerses[0].ToString() + G.Blank + OriginalCaption;
			CurrentNoteNmbr = XrefVerses[VerseIndex];
			DB = null;
			return Return;
		}

		private void CreateTextBox()
		{
			TextBox = new TextBox(this);
		}
		private void CreateTextBoxEx()
		{
			TextBoxEx = new TextBoxEx(this);
		}
		/// <summary>
		/// Runs its body only while Disposed is false. It frees both text boxes and removes the
		/// window from ActivePaint.
		/// </summary>
		protected override void Dispose(bool Disposing)
		{
			if (!Disposed)
			{
				// A sync window hands the tab back to the window it replaced, but only if the tab
				// still points at this window.
				if (TabPage.Tag == this)
				{
					TabPage.Tag = Previous;
				}

				TextBox.FreeAndNull(ref TextBox);
				TextBoxEx.FreeAndNull(ref TextBoxEx);
				ActivePaint.Remove(this);
				CurrentSearchText = null;
				FormBook = null;
				Caption = null;
				Previous = null;
				TabPage = null;
				this.ModuleAbr = null;
				this.ChapterText = null;
				CanvasPaint = null;
			}
		}
		/// <summary>
		/// Resets the values the handlers compare with, so they reload on their next paint.
		/// HypertextModuleAbr is static, so this also affects every hypertext window.
		/// </summary>
		public void Flush()
		{
			CurrentNoteNmbr = CurrentNoteNmbrUndefined;
			HypertextModuleAbr = G.EmptyString;
			CurrentSearchText = G.EmptyString;
			CurrentXrefNoteNmbr = CurrentNoteNmbrUndefined;
			this.ProcPassageFlush();
		}
		/// <summary>
		/// Used when a change affects all windows.
		/// </summary>
		public static void FlushAll()
		{
			foreach (Paint TempActivePaint in ActivePaint)
			{
				TempActivePaint.Flush();
			}
		}
		/// <summary>
		/// The main form's title shows the active window's caption.
		/// </summary>
		private void FormCaption()
		{
			FormMain.Form_Main.Text = Caption;
		}
		public static void FreeAndNull(ref Paint Object)
		{
			if (Object != null)
			{
				Object.Dispose();
			}
			Object = null;
		}
		/// <summary>
		/// Dispose removes each window from ActivePaint, which shrinks the list and ends the loop.
		/// The dictionary cache is freed afterwards.
		/// </summary>
		public static void FreeAndNullAll()
		{
			// Takes the last element, so each removal does not shift the windows still waiting.
			while (ActivePaint.Count > 0)
			{
				Paint temPaint = ActivePaint[ActivePaint.Count - 1];
				Paint.FreeAndNull(ref temPaint);
			}
			FreeAndNullAllDictionaries();
		}
		/// <summary>
		/// Returns the hypertext text of whichever text box this window uses.
		/// </summary>
		public StringBuilder HypertextString
		{
			get
			{
				if (TextBoxEx == null)
				{
					return TextBox.HypertextString;
				}
				else
				{
					return TextBoxEx.HypertextString;
				}
			}
		}
		public StringBuilder HypertextWord
		{
			get
			{
				if (TextBoxEx == null)
				{
					return TextBox.HypertextWord;
				}
				else
				{
					return TextBoxEx.HypertextWord;
				}
			}
		}
		/// <summary>
		/// Cursor line position, read from and written to whichever text box this window uses.
		/// </summary>
		public int LineCtlIndex
		{
			get
			{
				if (TextBoxEx == null)
				{
					return TextBox.LineCtlIndex;
				}
				else
				{
					return TextBoxEx.LineCtlIndex;
				}
			}
			set
			{
				if (TextBoxEx == null)
				{
					TextBox.LineCtlIndex = value;
				}
				else
				{
					TextBoxEx.LineCtlIndex = value;
				}
			}
		}
		/// <summary>
		/// Opens a synced copy of an existing window on the same tab. PaintConstructor points the
		/// tab at the new window, and Dispose later points it back at PaintClass.
		/// </summary>
		public Paint(Paint PaintClass, bool SyncFlg) //For SyncPaintWindow
		{
			PaintConstructor(PaintClass.ModuleAbr, PaintClass.NoteType, PaintClass.Id, PaintClass.TabPage);
			this.Previous = PaintClass;
			this.SyncFlg = true;
		}
		public Paint(string ModuleAbr, TNoteType NoteType, WindowId Id, TabPage TabPage)
		{
			PaintConstructor(ModuleAbr, NoteType, Id, TabPage);
			this.SyncFlg = true;
		}
		/// <summary>
		/// Registers the window and points its tab at it. It then takes a snapshot of the view
		/// settings and picks a handler and a text box by window id. Books and Dictionaries share
		/// one handler, Commentaries and Themes share another, and only FirstWindowId gets a
		/// TextBoxEx.
		/// </summary>
		private void PaintConstructor(string ModuleAbr, TNoteType NoteType, WindowId Id, TabPage TabPage)
		{
            // Raises the static counter and keeps the new value, so the first window gets 1.
            aPaintId = aPaintClassId += 1;
			SyncFlg = false;
			ActivePaint.Add(this);
			TabPage.Tag = this;
			NoteNmbr.Clear();
			this.TabPage = TabPage;
			this.NoteType = NoteType;
			this.Id = Id;
			this.ModuleAbr = ModuleAbr;
			this.ModuleIndex = DBConfiguration.GetModuleIndex(ModuleAbr);

			// The snapshot lets TestAttributes later detect a change from the settings in effect
			// now.
			SetMenuAttributes();

			// An id not listed here gets no handler and no text box.
			switch (Id)
			{
			case WindowId.Books:
				CanvasPaint = new TCanvasPaint(Canvas_PaintBook);
				CreateTextBox();
				break;

			case WindowId.Commentaries:
				CanvasPaint = new TCanvasPaint(Canvas_PaintCommentary);
				CreateTextBox();
				break;

			case WindowId.Dictionaries:
				CanvasPaint = new TCanvasPaint(Canvas_PaintBook);
				CreateTextBox();
				break;

			case WindowId.HypertextXrefs:
				CanvasPaint = new TCanvasPaint(Canvas_PaintHypertextXrefs);
				CreateTextBox();
				break;

			case WindowId.Lexicons:
				CanvasPaint = new TCanvasPaint(Canvas_PaintLexicon);
				CreateTextBox();
				break;

			case WindowId.Themes:
				CanvasPaint = new TCanvasPaint(Canvas_PaintCommentary);
				CreateTextBox();
				break;

			case WindowId.Search:
				CanvasPaint = new TCanvasPaint(Canvas_PaintSearch);
				CreateTextBox();
				break;

			case WindowId.FirstWindowId:
				CanvasPaint = new TCanvasPaint(Canvas_PaintPassage);
				CreateTextBoxEx();
				break;

			case WindowId.Xrefs:
				CanvasPaint = new TCanvasPaint(Canvas_PaintXrefs);
				CreateTextBox();
				break;
			}
		}
		/// <summary>
		/// Takes the most recent note number and writes it back into the User state matching this
		/// kind of window. For Xrefs, Search and HypertextXrefs the popped value is dropped.
		/// </summary>
		public bool Pop()
		{
			bool ReturnPopOK = false;
			if (NoteNmbr.Count > 0)
			{
				// An empty stack leaves the User state unchanged.
				int Value = NoteNmbr.Pop();
				switch (Id)
				{
				case WindowId.Books:
				case WindowId.Dictionaries:
					{
						User.SetModuleStatus(this.ModuleIndex, Value, G.EmptyString);
						break;
					}
				case WindowId.Lexicons:
					{
						User.CurrentStrongsNumber = Value;
						break;
					}
				case WindowId.FirstWindowId:
				case WindowId.Commentaries:
				case WindowId.Themes:
					{
						User.CurrentPassage = Value;
						break;
					}
				case WindowId.Xrefs:
				case WindowId.Search:
				case WindowId.HypertextXrefs:
					{
						ReturnPopOK = false;
						break;
					}
				}
			}
			if (ReturnPopOK)
			{
				Refresh();
			}
			return ReturnPopOK;
		}
		/// <summary>
		/// Pushes unless the value equals the top. For example, pushing 5, 5 and 7 leaves 5 and 7.
		/// </summary>
		public void Push(int NoteNmbr)
		{
			if (this.NoteNmbr.Count > 0)
			{
				if (this.NoteNmbr.Peek() != NoteNmbr)
				{
					this.NoteNmbr.Push(NoteNmbr);
				}
			}
			else
			{
				this.NoteNmbr.Push(NoteNmbr);
			}
		}
		public static void Refresh()
		{
			FormMain.Form_Main.CanvasRefresh();
		}

		/// <summary>
		/// Applies the pending verse step once and moves the cursor to the resulting list position.
		/// A result of 0 becomes 1 and one above the count becomes the count. For example, position
		/// 12 of 12 stepped by +1 stays at 12. With no pending step, the position is returned
		/// unchanged and the cursor stays put.
		/// </summary>
		private int SetLineCtlIndexForButtonVerseAdjustment(int VerseIndex, int MaxVerseList)
		{
			int NewVerseIndex = VerseIndex + ButtonVerseIncrement;
			if (ButtonVerseIncrement != 0)
			{
				ButtonVerseIncrement = 0;
				// Resetting the step first means a repaint does not apply it a second time.
				if (NewVerseIndex == 0)
				{
					NewVerseIndex = 1;
				}
				if (NewVerseIndex > MaxVerseList)
				{
					NewVerseIndex = MaxVerseList;
				}
				LineCtlIndex = TextBox.FindLineCtlIndexForVerseIndex(NewVerseIndex);
			}
			return NewVerseIndex;
		}
		private void SetMenuAttributes()
		{
			ViewFootNotes = User.ViewFootnotes;
			ViewStrongsNumbers = User.ViewStrongsNumbers;
			ViewAlternateReadings = User.ViewAlternateReadings;
		}
		/// <summary>
		/// Only verse databases are tested. The result is true when a feature the version has
		/// (footnotes, Strongs numbers, alternate readings) is now viewed differently from the
		/// snapshot. View settings for features the version lacks are ignored.
		/// </summary>
		private bool TestAttributes(Database DB)
		{
			bool Return = false;
			if (DB.NoteType == TNoteType.Vsn)
			{
				// The empty branch is the "nothing changed" case, and the else branch marks a
				// change.
				if ((!DB.DBVersionClass.FootNotesFlg || (ViewFootNotes == User.ViewFootnotes)) &&
					(!DB.DBVersionClass.StrongsNumbersFlg || (ViewStrongsNumbers == User.ViewStrongsNumbers)) &&
					(!DB.DBVersionClass.AlternateReadingsFlg || (ViewAlternateReadings == User.ViewAlternateReadings)))
				{
				}
				else
				{
					Return = true;
				}

				if (!Return)
				{
					// The database's own check runs only when the view settings are unchanged.
					Return = DB.TestDBAttributes();
				}
			}
			return Return;
		}
		/// <summary>
		/// Records the module position in User and loads the note. An index note opens the modal
		/// book form and returns false, which Canvas_PaintBook stores in ItemIsIndex. Any other
		/// note is formatted and shown as a topic.
		/// </summary>
		public bool ProcessBook(Database DB, int BookChapter)
		{
			bool ProcessBookOK = true;

			User.SetModuleStatus(DB.Index, BookChapter, G.EmptyString);
			StringBuilder Note = DB.GetTextForNote(BookChapter);

			// An index note is not shown in the window. The user picks an entry in the book form
			// instead.
			if (FormBook.IsIndex(Note))
			{
				FormBook = FormBook.FormBookInitialize(ModuleAbr, BookChapter);
				Common.ModalFormShow(FormBook, FormMain.Form_Main);
				FormBook = null;
				ProcessBookOK = false;
			}
			else
			{
				Format.InsertFormatCodes(Note, ChapterText);

				TextBox.TextBoxInitial(DB, this.ChapterText, TNoteType.Tpc);
				Caption = Format.FormatCaption(ModuleAbr, BookChapter);
			}
			Note = null;
			DB = null;
			return ProcessBookOK;
		}
	}
}
