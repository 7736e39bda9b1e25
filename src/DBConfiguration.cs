/*
 * Keeps a registry of the installed modules in a Bible.Ini file and opens their databases on
 * demand. Each Bible.Ini line is a space-separated record whose tokens follow TBibleIni: status,
 * abbreviation, code, title, path and binary flag. Constructor reconciles the loaded lines with
 * the module directories on disk, then copies every line into parallel arrays that share the
 * line's index. Almost every property and lookup reads or moves the shared cursor BibleIniIndex,
 * so a find call has to come before the properties that read it. The shared scratch StringBuilders
 * make the class single-threaded and non-reentrant.
 */
namespace ValteTia
{
    using System;
    using System.Text;
    using System.Collections.Generic;
    using System.IO;

    public static class DBConfiguration
    {
        /// <summary>
        /// Initial capacity of the scratch and per-line StringBuilders; lines longer than this
        /// still grow.
        /// </summary>
        private const int ItemSize = 128;
        /// <summary>
        /// First character of a line: '0' marks an entry not yet matched to a directory during
        /// Constructor, '1' marks one that was found.
        /// </summary>
        private const char StatusUnchecked = '0';
        private const char StatusChecked = '1';
        /// <summary>
        /// Added to the byte value of a TModuleCode before it is written to Bible.Ini and
        /// subtracted on read, so code 3 is stored as "13".
        /// </summary>
        private const int ModuleCodeBias = 10;
        public static string HDPath = null;
        public static string UDPath = null;
        public static string[] Paths;
        public static string BookmarkPath;
        public static readonly string BookmarkDirectory = "Bookmarks";

        /// <summary>
        /// One entry per module line, kept sorted by lowercased abbreviation by SortBibleIni; the
        /// binary searches in FindModuleAbr and _FindModuleAbr depend on that order.
        /// </summary>
        private static List<StringBuilder> BibleIni = null;      // listText is a StringBuilder list
        /// <summary>
        /// Same index as BibleIni; the lowercase copy lets FindModuleAbr search case-insensitively,
        /// while ModulesExternal keeps the original case for display and reopening.
        /// </summary>
        private static string[] ModulesInternal;                // ModulesInternal: All module names sorted by case insensitive, ie lowercase in every instance
        public static string[] ModulesExternal;                  // ModulesExternal: All module names in non-sorted format
        // parallel arrays to ModulesInt and ModuleExt
        private static Database[] Databases;
        /// <summary>
        /// Filled only by SaveBibleIniInStringFormat, so these arrays, like Databases, hold nothing
        /// until Constructor has run.
        /// </summary>
        private static TModuleCode[] ModuleCodes;
        private static TNoteType[] ModuleNoteTypes;
        private static string[] ModulePaths;
        private static string[] ModuleTitles;
        private static bool[] ModuleBinaries;
        private static string BibleIniPath = null;
        private static readonly string BibleIniFilename = "Bible.Ini";
        private static readonly string DummyEntry = " *";
        /// <summary>
        /// Shared cursor into BibleIni and every parallel array; -1 means no current module, and
        /// any property read at -1 indexes out of range.
        /// </summary>
        private static int BibleIniIndex = -1;

        // temps
        private static StringBuilder _BibleItem = new StringBuilder(ItemSize);
        public static readonly string ModuleControlSuffix = "00";
        /// <summary>
        /// With 12 modules, the module at index 5 gets handle 5 + 1000 * 12 = 12005, and
        /// HandleToIndex reverses this.
        /// </summary>
        private static int _DatabaseMultiplier = 1000;  // handles are offset by this multiple of the database count
        /// <summary>
        /// Cleared only at the end of Constructor.
        /// </summary>
        public static bool InProcess = true;
        private static Boolean Disposed = false;
        /// <summary>
        /// Scratch buffer for the string overloads of FindModuleAbr and GetDatabaseForModule;
        /// callers must not hold on to its contents across another lookup.
        /// </summary>
        private static StringBuilder _ModuleAbr = new StringBuilder(ItemSize);
        private static Database _DB = null;
        private static readonly string PocketPCLockedName = "PocketPC";

        private static StringBuilder _ModuleBinary = new StringBuilder(8);
        private static StringBuilder _ModuleCode_ = new StringBuilder(4);
        private static string Quote = "\"";
        private static readonly string MapPrefix = "Map";
        private static string _MapModuleAbr = null;
        private static StringBuilder _ModuleAbr1 = new StringBuilder(ItemSize);
        private static StringBuilder _ModuleAbr2 = new StringBuilder(ItemSize);

        /// <summary>
        /// Token positions within a Bible.Ini line; GetBibleIniItem and SetBibleIniItem cast these
        /// values to token indexes.
        /// </summary>
        enum TBibleIni
        {
            ModuleControlStatus, ModuleAbr, ModuleCode, ModuleTitle, ModulePath, ModuleBinary
        }

