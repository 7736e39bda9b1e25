namespace ValteTia {
	using System.IO;

	// INTEGERS ////////////////////////////////////////////////////////////////
	public enum TModuleCode:byte {	// Database Module Type
		mcBible=0,		
		mcNonStdBible=1,
		mcGreek=2,
		mcHebrew=3,
		mcTopics=4,
		mcBook=5,
		mcNotes=6,
		mcXrefs=7,
		mcDictionary=8,
		mcUndefined=9,
		mcImages=10,
		mcApocrypha=11,	// EPub not supported
		mcControl=12,
		mcLocked=13,
		mcKoran=14,
		mcMMPlayer=15,
		mcSPlayer=16,
		mcExplorer=17,
		mcDocument=18,	// Not implemented
		mcLibraryIndex=19,
		mcBibleText=20,
		mcThemes=21,
		mcNonStdBibleText=22,
		mcApocryphaText=23,
		mcKoranText=24,
		mcLatin=25,
	};	// TModuleCode.

	public enum TCodePage:byte {
		/// <summary>
		/// Numbers are stored as bytes in module files; existing values must not change.
		/// </summary>
		CDPG_English=0,	// Non-standard bible codes were 0,65001,1252,1250,1251,1253
		CDPG_Arabic,	// 1
		CDPG_Chinese=3,	// 3
		CDPG_Greek,		// 4
		CDPG_Hebrew,	// 5
		CDPG_Special=7,	// 7
		CDPG_Apocrypha,	// 8
		CDPG_NonStandard,
		CDPG_Korean,	// 10
		CDPG_Thai,		// 11
		CDPG_Koran,		// 12
    };  // CodePage,

    public enum TPassageFormat {        
        pfVerse=0,
        pfChapterVerse=1,
        pfStandardAbbreviation=2,
        pfVersionAbbreviation=3,
        pfStandardBookname=4,
        pfVersionBookname=5,
    };

    public enum TNoteType {                        // File Types
        Grk,
        Heb,
        Tpc,                        // Topic
        Img,                        // Image
        Nts,                        // Notes
        Vsn,                        // Version
        MMP,                        // MediaPlayer media
        SMP,                        // Not used
        WE,                         // Not used
        Doc,                        // Not used                          
        Lat,                        // Latin Word
        Lck,                        // Locked file
        ntUndefined,
    }
    public enum TMedia {
        mtUndefined,
        mtImage,
        mtSound,
        mtVideo
    }

    public enum TMessageId {
        Control,
        ControlBaseModules,
        ControlButtons,
        ControlRangeNames,
        ControlRanges,
        ErrorInvalidPassage,
        ErrorInvalidPassageForLockedProgram,
        ErrorLegacyImageFormat,
        ErrorOutOfMemory,
        ErrorSearchListEmpty,
        FormBook,
        FormBookmark,
        FormCustomize,
        FormImage,
        FormLibrary,
        FormNotes,
        FormCalmeVelParentForm,
        FormPassage,
        FormSearch,
        FormSelectItem,
        HintsCalmeVel,
        PopupContextMenu,
        PopupCalmeVel,
        QueryShutdown,
        LastEntry,
    }

    // Line indexes into the message tables; each order must match the lines of its message in Messages.*
    public enum TControlMessage {       // _Control
        conVersion,
    }

    public enum TQueryStrings {         // _QueryShutdown (variable length: the joined text is [0])
        qsDefaultQuery=0,
    }

    public enum TCtxtMsg {              // _PopupContextMenu
        cntxCopyRef=0,
    }

    public enum TPopupMsg {             // _PopupCalmeVel
        popAppCalmeVel,
        popAppCustomize,
        popAppHistory,
        popAppShutDown,
        popAppStrongs,
        popAppFootnotes,
        popAppAlternate,
        popAppHelp,
    }

    public enum THintsNonWindowIcon {   // _HintsCalmeVel; line 7 is Forward
        hntHistory,
        hntViewVerse,
        hntSearch,
        hntViewCommentary,
        hntViewLibrary,
        hntBookmark,
        hntBackHistory,
    }

    public enum TFormParentMessage {    // _FormCalmeVelParentForm; tab captions in WindowId order
        paVersions,
        paCommentaries,
        paXrefs,
        paThemes,
        paSearch,
        paHypertext,
        paLexicons,
        paBooks,
        paDictionaries,
    }

    public enum TSHelpContext {         // Passed to FormPassage as its message id
        heAppPassage=1028,              // = Common.UserMessage.FormPassageSelect
        heAppCommentaries=1029,         // = Common.UserMessage.FormCommentarySelect
    }

    public enum TScroll {
        LineUp,
        LineDown,
        PageUp,
        PageDown,
    }

    /// <summary>
    /// Values are used as tab positions, so the order and numbers are fixed.
    /// </summary>
    public enum WindowId { // Used for Tab positions
        // Valid for Forms MainView and DialogSearch 
        FirstWindowId,
        Versions = 0,       // Must be 0
        Commentaries,       // Must be 1
        Xrefs,              // Must be 2
        Themes,             // Must be 3
        Search,             // Must be 4
        HypertextXrefs,     // Must be 5
        Lexicons,           // Must be 6
        Books,              // Must be 7
        Dictionaries,       // Must be 8
        LastWindowId = Dictionaries,
        Undefined=LastWindowId+1,
    }
    public enum ButtonId { 
        BackArrow,
        ViewPassage,
        ViewLibrary,
        ViewCommentary,
        ViewMaps,
        Bookmark,
        Desktop,
        Search,
        Clipboard,
        Select,
        ForwardArrow,
        BackHistory
    }
    public enum TIndent : byte {
        // Not to be changed - Must match 'Strings.IndentText' constants
        None=0,				// Must be 0  (= esNormal) Only valid for pixel indenting
		Hanging=1,			// Must be 1  (When indenting because of syb level)  Normal Indent
		Footnote=2,			// Must be 2  Indenting because of footnote
    }

	// Flags to indicate fixed (0=Indent Size, 1=Pixel Indent), variable (0=Normal Text, 1=Poetry) & justified format (0=Left, 1=Right)
	// Bit values are shared with ESword RTF Format
    public enum FormatState : byte {
		Variable=0,
		Poetry=1,
		Fixed=2
	}

	// File Modes
	///////////////////

	public enum eFileMode {
		NotOpen=0,
		InputText=1,
		InputBinary=2,
		OutputText=3,
		OutputBinary=4,
		UpdateBinary=5,
		AppendText=6,
	}
}
