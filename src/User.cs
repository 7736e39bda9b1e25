/*
 * Keeps the user's settings as one text slot per setting, in an array of StringBuilders indexed by
 * the TUserSettings values, and mirrors most of them in typed fields exposed as properties. Each
 * property setter writes both its field and its slot and sets ChangeFlg, and the static
 * constructor builds the slots and fills system and user defaults. LoadUserSettings reads a
 * bookmark file line by line into the slots, strips the name headers and passes every value back
 * through the setters, which check modules and ranges. SaveUserSettings gathers window, tab and
 * module state into the slots, adds the headers, writes the file and strips them again. Recent
 * passages, search ranges and search texts are kept as seven-entry most-recent lists stored as
 * quoted tokens.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

namespace ValteTia
{
    internal static class User
    {
       /// <summary>
       /// Number of entries in each most-recent list and in its saved text.
       /// </summary>
       const int StackSize = 7;
       /// <summary>
       /// Boolean slots hold this character for true and 'F' for false; AssignToBool treats any
       /// other first character as false.
       /// </summary>
       const char TrueValue = 'T';
       /// <summary>
       /// Each value is the index of its slot in UserSettings and of its header in
       /// UserSettingsNames; numbers skipped here are unused slots that still carry a header.
       /// </summary>
       enum TUserSettings
       {
          DefaultCommentary = 01,
          DefaultVersion = 02,
          ViewAlternateReadings = 03,
          ViewFootnotes = 04,
          ViewStrongsNumbers = 05,
          NormalColour = 06,
          HighlightColour = 07,
          BackgroundColour = 08,
          NormalFontSize = 09,
          Fontname = 10,
          FixedFontname = 11,
          FontCharset = 12,
          WindowTabSettings = 13,
          BaseWindow = 14,
          TabHistory = 15,
          StartVersesOnNewLine = 16,
          BoldScreenText = 17,
          WindowStateMaximized = 18,

          InputPassages = 20,
          PassageModuleAbr = 21,
          CommentaryModuleAbr = 22,

          PhraseSearch = 30,
          LowerVerseRange = 31,
          UpperVerseRange = 32,
          SearchModuleAbr = 33,
          SearchRanges = 34,
          SearchTexts = 35,

          CurrentPassage = 40,
          DefaultGreekLexicon = 41,
          DefaultHebrewLexicon = 42,
          CurrentStrongsNumber = 43,

          ModuleCount = 45,
          ModuleStatusInfo = 46,

          /// <summary>
          /// LastItem sizes UserSettings, which therefore has 51 slots, 0 through 50.
          /// </summary>
          LastItem = 50
       }
       /// <summary>
       /// Header for each slot, led by the two-digit slot number. It must have as many entries as
       /// UserSettings, because HeadersAdd and HeadersDelete index both arrays with the same
       /// counter. No setting writes slot 0, so its header alone shows whether headers are
       /// currently attached.
       /// </summary>
       static readonly string[] UserSettingsNames = {
          "00=",
          "01DefaultCommentary=",
          "02DefaultVersion=",
          "03ViewAlternateReadings=",
          "04ViewFootnotes=",
          "05ViewStrongsNumbers=",
          "06NormalColour=",
          "07HighlightColour=",
          "08BackgroundColour=",
          "09NormalFontSize=",
          "10Fontname=",
          "11FixedFontname=",
          "12FontCharset=",
          "13WindowTabSettings=",
          "14BaseWindow=",
          "15TabHistory=",
          "16StartVersesOnNewLine=",
          "17BoldScreenText=",
          "18WindowStateMaximized=",
          "19=",
          "20InputPassages=",
          "21PassageModuleAbr=",
          "22CommentaryModuleAbr=",
          "23=",
          "24=",
          "25=",
          "26=",
          "27=",
          "28=",
          "29=",
          "30PhraseSearch=",
          "31LowerVerseRange=",
          "32UpperVerseRange=",
          "33SearchModuleAbr=",
          "34SearchRanges=",
          "35SearchTexts=",
          "36=",
          "37=",
          "38=",
          "39=",
          "40CurrentPassage=",
          "41DefaultGreekLexicon=",
          "42DefaultHebrewLexicon=",
          "43CurrentStrongsNumber=",
          "44=",
          "45ModuleCount=",
          "46ModuleStatusInfo=",
          "47=",
          "48=",
          "49=",
          "50LastItem=",
       };
       /// <summary>
       /// Most-recent lists, newest first; the first empty entry marks the end, and LoadItems and
       /// AddToStack both stop there.
       /// </summary>
       static string[] InputPassages = new string[StackSize];
       static string[] SearchRanges = new string[StackSize];
       static string[] SearchTexts = new string[StackSize];
       /// <summary>
       /// Live text of every setting, without headers except during a save. The builders are
       /// created once and reused, so a builder obtained from AssignToStringBuilder writes straight
       /// into the setting.
       /// </summary>
       static StringBuilder[] UserSettings = new StringBuilder[(int)TUserSettings.LastItem+1];
       /// <summary>
       /// Set by every Assign overload and cleared after a load or save; the parameterless
       /// SaveUserSettings writes only while it is set.
       /// </summary>
       static bool ChangeFlg = false;
       /// <summary>
       /// Per-module state, one entry per module in DBConfiguration order, stored in its slot as
       /// three space-separated tokens: abbreviation, note number and position.
       /// </summary>
       struct TModuleStatusInfo
       {
         public string ModuleAbr;
         public int ModuleNoteNmbr;
         public string ModulePosition;
       }
       /// <summary>
       /// Filled by SetModuleStatusInfoDefaults during the static constructor; LoadModuleStatusInfo
       /// reads its Length and relies on that.
       /// </summary>
       static TModuleStatusInfo[] ModuleStatusInfo = null;
       static string CurrentBookmarkName = G.EmptyString;
       static string CurrentBookmarkNamePath = G.EmptyString;

       /// <summary>
       /// One entry per base tab page: the caption of the page selected in that page's nested tab
       /// control, or UndefinedTabSetting when none is selected.
       /// </summary>
       static string[] TabSettings = new string[9];

       static readonly string UndefinedTabSetting = G.NullString;
       static readonly string SystemDefaultVersion = "AV";
       static readonly string SystemDefaultCommentary = "ThemeIndex";
       public static readonly string SystemFontname = "Tahoma";
       static readonly string SystemFixedFontname = "Courier New";
       /// <summary>
       /// Shared buffer returned by StackSave; its contents last only until the next StackSave
       /// call.
       /// </summary>
       static StringBuilder SB = new StringBuilder(256);

       static Color _BackgroundColour;
       static Color _HighlightColour;
       static Color _NormalColour;

       static float _NormalFontSize;
       static float _LargeFontSize;
       static float _SmallFontSize;

       static string _Fontname;
       static string _FixedFontname;
       /// <summary>
       /// Returned as FontCharset; nothing in this class writes the FontCharset slot.
       /// </summary>
       static readonly string _Default = "Default";

       static string _DefaultVersion;
       static string _DefaultCommentary;
       static string _DefaultGreekLexicon;
       static string _DefaultHebrewLexicon;

       /// <summary>
       /// Starts at 1, the lower end of the range the CurrentPassage setter accepts.
       /// </summary>
       static int _CurrentPassage = 1;
       static int _CurrentStrongsNumber;
       static bool _StartVersesOnNewLine = false;
       static bool _BoldScreenText;
       static string _CurrentSearchText;

       /// <summary>
       /// Stays -1 until SetSystemDefaults copies the database's module count.
       /// </summary>
       static int _ModuleCount = -1;

       static bool _WindowStateMaximized = false;

       public const float DefaultFontSize = 9.0F;

       /// <summary>
       /// The builders must exist before the defaults run, because every setter writes into its
       /// slot. System defaults come first since FormPassageDefaults and FormSearchDefaults copy
       /// DefaultVersion and DefaultCommentary. The setters consult DBConfiguration, so it must be
       /// usable when this class is first touched.
       /// </summary>
       static User()
       {
          for (int i = UserSettings.GetLowerBound(0); i <= UserSettings.GetUpperBound(0); i++)
          {
             UserSettings[i] = new StringBuilder();
          }
          SetSystemDefaults();
          SetUserDefaults();
       }

       /// <summary>
       /// Moves Item to the front and keeps the rest in recency order. If Item is already present,
       /// its old copy is removed. If it is not, the last slot is dropped. Example: with [A,B,C]
       /// and B added, the result is [B,A,C]. With a full stack of 7 and a new D added, the oldest
       /// entry falls off. An empty Item is not added, so the stack stays packed.
       /// </summary>
       static void AddToStack(string Item, string[] Stack)
       {
          if (String.IsNullOrEmpty(Item))
          {
             return;
          }
          // StackPos starts at the last index, so an Item not found shifts every entry down one
          // place and overwrites the last one.
          int StackPos = Stack.GetUpperBound(0);
          for (int i = Stack.GetLowerBound(0); i <= Stack.GetUpperBound(0); i++)
          {
             // An empty entry ends the filled part, so the unused tail is not searched.
             if (String.IsNullOrEmpty(Stack[i]))
             {
                break;
             }
             if (Stack[i] == Item)
             {
                StackPos = i;
                break;
             }
          }
          // Shifting stops at StackPos, which removes the old copy. Trace for [A,B,C] with B
          // added: the search stops at 1, A is copied over B in slot 1, then B goes into slot 0.
          for (int i = StackPos; i > Stack.GetLowerBound(0); i--)
          {
             Stack[i] = Stack[i - 1];
          }
          Stack[Stack.GetLowerBound(0)] = Item;
       }

       /// <summary>
       /// The Assign overloads replace a slot's text with the value's text and mark the settings as
       /// changed; none of them touches the typed fields.
       /// </summary>
       static void Assign(TUserSettings Index, bool BoolValue)
       {
          UserSettings[(int)Index].Length = 0;
          if (BoolValue)
          {
             UserSettings[(int)Index].Append(TrueValue);
          }
          else
          {
             UserSettings[(int)Index].Append('F');
          }
          ChangeFlg = true;
       }

       static void Assign(TUserSettings Index, float FloatValue)
       {
          UserSettings[(int)Index].Length = 0;
          // StringBuilder formats the float with the current culture.
          UserSettings[(int)Index].Append(FloatValue);
          ChangeFlg = true;
       }

       static void Assign(TUserSettings Index, int IntValue)
       {
          UserSettings[(int)Index].Length = 0;
          UserSettings[(int)Index].Append(IntValue);
          ChangeFlg = true;
       }

       static void Assign(TUserSettings Index, string StringValue)
       {
          UserSettings[(int)Index].Length = 0;
          UserSettings[(int)Index].Append(StringValue);
          ChangeFlg = true;
       }

       static void Assign(TUserSettings Index, StringBuilder StringBuilderValue)
       {
          Common.Assign(UserSettings[(int)Index], StringBuilderValue);
          ChangeFlg = true;
       }

       /// <summary>
       /// Reads only the first character. An empty slot makes the StringBuilder indexer throw,
       /// which is caught so Default is returned.
       /// </summary>
       static bool AssignToBool(TUserSettings Index, bool Default)
       {
          bool Value = Default;
          try
          {
             Value = (UserSettings[(int)Index][0] == TrueValue);
          }
          catch
          {
          }
          return Value;
       }

       /// <summary>
       /// If the conversion throws, Default is returned instead.
       /// </summary>
       static float AssignToFloat(TUserSettings Index, float Default)
       {
          float Value = Default;
          try
          {
             Value = Common.ToFloat(UserSettings[(int)Index]);
          }
          catch
          {
          }
          return Value;
       }

       /// <summary>
       /// Same fallback as AssignToFloat: a conversion that throws yields Default.
       /// </summary>
       static int AssignToInt(TUserSettings Index, int Default)
       {
          int Value = Default;
          try
          {
             Value = Common.ToInt(UserSettings[(int)Index]);
          }
          catch
          {
          }
          return Value;
       }

       static string AssignToString(TUserSettings Index)
       {
          return UserSettings[(int)Index].ToString();
       }

       /// <summary>
       /// Returns the slot builder itself, so LoadModuleStatusInfo and SaveModuleStatusInfo edit
       /// the stored text directly without setting ChangeFlg.
       /// </summary>
       static StringBuilder AssignToStringBuilder(TUserSettings Index)
       {
          return UserSettings[(int)Index];
       }

       public static Color BackgroundColour
       {
          get { return _BackgroundColour; }
          // The slot stores the ARGB value as a signed integer; Color.White, for example, becomes
          // -1.
          set { _BackgroundColour = value; Assign(TUserSettings.BackgroundColour, FromColour(value)); }
       }

       /// <summary>
       /// Empties every slot but keeps the builder objects, so slots missing from a loaded file
       /// stay empty and the AssignTo methods fall back to their defaults.
       /// </summary>
       static void Clear()
       {
          for (int i = UserSettings.GetLowerBound(0); i <= UserSettings.GetUpperBound(0); i++)
          {
             UserSettings[i].Length = 0;
          }
       }

       /// <summary>
       /// Held only in memory; it has no slot and is not saved.
       /// </summary>
       public static string CurrentSearchText
       {
          get { return _CurrentSearchText; }
          set { _CurrentSearchText = value; }
       }

       /// <summary>
       /// Passing the stored defaults back through their setters checks them again against the
       /// installed modules. The three menu checks then come from the boolean slots.
       /// </summary>
       public static void FormMainLoad
          (MenuItem MenuViewStrongsNumbers, MenuItem MenuViewFootNotes, MenuItem MenuViewAlternateReadings)
       {
          DefaultCommentary = AssignToString(TUserSettings.DefaultCommentary);
          DefaultVersion = AssignToString(TUserSettings.DefaultVersion);
          MenuViewStrongsNumbers.Checked = ViewStrongsNumbers;
          MenuViewFootNotes.Checked = ViewFootnotes;
          MenuViewAlternateReadings.Checked = ViewAlternateReadings;
       }

       static void FormPassageDefaults()
       {
          Assign(TUserSettings.InputPassages, G.EmptyString);
          Assign(TUserSettings.PassageModuleAbr, DefaultVersion);
          Assign(TUserSettings.CommentaryModuleAbr, DefaultCommentary);
       }

       /// <summary>
       /// Fills the combo box from InputPassages and picks the module slot by note type: commentary
       /// for Nts, Bible otherwise. A stored abbreviation that is no longer installed is replaced
       /// by the first module of the matching kind.
       /// </summary>
       public static void FormPassageLoad(ComboBox.ObjectCollection InputPassage,
                                          out string ModuleAbr, TNoteType NoteType)
       {
          LoadItems(InputPassage, InputPassages);
          TModuleCode ModuleCode;
          if (NoteType == TNoteType.Nts)
          {
             ModuleAbr = AssignToString(TUserSettings.CommentaryModuleAbr);
             ModuleCode = TModuleCode.mcNotes;
          }
          else
          {
             ModuleAbr = AssignToString(TUserSettings.PassageModuleAbr);
             ModuleCode = TModuleCode.mcBible;
          }
          if (!DBConfiguration.FindModuleAbr(ModuleAbr))
          {
             ModuleAbr = DBConfiguration.FindFirstModule(ModuleCode);
          }
       }

       /// <summary>
       /// The passage is pushed before the whole list is written into its slot, so the saved text
       /// has the new entry first.
       /// </summary>
       public static void FormPassageSave(string InputPassage, string ModuleAbr, TNoteType NoteType)
       {
          AddToStack(InputPassage, InputPassages);
          Assign(TUserSettings.InputPassages, StackSave(InputPassages));
          if (NoteType == TNoteType.Nts)
          {
             Assign(TUserSettings.CommentaryModuleAbr, ModuleAbr);
          }
          else
          {
             Assign(TUserSettings.PassageModuleAbr, ModuleAbr);
          }
       }

       /// <summary>
       /// 31102 is the same upper bound the CurrentPassage setter accepts.
       /// </summary>
       static void FormSearchDefaults()
       {
          Assign(TUserSettings.PhraseSearch, true);
          Assign(TUserSettings.LowerVerseRange, 1);
          Assign(TUserSettings.UpperVerseRange, 31102);
          Assign(TUserSettings.SearchRanges, G.EmptyString);
          Assign(TUserSettings.SearchTexts, G.EmptyString);
          Assign(TUserSettings.SearchModuleAbr, DefaultVersion);
       }

       public static void FormSearchLoad(out bool PhraseSearch, out int LowerVerseRange, out int UpperVerseRange,
                         ComboBox.ObjectCollection SearchRange, ComboBox.ObjectCollection SearchText,
                         out string SearchModuleAbr)
       {
          // A missing slot reads as false here, though FormSearchDefaults stores true.
          PhraseSearch = AssignToBool(TUserSettings.PhraseSearch, false);
          LowerVerseRange = AssignToInt(TUserSettings.LowerVerseRange, 1);
          UpperVerseRange = AssignToInt(TUserSettings.UpperVerseRange, 31102);
          SearchModuleAbr = AssignToString(TUserSettings.SearchModuleAbr);
          LoadItems(SearchRange, SearchRanges);
          LoadItems(SearchText, SearchTexts);
       }

       /// <summary>
       /// Each list is pushed before it is stored. StackSave reuses one buffer, so each result is
       /// assigned to its slot before the next StackSave call.
       /// </summary>
       public static void FormSearchSave(bool PhraseSearch, int LowerVerseRange, int UpperVerseRange,
                                         string SearchRange, string SearchText, string SearchModuleAbr)
       {
          Assign(TUserSettings.PhraseSearch, PhraseSearch);
          Assign(TUserSettings.LowerVerseRange, LowerVerseRange);
          Assign(TUserSettings.UpperVerseRange, UpperVerseRange);
          AddToStack(SearchRange, SearchRanges);
          AddToStack(SearchText, SearchTexts);
          // The current search text is set even when empty, although AddToStack ignores empty
          // text.
          CurrentSearchText = SearchText;
          Assign(TUserSettings.SearchRanges, StackSave(SearchRanges));
          Assign(TUserSettings.SearchTexts, StackSave(SearchTexts));
          Assign(TUserSettings.SearchModuleAbr, SearchModuleAbr);
       }

       static int FromColour(Color Colour)
       {
          return Colour.ToArgb();
       }

       /// <summary>
       /// Headers are added only when slot 0 has no '=', so a second call does nothing. Example:
       /// slot 9 holding 9 becomes 09NormalFontSize=9.
       /// </summary>
       static void HeadersAdd()
       {
          if (Common.Pos('=', UserSettings[0]) == -1)
          {
             for (int i = UserSettingsNames.GetLowerBound(0); i <= UserSettingsNames.GetUpperBound(0); i++)
             {
                UserSettings[i].Insert(0, UserSettingsNames[i]);
             }
          }
       }

       /// <summary>
       /// Removes everything up to and including the first '=' of each slot. Headers hold no other
       /// '=', so a value containing '=' survives. Slot 0, holding only its header, ends up empty,
       /// which lets HeadersAdd run again.
       /// </summary>
       static void HeadersDelete()
       {
          if (Common.Pos('=', UserSettings[0]) > 0)
          {
             for (int i = UserSettingsNames.GetLowerBound(0); i <= UserSettingsNames.GetUpperBound(0); i++)
             {
                int Pos = Common.Pos('=', UserSettings[i]);
                if (Pos >= 0)
                {
                   UserSettings[i].Remove(0, Pos + 1);
                }
             }
          }
       }

       /// <summary>
       /// Stops at the first null or empty entry, so entries after a gap never reach the list.
       /// </summary>
       static void LoadItems(ComboBox.ObjectCollection Items, string[] Data)
       {
          Items.Clear();
          for (int i = Data.GetLowerBound(0); i <= Data.GetUpperBound(0); i++)
          {
             if (String.IsNullOrEmpty(Data[i]))
             {
                break;
             }
             Items.Add(Data[i]);
          }
       }

       /// <summary>
       /// If the stored module count differs from the database's, the stored text is dropped and
       /// defaults are built. Otherwise each module's record is read as three tokens, each record
       /// starting where the previous position token ended. The parsed list must match
       /// DBConfiguration.ModulesExternal entry for entry, or it too is replaced by defaults.
       /// </summary>
       static void LoadModuleStatusInfo()
       {
          StringBuilder Str = AssignToStringBuilder(TUserSettings.ModuleStatusInfo);
          int ItemCount = ModuleCount;
          if (ItemCount != DBConfiguration.ModuleCount)
          {
             // Clearing the live slot sends control to the defaults branch below.
             Str.Length = 0;
             ItemCount = DBConfiguration.ModuleCount;
          }
          if (ModuleStatusInfo.Length != ItemCount)
          {
             ModuleStatusInfo = new TModuleStatusInfo[ItemCount];
          }
          if (Str.Length == 0)
          {
             SetModuleStatusInfoDefaults();
          }
          else
          {
             for (int i = 0, SourceOffset = 0; i < ItemCount; i++)
             {
                TModuleStatusInfo Data;
                int Offset, NoteNmbrOffset, PositionOffset;
                int Length = Common.TokenSubstring(Str, SourceOffset, 0, out Offset);
                Data.ModuleAbr = Str.ToString(Offset, Length);
                Length = Common.TokenSubstring(Str, SourceOffset, 1, out NoteNmbrOffset);
                Data.ModuleNoteNmbr = Common.ToInt(Str, NoteNmbrOffset, Length);
                Length = Common.TokenSubstring(Str, SourceOffset, 2, out PositionOffset);
                Data.ModulePosition = Str.ToString(PositionOffset, Length);
                // Empty positions are saved as G.NullString so each record keeps three tokens;
                // here they turn back into empty strings.
                if (Data.ModulePosition == G.NullString)
                {
                   Data.ModulePosition = G.EmptyString;
                }
                ModuleStatusInfo[i] = Data;
                // Moves past this record's position token so token 0 of the next search is the
                // next abbreviation.
                SourceOffset = PositionOffset + Length;
             }
             if (!VerifyModuleConfiguration())
             {
                SetModuleStatusInfoDefaults();
             }
          }
       }

       /// <summary>
       /// Returns false only when History rejects the tab history. If the file cannot be opened,
       /// Clear is skipped and the slot values already in memory are parsed instead.
       /// </summary>
       public static bool LoadUserSettings(string BookmarkName)
       {
          bool Result = true;
          CurrentBookmarkName = BookmarkName;
          CurrentBookmarkNamePath = FormBookmark.GetBookmarkPath(BookmarkName);
          IO FileId = new IO();
          if (FileId.Open(CurrentBookmarkNamePath, eFileMode.InputText))
          {
             Clear();
             string Line;
             // Lines are matched to slots by position, not by header name: line i fills slot i,
             // and lines past slot 50 are not read. An empty line leaves its slot empty.
             for (int i = UserSettings.GetLowerBound(0); i <= UserSettings.GetUpperBound(0); i++)
             {
                if (!FileId.GetLine(out Line))
                {
                   break;
                }
                if (Line.Length > 0)
                {
                   UserSettings[i] = Common.Assign(UserSettings[i], Line);
                }
             }
          }
          IO.Close(ref FileId);
          // The file holds headed lines; removing the headers leaves only values for the parsing
          // below.
          HeadersDelete();

          StackLoad(InputPassages, TUserSettings.InputPassages);
          StackLoad(SearchRanges, TUserSettings.SearchRanges);
          StackLoad(SearchTexts, TUserSettings.SearchTexts);

          // From here each value goes back through its setter, which refreshes the typed field,
          // checks modules or ranges and rewrites the slot.
          DefaultCommentary = AssignToString(TUserSettings.DefaultCommentary);
          DefaultVersion = AssignToString(TUserSettings.DefaultVersion);
          DefaultGreekLexicon = AssignToString(TUserSettings.DefaultGreekLexicon);
          DefaultHebrewLexicon = AssignToString(TUserSettings.DefaultHebrewLexicon);

          // The getter reads this same slot with false as default, so an empty slot becomes false
          // and is rewritten as 'F'.
          ViewAlternateReadings =
             AssignToBool(TUserSettings.ViewAlternateReadings, ViewAlternateReadings);
          ViewFootnotes = AssignToBool(TUserSettings.ViewFootnotes, ViewFootnotes);
          ViewStrongsNumbers = AssignToBool(TUserSettings.ViewStrongsNumbers, ViewStrongsNumbers);

          // These fall back to the field's current value, the system default unless an earlier
          // load changed it.
          BoldScreenText = AssignToBool(TUserSettings.BoldScreenText, BoldScreenText);
          StartVersesOnNewLine = AssignToBool(TUserSettings.StartVersesOnNewLine, StartVersesOnNewLine);
          WindowStateMaximized = AssignToBool(TUserSettings.WindowStateMaximized, false);

          // A missing colour slot reads as 0, which gives a fully transparent black.
          BackgroundColour = ToColour(TUserSettings.BackgroundColour);
          HighlightColour = ToColour(TUserSettings.HighlightColour);
          NormalColour = ToColour(TUserSettings.NormalColour);
          NormalFontSize = AssignToFloat(TUserSettings.NormalFontSize, DefaultFontSize);

          Fontname = AssignToString(TUserSettings.Fontname);
          FixedFontname = AssignToString(TUserSettings.FixedFontname);

          // Values outside 1 to 31102 are ignored by the setter, leaving the previous passage.
          CurrentPassage = AssignToInt(TUserSettings.CurrentPassage, CurrentPassage);
          CurrentStrongsNumber = AssignToInt(TUserSettings.CurrentStrongsNumber, CurrentStrongsNumber);

          // Needs the main form and its base tab sheet to exist already.
          LoadWindowTabSettings(FormMain.Form_Main.WndBaseTabSheet);
          // If the history is rejected, the bookmark file is deleted and the history slot is
          // cleared. The other slots keep the values loaded above, as their fields do.
          if (!History.FromString(TabHistory))
          {
             IO.FileDelete(CurrentBookmarkNamePath);
             TabHistory = G.EmptyString;
             Result = false;
          }

          // Must come before LoadModuleStatusInfo, which compares this stored count with the
          // database's.
          ModuleCount = AssignToInt(TUserSettings.ModuleCount, ModuleCount);
          LoadModuleStatusInfo();

          // The setters above all set ChangeFlg; clearing it means a freshly loaded bookmark is
          // not written back unless something changes.
          ChangeFlg = false;

          return Result;
       }

       /// <summary>
       /// Each base page's nested tabs move to the stored module if it is still installed, then the
       /// base control's selected page is restored from BaseWindow, defaulting to
       /// WindowId.FirstWindowId. TabSettings has nine entries, so the loop handles at most nine
       /// base pages.
       /// </summary>
       public static void LoadWindowTabSettings(TabControl BaseTabControl)
       {
          StackLoad(TabSettings, TUserSettings.WindowTabSettings);
          for (int i = 0; i < BaseTabControl.TabPages.Count; i++)
          {
             string Setting = TabSettings[i];
             if (UndefinedTabSetting != Setting)
             {
                if (G.IsStringAssigned(Setting) && DBConfiguration.FindModuleAbr(Setting))
                {
                   FormMain.Form_Main.SelectWindowsTabForModule((WindowId)i, Setting, true);
                }
             }
          }
          BaseTabControl.Enabled = false;
          BaseTabControl.SelectedIndex = AssignToInt(TUserSettings.BaseWindow, (int)WindowId.FirstWindowId);
          BaseTabControl.Enabled = true;
       }

       public static float LargeFontSize
       {
          get { return _LargeFontSize; }
       }

       /// <summary>
       /// Index follows DBConfiguration module order, the order ModuleStatusInfo is built in.
       /// </summary>
       public static int ModuleNoteNmbr(int Index)
       {
          return ModuleStatusInfo[Index].ModuleNoteNmbr;
       }

       public static float NormalFontSize
       {
          get { return _NormalFontSize; }
          set
          {
             // Large and small sizes come from the adjusted normal size. Example: 9 gives 10.35
             // and 6.75 before their own adjustment.
             _NormalFontSize = Fonts.AdjustFontSize(value);
             _LargeFontSize = Fonts.AdjustFontSize(_NormalFontSize * 1.15F);
             _SmallFontSize = Fonts.AdjustFontSize(_NormalFontSize * 0.75F);
             Assign(TUserSettings.NormalFontSize, _NormalFontSize);
          }
       }

       /// <summary>
       /// Does nothing unless something changed and a bookmark name is set.
       /// </summary>
       public static void SaveUserSettings()
       {
          if (ChangeFlg)
          {
             if (G.IsStringAssigned(CurrentBookmarkName))
             {
                SaveUserSettings(CurrentBookmarkName);
             }
          }
       }

       /// <summary>
       /// Gathers window, tab and module state into the slots, writes them with headers and strips
       /// the headers again so the slots in memory hold only values. The history is popped only
       /// when the push returned true. Only the path is updated here, so CurrentBookmarkName keeps
       /// its earlier value for the parameterless overload.
       /// </summary>
       public static void SaveUserSettings(string BookmarkName)
       {
          bool N = History.PushCurrentState(History.Trace.PushCurrentState_User);

          CurrentBookmarkNamePath = FormBookmark.GetBookmarkPath(BookmarkName);
          WindowStateMaximized = (FormMain.Form_Main.WindowState == FormWindowState.Maximized);
          SaveWindowTabSettings(FormMain.Form_Main.WndBaseTabSheet);
          SaveModuleStatusInfo();
          HeadersAdd();
          IO.SaveToFile(UserSettings, CurrentBookmarkNamePath);
          HeadersDelete();

          if (N)
          {
             History.PopStack(History.Trace.PopStack_User);
          }

          ChangeFlg = false;
       }

       /// <summary>
       /// Rebuilds the slot text directly, one record per module: abbreviation, note number and
       /// position separated by single spaces, with no trailing space. Example for two modules with
       /// positions p1 and p2: AV 3 p1 NT -1 p2.
       /// </summary>
       static void SaveModuleStatusInfo()
       {
          StringBuilder Str = AssignToStringBuilder(TUserSettings.ModuleStatusInfo);
          Str.Length = 0;
          for (int i = 0; i < ModuleStatusInfo.Length; i++)
          {
             Str.Append(ModuleStatusInfo[i].ModuleAbr); Str.Append(' ');
             Str.Append(ModuleStatusInfo[i].ModuleNoteNmbr); Str.Append(' ');
             string Position = ModuleStatusInfo[i].ModulePosition;
             // An empty position would leave the record with two tokens, so G.NullString is
             // written instead and LoadModuleStatusInfo maps it back.
             if (!G.IsStringAssigned(Position))
             {
                Position = G.NullString;
             }
             Str.Append(Position);
             if (i != ModuleStatusInfo.Length - 1)
             {
                Str.Append(' ');
             }
          }
       }

       /// <summary>
       /// Each base page's Tag must hold its nested TabControl, or the cast throws. The stored text
       /// is the selected nested page's caption, which LoadWindowTabSettings later looks up as a
       /// module abbreviation.
       /// </summary>
       public static void SaveWindowTabSettings(TabControl BaseTabControl)
       {
          Assign(TUserSettings.BaseWindow, BaseTabControl.SelectedIndex);
          for (int i = 0; i < BaseTabControl.TabPages.Count; i++)
          {
             TabControl TabControl = (TabControl)BaseTabControl.TabPages[i].Tag;
             if (TabControl.SelectedIndex == -1)
             {
                TabSettings[i] = UndefinedTabSetting;
             }
             else
             {
                TabPage TabPage = TabControl.TabPages[TabControl.SelectedIndex];
                TabSettings[i] = TabPage.Text;
             }
          }
          Assign(TUserSettings.WindowTabSettings, StackSave(TabSettings));
       }

       /// <summary>
       /// Every assignment goes through a setter, so the slots fill along with the fields. Bold
       /// text is on unless Fonts reports a VGA screen.
       /// </summary>
       static void SetSystemDefaults()
       {
          DefaultVersion = SystemDefaultVersion;
          DefaultCommentary = SystemDefaultCommentary;
          ViewStrongsNumbers = false;
          ViewFootnotes = false;
          ViewAlternateReadings = false;
          BackgroundColour = Color.White;
          HighlightColour = Color.Green;
          NormalColour = Color.Black;
          Fontname = SystemFontname;
          FixedFontname = SystemFixedFontname;
          NormalFontSize = DefaultFontSize;
          ModuleCount = DBConfiguration.ModuleCount;
          StartVersesOnNewLine = true;
          BoldScreenText = !Fonts.IsVGAScreen();
          WindowStateMaximized = false;
       }

       static void SetUserDefaults()
       {
          FormPassageDefaults();
          FormSearchDefaults();
          SetModuleStatusInfoDefaults();
          CurrentPassage = 1;
       }

       /// <summary>
       /// Changes only the array in memory and does not set ChangeFlg; the array reaches its slot
       /// when SaveModuleStatusInfo runs during a save.
       /// </summary>
       public static void SetModuleStatus(int Index, int NoteNmbr, string Position)
       {
          ModuleStatusInfo[Index].ModuleNoteNmbr = NoteNmbr;
          ModuleStatusInfo[Index].ModulePosition = Position;
       }

       /// <summary>
       /// Reallocates only when the size changed, then resets every entry: abbreviation from
       /// ModulesExternal, note number -1 and an empty position.
       /// </summary>
       static void SetModuleStatusInfoDefaults()
       {
          ModuleCount = DBConfiguration.ModuleCount;
          if (ModuleStatusInfo == null || ModuleStatusInfo.Length != ModuleCount)
          {
             ModuleStatusInfo = new TModuleStatusInfo[ModuleCount];
          }
          for (int i = 0; i < ModuleCount; i++)
          {
             ModuleStatusInfo[i].ModuleAbr = DBConfiguration.ModulesExternal[i];
             ModuleStatusInfo[i].ModuleNoteNmbr = -1;
             ModuleStatusInfo[i].ModulePosition = G.EmptyString;
          }
       }

       /// <summary>
       /// Reads back what StackSave wrote, taking token i of the slot text for position i.
       /// </summary>
       static void StackLoad(string[] Stack, TUserSettings Index)
       {
          string Str = AssignToString(Index);
          for (int i = Stack.GetLowerBound(0); i <= Stack.GetUpperBound(0); i++)
          {
             Stack[i] = Common.Token(Str, i);
          }
       }

       /// <summary>
       /// Writes every position, empty or not, as a quoted token with single spaces between, so
       /// positions keep their places. Example: A and B in a seven-entry list give "A" "B" "" "" ""
       /// "" "". The returned builder is SB itself and the next call overwrites it.
       /// </summary>
       static StringBuilder StackSave(string[] Stack)
       {
          SB.Length = 0;
          for (int i = Stack.GetLowerBound(0); i <= Stack.GetUpperBound(0); i++)
          {
             SB.Append('"'); SB.Append(Stack[i]); SB.Append('"');
             if (i != Stack.GetUpperBound(0))
             {
                SB.Append(' ');
             }
          }
          return SB;
       }

       /// <summary>
       /// Reverses FromColour; a slot that does not convert gives 0.
       /// </summary>
       static Color ToColour(TUserSettings ColourIndex)
       {
          int ColourValue = AssignToInt(ColourIndex, 0);
          return Color.FromArgb(ColourValue);
       }

       /// <summary>
       /// The four default-module setters share one rule: an abbreviation DBConfiguration does not
       /// find is replaced by the first module of the matching kind, and the chosen value is what
       /// the slot stores.
       /// </summary>
       public static string DefaultVersion
       {
          get { return _DefaultVersion; }
          set
          {
             if (!DBConfiguration.FindModuleAbr(value))
             {
                _DefaultVersion = DBConfiguration.FindFirstModule(TModuleCode.mcBible);
             }
             else
             {
                _DefaultVersion = value;
             }
             Assign(TUserSettings.DefaultVersion, _DefaultVersion);
          }
       }

       public static string DefaultCommentary
       {
          get { return _DefaultCommentary; }
          set
          {
             if (!DBConfiguration.FindModuleAbr(value))
             {
                _DefaultCommentary = DBConfiguration.FindFirstModule(TModuleCode.mcNotes);
             }
             else
             {
                _DefaultCommentary = value;
             }
             Assign(TUserSettings.DefaultCommentary, _DefaultCommentary);
          }
       }

       public static string DefaultGreekLexicon
       {
          get { return _DefaultGreekLexicon; }
          set
          {
             if (!DBConfiguration.FindModuleAbr(value))
             {
                _DefaultGreekLexicon = DBConfiguration.FindFirstModule(TModuleCode.mcGreek);
             }
             else
             {
                _DefaultGreekLexicon = value;
             }
             Assign(TUserSettings.DefaultGreekLexicon, _DefaultGreekLexicon);
          }
       }

       public static string DefaultHebrewLexicon
       {
          get { return _DefaultHebrewLexicon; }
          set
          {
             if (!DBConfiguration.FindModuleAbr(value))
             {
                _DefaultHebrewLexicon = DBConfiguration.FindFirstModule(TModuleCode.mcHebrew);
             }
             else
             {
                _DefaultHebrewLexicon = value;
             }
             Assign(TUserSettings.DefaultHebrewLexicon, _DefaultHebrewLexicon);
          }
       }

       /// <summary>
       /// Kept only in its slot, with no typed field.
       /// </summary>
       public static string TabHistory
       {
          get { return AssignToString(TUserSettings.TabHistory); }
          set { Assign(TUserSettings.TabHistory, value); }
       }

       /// <summary>
       /// The View properties have no field; they read and write their slots directly, defaulting
       /// to false when the slot is empty.
       /// </summary>
       public static bool ViewAlternateReadings
       {
          get { return AssignToBool(TUserSettings.ViewAlternateReadings, false); }
          set { Assign(TUserSettings.ViewAlternateReadings, value); }
       }

       public static bool ViewFootnotes
       {
          get { return AssignToBool(TUserSettings.ViewFootnotes, false); }
          set { Assign(TUserSettings.ViewFootnotes, value); }
       }

       public static bool ViewStrongsNumbers
       {
          get { return AssignToBool(TUserSettings.ViewStrongsNumbers, false); }
          set { Assign(TUserSettings.ViewStrongsNumbers, value); }
       }

       /// <summary>
       /// Out-of-range values are dropped: the field and slot keep their previous value.
       /// </summary>
       public static int CurrentPassage
       {
          get { return _CurrentPassage; }
          set
          {
             if ((1 <= value) && (value <= 31102))
             {
                _CurrentPassage = value;
                Assign(TUserSettings.CurrentPassage, value);
             }
          }
       }

       /// <summary>
       /// No range check, unlike CurrentPassage.
       /// </summary>
       public static int CurrentStrongsNumber
       {
          get { return _CurrentStrongsNumber; }
          set
          {
             _CurrentStrongsNumber = value;
             Assign(TUserSettings.CurrentStrongsNumber, value);
          }
       }

       public static string Fontname
       {
          get { return _Fontname; }
          set
          {
             _Fontname = value;
             Assign(TUserSettings.Fontname, value);
          }
       }

       public static string FixedFontname
       {
          get { return _FixedFontname; }
          set
          {
             _FixedFontname = value;
             Assign(TUserSettings.FixedFontname, value);
          }
       }

       public static string FontCharset
       {
          get { return _Default; }
       }

       public static bool StartVersesOnNewLine
       {
          get { return _StartVersesOnNewLine; }
          set { _StartVersesOnNewLine = value; Assign(TUserSettings.StartVersesOnNewLine, value); }
       }

       public static bool BoldScreenText
       {
          get { return _BoldScreenText; }
          set { _BoldScreenText = value; Assign(TUserSettings.BoldScreenText, value); }
       }

       public static Color NormalColour
       {
          get { return _NormalColour; }
          set { _NormalColour = value; Assign(TUserSettings.NormalColour, FromColour(value)); }
       }

       public static Color HighlightColour
       {
          get { return _HighlightColour; }
          set { _HighlightColour = value; Assign(TUserSettings.HighlightColour, FromColour(value)); }
       }

       public static int ModuleCount
       {
          get { return _ModuleCount; }
          set { _ModuleCount = value; Assign(TUserSettings.ModuleCount, value); }
       }

       public static bool WindowStateMaximized
       {
          get { return _WindowStateMaximized; }
          set { _WindowStateMaximized = value; Assign(TUserSettings.WindowStateMaximized, value); }
       }

       public static float SmallFontSize
       {
          get { return _SmallFontSize; }
       }

       /// <summary>
       /// Compares each stored abbreviation with ModulesExternal at the same index and stops at the
       /// first mismatch; ModulesExternal needs at least as many entries as ModuleStatusInfo.
       /// </summary>
       static bool VerifyModuleConfiguration()
       {
          bool Result = true;
          for (int i = 0; i < ModuleStatusInfo.Length; i++)
          {
             if (ModuleStatusInfo[i].ModuleAbr != DBConfiguration.ModulesExternal[i])
             {
                Result = false;
                break;
             }
          }
          return Result;
       }
    }
}