        /// <summary>
        /// Reads the first line of UDPath.Dat in the application directory as the device root and
        /// derives the ValteTia data path and the bookmark path from it. Paths starts with that
        /// data path as its only entry.
        /// </summary>
        static DBConfiguration()
        {
            HDPath = IO.ApplicationDirectory();
            List<string> lines;
            if (IO.LoadFromFile(out lines, Path.Combine(HDPath, "UDPath.Dat")))
            {
                // A missing device directory is reported, but UDPath is still built from it.
                if (!IO.DirectoryExists(lines[0]))
                    Debug.SignalError("Device Path does not exist: <" + lines[0] + ">. Verify external Memory Card or SD/CF Card is installed and working.");
                DBConfiguration.UDPath = Path.Combine(lines[0], "ValteTia");
            }
            else
            {
                Debug.SignalError("Program improperly installed. Reinstall.");
            }
            lines = null;
            DBConfiguration.BookmarkPath = Path.Combine(DBConfiguration.UDPath, DBConfiguration.BookmarkDirectory);

            DBConfiguration.Paths = new string[1];
            DBConfiguration.Paths[0] = DBConfiguration.UDPath;
        }

        /// <summary>
        /// The order matters: marking every entry '0' before the scan lets ProcessDirectories flip
        /// found entries to '1', so the delete step removes only modules with no directory. The
        /// parallel arrays are built only after the deletions, so their indexes match the final
        /// BibleIni.
        /// </summary>
        public static void Constructor(string[] Paths)
        {
            DBConfiguration.BibleIni = LoadBibleIniFile(Paths); // read all header entries into BibleIni.ListText

            // mark all BibleIni entries for deletion, which will be unmarked if matching directory exists
            for (int i = 0; i < BibleIni.Count; i++)
            {
                SetBibleIniIndex(i);
                ModuleControlStatus = StatusUnchecked;					// all module headers are marked for deletion
            }

            // add directories not in BibleIni.ListText. Whatever directories that do exist in BibleIni.ListText are unmarked.
            ProcessDirectories(Paths);				// scan module directories and add to BibleIni.ListText

            // delete any BibleIni.ListText header entries not found in any directory, and marked for deletion
            DeleteUncheckedBibleIniEntries();

            // Must run before any FindModuleAbr, property read or database open, since those all
            // use the arrays built here.
            SaveBibleIniInStringFormat();

            // save the BibleIni.ListText to Bible.Ini
            SaveBibleIniFile();	// save all BibleIni directory entries to the harddrive

            // Needs ModulesExternal, which is filled by the previous step.
            SetMapModuleAbr();

            DBConfiguration.InProcess = false;
        }

        /// <summary>
        /// Runs its cleanup at most once; later calls do nothing because Disposed stays true. The
        /// registry is saved after the databases are closed.
        /// </summary>
        public static void Destructor()
        {
            if (!Disposed)
            {
                CloseAllOpenDatabases();
                SaveBibleIniFile();
                BibleIni = null;
                Databases = null;
                ModuleBinaries = null;
                ModuleCodes = null;
                ModulesExternal = null;
                ModulesInternal = null;
                ModuleNoteTypes = null;
                ModulePaths = null;
                ModuleTitles = null;
                _DB = null;
                _ModuleAbr = null;
                _ModuleAbr1 = null;
                _ModuleAbr2 = null;
            }
            Disposed = true;
        }
        /// <summary>
        /// Registers one module directory. A directory without the binary file is treated as a text
        /// module, and its name must end in "00", which is stripped from both the name and the
        /// path, so "ABC00" is registered as "ABC". A new abbreviation gets a fresh line marked
        /// '1', its fields are written from DBVersion, and the list is re-sorted. A known
        /// abbreviation only has its existing line marked '1', which _FindModuleAbr has already
        /// made current.
        /// </summary>
        private static void AddDirectoryToBibleIni(string DirectoryName, string DirectoryFullName)
        {
            bool IsModuleTextDirectory = IsModuleText(DirectoryFullName);		// must check before removing "00" below 
            if (IsModuleTextDirectory)
            {
                if (DBConfiguration.ModuleControlSuffix != DirectoryName.Substring(DirectoryName.Length - 2, 2))
                    Debug.SignalError("DBConfigure:AddDirectoryToBibleIni Invalid Text Module:", DirectoryFullName);
                DirectoryName = DirectoryName.Remove(DirectoryName.Length - 2, 2);
                DirectoryFullName = DirectoryFullName.Remove(DirectoryFullName.Length - 2, 2);
            }

            Common.Assign(_BibleItem, DirectoryName);
            if (!_FindModuleAbr(_BibleItem))
            {
                using (DBVersion
                Version = new DBVersion(DirectoryFullName))	// create new header entry, object includes GetRecord
                {
                    // The empty line gets its status char appended by the ModuleControlStatus
                    // setter; each later setter pads the line with " *" placeholders up to its
                    // token. Writing the binary flag (token 5) before title and path leaves
                    // placeholders at tokens 3 and 4, which the next two calls then replace.
                    DBConfiguration.BibleIni.Add(new StringBuilder(DBConfiguration.ItemSize));
                    DBConfiguration.BibleIniIndex = DBConfiguration.BibleIni.Count - 1;
                    DBConfiguration.ModuleControlStatus = DBConfiguration.StatusChecked;

                    DBConfiguration.ModuleAbrSet(_BibleItem);
                    // ModuleControlStatus set above to StatusChecked
                    _ModuleCode = Version.ModuleCode;
                    DBConfiguration.ModuleBinarySet(!IsModuleTextDirectory);
                    DBConfiguration.ModuleTitleSet(Common.Assign(_BibleItem, Version.ModuleTitle));
                    DBConfiguration.ModulePathSet(Common.Assign(_BibleItem, DirectoryFullName));

                    // maintain BibleIni order in seperate procedure
                    SortBibleIni();
                }
            }
            else
            {
                DBConfiguration.ModuleControlStatus = DBConfiguration.StatusChecked;
            }
        }

