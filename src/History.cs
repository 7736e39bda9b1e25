using System;
using System.Text;
namespace ValteTia {
/// <summary>Summary description for History.</summary>
internal static class History
{
public enum THistoryType
{
   MainWindow,
   LibraryIndex,
   BookIndex
}

/// <summary>These entries represent the different forms for processing history.</summary>
public enum Trace
{
   Undefined,
   Add_FormMain,
   Pop_FormBook,
   Pop_FormBookMark,
   Pop_FormImage,
   Pop_FormLibrary,
   Pop_FormMain_BackArrow,
   Pop_FormMain_Initial,
   Pop_FormMain_Library,
   Pop_FormMain_WndProc,
   Pop_History,
   PopStack_User,
   PushCurrentState_FormMain_Hypertext,
   PushCurrentState_FormMainButtonLibrary,
   PushCurrentState_FormSearch,
   PushCurrentState_FormSelectItem,
   PushCurrentState_ProcDictionary,
   PushCurrentState_ProcLexicon,
   PushCurrentState_ShowPassage,
   PushCurrentState_ShowCommentary,
   PushCurrentState_User,
   PushCurrentModalState_FormBook,
   PushCurrentModalState_FormLibrary,
   PushState_SelectIndexChanged
}

private enum TTabsKeywords
{
   HistoryType,
   WindowId,
   ModuleAbr,
   NoteNmbr,
   XrefNoteNmbr,
   LineCtlIndex,
   NextEntry
}

private const int MaxHistory = 8;

private static readonly string[] TabKeywords = new string[] { "Type", "WindowId", "ModuleAbr", "NoteNmbr", "XrefNoteNmbr", "LineCtlIndex", "NextEntry" };
private static readonly string[] HistoryTypes = new string[] { "MainWindow", "LibraryIndex", "BookIndex" };

/// <summary>This struct groups all the parameters that need to be stored for a
/// particular history entry.</summary>
public struct Tabs
{
   public THistoryType HistoryType;
   public WindowId WindowId;
   public int NoteNmbr;
   public int XrefNoteNmbr;        // Only valid for Xref history entry
   public string ModuleAbr;
   public int LineCtlIndex;
}

/// <summary>This array contains all the different processing histories.</summary>
private static Tabs[] TabHistory = new Tabs[MaxHistory];

/// <summary>This trace history is used to find all the diffent ways that process history
/// is created</summary>
private static Trace[] TraceHistory = new Trace[MaxHistory];

/// <summary>This points to the index in the TabHistory array of the current history.
/// It represents the different levels of processing.</summary>
private static int TabHistoryPtr = 0;

private static bool _Enabled = false;

/// <summary>Add a history entry.</summary>
public static int Add(WindowId WindowId, int NoteNmbr, string ModuleAbr, int Value, Paint Paint, Trace Id)
{
	// Lexicon numbers of 10000 or more are kept in a separate range starting at MaxStrongsNumber.
	// Clamping stays inside whichever range the current number is in.
	const int MaxStrongsNumber = 10000;		// Grk strong's numbers are 1..MaxGrkStrong, Hbrw strong's nmbrs > MaxStrongsNmbr
	// Window kinds not listed in the switch return NoteNmbr unchanged.
	int Status = NoteNmbr;
   int StrongsNmbrOffset;

   TraceLog(Id);
	Database Database = DBConfiguration.GetDatabaseForModule(ModuleAbr);
	int ModuleIndex = DBConfiguration.GetModuleIndex(ModuleAbr);

	switch (WindowId)
	{
		case WindowId.Commentaries:
		case WindowId.Themes:
		case WindowId.FirstWindowId:
         // Passage windows step by Value from the current verse and are clamped to 1..TotalVerses.
         // For example, verse 5 with Value -10 gives 1.
         Status = User.CurrentPassage + Value;
         if (Status > Database.DBVersionClass.TotalVerses) Status = Database.DBVersionClass.TotalVerses;
         if (Status < 1) Status = 1;
			break;
		case WindowId.Books:
		case WindowId.Dictionaries:
         // Book and dictionary positions may be 0, so the lower clamp here is 0 rather than 1.
         Status = User.ModuleNoteNmbr(ModuleIndex) + Value;
         if (Status > Database.DBVersionClass.TotalVerses) Status = Database.DBVersionClass.TotalVerses;
         if (Status < 0) Status = 0;
			break;
		case WindowId.Lexicons:
         StrongsNmbrOffset = 0;
         if (User.CurrentStrongsNumber >= MaxStrongsNumber) StrongsNmbrOffset = MaxStrongsNumber;
         Status = User.CurrentStrongsNumber + Value;
         // For example, a current number of 10005 with Value -20 gives 9985, which is clamped up
         // to 10000.
         if (Status > Database.DBVersionClass.TotalVerses + StrongsNmbrOffset) Status = Database.DBVersionClass.TotalVerses + StrongsNmbrOffset;
         if (Status < StrongsNmbrOffset) Status = StrongsNmbrOffset;
         break;
	}
   Database = null;
   return Status;
}

/// <summary>The bookmark window is opened, position to highlight in the bookmark window.</summary>
private static bool DoHistoryBookIndex(Tabs Tab)
{
   FormBook FormBook = FormBook.FormBookInitialize(Tab.ModuleAbr, Tab.NoteNmbr);    // NoteNmbr is the bookmark chapter
   Common.ModalFormShow(FormBook, FormMain.Form_Main);
   return true;
}

/// <summary>The pdb library index window is opened, and we position to the appropriate entry
/// in the library index.</summary>
private static bool DoHistoryLibraryIndex(Tabs Tab)
{
   FormLibrary FormLibrary = FormLibrary.FormLibraryInitialize(Tab.ModuleAbr, Tab.NoteNmbr);
   Common.ModalFormShow(FormLibrary, FormMain.Form_Main);
   return true;
}

/// <summary>This is the most common history event.   We are either displaying a commentary
/// lexicon, dictionary, or themes.</summary>
private static bool DoHistoryMainWindow(Tabs Tab)
{
   bool Status;

   // The entry is restored only if its module is still configured. A false result makes Pop move
   // on to the next older entry.
   Status = DBConfiguration.FindModuleAbr(Tab.ModuleAbr);
   if (Status)
   {
      SetValue(Tab.WindowId, Tab.NoteNmbr, Tab.XrefNoteNmbr, Tab.ModuleAbr, Tab.LineCtlIndex);
   }
   return Status;
}

/// <summary>Enable/Disable the process history tracking.</summary>
public static bool Enabled
{
   get { return _Enabled; }
   set { _Enabled = value; }
}

/// <summary>Convert a string to an array of tabs.</summary>
public static bool FromString(string HistoryString)
{
   bool Status = true;
   int Loop = 0;
   Tabs Tab;
   StringBuilder SB = new StringBuilder(HistoryString);
   StringBuilder Word = new StringBuilder(32);

   ResetToInitialValues();
   // Starts at -1 so that the first "NextEntry" stores at index 0, which matches the layout
   // ToString writes.
   TabHistoryPtr = -1;
   Tab = InitialTab();
   while (Status)
   {
      Common.Token(SB, Loop++, Word);
      // An empty token marks the end of the string.
      if (Word.Length == 0) break;
      int Index = Common.LookupWord(Word, TabKeywords);
      if (Index == -1)
      {
         Status = false;
         break;
      }
      else
      {  // Parse the value.
         // The value token is read before the switch. For NextEntry there is no value, so Loop is
         // stepped back.
         Common.Token(SB, Loop++, Word);
         try
         {
            switch ((TTabsKeywords)Index)
            {
               case TTabsKeywords.HistoryType:
                  int _Index = Common.LookupWord(Word, HistoryTypes);
                  if (_Index == -1)
                  {
                     Status = false;
                     break;
                  }
                  else Tab.HistoryType = (THistoryType)_Index;
                  break;
               case TTabsKeywords.WindowId:
                  int WinId = Common.LookupWord(Word, FormMain.WindowNames);
                  if (WinId == -1) Status = false;
                  else Tab.WindowId = (WindowId)WinId;
                  break;
               case TTabsKeywords.ModuleAbr:
                  Tab.ModuleAbr = Word.ToString();
                  break;
               case TTabsKeywords.NoteNmbr:
                  Tab.NoteNmbr = Common.ToInt(Word);
                  break;
               case TTabsKeywords.XrefNoteNmbr:
                  Tab.XrefNoteNmbr = Common.ToInt(Word);
                  break;
               case TTabsKeywords.LineCtlIndex:
                  Tab.LineCtlIndex = Common.ToInt(Word);
                  break;
               case TTabsKeywords.NextEntry:
                  Loop--;     // We just read "NextEntry", don't check if NextEntry is a keyword
                  // Index 0 is written like any other slot here. More than MaxHistory entries
                  // causes an out-of-range exception, which the catch turns into a failed parse.
                  TabHistory[++TabHistoryPtr] = Tab;
                  Tab = InitialTab();
                  break;
            }
         }
         catch { Status = false; }
      }
   }
   Word = null;
   SB = null;
   if (!Status)
   {  // Error in history string.
      ResetToInitialValues();
   }
   // If only slot 0 was read, or nothing was read, there is no entry above the base slot that Pop
   // could return to, so a default verse-1 entry is placed at index 1.
   if (TabHistoryPtr <= 0)
   {  // Bad string, or empty string, just put out default entry.
      TabHistory[0] = InitialTab();
      // Tab still holds whatever the parser left, so every field Pop depends on is set explicitly
      // here.
      Tab.HistoryType = THistoryType.MainWindow;
      Tab.ModuleAbr = User.DefaultVersion;
      Tab.LineCtlIndex = 0;
      Tab.NoteNmbr = 1;
      Tab.XrefNoteNmbr = 0;
      Tab.WindowId = WindowId.FirstWindowId;
      TabHistory[1] = Tab;
      TabHistoryPtr = 1;
   }
   return Status;
}

/// <summary>Free the memory when we exit the program.</summary>
public static void FreeAndNull()
{
   // Once this runs, any later call that touches TabHistory would throw. It is meant to be used
   // only at exit.
   if (TabHistory != null)
   {
      //force an exit state
      ResetToInitialValues();
      TabHistory = null;
   }
}

static History()
{
   // Fills every slot with InitialTab values so that ToString and Pop never meet uninitialised
   // entries.
   ResetToInitialValues();
}

private static Tabs InitialTab()
{
   Tabs NewTab;
   NewTab.HistoryType = THistoryType.MainWindow;
   NewTab.ModuleAbr = G.NullString;
   // The -1 fields fail IsValidEntry's >= 0 checks, which marks a slot as empty.
   NewTab.NoteNmbr = -1;
   NewTab.WindowId = WindowId.Undefined;
   NewTab.LineCtlIndex = -1;
   NewTab.XrefNoteNmbr = -1;
   return NewTab;
}

private static bool IsValidEntry(WindowId WindowId, int NoteNmbr, int LineCtlIndex, string ModuleAbr)
{
   return ((int)WindowId >= 0) && ((int)WindowId <= (int)WindowId.LastWindowId) && (NoteNmbr >= 0) && (LineCtlIndex >= 0) && DBConfiguration.FindModuleAbr(ModuleAbr);
}

/// <summary>This routine returns the previous entry in the history event.</summary>
public static bool Pop(Trace Id)
{
   bool Status = false;

   TraceLog(Id);
   if (Enabled)
   {
      // Slot 0 is the base state and is never popped.
      if (TabHistoryPtr > 0)
      {
         Tabs Tab;

         Tab = StackPop();
         switch (Tab.HistoryType)
         {
            case History.THistoryType.MainWindow:
               {
                  Status = DoHistoryMainWindow(Tab);
               }
               break;
            case History.THistoryType.BookIndex:
               {
                  Status = DoHistoryBookIndex(Tab);
               }
               break;
            case THistoryType.LibraryIndex:
               {
                  Status = DoHistoryLibraryIndex(Tab);
               }
               break;
         }
         // Entries that cannot be restored are discarded recursively until one succeeds or the
         // stack runs down to slot 0.
         if (!Status) return Pop(Trace.Pop_History);
      }
   }
   return Status;
}

/// <summary>We got here as a result of a user operation (not from the back arrow.)  We
/// need to pop off any extra history stack entries that our already in the stack
/// above this entry.  This handles the case where the user pops their history
/// to a prior location, and then starts another futures processing window.</summary>
public static void PopStack(Trace Id)
{
   TraceLog(Id);
   // Only one entry is removed, whatever PopStack's summary says about removing more.
   StackPop();
}

/// <summary>This is used to add a history item from bookmarks, commentaries.</summary>
private static bool Push(THistoryType HistoryType, string ModuleAbr, int NoteNmbr)
{
   bool NewEntry = false;

   if (Enabled)
   {
      Tabs Tab = InitialTab();
      Tab.HistoryType = HistoryType;
      Tab.ModuleAbr = ModuleAbr;
      Tab.NoteNmbr = NoteNmbr;
      if (TabHistoryPtr > 0)
      {
         Tabs LastTab;

         LastTab = TabHistory[TabHistoryPtr];
         // Entries identical to the top of the stack are not pushed twice.
         if ((LastTab.HistoryType != HistoryType) || (LastTab.ModuleAbr != ModuleAbr) || (LastTab.NoteNmbr != NoteNmbr))
         {
            NewEntry = true;
            StackPush(Tab);
         }
      }
      else {
         NewEntry = true;
         StackPush(Tab);
      }
   }
   if (NewEntry)
   {
	   // After every new entry the stack is saved as text, so the stored history always matches
	   // it.
	   User.TabHistory = ToString();
   }
   return NewEntry;
}

private static bool Push(WindowId WindowId, string ModuleAbr, int NoteNmbr, int XrefNoteNmbr, int LineCtlIndex)
{
   bool NewEntry = false;

   if (Enabled)
   {
      // Invalid positions, such as an unset -1 value or an unknown module, are ignored without any
      // error.
      if (!IsValidEntry(WindowId, NoteNmbr, LineCtlIndex, ModuleAbr)) return NewEntry;
      Tabs Tab = InitialTab();
      Tab.WindowId = WindowId;
      Tab.ModuleAbr = ModuleAbr;
      Tab.NoteNmbr = NoteNmbr;
      Tab.XrefNoteNmbr = XrefNoteNmbr;
      Tab.LineCtlIndex = LineCtlIndex;
      if (TabHistoryPtr > 0)
      {
         Tabs LastTab;

         LastTab = TabHistory[TabHistoryPtr];
         if ((LastTab.WindowId != WindowId) || (LastTab.ModuleAbr != ModuleAbr) || (LastTab.NoteNmbr != NoteNmbr) || (LastTab.XrefNoteNmbr != XrefNoteNmbr) || (LastTab.LineCtlIndex != LineCtlIndex))
         {
            NewEntry = true;
            StackPush(Tab);
         }
      }
      else {
         NewEntry = true;
         StackPush(Tab);
      }
      if (NewEntry)
      {
	      User.TabHistory = ToString();
      }
   }
   return NewEntry;
}

/// <summary>Push the current state onto the history, called by Form main.</summary>
public static bool PushCurrentState(Trace Id)
{
   return PushState(FormMain.Form_Main.FindCurrentWindow(), FormMain.Form_Main.FindCurrentPaintClass(), Id);
}

/// <summary>This routine pushes the current library index onto the history stack.</summary>
public static bool PushCurrentModalState(THistoryType HistoryType, string ModuleAbr, int ModuleIndex, Trace Id)
{
   TraceLog(Id);
   return Push(HistoryType, ModuleAbr, ModuleIndex);
}

/// <summary>Push the current state onto the history, called by Form main.</summary>
public static bool PushState(WindowId WindowId, Paint Paint, Trace Id)
{
   if (Paint != null)
   {
      int CurrentNoteNmbr;
      int XrefCurrentNoteNmbr;
      string ModuleAbr;
      int LineCtlIndex;

      TraceLog(Id);
      CurrentNoteNmbr = Paint.CurrentNoteNmbr;
      XrefCurrentNoteNmbr = Paint.CurrentXrefNoteNmbr;
      ModuleAbr = FormMain.Form_Main.FindModuleAbr(WindowId);
      LineCtlIndex = Paint.LineCtlIndex;
      return Push(WindowId, ModuleAbr, CurrentNoteNmbr, XrefCurrentNoteNmbr, LineCtlIndex);
   }
   return false;
}

public static void ResetToInitialValues()
{
   for (int Loop = TabHistory.GetLowerBound(0); Loop <= TabHistory.GetUpperBound(0); Loop++)
   {
      TabHistory[Loop] = InitialTab();
   }
   TabHistoryPtr = 0;
}

/// <summary>Set the current positioning for the indicated window.</summary>
public static void SetValue(WindowId WindowId, int NoteNmbr, int XrefNoteNmbr, string ModuleAbr, int LineCtlIndex)
{
   int ModuleIndex = DBConfiguration.GetModuleIndex(ModuleAbr);
   Database Database = DBConfiguration.GetDatabaseForModule(ModuleAbr);
   // The tab is selected before User state is updated. The repaint below then picks up the new
   // position.
   Paint Paint = FormMain.Form_Main.SelectWindowsTabForModule(WindowId, ModuleAbr, true);

   switch (WindowId)
   {
      case WindowId.Books:
         {
            // Books and dictionaries store their position per module. The other windows share
            // global passage or lexicon numbers.
            User.SetModuleStatus(ModuleIndex, NoteNmbr, G.EmptyString);
         }
         break;
      case WindowId.Dictionaries:
         {
            User.SetModuleStatus(ModuleIndex, NoteNmbr, G.EmptyString);
         }
         break;
      case WindowId.Lexicons:
         {
            User.CurrentStrongsNumber = NoteNmbr;
         }
         break;
      case WindowId.Themes:
         {
            User.CurrentPassage = NoteNmbr;
         }
         break;
      case WindowId.Commentaries:
         {
            User.CurrentPassage = NoteNmbr;
         }
         break;
      case WindowId.FirstWindowId:
         {
            User.CurrentPassage = NoteNmbr;
         }
         break;
      case WindowId.Search:
      case WindowId.HypertextXrefs:
         {
            User.CurrentPassage = NoteNmbr;
         }
         break;
      case WindowId.Xrefs:
         {
            User.CurrentPassage = XrefNoteNmbr;
         }
         break;
   }
   if (Paint != null)
   {
      // The paint is forced before LineCtlIndex is assigned, likely so that the line layout the
      // index refers to is built first.
      Paint.Canvas_Paint(null, null);    // force a repaint of the window.
      switch (WindowId)
      {
         case WindowId.Commentaries:
         case WindowId.Themes:
         case WindowId.Lexicons:
         case WindowId.Books:
         case WindowId.Dictionaries:
            Paint.LineCtlIndex = LineCtlIndex;
            break;
      }
		Paint.Refresh();
      Paint = null;
   }
}

/// <summary>Return the top entry on the history, and decrement the pointer by one.</summary>
private static Tabs StackPop()
{
   // At the base state the return value is slot 0 and the pointer stays at 0, so repeated pops are
   // harmless.
   if (TabHistoryPtr < 1)
   {   // We are at the initial state, we return the initial values, don't modify the history.
      TabHistoryPtr = 0;
      return TabHistory[TabHistoryPtr];
   }
   else {
      Tabs Tab;

      Tab = TabHistory[TabHistoryPtr];
      TabHistory[TabHistoryPtr--].ModuleAbr = G.EmptyString;
      return Tab;
   }
}

/// <summary>Push a tab onto the stack for processing history.  If there is no more space
/// in the history, we just remove the first entry, and exchange the lowest.</summary>
private static void StackPush(Tabs Tab)
{
   // When the stack is full, the oldest entry (slot 0) is dropped and the rest shift down, so the
   // newest entry always sits at MaxHistory-1.
   if (++TabHistoryPtr >= MaxHistory)
   {
      for (int Loop = 1; Loop < MaxHistory; Loop++)
      {
         TabHistory[Loop - 1] = TabHistory[Loop];
      }
      TabHistoryPtr = MaxHistory - 1;
   }
   TabHistory[TabHistoryPtr] = Tab;
}

public new static string ToString()
{
   StringBuilder SB = new StringBuilder(512);

	// Slot 0 is written too, so FromString restores the same indices as were saved.
	for (int Loop = 0; Loop <= TabHistoryPtr; Loop++)
	{
      Tabs Tab = TabHistory[Loop];
      string Value;
      Value = HistoryTypes[(int)Tab.HistoryType];
      ToStringItem(SB, TTabsKeywords.HistoryType, Value);
      Value = FormMain.WindowNames[(int)Tab.WindowId];
      ToStringItem(SB, TTabsKeywords.WindowId, Value);
      ToStringItem(SB, TTabsKeywords.ModuleAbr, Tab.ModuleAbr);
      ToStringItem(SB, TTabsKeywords.NoteNmbr, Tab.NoteNmbr);
      ToStringItem(SB, TTabsKeywords.XrefNoteNmbr, Tab.XrefNoteNmbr);
      ToStringItem(SB, TTabsKeywords.LineCtlIndex, Tab.LineCtlIndex);
      ToStringItem(SB, TTabsKeywords.NextEntry, G.EmptyString);
	}
	// Removes the trailing space left by the last ToStringItem.
	Common.TrimEnd(SB);
   return SB.ToString();
}

/// <summary>Append the passed keyword and value to the input string.</summary>
private static void ToStringItem(StringBuilder SB, TTabsKeywords Keyword, string Value)
{
   char Space = ' ';

	SB.Append(TabKeywords[(int)Keyword]);
	SB.Append(Space);
	SB.Append(Value);
	SB.Append(Space);
}

private static void ToStringItem(StringBuilder SB, TTabsKeywords Keyword, int Value)
{
   char Space = ' ';

	SB.Append(TabKeywords[(int)Keyword]);
	SB.Append(Space);
	SB.Append(Value);
	SB.Append(Space);
}

/// <summary>We want to find the top items in the tab history.  This
/// routine takes a snapshot of the trace history, this recorded for
/// up to debugging purpose, the trace history is never used in the
/// program or printed.</summary>
private static void TraceLog(Trace Id)
{
   // A fixed-size ring of the most recent trace ids, newest at index 0. The oldest is shifted out.
   for (int Loop = TraceHistory.GetUpperBound(0); Loop > TraceHistory.GetLowerBound(0); Loop--)
   {
      TraceHistory[Loop] = TraceHistory[Loop - 1];
   }
   TraceHistory[0] = Id;
}

} // End Class History
}
