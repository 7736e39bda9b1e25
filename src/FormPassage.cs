/*
 * Runs a Windows CE dialog for picking a Bible passage, either by typing it into a text combo or
 * by tapping through tabs that show modules, a book grid, a chapter grid and a verse grid drawn
 * directly onto panels. The constructor lays out the panels, loads the module lists, measures the
 * grids and opens on the Books tab. A book tap moves to Chapters, a chapter tap moves to Verses,
 * and a verse tap runs CmdOK_Click, which parses the text, checks it, saves it and ends the modal
 * form. DefaultDatabase, the selected book, chapter and verse, and the page counters are shared by
 * every handler. Activation and deactivation release DefaultDatabase and reload it through
 * _ModuleAbr.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

namespace ValteTia
{
	/// <summary>
	/// Summary description for FormPassage.
	/// </summary>
	public class FormPassage : Form
	{
		//
		// TabPage Type Constants
		//
		private const int				TabModules				= 0;
		/// <summary>
		/// Indices into SelectionControl's pages, in the order InitializeComponent adds them; the
		/// tab-change handler and the paging button switch on these values.
		/// </summary>
		private const int				TabBooks				= 1;
		private const int				TabChapters				= 2;
		private const int				TabVerses				= 3;
		//
		// Copied from Types
		//
		private const int				NewTestament            = 39;
		/// <summary>
		/// NewTestament is compared with zero-based book indices in the book-grid walks, so it is
		/// the index of the first book drawn after the gap between the testaments.
		/// </summary>
		private const int				NumberOfOTBooks         = 39;
		/// <summary>
		/// DefaultColour indexes Brushes (slot 10, the black brush) for numbers and non-standard
		/// book lists; CmdChapterVerseButton also uses it as a 10-pixel spacing.
		/// </summary>
		private const int				DefaultColour			= 10;
		//
		// Message Ids
		//
		private const int				AddPassageToVersionNotesTabId		= 1028;
		/// <summary>
		/// FormPassageExecute and CmdOK_Click branch on these values; any other MsgId loads the Nts
		/// history, and CmdOK_Click then saves nothing before closing.
		/// </summary>
		private const int				AddPassageToCommentaryNotesTabId	= 1029;

		// screen paging references
		private static readonly string	CaptionMore				= ">>";
		/// <summary>
		/// The paging button shows CaptionMore until the last page is reached and CaptionLess after
		/// that; CmdBookChapterVerse_Click reads the button text to choose a direction.
		/// </summary>
		private static readonly string	CaptionLess				= "<<";
		/// <summary>
		/// The width of PadValue in the form font is the gap left between grid columns.
		/// </summary>
		private static readonly string	PadValue				= " ";

		//
		// Class Data Variables
		//
		private string                  Caption;					// FormInitialize
		/// <summary>
		/// Database used for book names, chapter and verse counts and passage parsing; it is set to
		/// null on Deactivate, exit and terminate, and FormPassage_Activated looks it up again.
		/// </summary>
		private Database                DefaultDatabase;
		/// <summary>
		/// Row height used by every grid walk, for painting and for hit testing alike.
		/// </summary>
		private int                     FontHeight;
		private TNoteType				NoteType;					// Vsn or Nts
		/// <summary>
		/// Module abbreviation kept while DefaultDatabase is released, so that activation can look
		/// the database up again; when it is empty, activation falls back to User.DefaultVersion.
		/// </summary>
		private string					_ModuleAbr    		= G.EmptyString;
		private int						MsgId;
		/// <summary>
		/// True makes a book or chapter tap select chapter 1 and verse 1; false makes it select the
		/// last chapter and the last verse.
		/// </summary>
		private bool					LowerRange;
		/// <summary>
		/// Counts for the selected book and chapter; AdjustChapterVerse refreshes them before each
		/// tab change.
		/// </summary>
		private int						NumberOfChapters	= 1;
		private int						NumberOfVerses		= 1;
		/// <summary>
		/// One-based page of the current grid, and the page count for that grid; both are reset on
		/// every tab change.
		/// </summary>
		private int						ScreenPages			= -1;
		private int						ScreenPageNumber	= 1;
		private int						SelectedChapter		= 1;
		private int						SelectedVerse		= 1;
		/// <summary>
		/// The accepted verse number, or -1 when none has been accepted; FormPassageTerminate hands
		/// it back to the caller.
		/// </summary>
		private int						SelectedVerseNumber	= -1;

		//
		// Working Variables
		//
		private static StringBuilder	Passage				= new StringBuilder(32);

		//
		// Book Colors
		//
		static readonly int[]	BookColourIndices	= new int[] {	0 ,0, 0, 0, 0, 1, 1, 1, 1, 1,	// Ot
																	1, 1, 1, 1, 1, 1, 1, 2, 2, 2,			
																	2, 2, 3, 3, 3, 3, 3, 4, 4, 4,
																	4, 4, 4, 4, 4, 4, 4, 4, 4, 5,
																	5, 5, 5, 6, 7, 7, 7, 7, 7, 7,    // Nt
																	7, 7, 7, 7, 7, 7, 7, 7, 8, 8,
																	8, 8, 8, 8, 8, 9 };


		/// <summary>
		/// BookColourIndices maps each book index to a slot here, so every value in it must stay
		/// below the array length; slot 10 is the black DefaultColour.
		/// </summary>
		static readonly SolidBrush[] Brushes	= new [] {	new SolidBrush(Color.Red),			// BookColors
															new SolidBrush(Color.Orange),
															new SolidBrush(Color.Purple),
															new SolidBrush(Color.Blue),
															new SolidBrush(Color.Green),
															new SolidBrush(Color.Red),
															new SolidBrush(Color.Orange),
															new SolidBrush(Color.Purple),
															new SolidBrush(Color.Blue),
															new SolidBrush(Color.Green),
															new SolidBrush(Color.Black)
														};

		// Old plot
		private string[]				BookNames;
		/// <summary>
		/// Book-grid metrics from InitializeBooks; painting and SelectBookId both depend on them,
		/// so they must be recomputed whenever BookNames changes.
		/// </summary>
		private int						BooksPerRow;
		private int						BookWidth;
		private int						NumberOfRows;
		private int						PadWidth;
	    	    
		/// <summary>
		/// NumberOfBooks counts grid cells rather than books: the standard layout adds one row of
		/// cells for the blank row before the New Testament, and ScreenPages is derived from this
		/// count.
		/// </summary>
		private int						NumberOfBooks;
		private int						NumberOfBooksPerScreen;

		// new num pad
		private int						NumbersPerRow;
		/// <summary>
		/// Chapter and verse grid metrics from InitializeChaptersVerses; these grids reuse PadWidth
		/// and NumberOfRows from the book grid.
		/// </summary>
		private int						NumberWidth;
		private int						NumbersPerScreen;
		/// <summary>
		/// Tab for which paging was last set up; the paging button repaints that tab's canvas.
		/// </summary>
		private int						PreviousSelectedIndex;
		/// <summary>
		/// Zero-based index into BookNames.
		/// </summary>
		private int						SelectedBookId;

		//
		// Designer Controls
		//
		private System.ComponentModel.IContainer		components;
		private System.Windows.Forms.MainMenu			MainMenu;
		private System.Windows.Forms.MenuItem			CmdOK;
		/// <summary>
		/// CmdTerminate disables this panel; the resulting EnabledChanged event puts focus back on
		/// InputPassage.
		/// </summary>
		private Microsoft.WindowsCE.Forms.InputPanel	InputPanel;
		private System.Windows.Forms.MenuItem			CmdExit;
		private System.Windows.Forms.Panel				PanelForm;
		private System.Windows.Forms.Panel				PanelTabControl;
		private System.Windows.Forms.Panel				PanelInputArea;
		private System.Windows.Forms.ComboBox			InputPassage;
		private System.Windows.Forms.TabControl			SelectionControl;
		private System.Windows.Forms.TabPage			SelectVersion;
		private System.Windows.Forms.TabPage			SelectBook;
		private System.Windows.Forms.TabPage			SelectChapter;
		private System.Windows.Forms.TabPage			SelectVerse;
		private System.Windows.Forms.Panel				SelectBookCanvas;
		private System.Windows.Forms.Panel				SelectChapterCanvas;
		private System.Windows.Forms.Panel				SelectVerseCanvas;
		private System.Windows.Forms.ListBox			VersionListTitles;
		/// <summary>
		/// Paging button; CmdChapterVerseButton shows it only when the current grid needs more than
		/// one page.
		/// </summary>
		private System.Windows.Forms.Button				CmdBookChapterVerse;
		private System.Windows.Forms.ComboBox			VersionList;

		//
		// ==================================================================
		//
		public FormPassage(TNoteType NoteType, int MsgId)
		{
			// Required to designer variable.
			this.NoteType = NoteType;
			// NoteType is assigned before anything else because FormPassageExecute reads it to
			// decide whether to load the version.
			InitializeComponent();

			// set positions
			FormResizeAreas();
			// Get text
			FormInitializeText(NoteType);
			// Now configure the dialog
			FormPassageExecute(MsgId, Caption, true, G.EmptyString, -1);
			// On the device the menu bar takes no room from the form. Here, once the defaults set
			// the border, it takes part of the client height that FormResizeAreas laid out; the form
			// is given that height back.
			Size DesignSize = ClientSize;
			Common.SetFormDefaults(this);
			ClientSize = DesignSize;

			// Set before any grid is painted or tapped, since every row position is a multiple of
			// it.
			FontHeight	    = FormFont().TextHeight;
			// Versions use the first window tab and the default version, and anything else uses
			// the commentaries tab and the default commentary.
			WindowId		WindowId = (NoteType == TNoteType.Vsn) ? WindowId.FirstWindowId :  WindowId.Commentaries;
			string ModuleAbr = (NoteType == TNoteType.Vsn) ? User.DefaultVersion :  User.DefaultCommentary;

			// Get Version List
			FormLoadSelectModules(WindowId, VersionList, VersionListTitles, ModuleAbr);
			// InitializeBooks reads BookNames from the DefaultDatabase set by FormPassageExecute,
			// and InitializeChaptersVerses reuses its PadWidth and NumberOfRows, so this order is
			// required.
			InitializeBooks();
			InitializeChaptersVerses();
			// Restore default version and commentary selections
			// Execute FormSetDefaults to set UserPreset Defaults
			SelectVersionListCommentary();
			// Reloads the saved passages and may change VersionList.SelectedIndex, which raises
			// VersionList_SelectedIndexChanged.
			FormSetDefaults(NoteType);

			int		Index;

			Index = (NumberOfBooks + NumberOfBooksPerScreen - 1) / NumberOfBooksPerScreen;
			// SelectVersionListCommentary changes the tab only when Books is not already shown, so
			// no change event may have fired; calling the handler directly sets up paging and the
			// button layout for the tab that is shown.
			SelectionControl_SelectedIndexChanged(null, null);
		}
		//
		// =============================================================================
		//
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		//
		// =============================================================================
		//
		private void InitializeComponent()
		{
			this.MainMenu = new System.Windows.Forms.MainMenu();
			this.CmdOK = new System.Windows.Forms.MenuItem();
			this.CmdExit = new System.Windows.Forms.MenuItem();
			this.InputPanel = new Microsoft.WindowsCE.Forms.InputPanel();
			this.PanelForm = new System.Windows.Forms.Panel();
			this.PanelInputArea = new System.Windows.Forms.Panel();
			this.VersionList = new System.Windows.Forms.ComboBox();
			this.CmdBookChapterVerse = new System.Windows.Forms.Button();
			this.InputPassage = new System.Windows.Forms.ComboBox();
			this.PanelTabControl = new System.Windows.Forms.Panel();
			this.SelectionControl = new System.Windows.Forms.TabControl();
			this.SelectVersion = new System.Windows.Forms.TabPage();
			this.VersionListTitles = new System.Windows.Forms.ListBox();
			this.SelectBook = new System.Windows.Forms.TabPage();
			this.SelectBookCanvas = new System.Windows.Forms.Panel();
			this.SelectChapter = new System.Windows.Forms.TabPage();
			this.SelectChapterCanvas = new System.Windows.Forms.Panel();
			this.SelectVerse = new System.Windows.Forms.TabPage();
			this.SelectVerseCanvas = new System.Windows.Forms.Panel();
			this.PanelForm.SuspendLayout();
			this.PanelInputArea.SuspendLayout();
			this.PanelTabControl.SuspendLayout();
			this.SelectionControl.SuspendLayout();
			this.SelectVersion.SuspendLayout();
			this.SelectBook.SuspendLayout();
			this.SelectChapter.SuspendLayout();
			this.SelectVerse.SuspendLayout();
			this.SuspendLayout();
			//
			// MainMenu
			//
			this.MainMenu.MenuItems.Add(this.CmdOK);
			this.MainMenu.MenuItems.Add(this.CmdExit);
			//
			// CmdOK
			//
			this.CmdOK.Text = "OK*";
			this.CmdOK.Click += new System.EventHandler(this.CmdOK_Click);
			//
			// CmdExit
			//
			this.CmdExit.Text = "Exit*";
			this.CmdExit.Click += new System.EventHandler(this.CmdExit_Click);
			//
			// InputPanel
			//
			this.InputPanel.EnabledChanged += new System.EventHandler(this.InputPanel_EnabledChanged);
			//
			// PanelForm
			//
			this.PanelForm.Controls.Add(this.PanelInputArea);
			this.PanelForm.Controls.Add(this.PanelTabControl);
			this.PanelForm.Dock = System.Windows.Forms.DockStyle.Fill;
			this.PanelForm.Location = new System.Drawing.Point(0, 0);
			this.PanelForm.Name = "PanelForm";
			this.PanelForm.Size = new System.Drawing.Size(240, 268);
			//
			// PanelInputArea
			//
			this.PanelInputArea.Controls.Add(this.VersionList);
			this.PanelInputArea.Controls.Add(this.CmdBookChapterVerse);
			this.PanelInputArea.Controls.Add(this.InputPassage);
			this.PanelInputArea.Dock = System.Windows.Forms.DockStyle.Top;
			this.PanelInputArea.Location = new System.Drawing.Point(0, 0);
			this.PanelInputArea.Name = "PanelInputArea";
			this.PanelInputArea.Size = new System.Drawing.Size(240, 30);
			//
			// VersionList
			//
			this.VersionList.BackColor = System.Drawing.SystemColors.Info;
			this.VersionList.Location = new System.Drawing.Point(5, 5);
			this.VersionList.Name = "VersionList";
			this.VersionList.Size = new System.Drawing.Size(80, 22);
			this.VersionList.TabIndex = 3;
			this.VersionList.SelectedIndexChanged += new System.EventHandler(this.VersionList_SelectedIndexChanged);
			//
			// CmdBookChapterVerse
			//
			this.CmdBookChapterVerse.Location = new System.Drawing.Point(185, 5);
			this.CmdBookChapterVerse.Name = "CmdBookChapterVerse";
			this.CmdBookChapterVerse.Size = new System.Drawing.Size(45, 20);
			this.CmdBookChapterVerse.TabIndex = 2;
			this.CmdBookChapterVerse.Text = ">>";
			this.CmdBookChapterVerse.Click += new System.EventHandler(this.CmdBookChapterVerse_Click);
			//
			// InputPassage
			//
			this.InputPassage.Anchor = System.Windows.Forms.AnchorStyles.None;
			this.InputPassage.BackColor = System.Drawing.SystemColors.Info;
			this.InputPassage.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDown;
			this.InputPassage.Location = new System.Drawing.Point(95, 5);
			this.InputPassage.Name = "InputPassage";
			this.InputPassage.Size = new System.Drawing.Size(80, 22);
			this.InputPassage.TabIndex = 1;
			this.InputPassage.SelectedValueChanged += new System.EventHandler(this.InputPassage_SelectedValueChanged);
			//
			// PanelTabControl
			//
			this.PanelTabControl.Controls.Add(this.SelectionControl);
			this.PanelTabControl.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.PanelTabControl.Location = new System.Drawing.Point(0, 31);
			this.PanelTabControl.Name = "PanelTabControl";
			this.PanelTabControl.Size = new System.Drawing.Size(240, 237);
			//
			// SelectionControl
			//
			this.SelectionControl.Controls.Add(this.SelectVersion);
			this.SelectionControl.Controls.Add(this.SelectBook);
			this.SelectionControl.Controls.Add(this.SelectChapter);
			this.SelectionControl.Controls.Add(this.SelectVerse);
			this.SelectionControl.Location = new System.Drawing.Point(0, 0);
			this.SelectionControl.Name = "SelectionControl";
			this.SelectionControl.SelectedIndex = 1;
			this.SelectionControl.Size = new System.Drawing.Size(240, 235);
			this.SelectionControl.TabIndex = 0;
			this.SelectionControl.SelectedIndexChanged += new System.EventHandler(this.SelectionControl_SelectedIndexChanged);
			//
			// SelectVersion
			//
			this.SelectVersion.BackColor = System.Drawing.Color.White;
			this.SelectVersion.Controls.Add(this.VersionListTitles);
			this.SelectVersion.Location = new System.Drawing.Point(0, 0);
			this.SelectVersion.Name = "SelectVersion";
			this.SelectVersion.Size = new System.Drawing.Size(240, 212);
			this.SelectVersion.Text = "Version*";
			//
			// VersionListTitles
			//
			this.VersionListTitles.Anchor = System.Windows.Forms.AnchorStyles.None;
			this.VersionListTitles.Enabled = false;
			this.VersionListTitles.Items.Add(" ");
			this.VersionListTitles.Location = new System.Drawing.Point(5, 5);
			this.VersionListTitles.Name = "VersionListTitles";
			this.VersionListTitles.Size = new System.Drawing.Size(228, 198);
			this.VersionListTitles.TabIndex = 0;
			this.VersionListTitles.SelectedIndexChanged += new System.EventHandler(this.VersionListTitles_SelectedIndexChanged);
			//
			// SelectBook
			//
			this.SelectBook.Controls.Add(this.SelectBookCanvas);
			this.SelectBook.Location = new System.Drawing.Point(0, 0);
			this.SelectBook.Name = "SelectBook";
			this.SelectBook.Size = new System.Drawing.Size(240, 212);
			this.SelectBook.Text = "Book*";
			//
			// SelectBookCanvas
			//
			this.SelectBookCanvas.Dock = System.Windows.Forms.DockStyle.Fill;
			this.SelectBookCanvas.Location = new System.Drawing.Point(0, 0);
			this.SelectBookCanvas.Name = "SelectBookCanvas";
			this.SelectBookCanvas.Size = new System.Drawing.Size(240, 212);
			this.SelectBookCanvas.Paint += new System.Windows.Forms.PaintEventHandler(this.SelectBookCanvas_Paint);
			this.SelectBookCanvas.MouseUp += new System.Windows.Forms.MouseEventHandler(this.SelectBookCanvas_MouseUp);
			//
			// SelectChapter
			//
			this.SelectChapter.Controls.Add(this.SelectChapterCanvas);
			this.SelectChapter.Location = new System.Drawing.Point(0, 0);
			this.SelectChapter.Name = "SelectChapter";
			this.SelectChapter.Size = new System.Drawing.Size(232, 209);
			this.SelectChapter.Text = "Chapter*";
			//
			// SelectChapterCanvas
			//
			this.SelectChapterCanvas.Dock = System.Windows.Forms.DockStyle.Fill;
			this.SelectChapterCanvas.Location = new System.Drawing.Point(0, 0);
			this.SelectChapterCanvas.Name = "SelectChapterCanvas";
			this.SelectChapterCanvas.Size = new System.Drawing.Size(232, 209);
			this.SelectChapterCanvas.Paint += new System.Windows.Forms.PaintEventHandler(this.SelectChapterCanvas_Paint);
			this.SelectChapterCanvas.MouseUp += new System.Windows.Forms.MouseEventHandler(this.SelectChapterCanvas_MouseUp);
			//
			// SelectVerse
			//
			this.SelectVerse.Controls.Add(this.SelectVerseCanvas);
			this.SelectVerse.Location = new System.Drawing.Point(0, 0);
			this.SelectVerse.Name = "SelectVerse";
			this.SelectVerse.Size = new System.Drawing.Size(240, 212);
			this.SelectVerse.Text = "Verse*";
			//
			// SelectVerseCanvas
			//
			this.SelectVerseCanvas.Dock = System.Windows.Forms.DockStyle.Fill;
			this.SelectVerseCanvas.Location = new System.Drawing.Point(0, 0);
			this.SelectVerseCanvas.Name = "SelectVerseCanvas";
			this.SelectVerseCanvas.Size = new System.Drawing.Size(240, 212);
			this.SelectVerseCanvas.Paint += new System.Windows.Forms.PaintEventHandler(this.SelectVerseCanvas_Paint);
			this.SelectVerseCanvas.MouseUp += new System.Windows.Forms.MouseEventHandler(this.SelectVerseCanvas_MouseUp);
			//
			// FormPassage
			//
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoScroll = true;
			this.ClientSize = new System.Drawing.Size(240, 268);
			this.ControlBox = false;
			this.Controls.Add(this.PanelForm);
			this.Enabled = false;
			this.KeyPreview = true;
			this.Menu = this.MainMenu;
			this.Name = "FormPassage";
			this.Text = "Select Passage*";
			this.Deactivate += new System.EventHandler(this.FormPassage_Deactivate);
			this.Activated += new System.EventHandler(this.FormPassage_Activated);
			this.PanelForm.ResumeLayout(false);
			this.PanelInputArea.ResumeLayout(false);
			this.PanelTabControl.ResumeLayout(false);
			this.SelectionControl.ResumeLayout(false);
			this.SelectVersion.ResumeLayout(false);
			this.SelectBook.ResumeLayout(false);
			this.SelectChapter.ResumeLayout(false);
			this.SelectVerse.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		//
		// =============================================================================
		//
		public bool FormPassageExecute(int MsgId, string Caption, bool LowerRange, string ModuleAbr, int VerseNumber)
		{
			int		Index;
			string	DefaultModule;

			// An empty Caption keeps the localized caption loaded by FormInitializeText.
			this.Text				= G.IsStringAssigned(Caption) ? Caption : this.Caption;
			this.MsgId				= MsgId;
			this.LowerRange			= LowerRange;

			InputPassage.BeginUpdate();
			// For versions the database is the one named by ModuleAbr, or the saved module when
			// ModuleAbr is empty, and ModuleAbr is rewritten to that database's abbreviation.
			// Otherwise the grids use the default version's database, and ModuleAbr, the
			// commentary to select, falls back to the saved module.
			if (MsgId == AddPassageToVersionNotesTabId)
			{
				User.FormPassageLoad(InputPassage.Items, out DefaultModule, TNoteType.Vsn);
				DefaultDatabase	= G.IsStringAssigned(ModuleAbr) ? DBConfiguration.GetDatabaseForModule(ModuleAbr) : DBConfiguration.GetDatabaseForModule(DefaultModule);
				ModuleAbr		= DefaultDatabase.ModuleAbr;
			}
			else
			{
				User.FormPassageLoad(InputPassage.Items, out DefaultModule, TNoteType.Nts);
				DefaultDatabase	= DBConfiguration.GetDatabaseForModule(User.DefaultVersion);
				if (!G.IsStringAssigned(ModuleAbr))
				{
					ModuleAbr	= DefaultModule;
				}
			}
			this._ModuleAbr 	    = DefaultDatabase.ModuleAbr;
			// A VerseNumber of -1 leaves the passage text empty; any other value is shown in
			// version-abbreviation format.
			SelectedVerseNumber		= VerseNumber;
			InputPassage.Text		= (SelectedVerseNumber != -1) ? DefaultDatabase.VerseNumberToPassage(SelectedVerseNumber, TPassageFormat.pfVersionAbbreviation, false).ToString() : G.EmptyString;


			// The first list entry that matches ModuleAbr is selected in both lists. If nothing
			// matches, the selection stays as it was. On the constructor's call the lists are not
			// loaded yet, so nothing matches and the method returns false.
			if (VersionList.Text != ModuleAbr)
			{	// Must set initial Passage information because functions below refer to it
				for (Index=0; Index<VersionList.Items.Count; Index++)
				{
					if (Common.CompareModuleAbr(ModuleAbr, (string)VersionList.Items[Index]))
					{	
						VersionList.Text				= ModuleAbr;
						VersionListTitles.SelectedIndex	= Index;
						// Load Default Version to set greek parsing codes
						if (NoteType == TNoteType.Vsn)
						{	// Will call SelectVersionListVersion
							// ForceRefresh makes the book grid and passage text rebuild even when
							// the database is unchanged.
							SelectVersionListVersion(true);
						}
						break;
					}
				}
			}
			InputPassage.EndUpdate();
			// True when at least one module is listed.
			return VersionList.Items.Count > 0;
		}
		//
		// ==================================================================
		//		
		public void FormPassageTerminate(out Database DB, out int VerseNumber)
		{
			// DB is looked up from the module shown in the combo. VerseNumber is -1 after Exit or
			// after a rejected passage.
			DB					= DBConfiguration.GetDatabaseForModule(VersionList.Text);
			VerseNumber			= SelectedVerseNumber;

			// With _ModuleAbr cleared, the next activation loads User.DefaultVersion.
			DefaultDatabase		= null;
			_ModuleAbr			= G.EmptyString;
		}
		//
		// =============================================================================
		//
		private void FormSetDefaults(TNoteType NoteType)
		{
			int		Index;
			string	DefaultModule;

			// Refills InputPassage's items with the saved passages and returns the saved module
			// for this NoteType.
			User.FormPassageLoad(InputPassage.Items, out DefaultModule, NoteType);

			// Restore default version and commentary selections
			for (Index=0; Index<VersionList.Items.Count; Index++)
			{
				// The selection is set only when it differs, which avoids a redundant change
				// event; when no entry matches, the selection is left alone.
				if (Common.CompareModuleAbr(DefaultModule, (string)VersionList.Items[Index]))
				{
					if (VersionList.SelectedIndex != Index)
					{
						VersionList.SelectedIndex	= Index;
						VersionList.Text			= DefaultModule;
					}
					break;
				}
			}
		}
		// =============================================================================
		//
		public static void FreeAndNull(ref FormPassage Object)
		{
			// A null argument is allowed; references are cleared before Dispose, and the caller's
			// variable is always set to null.
			if (Object != null)
			{
				Object.Caption				= null;
				Object.DefaultDatabase		= null;
				Object._ModuleAbr			= null;
				Object.BookNames			= null;
				Object.Dispose();
		    }
			Object = null;
		}
		//
		// =============================================================================
		//
		private void InitializeBooks()
		{
			// BookNames comes from DefaultDatabase, so that field must be set before this runs.
			BookNames			= DefaultDatabase.BooknameAbbreviations;
			
			int					MaxWidth;
			int					Index;
			int					SelectBookCanvasWidth;
			Fonts				MyFonts;

			MaxWidth				= 0;
			MyFonts					= FormFont();
			// find width of widest column
			for (Index = BookNames.GetLowerBound(0);Index<=BookNames.GetUpperBound(0); Index++)
			{
				MaxWidth				= System.Math.Max(MaxWidth, MyFonts.TextWidth(BookNames[Index]));
		    }
			PadWidth				= MyFonts.TextWidth(PadValue);
			SelectBookCanvasWidth	= SelectBookCanvas.Width;
			// Adjust so that BookWidth less pad is same width as a column
			BooksPerRow				= (SelectBookCanvasWidth + PadWidth) / (MaxWidth + PadWidth);
			BookWidth				= ((SelectBookCanvasWidth - (BooksPerRow-1) * PadWidth) / BooksPerRow) + PadWidth;
			// The number of whole text rows that fit on the canvas; for example, a height of 212
			// with a text height of 14 gives 15 rows.
			NumberOfRows			= SelectBookCanvas.Height / MyFonts.TextHeight;
			NumberOfBooksPerScreen	= BooksPerRow * NumberOfRows;
			NumberOfBooks			= BookNames.GetLength(0);

			// The standard layout reserves one extra row of cells for the blank row that the
			// painter leaves before the New Testament.
			if (DefaultDatabase.IsStandardBibleFormat())
			{
			    NumberOfBooks += BooksPerRow;
			}
			MyFonts     = null;
		}
		//
		// =============================================================================
		//
		private void InitializeChaptersVerses()
		{
			int			MaxWidth;
			int			Index;
			int			SelectBookCanvasWidth;
			Fonts		MyFonts;

			MaxWidth				= 0;
			MyFonts					= FormFont();
			// find width of widest column
			for (Index = G.Numbers.GetLowerBound(0);Index<=G.Numbers.GetUpperBound(0); Index++)
			{
			    // Column width is taken from the widest string in G.Numbers, so every chapter or
			    // verse number fits.
			    MaxWidth			= System.Math.Max(MaxWidth, MyFonts.TextWidth(G.Numbers[Index]));
			}

			SelectBookCanvasWidth	= SelectBookCanvas.Width;
			// Adjust so that BookWidth less pad is same width as a column
			NumbersPerRow			= (SelectBookCanvasWidth + PadWidth) / (MaxWidth + PadWidth);
			NumberWidth				= ((SelectBookCanvasWidth - (NumbersPerRow - 1) * PadWidth) / NumbersPerRow) + PadWidth;
			// Uses NumberOfRows from InitializeBooks, so InitializeBooks must run first.
			NumbersPerScreen		= NumbersPerRow * NumberOfRows;
			MyFonts					= null;
		}
		//
		// =============================================================================
		//
		private void InputPanel_EnabledChanged(object sender, System.EventArgs e)
		{
			// Runs whenever the soft input panel is enabled or disabled.
			InputPassage.Focus();
		}
		//
		// =============================================================================
		//
		private void InputPassageDisplay(int Book, int Chapter, int Verse)
		{
			// Reuses the static Passage builder, which every instance shares; book "Abc", chapter
			// 3 and verse 16 give "Abc 3:16".
			Passage.Length = 0;
			Passage.Append(BookNames[Book]);
			Passage.Append(' ');
			Passage.Append(Chapter);
			Passage.Append(':');
			Passage.Append(Verse);
			InputPassage.Text = Passage.ToString();
		}
		//
		// =============================================================================
		//
		private void AdjustChapterVerse()
		{
			// Clamps in order: book into BookNames' bounds, then chapter into 1 to the book's last
			// chapter, then verse into 1 to that chapter's last verse. For example, chapter 50 in
			// a 40-chapter book becomes 40, and the verse is then clamped using chapter 40.
			SelectedBookId	    = Math.Min(SelectedBookId, BookNames.GetUpperBound(0));
			SelectedBookId	    = Math.Max(SelectedBookId, BookNames.GetLowerBound(0));

			NumberOfChapters	= DefaultDatabase.LastChapterInBook(SelectedBookId);
			SelectedChapter	    = Math.Min(SelectedChapter, NumberOfChapters);
			SelectedChapter     = Math.Max(SelectedChapter, 1);

			NumberOfVerses		= DefaultDatabase.LastVerseInChapter(SelectedBookId, SelectedChapter);
			SelectedVerse		= Math.Min(SelectedVerse, NumberOfVerses);
			SelectedVerse       = Math.Max(SelectedVerse, 1);
		}
		//
		// =============================================================================
		//
		private void InputPassage_SelectedValueChanged(object sender, System.EventArgs e)
		{
		    // A passage picked from the history, or a typed passage that parses, sets book,
		    // chapter and verse and opens the Verses tab, whose change handler recomputes paging;
		    // a result of -1 changes nothing.
		    int     VerseNumber = DefaultDatabase.PassageToVerseNumber(InputPassage.Text);
		    if (VerseNumber != -1)
		    {
		        DefaultDatabase.VerseNumberToBookChapterVerse(VerseNumber, out SelectedBookId, out SelectedChapter, out SelectedVerse);
		        SelectionControl.SelectedIndex = TabVerses;
		    }
		}
		//
		// =============================================================================
		//
		private void SelectionControl_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			int		SelectedIndex = SelectionControl.SelectedIndex;

			// Clamping first ensures the chapter and verse counts used below belong to the current
			// selection.
			AdjustChapterVerse();
			// Each tab starts on page 1; the Version tab keeps one page, so the paging button is
			// hidden there.
			ScreenPages				= 1;
			ScreenPageNumber		= 1;
			CmdBookChapterVerse.Text = CaptionMore;
	        switch (SelectedIndex)
	        {
	            case TabBooks:
	                // Ceiling division: 150 chapters with 96 per screen give (150+95)/96 = 2
	                // pages, and 70 cells with 105 per screen give 1 page.
	                ScreenPages				= (NumberOfBooks + NumberOfBooksPerScreen - 1) / NumberOfBooksPerScreen;
	                break;

	            case TabChapters:
	                ScreenPages				= (NumberOfChapters + NumbersPerScreen - 1) / NumbersPerScreen;
	                break;

	            case TabVerses:
			        ScreenPages				= (NumberOfVerses + NumbersPerScreen - 1) / NumbersPerScreen;
	                break;

				default:
					// Case TabModules:
					break;
			}
	        CmdChapterVerseButton(ScreenPages);
			// Remembered so that the paging button knows which canvas to repaint.
			PreviousSelectedIndex = SelectedIndex;
		}
		//
		// =============================================================================
		//
		private void CmdChapterVerseButton(int Pages)
		{
			int MyHalfAreaWidth;

			if (Pages <= 1)
			{
				// 2 X (half, space, pad)
				MyHalfAreaWidth			= ((PanelInputArea.Width - 30) / 2);
				// With one page the two combos share the row: a width of 240 gives halves of 105,
				// with InputPassage at x = 125.
				VersionList.Width		= MyHalfAreaWidth;
				InputPassage.Width		= MyHalfAreaWidth;
				InputPassage.Left		= MyHalfAreaWidth + 20;
				CmdBookChapterVerse.Visible	= false;
				CmdBookChapterVerse.Enabled	= false;
			}
			else
			{
				// 2 X (half, space, pad)
				MyHalfAreaWidth     	= (PanelInputArea.Width - CmdBookChapterVerse.Width - 40) / 2;
				// Room is made for the button: (240-45-40)/2 = 77, InputPassage at 97, and the
				// button at (77+10)*2+10 = 184.
				VersionList.Width   	= MyHalfAreaWidth;
				InputPassage.Width  	= MyHalfAreaWidth;
				InputPassage.Left		= MyHalfAreaWidth + 20;
				CmdBookChapterVerse.Left	= ((MyHalfAreaWidth + DefaultColour) * 2) + DefaultColour;
				CmdBookChapterVerse.Enabled	= true;
				CmdBookChapterVerse.Visible	= true;
				
			}
		}
		//
		// =============================================================================
		//
		private void SelectVersionListCommentary()
		{
			// Restore load of Commentary List from Version Selection
			if (SelectionControl.SelectedIndex != TabBooks)
			{
				// Returns to the Books tab; this does nothing when Books is already shown.
				SelectionControl.SelectedIndex = TabBooks;
			}
		}
		//
		// =============================================================================
		//
		private void SelectVersionListVersion(bool ForceRefresh)
		{
			Cursor					SaveCursor;
			Database				VersionDatabase;

			// A wait cursor is shown during the reload, and the saved cursor is restored on every
			// path.
			SaveCursor				= Cursor.Current;
			Cursor.Current			= Cursors.WaitCursor;

			// _ModuleAbr follows the combo even when nothing else changes.
			VersionDatabase     	= DBConfiguration.GetDatabaseForModule(VersionList.Text);
			_ModuleAbr          	= VersionList.Text;

			// Nothing is reloaded when the module maps to the same database and no refresh is
			// forced.
			if (ForceRefresh || DefaultDatabase != VersionDatabase)
			{
				bool	BookBytesDiffer = ForceRefresh;

				// A database with a different module code also forces the book selection and
				// passage text to be reset.
				if (DefaultDatabase.DBVersionClass.ModuleCode != VersionDatabase.DBVersionClass.ModuleCode)
				{
					BookBytesDiffer = true;
				}

				if (BookBytesDiffer)
				{
					// With e null, SelectBookCanvas_MouseUp picks book 0 or TotalBooks according
					// to LowerRange, clamps it and writes the passage text; because sender is
					// null, the tab is not changed. Here it still runs against the old database.
					SelectBookCanvas_MouseUp(null, null);
				}

				// DefaultDatabase is switched before InitializeBooks, which reads the new book
				// names.
				DefaultDatabase     	= VersionDatabase;
				VersionDatabase     	= null;
				InitializeBooks();
				// Changing tab recomputes paging through the change handler; when Books is already
				// shown, only a repaint is done.
				if (SelectionControl.SelectedIndex != TabBooks)
				{
					SelectionControl.SelectedIndex = TabBooks;
				}
				else
				{
					SelectBookCanvas.Refresh();
				}
				if (BookBytesDiffer)
				{
					// Repeated against the new database, so the passage text uses its book names
					// and its chapter and verse counts.
					SelectBookCanvas_MouseUp(null, null);
				}
			}
			Cursor.Current			= SaveCursor;
		}
		//
		// =============================================================================
		//
		private int SelectBookId(int ClickX, int ClickY)
		{
			int				ColumnNumber	= 0;
			int				LocalRowNumber	= 0;
			int				Index;
			int				RequiredBooksPerRow;
			int				StartingBook;

			// Index of the first grid cell on the current page.
			StartingBook		= NumberOfBooksPerScreen * (ScreenPageNumber - 1);
 		    if (DefaultDatabase.IsStandardBibleFormat())
			{
				// if screen page not NT start
				if (StartingBook > NewTestament)
				{
					// Turns a cell index into a book index past the testament gap. With 7 per row,
					// 39 % 7 = 4, so 3 padding cells end the Old Testament row and 7 blank cells
					// follow; the page-2 start cell 105 becomes book 105-7-3 = 95.
					RequiredBooksPerRow = (BooksPerRow - (NewTestament % BooksPerRow)) % BooksPerRow;
					StartingBook = StartingBook - BooksPerRow - RequiredBooksPerRow;
				}
				// skip to end of row ready for NT corresponding to start of book name list as in Book Chooser screen
				for (Index = StartingBook; Index <= BookNames.GetUpperBound(0); Index++)
				{
					// Mirrors the walk in SelectBookCanvas_Paint cell for cell, so a tap maps to
					// the name drawn at that spot.
					if (Index == NewTestament)
					{
						ColumnNumber	= 0;
						if (Index > StartingBook)
						{
							LocalRowNumber	= LocalRowNumber + 2;
						}
					}
					// Each cell is a BookWidth by FontHeight rectangle; the first one that
					// contains the tap gives the book.
					if (Common.IsInRectangle(ColumnNumber * BookWidth, LocalRowNumber * FontHeight, (ColumnNumber + 1) * BookWidth, (LocalRowNumber + 1) * FontHeight, ClickX, ClickY))
					{
						return Index;
					}
					if ((++ColumnNumber) >= BooksPerRow)
					{
						ColumnNumber	= 0;
						LocalRowNumber++;
						// The walk stops at the canvas's last row; a tap on an empty cell or below
						// the grid returns -1.
						if (LocalRowNumber == NumberOfRows)
						{
							break;
						}
					}
				}
			}
			else
			{
				// A plain row-major walk, in which the cell index equals the book index.
				for (Index = StartingBook; Index <= BookNames.GetUpperBound(0); Index++)
				{
					if (Common.IsInRectangle(ColumnNumber * BookWidth, LocalRowNumber * FontHeight, (ColumnNumber + 1) * BookWidth, (LocalRowNumber + 1) * FontHeight, ClickX, ClickY))
					{
						return Index;
					}
					if ((++ColumnNumber) >= BooksPerRow)
					{
						ColumnNumber	= 0;
						LocalRowNumber++;
						if (LocalRowNumber == NumberOfRows)
						{
							break;
						}
					}
				}
			}
			return -1;
		}

		// =============================================================================
		//
		private void SelectChaptersVersesCanvasPaint(PaintEventArgs e, int LastNumber)
		{
			Graphics		g;
			int				LocalNumber;
			int				LocalRowNumber;
			int				Number;
			Fonts			MyFonts;
			
			g = e.Graphics;
			LocalNumber			= 0;
			LocalRowNumber		= 0;
			// First number on the page; for example, page 2 with 60 per screen starts at 61.
			// G.Numbers is indexed by the number itself.
			Number				= ((ScreenPageNumber - 1) * NumbersPerScreen) + 1;
			MyFonts				= FormFont();

			for (int Index = Number; Index <= LastNumber; Index++)
			{
				g.DrawString(G.Numbers[Index], MyFonts.Font, Brushes[DefaultColour], LocalNumber * NumberWidth, LocalRowNumber * FontHeight);

				if ((++LocalNumber) >= NumbersPerRow)
				{
					LocalNumber		= 0;
					LocalRowNumber++;

					// Stops after the last row that fits on the canvas; later numbers belong to
					// the next page.
					if (LocalRowNumber == NumberOfRows)
					{
						break;
					}
				}
			}
			g = null;
			MyFonts				= null;
		}
		//
		// =============================================================================
		//
		private int SelectChapterVerse(MouseEventArgs e, int LastNumber)
		{
			int				LocalNumber			= 0;
			int				LocalRowNumber		= 0;
			// Uses the same cell geometry as SelectChaptersVersesCanvasPaint; returns the number
			// under the tap, or -1.
			int				Number				= ((ScreenPageNumber - 1) * NumbersPerScreen) + 1;

			for (int Index = Number; Index <= LastNumber; Index++)
			{
				if (Common.IsInRectangle(LocalNumber * NumberWidth, LocalRowNumber * FontHeight, (LocalNumber + 1) * NumberWidth, (LocalRowNumber + 1) * FontHeight, e.X, e.Y))
				{
					return Index;
				}
				if ((++LocalNumber) >= NumbersPerRow)
				{
					LocalNumber			= 0;
					LocalRowNumber++;
				}
			}
			return -1;
		}
		//
		// =============================================================================
		//
		private void SelectVerseCanvas_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			int				Index;

			// A verse tap finishes the dialog: the text is updated, then CmdOK_Click parses that
			// same text.
			Index	= SelectChapterVerse(e, NumberOfVerses);
			if (Index != -1)
			{
				SelectedVerse			= Index;
				InputPassageDisplay(SelectedBookId, SelectedChapter, SelectedVerse);
				CmdOK_Click(sender, null);
			}
		}
		//
		// =============================================================================
		//
		private void SelectVerseCanvas_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			SelectChaptersVersesCanvasPaint(e, NumberOfVerses);
		}
		//
		// =============================================================================
		//
		private void SelectChapterCanvas_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			int				Index;

			Index	= SelectChapterVerse(e, NumberOfChapters);
			if (Index != -1)
			{
				SelectedChapter = Index;
				// Selects verse 1, or the chapter's last verse when LowerRange is false, then
				// clamps, shows the text and opens the Verses tab.
				if (LowerRange)
				{
					SelectedVerse = 1;
				}
				else
				{
					SelectedVerse = DefaultDatabase.LastVerseInChapter(SelectedBookId, SelectedChapter);
				}
				AdjustChapterVerse();
				InputPassageDisplay(SelectedBookId, SelectedChapter, SelectedVerse);
				SelectionControl.SelectedIndex	= TabVerses;
			}
		}

		// =============================================================================
		//
		private void SelectChapterCanvas_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			// A book with one chapter skips the chapter grid by switching to the Verses tab while
			// this paint is running.
			if (NumberOfChapters == 1)
			{
				SelectionControl.SelectedIndex	= TabVerses;

			}
			else
			{
				SelectChaptersVersesCanvasPaint(e, NumberOfChapters);
			}
		}

		// =============================================================================
		//
		private void SelectBookCanvas_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			int		Index;

			// A null e marks a call from code: book 0, or index TotalBooks, which
			// AdjustChapterVerse then clamps into BookNames' bounds.
			if (e == null)
			{
			    Index = LowerRange ? 0 : DefaultDatabase.DBVersionClass.TotalBooks;
			}
			else
			{
				Index	= SelectBookId(e.X, e.Y);
			}

			if (Index != -1)
			{
				SelectedBookId          = Index;

				if (LowerRange)
				{
					SelectedChapter	    = 1;
					SelectedVerse	    = 1;
				}
				else
				{
					// The last chapter and its last verse, matching the upper end chosen when
					// LowerRange is false.
					SelectedChapter = DefaultDatabase.LastChapterInBook(SelectedBookId);
					SelectedVerse	= DefaultDatabase.LastVerseInChapter(SelectedBookId, SelectedChapter);
				}
				AdjustChapterVerse();
				InputPassageDisplay(SelectedBookId, SelectedChapter, SelectedVerse);
				// A null sender means a call from code, which keeps the current tab.
				if (sender != null)
				{	// Manual button press (not code)
					SelectionControl.SelectedIndex = TabChapters;
				}
			}
		}

		// =============================================================================
		//
		private void SelectBookCanvas_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			// When the database has been released, the activation handler reloads it before
			// painting.
			if (DefaultDatabase == null)	// In case of no current Version
			{
				FormPassage_Activated(sender, e);
			}
			// Printout all books from version file
			Graphics		g;
			int				LocalColumnNumber;
			int				LocalRowNumber;
			int				Index;
			int				RequiredBooksPerRow;
			int				StartingBook;
			Fonts			MyFonts;
			
			g = e.Graphics;
			LocalColumnNumber	= 0;
			LocalRowNumber		= 0;
			StartingBook		= NumberOfBooksPerScreen * (ScreenPageNumber - 1);
			MyFonts				= FormFont();

			if (DefaultDatabase.IsStandardBibleFormat())
			{
				// if screen page not NT start
				if (StartingBook > NewTestament)
				{
					// Same cell-to-book offset as in SelectBookId.
					RequiredBooksPerRow = (BooksPerRow - (NewTestament % BooksPerRow)) % BooksPerRow;
					StartingBook = StartingBook - BooksPerRow - RequiredBooksPerRow;
				}
				// skip to end of row ready for NT
				for (Index = StartingBook; Index <= BookNames.GetUpperBound(0); Index++)
				{
					if (Index == NewTestament)
					{	// Special case of adjusting cursor to a begginning of a new line for the nt
						LocalColumnNumber	= 0;
						// Jumps two rows: one to finish the current row and one blank row that
						// separates the testaments. A page that starts exactly at the New
						// Testament draws from row 0, as SelectBookId counts. Keep the two walks
						// in step.
						if (Index > StartingBook)
						{
							LocalRowNumber	= LocalRowNumber + 2;
						}
					}
					// In the standard layout the colour depends on the book index.
					int BookColorIndex = BookColourIndices[Index];
					g.DrawString(BookNames[Index], MyFonts.Font, Brushes[BookColorIndex], LocalColumnNumber * BookWidth, LocalRowNumber * FontHeight);

					if ((++LocalColumnNumber) >= BooksPerRow)
					{
						LocalColumnNumber	= 0;
						LocalRowNumber++;
						if (LocalRowNumber == NumberOfRows)
						{
							break;
						}
					}
				}
			}
			else
			{
				for (Index = StartingBook; Index <= BookNames.GetUpperBound(0); Index++)
				{
					// Non-standard book lists are all drawn in the default black.
					g.DrawString(BookNames[Index], MyFonts.Font, Brushes[DefaultColour], LocalColumnNumber * BookWidth, LocalRowNumber * FontHeight);

					if ((++LocalColumnNumber) >= BooksPerRow)
					{
						LocalColumnNumber	= 0;
						LocalRowNumber++;
						if (LocalRowNumber == NumberOfRows)
						{
							break;
						}
					}
				}
			}
			g = null;
			MyFonts				= null;
		}

		private void FormPassage_Activated(object sender, System.EventArgs e)
		{
			// Reloads the database from the remembered module; when none is remembered, it uses
			// the default version and remembers that.
			if (G.IsStringAssigned(_ModuleAbr))
			{
				DefaultDatabase	= DBConfiguration.GetDatabaseForModule(_ModuleAbr);
			}
			else
			{
				_ModuleAbr		= User.DefaultVersion;
				DefaultDatabase	= DBConfiguration.GetDatabaseForModule(_ModuleAbr);
			}
		}

		private void FormPassage_Deactivate(object sender, System.EventArgs e)
		{
	    	// Remembers the module and releases the database until the next activation.
	    	if (DefaultDatabase != null)
			{
				_ModuleAbr			= DefaultDatabase.ModuleAbr;
				DefaultDatabase		= null;
			}
			else
			{
				_ModuleAbr			= G.EmptyString;
			}
		}
		// =============================================================================
		//
		private Fonts FormFont()
		{
			// Finds the Fonts entry that matches the form's font; both the grid metrics and
			// painting use it.
			return Fonts.FindFont(Font.Name, Font.Size, Font.Style, G.FCFontStyle.Default);
		}

		// =============================================================================
		//
		private void CmdOK_Click(object sender, System.EventArgs e)
		{
			// The text is trimmed, copied into Passage and parsed; a result of -1 means it did not
			// parse.
			InputPassage.Text				= InputPassage.Text.Trim();
			Common.Assign(Passage, InputPassage.Text);
			SelectedVerseNumber		    	= DefaultDatabase.PassageToVerseNumber(Passage);
			// A rejected passage shows an error and leaves the dialog open, with
			// SelectedVerseNumber at -1.
			if (SelectedVerseNumber == -1)
			{
				SysMessages.ShowErrorMessage(TMessageId.ErrorInvalidPassage, InputPassage.Text, this.Text);
				return;
			}
			// Check the passage is valid for users program (OT/NT/OT+NT)
			if (!DefaultDatabase.IsValidVerseNumberForLockedProgram(SelectedVerseNumber))
			{
				SysMessages.ShowErrorMessage(TMessageId.ErrorInvalidPassageForLockedProgram, InputPassage.Text, this.Text);
				return;
			}

		    // Only a passage that is also valid for the locked program reaches this point; it
		    // becomes the current passage, and book, chapter and verse are synced to it.
		    User.CurrentPassage			= SelectedVerseNumber;
			DefaultDatabase.VerseNumberToBookChapterVerse(SelectedVerseNumber, out SelectedBookId, out SelectedChapter, out SelectedVerse);
			// Passage is rewritten in version-abbreviation format; the text saved below is still
			// the trimmed input.
			Common.Assign(Passage, DefaultDatabase.VerseNumberToPassage(SelectedVerseNumber, TPassageFormat.pfVersionAbbreviation, false));

			WindowId		WindowId;

			switch (MsgId)
			{
				case AddPassageToCommentaryNotesTabId:
                    History.PushCurrentState(History.Trace.PushCurrentState_ShowCommentary);
	
					string			CommentaryModuleAbr;
					// The commentary is the selected combo entry; the grids still used
					// DefaultDatabase, which is the default version.
					CommentaryModuleAbr		= (string)VersionList.Items[VersionList.SelectedIndex];
					User.FormPassageSave(InputPassage.Text, CommentaryModuleAbr, NoteType);
					WindowId 		= WindowId.Commentaries;
					FormMain.Form_Main.SelectWindowsTabForModule(WindowId, CommentaryModuleAbr);
					CommentaryModuleAbr = null;
					break;

				// Versions save and open the window tab for DefaultDatabase's module.
				case AddPassageToVersionNotesTabId:
					History.PushCurrentState(History.Trace.PushCurrentState_ShowPassage);
	
					User.FormPassageSave(InputPassage.Text, DefaultDatabase.ModuleAbr, NoteType);
					WindowId 		= WindowId.FirstWindowId;
					FormMain.Form_Main.SelectWindowsTabForModule(WindowId, DefaultDatabase.ModuleAbr);
					break;
			}
			// Closes with OK and the MsgId, after hiding the paging button.
			CmdBookChapterVerse.Visible	= false;
			CmdTerminate(DialogResult.OK, MsgId);
		}

		// =============================================================================
		//
		private void CmdExit_Click(object sender, System.EventArgs e)
		{
			// Cancel clears the selection, resets the button layout to one page and releases the
			// database, so the next activation loads the default version.
			SelectedVerseNumber = -1;
			CmdChapterVerseButton(1);
			CmdTerminate(DialogResult.Cancel, -1);
			DefaultDatabase			= null;
			_ModuleAbr              = G.EmptyString;
		}
		//
		// =============================================================================
		//
		private void CmdTerminate(DialogResult Result, int MsgId)
		{
			// Goes back to the Books tab before closing, then hides the input panel and ends the
			// modal form.
			SelectVersionListCommentary();
			InputPanel.Enabled		= false;
			Common.ModalFormEnd(this, MsgId, Result);
		}

		//
		// =============================================================================
		//
		private void CmdBookChapterVerse_Click(object sender, System.EventArgs e)
		{
			// The button moves between the ends of the page range. With 3 pages and ">>": a tap
			// goes to page 2, a second tap goes to page 3 and flips to "<<", further taps go to 2
			// and then to 1, which flips back to ">>".
			if (CmdBookChapterVerse.Text == CaptionMore)
			{
				// if on last page move back 1
				if (ScreenPageNumber < ScreenPages)
				{
					ScreenPageNumber++;
					if (ScreenPageNumber == ScreenPages)
					{
						CmdBookChapterVerse.Text	= CaptionLess;
					}
				}
				else
				{
					ScreenPageNumber--;
					CmdBookChapterVerse.Text		= CaptionLess;
				}
			}
			else
			{
				// if on first page move on 1
				if (ScreenPageNumber > 1)
				{
					ScreenPageNumber--;
					if (ScreenPageNumber == 1)
					{
						CmdBookChapterVerse.Text	= CaptionMore;
					}
				}
				else
				{
					ScreenPageNumber++;
					CmdBookChapterVerse.Text		= CaptionMore;
				}
			}

			// Only the canvas of the tab that paging was set up for is repainted.
			switch (PreviousSelectedIndex)
			{
				case TabBooks:
					SelectBookCanvas.Invalidate();
					break;
				case TabChapters:
					SelectChapterCanvas.Invalidate();
					break;
				case TabVerses:
					SelectVerseCanvas.Invalidate();
					break;
			}
		}

		private void VersionListTitles_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Ignored while disabled, so the refill in FormLoadSelectModules does not trigger a
			// reload.
			if (VersionListTitles.Enabled)
			{
				// Setting the other list raises its handler, which finds both indices equal, so
				// the sync ends after one round.
				if (VersionList.SelectedIndex != VersionListTitles.SelectedIndex)
				{
					VersionList.SelectedIndex = VersionListTitles.SelectedIndex;
				}
				// Versions reload the database and book grid; commentaries only return to the
				// Books tab, because the grids use the default version.
				if (NoteType == TNoteType.Vsn)
				{
					SelectVersionListVersion(false);
				}
				else
				{
					SelectVersionListCommentary();
				}
			}
		}

		private void VersionList_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Mirrors VersionListTitles_SelectedIndexChanged with the roles of the two lists
			// swapped.
			if (VersionList.Enabled)
			{
				if (VersionList.SelectedIndex != VersionListTitles.SelectedIndex)
				{
					VersionListTitles.SelectedIndex			= VersionList.SelectedIndex;
				}
				if (NoteType == TNoteType.Vsn)
				{
					SelectVersionListVersion(false);
				}
				else
				{
					SelectVersionListCommentary();
				}
			}
		}
		
		private static void FormLoadSelectModules(WindowId WindowId, ComboBox ModuleAbrs, ListBox Titles, string DefaultModule)
		{
            // Both lists are disabled during the refill so that their change handlers do nothing.
            if (Titles != null)
            {                
                Titles.Enabled = false;
                Titles.Items.Clear();
            }
            ModuleAbrs.Enabled = false;
			ModuleAbrs.Items.Clear();			
			ModuleAbrs.Text			= G.EmptyString;
			
			TabControl		TabControl;
	
			// Modules are read from the tab names of the TabControl stored in the Tag of the main
			// window's page for WindowId.
			TabControl = (TabControl)(FormMain.Form_Main.WndBaseTabSheet.TabPages[(int)WindowId].Tag);

			for (int i = 0; i < TabControl.TabPages.Count; i++)
			{
				TabPage			TabPage;
				string			ModuleAbr;
	
				TabPage		= TabControl.TabPages[i];
				ModuleAbr	= TabPage.Text;
                // Only tab names that are known modules are listed, so the combo and title list
                // keep matching indices.
                if (DBConfiguration.FindModuleAbr(ModuleAbr))
				{
                    if (Titles != null)
                    {
                        // The title entry is the abbreviation followed by
                        // DBConfiguration.ModuleTitle, read right after the lookup.
                        Titles.Items.Add(ModuleAbr + ' ' + DBConfiguration.ModuleTitle);
                    }
					ModuleAbrs.Items.Add(ModuleAbr);					
					
					// Whichever comes first wins, a match for the default or the last tab, because
					// the text is set only while empty; if the last tab is not a known module and
					// nothing matched, nothing is selected.
					if (Common.CompareModuleAbr(ModuleAbr, DefaultModule) || i == TabControl.TabPages.Count - 1)
					{
						// Select first or default
						if (!G.IsStringAssigned(ModuleAbrs.Text))
						{
							ModuleAbrs.Text			= ModuleAbr;
                            
                            if (Titles != null)
                            {
                                Titles.SelectedIndex	= Titles.Items.Count - 1;
							}                                
						}
					}
				}
			}
		    ModuleAbrs.Enabled = true;

            if (Titles != null)
            {
                Titles.Enabled = true;
            }
		}
		private void FormResizeAreas()
		{
			// Stacks the tab area under the input row and gives it the rest of the height: a
			// height of 268 with a 30-pixel input row leaves 238.
			PanelTabControl.Top			= PanelInputArea.Height;
			PanelTabControl.Height		= PanelForm.Height - PanelInputArea.Height;

			SelectionControl.Height		= PanelTabControl.Height - SelectionControl.Top;
			
			SelectVersion.Height		= SelectionControl.Height;
			SelectChapter.Height		= SelectionControl.Height;
			SelectVerse.Height			= SelectionControl.Height;

			// Each child control is sized to fill its page, with its Left offset reused as the
			// bottom margin.
			VersionListTitles.Height	= SelectVersion.Height - VersionListTitles.Top - VersionListTitles.Left;

			SelectBookCanvas.Height		= SelectBook.Height - SelectBookCanvas.Top - SelectBookCanvas.Left;
			SelectChapterCanvas.Height	= SelectChapter.Height - SelectChapterCanvas.Top - SelectChapterCanvas.Left;
			SelectVerseCanvas.Height	= SelectVerse.Height - SelectVerseCanvas.Top - SelectVerseCanvas.Left;
		}
		private void FormInitializeText(TNoteType NoteType)
		{
			// The message set depends on NoteType; its first five strings are the caption and the
			// four tab titles.
			TMessageId MsgId = (NoteType == TNoteType.Vsn) ? TMessageId.FormPassage : TMessageId.FormNotes;
			string[] Text = SysMessages.GetMessage(MsgId);

			Caption						= Text[0]; // "Select Passage";
			SelectVersion.Text		    = Text[1]; // "Version";
			SelectBook.Text			    = Text[2]; // "Book";
			SelectChapter.Text			= Text[3]; // "Chapter";
			SelectVerse.Text			= Text[4]; // "Verse";
		}
	}
}