        /// <summary>
        /// Database.Close takes each slot by ref, which leaves the array slots empty afterwards,
        /// and _DB is cleared so GetDatabaseForModule cannot hand back the cached object.
        /// </summary>
        public static void CloseAllOpenDatabases()
        {
            if (Databases != null)
                for (int i = Databases.GetLowerBound(0); i <= Databases.GetUpperBound(0); i++)
                    Database.Close(ref Databases[i]);
            // The last database returned is closed with the rest.
            _DB = null;
        }

        /// <summary>
        /// Only empties the module's slot in Databases; Database.Close is not called here. An
        /// unknown abbreviation is reported through Debug.SignalError.
        /// </summary>
        public static void FreeAndNullDatabase(string ModuleAbr)
        {
            if (DBConfiguration.FindModuleAbr(ModuleAbr))
                DBConfiguration.ModuleDatabase = null; // delayed close only if UserCount 0
            else	// module not found
                Debug.SignalError("DBConfiguration.FreeAndNullDatabase module not found: ", ModuleAbr);
        }
        /// <summary>
        /// Encodes the current BibleIniIndex, so it must be read while the cursor is on the module
        /// being opened. Handles decode correctly only while Databases keeps the same length.
        /// </summary>
        public static int DatabaseHandle
        {
            get
            {
                return DBConfiguration.BibleIniIndex + DBConfiguration._DatabaseMultiplier * DBConfiguration.Databases.Length;
            }
        }
        public static Database DatabaseForHandle(int Handle)
        {
            return DatabaseForHandle(Handle, true);
        }
        /// <summary>
        /// With OpenDatabase true, an empty slot is filled by opening the module by its stored
        /// original-case name. The cursor is then set back to the handle's module, so properties
        /// read afterwards describe this database. With false, the result can be null.
        /// </summary>
        public static Database DatabaseForHandle(int Handle, bool OpenDatabase)
        {
            Handle = HandleToIndex(Handle);
            if (OpenDatabase && DBConfiguration.Databases[Handle] == null)
                GetDatabaseForModule(DBConfiguration.ModulesExternal[Handle]);
            SetBibleIniIndex(Handle);
            return DBConfiguration.Databases[Handle];
        }
        public static int HandleToIndex(int Handle)
        {
            // Example: handle 12005 with 12 modules gives 12005 - 12000 = 5. An out-of-range
            // result is reported, but it is still returned.
            Handle -= DBConfiguration._DatabaseMultiplier * DBConfiguration.Databases.Length;		// get back database reference
            if (!(DBConfiguration.Databases.GetLowerBound(0) <= Handle && Handle <= DBConfiguration.Databases.GetUpperBound(0)))
                Debug.SignalError("DatabaseForHandle: Invalid Handle :" + Handle.ToString());
            return Handle;
        }
        public static void CheckForDataPath()
        {
        }
        public static bool FindModuleAbr(string ModuleAbr)
        {
            Common.Assign(_ModuleAbr, ModuleAbr);
            return FindModuleAbr(_ModuleAbr);
        }
        /// <summary>
        /// If the name is not found as given, it is converted to the other form, between user-text
        /// and compiled names, searched again, and converted back. On return the caller's buffer
        /// holds its original form, but lowercased by FindModuleAbr. BibleIniIndex reflects the
        /// last search.
        /// </summary>
        public static bool FindModuleAbrExt(StringBuilder ModuleAbr)	// also tries the user text / compiled form of the module name
        {
            bool Found = FindModuleAbr(ModuleAbr);
            if (!Found)
            {
                if (Common.IsUserTextModuleName(ModuleAbr))
                {
                    Common.MakeCompiledModuleNameFromUserTextModuleName(ModuleAbr);
                    Found = FindModuleAbr(ModuleAbr);
                    Common.MakeUserTextModuleNameFromCompiledModuleName(ModuleAbr);
                }
                else
                {
                    Common.MakeUserTextModuleNameFromCompiledModuleName(ModuleAbr);
                    Found = FindModuleAbr(ModuleAbr);
                    Common.MakeCompiledModuleNameFromUserTextModuleName(ModuleAbr);
                }
            }
            return Found;
        }
        /// <summary>
        /// The caller's StringBuilder is lowercased in place. The loop keeps ModuleAbr within [Lo,
        /// Hi] until the two are adjacent, and the two end checks then test both candidates. With 5
        /// entries it goes from Lo=0, Hi=4 through Try=2 and Try=1 or 3 to a pair. A single entry
        /// gives Lo=Hi=0 with no loop, and an empty array skips the search and returns false.
        /// </summary>
        public static bool FindModuleAbr(StringBuilder ModuleAbr)	// searches ModulesInternal, ModuleAbr is lowercased
        {
            int Hi = DBConfiguration.ModulesInternal.GetUpperBound(0);	// search index ranges = [Lo,Hi]
            int Index = -1;															// -1 if module not found
            if (Hi >= 0)
            {
                int Lo = 0;
                DBFontsMap.ToLocalLower(ModuleAbr);
                while (Hi - Lo > 1)
                {
                    int Try = (Lo + Hi) / 2;
                    if (Common.Compare(ModuleAbr, DBConfiguration.ModulesInternal[Try]) < 0)
                        Hi = Try;
                    else
                        Lo = Try;
                }
                if (0 == Common.Compare(ModuleAbr, DBConfiguration.ModulesInternal[Lo]))
                    Index = Lo;
                else if (0 == Common.Compare(ModuleAbr, DBConfiguration.ModulesInternal[Hi]))
                    Index = Hi;
            }
            // Sets the cursor to the match or to -1; callers then read the current module through
            // the properties.
            DBConfiguration.SetBibleIniIndex(Index);
            return Index != -1;
        }
        /// <summary>
        /// Same binary search as FindModuleAbr, but run directly on the raw BibleIni lines through
        /// Common.CompareModuleAbr, with the position of each line's first space. It is used while
        /// directories are scanned, before the parallel arrays exist for new entries.
        /// </summary>
        private static bool _FindModuleAbr(StringBuilder ModuleAbr)	// find Index = -1 if not found, searches header file
        {
            int i;
            int Lo = 0; int Hi = DBConfiguration.BibleIni.Count - 1;			// search index ranges = [Lo,Hi]
            int Index = -1;															// -1 if module not found	
            if (0 <= Hi)
            {
                while (Hi - Lo > 1)
                {
                    int Try = (Lo + Hi) / 2;
                    i = Common.Pos(' ', DBConfiguration.BibleIni[Try]);
                    if (0 < Common.CompareModuleAbr(DBConfiguration.BibleIni[Try], 0, i, ModuleAbr))
                        Hi = Try;
                    else
                        Lo = Try;
                }
                i = Common.Pos(' ', DBConfiguration.BibleIni[Lo]);
                if (0 == Common.CompareModuleAbr(DBConfiguration.BibleIni[Lo], 0, i, ModuleAbr))
                    Index = Lo;
                else
                {
                    i = Common.Pos(' ', DBConfiguration.BibleIni[Hi]);
                    if (0 == Common.CompareModuleAbr(DBConfiguration.BibleIni[Hi], 0, i, ModuleAbr))
                        Index = Hi;
                }
            }
            DBConfiguration.SetBibleIniIndex(Index);
            return Index != -1;
        }
        /// <summary>
        /// Returns the open database with the smallest UserCount, or -1 when none is open. Because
        /// of &gt;=, ties go to the highest index.
        /// </summary>
        private static int FindLeastUsedDatabaseIndex()
        {
            int LeastUsedDatabaseIndex = -1;
            int MinimumUserCount = int.MaxValue;
            for (int i = DBConfiguration.Databases.GetLowerBound(0); i <= DBConfiguration.Databases.GetUpperBound(0); i++)
                if (DBConfiguration.Databases[i] != null && MinimumUserCount >= DBConfiguration.Databases[i].UserCount)
                {
                    MinimumUserCount = DBConfiguration.Databases[i].UserCount;
                    LeastUsedDatabaseIndex = i;
                }
            return LeastUsedDatabaseIndex;
        }
        /// <summary>
        /// Copies token number (int)Item of the current line into SB. It works from the raw text,
        /// so it can run before the parallel arrays are built.
        /// </summary>
        private static void GetBibleIniItem(TBibleIni Item, StringBuilder SB)
        {
            Common.Token(DBConfiguration.BibleIni[DBConfiguration.BibleIniIndex], (int)Item, SB);
        }
        /// <summary>
        /// Returns the first module in sorted BibleIni order with the given code. If none matches,
        /// it returns G.EmptyString; Greek, Hebrew and Notes modules may be absent without a
        /// warning, while other codes report a continuable error.
        /// </summary>
        public static string FindFirstModule(TModuleCode ModuleCode)
        {
            for (int i = 0; i < BibleIni.Count; i++)
            {
                SetBibleIniIndex(i);
                if (DBConfiguration.ModuleCode == ModuleCode)
                    return DBConfiguration.ModuleAbr;
            }
            switch (ModuleCode)
            {
                case TModuleCode.mcGreek:
                case TModuleCode.mcHebrew:
                case TModuleCode.mcNotes:
                    break;
                default:
                    Debug.SignalErrorContinue("Unable to find Module Code " + Database.ModuleCodeToString(ModuleCode));
                    break;
            }
            return G.EmptyString;
        }
        /// <summary>
        /// Returns -1 when the module is not registered, since FindModuleAbr then resets the
        /// cursor.
        /// </summary>
        public static int GetModuleIndex(string ModuleAbr)
        {
            DBConfiguration.FindModuleAbr(ModuleAbr);
            return DBConfiguration.BibleIniIndex;
        }

        /// <summary>
        /// Each successful call adds one to UserCount, including a hit on the cached _DB, which is
        /// the last database returned. When an open fails, the loop frees memory and retries. With
        /// one database open it clears the menu history. With two or more it first closes the
        /// least-used database and, on later passes, clears the history instead. With none open it
        /// reports a fatal error.
        /// </summary>
        public static Database GetDatabaseForModule(string ModuleAbr)
        {
            if (ModuleAbr == G.EmptyString)
                return null;
            if (DBConfiguration._DB != null)
                if (DBConfiguration._DB.ModuleAbr == ModuleAbr)
                {
                    DBConfiguration._DB.UserCount++;
                    return DBConfiguration._DB;
                }
                else
                    DBConfiguration._DB = null;

            // loop: if the database can't be opened, free memory and retry
            //			one database open		clear menu history
            //			no database open		abort, can't open a single database
            //			more databases open		close least used database first, clear menu history afterwards
            bool PriorPass = false;
            while (DBConfiguration._DB == null)
            {
                Common.Assign(_ModuleAbr, ModuleAbr);
                // The StringBuilder overload does the lookup and the open; the string is first
                // copied into the shared buffer because that overload lowercases its argument.
                DBConfiguration._DB = DBConfiguration.GetDatabaseForModule(_ModuleAbr);

                if (DBConfiguration._DB == null)	// Open fails
                {
                    switch (OpenDatabaseCount())
                    {
                        case 1:								// cleanup and retry to open
                            FormMain.Form_Main.MenuHistory_Click(null, null);
                            SysMessages.ShowMessage("Memory Critical. Freeing memory to open database: " + ModuleAbr, "Memory");			// show what we are doing otherwise
                            break;

                        case 0:								// nothing to close, exit
                            Debug.SignalError("Critical Error: Out of memory. Program shutting down");
                            break;

                        // FindLeastUsedDatabaseIndex cannot return -1 here, since at least two
                        // slots are non-null.
                        default:							// at least 2 databases open
                            if (PriorPass)							// if this is a the second time we are going through this loop, clear the history
                                FormMain.Form_Main.MenuHistory_Click(null, null);
                            else
                                Database.Close(ref DBConfiguration.Databases[DBConfiguration.FindLeastUsedDatabaseIndex()]);	//  Close Least Used Database

                            Common.GarbageCollect();
                            FormCustomize.DatabaseGarbageCollects++;
                            SysMessages.ShowMessage("Memory Critical. Freeing memory to open database: " + ModuleAbr, "Memory");			// show what we are doing otherwise
                            PriorPass = true;
                            break;
                    }
                }
            }
            return DBConfiguration._DB;
        }
        /// <summary>
        /// Opens the module on its first use with UserCount 1 and stores it in the module's
        /// Databases slot; later uses only increment UserCount. A failed open closes and discards
        /// the new object and returns null, so a later call can try again. Lookup goes through
        /// FindModuleAbrExt, so the argument ends up lowercased.
        /// </summary>
        public static Database GetDatabaseForModule(StringBuilder ModuleAbr)
        {
            if (FindModuleAbrExt(ModuleAbr))
            {
                if (ModuleDatabase == null)		// if not already open, open it
                {
                    Common.GarbageCollect();
                    Database NewDatabaseClass = new Database(ModulePath);
                    if (!NewDatabaseClass.Open())	// Open fails
                    {
                        Database.Close(ref NewDatabaseClass);		// destroy failed object, opening the required object can be re-attempted
                        Common.GarbageCollect();
                        return null;
                    }
                    Common.GarbageCollect();
                    NewDatabaseClass.UserCount = 1;
                    ModuleDatabase = NewDatabaseClass;
                    // DatabaseHandle is computed from BibleIniIndex, which still points at this
                    // module from the lookup above.
                    NewDatabaseClass.Handle = DatabaseHandle;	// Handle functions as index into Databases
                    NewDatabaseClass = null;
                }
                else		// add another user to an already loaded database
                {
                    ModuleDatabase.UserCount++;				// keep track for closing of databases
                }
                return ModuleDatabase;
            }
            Debug.SignalErrorContinue("GetDatabaseForModule: not found", ModuleAbr.ToString());
            return null;
        }
        /// <summary>
        /// Opens the first module in BibleIni order whose code is mcXrefs, or returns null when
        /// none is registered.
        /// </summary>
        public static Database GetDatabaseForSystemXrefs()
        {
            for (int i = 0; i < DBConfiguration.BibleIni.Count; i++)
            {
                SetBibleIniIndex(i);
                if (TModuleCode.mcXrefs == DBConfiguration.ModuleCode)
                    return GetDatabaseForModule(DBConfiguration.ModuleAbr);
            }
            return null;
        }
        /// <summary>
        /// A module directory counts as binary when it contains the file named by
        /// Database._TextFileName; IsModuleText is simply its negation.
        /// </summary>
        private static bool IsModuleBinary(string FullDirectoryName)
        {
            string FullModuleFilename = Path.Combine(FullDirectoryName, Database._TextFileName);
            return IO.FileExists(FullModuleFilename);
        }
        private static bool IsModuleText(string FullDirectoryName)
        {
            return !IsModuleBinary(FullDirectoryName);
        }

        public static bool IsDictionary(string ModuleAbr)
        {
            bool Result = false;
            if (FindModuleAbr(ModuleAbr))
                Result = ModuleCode == TModuleCode.mcDictionary;
            return Result;
        }
        /// <summary>
        /// Returns true when the locked-database file under UDPath does not exist.
        /// </summary>
        public static bool IsPocketPCLocked()
        {
            return !IO.FileExists(Common.GetLockedDBPath(DBConfiguration.UDPath, DBConfiguration.PocketPCLockedName));
        }
        /// <summary>
        /// _MapModuleAbr is set by Constructor and is empty when no map module was found.
        /// </summary>
        public static bool IsSystemMapModule(string ModuleAbr)
        {
            return Common.CompareModuleAbr(_MapModuleAbr, ModuleAbr);
        }

        /// <summary>
        /// Compares by reference against every Databases slot. When X is not one of them, or the
        /// registry is not built, the caller's variable is set to null and false is returned.
        /// </summary>
        public static bool IsValidDatabaseClass(ref Database X)     // don't know which reference its passed as or what type it is, if invalid nill it
        {
            if (Databases != null)
                for (int i = Databases.GetLowerBound(0); i <= Databases.GetUpperBound(0); i++)
                    if (Databases[i] == X)
                        return true;
            X = null;
            return false;
        }
        /// <summary>
        /// A directory is a module candidate only if it holds the DBVersion version file.
        /// </summary>
        private static bool IsValidDirectory(string FullDirectoryName)
        {
            string FullPDBFileName = Path.Combine(FullDirectoryName, DBVersion._VersionDatFileName);
            return IO.FileExists(FullPDBFileName);
        }
        /// <summary>
        /// When locked, only names that match an entry of BaseModules through CompareModuleAbr are
        /// accepted; otherwise every name is.
        /// </summary>
        private static bool IsValidModule(string ModuleAbr, bool PocketPCLocked, string[] BaseModules)
        {
            bool IsValidModule = true;
            if (PocketPCLocked)			// restrict which modules can be read
            {
                IsValidModule = false;
                for (int j = BaseModules.GetLowerBound(0); j <= BaseModules.GetUpperBound(0); j++)
                    if (Common.CompareModuleAbr(ModuleAbr, BaseModules[j]))
                    {
                        IsValidModule = true;
                        break;
                    }
            }
            return IsValidModule;
        }
        /// <summary>
        /// Tries each path in order and keeps the first Bible.Ini that loads. BibleIniPath is left
        /// pointing at that file, or at the last path tried when none loads, and SaveBibleIniFile
        /// later writes there.
        /// </summary>
        private static List<StringBuilder> LoadBibleIniFile(string[] Paths)	// load header file into TStringList
        {
            List<StringBuilder> List = null;
            for (int PathIndex = Paths.GetLowerBound(0); PathIndex <= Paths.GetUpperBound(0); PathIndex++)
            {
                BibleIniPath = Path.Combine(Paths[PathIndex], BibleIniFilename);
                if (IO.LoadFromFile(out List, BibleIniPath))
                    break;
            }
            if (List == null)	// if file is not found, create a new one
                List = new List<StringBuilder>();
            return List;
        }

        public static string MapModuleAbr
        {
            get { return DBConfiguration._MapModuleAbr; }
        }

        /// <summary>
        /// Original-case abbreviation of the current module, taken from the parallel array.
        /// </summary>
        public static string ModuleAbr
        {
            get { return DBConfiguration.ModulesExternal[DBConfiguration.BibleIniIndex]; }
        }
        private static void ModuleAbrGet(StringBuilder ModuleAbr)
        {
            GetBibleIniItem(TBibleIni.ModuleAbr, ModuleAbr);
        }
        private static void ModuleAbrSet(StringBuilder ModuleAbr)
        {
            SetBibleIniItem(TBibleIni.ModuleAbr, ModuleAbr);
        }
        public static bool ModuleBinary
        {
            get { return ModuleBinaries[BibleIniIndex]; }
        }
        public static bool ModuleText
        {
            get { return !ModuleBinaries[BibleIniIndex]; }
        }
        public static void ModuleBinaryGet(StringBuilder ModuleBinary)
        {
            GetBibleIniItem(TBibleIni.ModuleBinary, ModuleBinary);
        }
        /// <summary>
        /// StringBuilder.Append(bool) writes "True" or "False", which SaveBibleIniInStringFormat
        /// reads back by comparing with Boolean.TrueString.
        /// </summary>
        private static void ModuleBinarySet(bool Binary)
        {
            _ModuleBinary.Length = 0;
            _ModuleBinary.Append(Binary);
            SetBibleIniItem(TBibleIni.ModuleBinary, _ModuleBinary);
        }
        public static TModuleCode ModuleCode
        {
            get { return DBConfiguration.ModuleCodes[DBConfiguration.BibleIniIndex]; }
        }
        public static int ModuleCount
        {
            get { return ModulesExternal.Length; }
        }
        /// <summary>
        /// Reads and writes the raw Bible.Ini token of the current line, with ModuleCodeBias
        /// applied: a stored "13" reads back as code 3. The public ModuleCode property reads the
        /// parallel array instead.
        /// </summary>
        public static TModuleCode _ModuleCode
        {
            get
            {
                GetBibleIniItem(TBibleIni.ModuleCode, _ModuleCode_);
                int code = Common.ToInt(_ModuleCode_) - ModuleCodeBias;
                return (TModuleCode)(byte)code;
            }
            set
            {
                DBConfiguration._ModuleCode_.Length = 0;
                DBConfiguration._ModuleCode_.Append((byte)value + ModuleCodeBias);
                SetBibleIniItem(TBibleIni.ModuleCode, DBConfiguration._ModuleCode_);
            }
        }
        /// <summary>
        /// The slot for the current module; null means it is not open.
        /// </summary>
        public static Database ModuleDatabase
        {
            get { return DBConfiguration.Databases[DBConfiguration.BibleIniIndex]; }
            set { DBConfiguration.Databases[DBConfiguration.BibleIniIndex] = value; }
        }
        /// <summary>
        /// The status is the first character of the line. The setter appends it when the line is
        /// empty, as it is for the fresh line in AddDirectoryToBibleIni.
        /// </summary>
        private static char ModuleControlStatus
        {
            get { return BibleIni[DBConfiguration.BibleIniIndex][0]; }
            set
            {
                if (DBConfiguration.BibleIni[DBConfiguration.BibleIniIndex].Length > 0)
                    DBConfiguration.BibleIni[DBConfiguration.BibleIniIndex][0] = value;
                else
                    DBConfiguration.BibleIni[DBConfiguration.BibleIniIndex].Append(value);
            }
        }
        public static TNoteType ModuleNoteType
        {
            get { return ModuleNoteTypes[BibleIniIndex]; }
        }
        public static string ModulePath
        {
            get { return ModulePaths[BibleIniIndex]; }
        }
        public static void ModulePathGet(StringBuilder ModulePath)
        {
            GetBibleIniItem(TBibleIni.ModulePath, ModulePath);
        }
        private static void ModulePathSet(StringBuilder ModulePath)
        {
            SetBibleIniItem(TBibleIni.ModulePath, ModulePath);
        }
        
        public static string ModuleTitle
        {
            get { return ModuleTitles[BibleIniIndex]; }
        }

        public static void ModuleTitleGet(StringBuilder ModuleTitle)
        {
            GetBibleIniItem(TBibleIni.ModuleTitle, ModuleTitle);
        }
        private static void ModuleTitleSet(StringBuilder ModuleTitle)
        {
            SetBibleIniItem(TBibleIni.ModuleTitle, ModuleTitle);
        }
        private static int OpenDatabaseCount()
        {
            int OpenDatabaseCount = 0;
            for (int i = DBConfiguration.Databases.GetLowerBound(0); i <= DBConfiguration.Databases.GetUpperBound(0); i++)
                if (DBConfiguration.Databases[i] != null)
                    OpenDatabaseCount++;
            return OpenDatabaseCount;
        }
        /// <summary>
        /// Every existing root path is scanned one level deep; each subdirectory with a version
        /// file that passes the lock check is registered or marked found.
        /// </summary>
        private static void ProcessDirectories(string[] Paths)
        {
            bool PocketPCLocked = IsPocketPCLocked();
            string[] BaseModules = SysMessages.GetMessage(TMessageId.ControlBaseModules);	// set by TMessages.ProcessTextMessages
            foreach (string Path in Paths)
                if (IO.DirectoryExists(Path))
                {
                    string[] SubDirectoryNames = IO.DirectoryNames(Path);
                    foreach (string DirectoryName in SubDirectoryNames)								// all Bible module directory names
                    {
                        string FullDirectoryName = System.IO.Path.Combine(Path, DirectoryName);
                        if (IsValidDirectory(FullDirectoryName) && IsValidModule(DirectoryName, PocketPCLocked, BaseModules))
                            AddDirectoryToBibleIni(DirectoryName, System.IO.Path.Combine(Path, DirectoryName));
                    }
                    SubDirectoryNames = null;
                }
            BaseModules = null;
        }

        /// <summary>
        /// Walks backwards so RemoveAt does not shift lines that are still to be checked.
        /// </summary>
        private static void DeleteUncheckedBibleIniEntries()
        {
            for (int i = BibleIni.Count - 1; i >= 0; i--)
            {
                SetBibleIniIndex(i);
                if (ModuleControlStatus != StatusChecked)
                    BibleIni.RemoveAt(i);
            }
        }
        private static bool SaveBibleIniFile()
        {
            return IO.SaveToFile(BibleIni, BibleIniPath);
        }
        /// <summary>
        /// Replaces Databases with a new all-null array, so any database open before this call is
        /// no longer tracked. Each array entry i comes from BibleIni line i. The lowercased copy in
        /// ModulesInternal inherits BibleIni's sorted order, which FindModuleAbr's binary search
        /// relies on.
        /// </summary>
        private static void SaveBibleIniInStringFormat()
        {
            DBConfiguration.Databases = new Database[BibleIni.Count];
            DBConfiguration.ModulesInternal = new string[BibleIni.Count];
            DBConfiguration.ModulesExternal = new string[BibleIni.Count];
            DBConfiguration.ModuleBinaries = new bool[BibleIni.Count];
            DBConfiguration.ModuleTitles = new string[BibleIni.Count];
            DBConfiguration.ModulePaths = new string[BibleIni.Count];
            DBConfiguration.ModuleCodes = new TModuleCode[BibleIni.Count];
            DBConfiguration.ModuleNoteTypes = new TNoteType[BibleIni.Count];

            for (int i = DBConfiguration.ModulesInternal.GetLowerBound(0); i <= DBConfiguration.ModulesInternal.GetUpperBound(0); i++)
            {
                SetBibleIniIndex(i);

                ModuleAbrGet(_BibleItem);
                DBConfiguration.ModulesExternal[i] = _BibleItem.ToString();
                DBFontsMap.ToLocalLower(_BibleItem);// lowercase for case insensitive lookup
                DBConfiguration.ModulesInternal[i] = _BibleItem.ToString();

                ModuleBinaryGet(_BibleItem);
                DBConfiguration.ModuleBinaries[i] = _BibleItem.ToString() == Boolean.TrueString;

                ModulePathGet(_BibleItem);
                DBConfiguration.ModulePaths[i] = _BibleItem.ToString();

                ModuleTitleGet(_BibleItem);
                DBConfiguration.ModuleTitles[i] = _BibleItem.ToString();

                DBConfiguration.ModuleCodes[i] = DBConfiguration._ModuleCode;
                DBConfiguration.ModuleNoteTypes[i] = Database.ModuleCodeToNoteType(DBConfiguration._ModuleCode);
            }
        }

        /// <summary>
        /// An out-of-range value leaves the cursor at -1 and returns false, rather than keeping the
        /// old position.
        /// </summary>
        public static bool SetBibleIniIndex(int X)
        {
            if (0 <= X && X < BibleIni.Count)
            {
                DBConfiguration.BibleIniIndex = X;
                return true;
            }
            else
            {
                DBConfiguration.BibleIniIndex = -1;
                return false;
            }
        }
        /// <summary>
        /// Writes SB into token (int)Item of the current line. If the line has no token at that
        /// position yet, " *" placeholders are appended until it does. A value containing a space
        /// is wrapped in quotes, and the quotes are added to the caller's SB in place.
        /// </summary>
        private static void SetBibleIniItem(TBibleIni Item, StringBuilder SB)
        {
            int i, iCount;
            do
            {
                iCount = Common.TokenSubstring((DBConfiguration.BibleIni[DBConfiguration.BibleIniIndex]), (int)Item, out i);
                if (0 == iCount) DBConfiguration.BibleIni[DBConfiguration.BibleIniIndex].Append(DBConfiguration.DummyEntry);
            } while (0 == iCount);

            if (Common.Pos(' ', SB) >= 0)
            {
                SB.Insert(0, DBConfiguration.Quote);
                SB.Append(DBConfiguration.Quote);
            }
            Common.Replace(DBConfiguration.BibleIni[DBConfiguration.BibleIniIndex], i, iCount, SB);
        }
        /// <summary>
        /// Records the first abbreviation, in sorted order, that starts with "Map" and is longer
        /// than it. A module named exactly "Map" does not qualify, and _MapModuleAbr stays empty
        /// when nothing matches.
        /// </summary>
        private static void SetMapModuleAbr()
        {
            _MapModuleAbr = G.EmptyString;
            for (int i = 0; i < DBConfiguration.BibleIni.Count; i++)
            {
                SetBibleIniIndex(i);
                if (DBConfiguration.ModuleAbr.Length > DBConfiguration.MapPrefix.Length && Common.CompareModuleAbr(DBConfiguration.ModuleAbr.Substring(0, DBConfiguration.MapPrefix.Length), DBConfiguration.MapPrefix))
                {
                    DBConfiguration._MapModuleAbr = DBConfiguration.ModuleAbr;
                    return;
                }
            }
        }
        /// <summary>
        /// Shell sort of BibleIni by lowercased abbreviation, with gaps halving each pass; 5 lines
        /// use gaps 2 and then 1. Each comparison moves the cursor to read tokens into the two
        /// scratch buffers.
        /// </summary>
        private static void SortBibleIni()
        {
            int j;
            int i = BibleIni.Count;
            int interval = i / 2;
            while (interval > 0)
            {
                for (j = interval; j < i; j++)
                {
                    int k = j - interval; // k is a cursor in the lower sublist
                    while (k >= 0)
                    {
                        SetBibleIniIndex(k);
                        ModuleAbrGet(_ModuleAbr1);
                        DBFontsMap.ToLocalLower(_ModuleAbr1);
                        SetBibleIniIndex(k + interval);
                        ModuleAbrGet(_ModuleAbr2);
                        DBFontsMap.ToLocalLower(_ModuleAbr2);
                        if (Common.Compare(_ModuleAbr1, _ModuleAbr2) <= 0) break;
                        StringBuilder Temp = BibleIni[k];
                        BibleIni[k] = BibleIni[k + interval];
                        BibleIni[k + interval] = Temp;
                        k -= interval; // we moved these two out of order, so check previous ones
                    }
                }
                interval = interval / 2; // recalc the interval and do another pass
            }
            // The comparisons left the cursor on an arbitrary line, and the lines have moved, so
            // it is reset to -1.
            DBConfiguration.BibleIniIndex = -1;
        }
    }
}
