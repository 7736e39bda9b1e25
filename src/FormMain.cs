/*
 * Builds and runs the main window: a drawing canvas above a two-level tab strip, with a toolbar
 * and a menu. At startup each configured module gets a page under one or more major tabs, and each
 * page's Tag holds the Paint object that draws on the shared canvas and handles its mouse and
 * keys; the Find methods reach that object through the selected major and minor tabs. Tab changes,
 * toolbar buttons, menu items and hot keys all lead into ToolBar_ButtonClick, History and
 * CanvasRefresh, which posts one repaint message at a time. Static fields hold the single main
 * form and its subforms, which are released on close, and cached data is released on hibernate.
 */
using System;
using System.Text;
using System.Drawing;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.WindowsCE.Forms;

namespace ValteTia
{
	/// <summary>
	/// Summary description for FormMain.
	/// </summary>
	public class FormMain : System.Windows.Forms.Form
	{
		//Major Windows in front of tab sheets.
		public const int MaximumWindowId = 9;

		/// <summary>
		/// These constants match the order in which InitializeComponent adds the major pages;
		/// elsewhere the SelectedIndex of WndBaseTabSheet is cast straight to WindowId, so that
		/// page order has to stay as it is.
		/// </summary>
		private    const int WindowIdVersions       = 0;
		private    const int WindowIdCommentaries   = 1;
		private    const int WindowIdSearch         = 4;
		private    const int WindowIdThemes         = 3;
		private    const int WindowIdLexicons       = 6;
		private    const int WindowIdDictionaries   = 8;
		private    const int WindowIdXrefs          = 2;
		private    const int WindowIdHypertextXrefs = 5;
		private    const int WindowIdBooks          = 7;
		/// <summary>
		/// Indexed by window number, in the same order as the major pages;
		/// SelectWindowsTabForModule reads it for its error text. The last entry, at index 9, has
		/// no page.
		/// </summary>
		public readonly static string[] WindowNames = 
		{"Versions","Commentaries","Xrefs","Themes","Search","HypertextXrefs","Lexicons","Books","Dictionaries","Undefined"};

		// Declaration
		public static  FormMain          Form_Main         = null;
		/// <summary>
		/// Subform instances shared by the program; each is made at startup or on first need, and
		/// FormMainDestructor releases it through its FreeAndNull, which clears the field.
		/// </summary>
		public static  FormLibrary       Form_Library      = null;
		public static  FormPassage       Form_Passage      = null;
		public static  FormPassage       Form_Commentary   = null;
		private static FormBookmark      Form_Bookmark     = null;
		public static  FormSearch        Form_Search       = null;
		public static  FormSelectItem    Form_SelectItem   = null;
		public static  FormImage         Form_Image        = null;
		private static FormCustomize     Form_Customize    = null;
		//
		public static  WindowId          PreviousSelectedIndex = WindowId.FirstWindowId;

		/// <summary>
		/// Read from the control message table in the constructor.
		/// </summary>
		public static  string            ProgramVersion;
		/// <summary>
		/// True from the moment a repaint message is posted until Canvas_Paint runs, so repeated
		/// CanvasRefresh calls post only one message.
		/// </summary>
		private        bool              PaintTextBoxMsgOutstanding;
		/// <summary>
		/// Set only at the very end of the constructor. Until then Resize, CanvasRefresh and the
		/// CanvasDoRefresh setter do nothing, and a FormMain constructed while it is true shows a
		/// message and returns unbuilt.
		/// </summary>
		private static bool              FormOpen = false;
		/// <summary>
		/// Backing field of CanvasDoRefresh.
		/// </summary>
		private        bool              _DoRefresh;
		public static  MsgWindow         MsgWin;
		/// <summary>
		/// Last selected minor page for each major window, -1 for none; there are MaximumWindowId
		/// entries, one per major page. TabSelect puts the selection back to this index when a
		/// module change is refused.
		/// </summary>
		private int[]  					 PreviousSelectedTabIndex = new int[MaximumWindowId];

		/// <summary>
		/// Recorded once when construction ends. Resize scales from PanelHeight and
		/// MainClientHeight, so every resize is relative to the startup layout, not to the previous
		/// size.
		/// </summary>
		private static int               CanvasHeight;
		private static int               PanelHeight;
		private static int               MainClientHeight;

		/// <summary>
		/// Startup tab font size in points; Resize scales it with the client height.
		/// </summary>
		private static float             TabFontSize = 6.5f;
		/// <summary>
		/// Wrap the reference appended to copied verse text, giving "verse text (reference)".
		/// </summary>
		private static readonly string   VerseReferenceStart = " (";
		private static readonly string   VerseReferenceEnd   = ")";

		/// <summary>
		/// Caption from the designer, which OnHibernate puts back; CurrentFormCaption keeps the
		/// caption shown before hibernating, and Activated restores it.
		/// </summary>
		private string                   PrimaryFormCaption;
		private string                   CurrentFormCaption;
		/// <summary>
		/// Captions replaced by SetCaption, newest on top, so RestoreCaption returns them in
		/// reverse order. The 4 is only the starting capacity.
		/// </summary>
		private static Stack<string>     Captions = new Stack<string>(4);

		/// <summary>
		/// Builds everything in a fixed order: message tables are loaded before any text is set,
		/// module pages are created before the first selection, and FormOpen is set last so no
		/// resize or repaint work runs on a half-built form.
		/// </summary>
		public FormMain() // Constructor ***********
		{
			if (FormOpen)
			{
				SysMessages.ShowMessage("Form Already Open", "FormMain");
				return;
			}
			InitializeComponent();

			// OnHibernate saves settings and frees cached data when the device raises Hibernate.
			Microsoft.WindowsCE.Forms.MobileDevice.Hibernate += OnHibernate;
			PrimaryFormCaption = Text;
			InitialWindows();
			//
			Common.ModalFormCount++;
			Form_Main      = this;
			// Icons are scaled to the form width before any button takes an image.
			ScaleImageListIcons();
			//
			InitializeGlobalVariables();
			SysMessages.Initialize(DBConfiguration.HDPath); //This has to be called before any controls are named
			string[] MessageArray = SysMessages.GetMessage(TMessageId.Control);
			ProgramVersion = MessageArray[(int)TControlMessage.conVersion];
			MessageArray = null;
			// Reads several message tables, so it depends on SysMessages.Initialize above.
			FormMainInitialize();
			DBConfiguration.Constructor(DBConfiguration.Paths);
			// Each button's ImageIndex is set to its ButtonId value; ToolBar_ButtonClick casts the
			// index back, so the image also names the command.
			ToolBtnBack.ImageIndex         = (int)ButtonId.BackHistory;
			ToolBtnViewPassage.ImageIndex  = (int)ButtonId.ViewPassage;
			ToolBtnSearch.ImageIndex       = (int)ButtonId.Search;
			ToolBtnViewCommentary.ImageIndex = (int)ButtonId.ViewCommentary;
			ToolBtnViewLibrary.ImageIndex  = (int)ButtonId.ViewLibrary;
			ToolBtnHistory.ImageIndex      = 11;
			ToolBtnBookmark.ImageIndex     = (int)ButtonId.Bookmark;
			ToolBtnForward.ImageIndex      = (int)ButtonId.ForwardArrow; //12-Sep-2010
			// The pages ConfigureTabs creates must exist before SelectWindowsTabForModule below
			// can select one.
			ConfigureTabs();
			ConfigureContextMenus();
			Form_Bookmark  = new FormBookmark();
			FormBookmark.LoadUserSettings(FormBookmark.CurrentBookmark);  //28-Mar-2008
			Canvas.BackColor = User.BackgroundColour;
			User.FormMainLoad(MenuViewStrongsNumbers, MenuViewFootNotes, MenuViewAlternateReadings);
			// The passage and commentary viewers share one class and differ by note type and help
			// context.
			Form_Passage     = new FormPassage(TNoteType.Vsn, (int)TSHelpContext.heAppPassage);
			Form_Commentary  = new FormPassage(TNoteType.Nts, (int)TSHelpContext.heAppCommentaries);
			Form_SelectItem  = new FormSelectItem();
			Form_Library     = new FormLibrary();
			Form_Image       = new FormImage();
			MsgWin           = new MsgWindow();

			// Opens the versions window on the user's default version; if no page matches, the
			// miss is reported and null returned, not thrown.
			SelectWindowsTabForModule(WindowId.FirstWindowId, User.DefaultVersion);
			//
			History.Enabled = true;
			History.Pop(History.Trace.Pop_FormMain_Initial);
			// Leaving no book selected makes a later switch to the books window open the library
			// (see WndBaseTabSheet_SelectedIndexChanged).
			TabBooks.SelectedIndex    = -1;
			Common.ModalFormCount     = 0;
			Common.GarbageCollect();
			// Marks every window as having no remembered minor page. It runs after the first
			// selection, so the entry that selection recorded is cleared as well.
			for (int i = PreviousSelectedTabIndex.GetLowerBound(0); i <= PreviousSelectedTabIndex.GetUpperBound(0); i++)
			{
				PreviousSelectedTabIndex[i] = -1;
			}
			CanvasHeight       = Canvas.Height;
			PanelHeight        = Panel.Height;
			MainClientHeight   = ClientSize.Height;
			FormOpen           = true;
			if (User.WindowStateMaximized)
				WindowState    = FormWindowState.Maximized;

		}

		//*********************************************************************************
		#region Form Event Handling ********************************************************
		//*********************************************************************************
		private void FormMain_Activated(object sender, System.EventArgs e)
		{
			// CurrentFormCaption is assigned only by OnHibernate. While a dialog is open
			// (ModalFormCount above zero) the caption is left as it is.
			if (DBConfiguration.UDPath != null && Common.ModalFormCount == 0)
			{
				Text = CurrentFormCaption;
				this.Refresh();
			}
		}

		private void FormMain_Closed(object sender, System.EventArgs e)
		{
			// Errors while saving or releasing are swallowed so the close carries on.
			try
			{
				User.SaveUserSettings();
				FormMainDestructor();
			}
			catch
			{}
		}

		private void FormMain_Deactivate(object sender, System.EventArgs e)
		{

		}

		/// <summary>
		/// Releases each subform through FreeAndNull, which takes the static field by ref and
		/// clears it, then history and the database configuration, then the shared caches through
		/// FreeMemory.
		/// </summary>
		private void FormMainDestructor()
		{
			FormPassage.FreeAndNull(ref Form_Passage  );
			FormPassage.FreeAndNull(ref Form_Commentary);
			FormBookmark.FreeAndNull(ref Form_Bookmark );
			FormLibrary.FreeAndNull(ref Form_Library  );
			FormSearch.FreeAndNull(ref Form_Search   );
			FormSelectItem.FreeAndNull(ref Form_SelectItem  );
			FormImage.FreeAndNull(ref Form_Image    );
			FormCustomize.FreeAndNull(ref Form_Customize);
			History.FreeAndNull();
			DBConfiguration.Destructor();
			FreeMemory();
		}
		private void FormMain_Resize(object sender, System.EventArgs e)
		{
			// Layout is recomputed only once the form is built and only when the client height
			// differs from the startup height; a width-only change at the startup height does
			// nothing.
			if (!FormOpen)
				return;
			if (MainClientHeight == ClientSize.Height)
				return;

			int TabWidth;
			int TabHeight;
			float TabFontHeight;

			Canvas.Width               = ClientSize.Width;
			Panel.Width                = ClientSize.Width;
			// Widths cascade inward, so each control takes its parent's client width after the
			// parent has been sized.
			WndBaseTabSheet.Width      = Panel.ClientSize.Width;
			TabWidth                   = WndBaseTabSheet.ClientSize.Width;
			WndVersions.Width          = TabWidth;
			WndLexicons.Width          = TabWidth;
			WndCommentaries.Width      = TabWidth;
			WndDictionaries.Width      = TabWidth;
			WndSearch.Width            = TabWidth;
			WndThemes.Width            = TabWidth;
			WndXrefs.Width             = TabWidth;
			WndHypertextXrefs.Width    = TabWidth;
			WndBooks.Width             = TabWidth;
			TabVersions.Width          = TabWidth;
			TabLexicons.Width          = TabWidth;
			TabCommentaries.Width      = TabWidth;
			TabDictionaries.Width      = TabWidth;
			TabSearch.Width            = TabWidth;
			TabThemes.Width            = TabWidth;
			TabXrefs.Width             = TabWidth;
			TabHypertextXrefs.Width    = TabWidth;
			TabBooks.Width             = TabWidth;

			// Scales the tab panel by the height ratio: a 40 pixel panel at a startup height of
			// 268 becomes 80 when the client area reaches 536, and the canvas gets the 456 left
			// over.
			Panel.Height               = PanelHeight * ClientSize.Height / MainClientHeight;
			Canvas.Height              = ClientSize.Height - Panel.Height;
			WndBaseTabSheet.Height     = Panel.ClientSize.Height;

			// The major tab strip takes half of the sheet and the minor strips the rest; the
			// second half is found by subtraction so odd heights lose no pixel, e.g. 41 splits
			// into 20 and 21.
			TabHeight                  = WndBaseTabSheet.ClientSize.Height / 2;
			WndVersions.Height         = TabHeight;
			WndLexicons.Height         = TabHeight;
			WndCommentaries.Height     = TabHeight;
			WndDictionaries.Height     = TabHeight;
			WndSearch.Height           = TabHeight;
			WndThemes.Height           = TabHeight;
			WndXrefs.Height            = TabHeight;
			WndHypertextXrefs.Height   = TabHeight;
			WndBooks.Height            = TabHeight;

			TabHeight                  = WndBaseTabSheet.ClientSize.Height - TabHeight;
			TabVersions.Height         = TabHeight;
			TabLexicons.Height         = TabHeight;
			TabCommentaries.Height     = TabHeight;
			TabDictionaries.Height     = TabHeight;
			TabSearch.Height           = TabHeight;
			TabThemes.Height           = TabHeight;
			TabXrefs.Height            = TabHeight;
			TabHypertextXrefs.Height   = TabHeight;
			TabBooks.Height            = TabHeight;

			// The font scales by the same ratio: 6.5 points at height 268 becomes 13 at 536. One
			// font object is made and shared by every tab control.
			TabFontHeight              = TabFontSize * ClientSize.Height / MainClientHeight;
			WndBaseTabSheet.Font       = new Font("Tahoma", TabFontHeight, FontStyle.Bold);
			TabVersions.Font           = WndBaseTabSheet.Font;
			TabLexicons.Font           = WndBaseTabSheet.Font;
			TabCommentaries.Font       = WndBaseTabSheet.Font;
			TabDictionaries.Font       = WndBaseTabSheet.Font;
			TabSearch.Font             = WndBaseTabSheet.Font;
			TabThemes.Font             = WndBaseTabSheet.Font;
			TabXrefs.Font              = WndBaseTabSheet.Font;
			TabHypertextXrefs.Font     = WndBaseTabSheet.Font;
			TabBooks.Font              = WndBaseTabSheet.Font;
			//
			Common.GarbageCollect();

		}
		#endregion

		//*********************************************************************************
		#region Utils **********************************************************************
		//*********************************************************************************
		public static void FreeMemory()
		{
			// Static so that OnHibernate, MenuHistory_Click and FormMainDestructor can each drop
			// the cached dictionaries and book indices, close open databases and files, and then
			// collect.
			ValteTia.Paint.FreeAndNullAllDictionaries();
			FormBook.FreeAndNullAllBookIndices();
			DBConfiguration.CloseAllOpenDatabases();
			IO.CloseAllOpenFiles();
			Common.GarbageCollect();
		}

		private void FormMainInitialize()
		{
			string[] MessageArray;
			//--Popup Form
			MessageArray = SysMessages.GetMessage(TMessageId.PopupCalmeVel);
			// Replaces the designer's placeholder texts with message table entries, each indexed
			// by its table's enum.
			MenuAnchor.Text              = MessageArray[(int)TPopupMsg.popAppCalmeVel];
			MenuCustomise.Text           = MessageArray[(int)TPopupMsg.popAppCustomize];
			MenuHistory.Text             = MessageArray[(int)TPopupMsg.popAppHistory];
			MenuShutDown.Text            = MessageArray[(int)TPopupMsg.popAppShutDown];
			MenuViewStrongsNumbers.Text  = MessageArray[(int)TPopupMsg.popAppStrongs];
			MenuViewFootNotes.Text       = MessageArray[(int)TPopupMsg.popAppFootnotes];
			MenuViewAlternateReadings.Text = MessageArray[(int)TPopupMsg.popAppAlternate];
			MenuHelp.Text                = MessageArray[(int)TPopupMsg.popAppHelp];

			//--Hints
			MessageArray = SysMessages.GetMessage(TMessageId.HintsCalmeVel);
			ToolBtnHistory.ToolTipText       = MessageArray[(int)THintsNonWindowIcon.hntHistory];
			ToolBtnViewPassage.ToolTipText   = MessageArray[(int)THintsNonWindowIcon.hntViewVerse];
			ToolBtnSearch.ToolTipText        = MessageArray[(int)THintsNonWindowIcon.hntSearch];
			ToolBtnViewCommentary.ToolTipText= MessageArray[(int)THintsNonWindowIcon.hntViewCommentary];
			ToolBtnViewLibrary.ToolTipText   = MessageArray[(int)THintsNonWindowIcon.hntViewLibrary];
			ToolBtnBookmark.ToolTipText      = MessageArray[(int)THintsNonWindowIcon.hntBookmark];
			ToolBtnBack.ToolTipText          = MessageArray[(int)THintsNonWindowIcon.hntBackHistory];
			ToolBtnForward.ToolTipText       = MessageArray[7];

			// The (&4) to (&7) suffixes match the digit hot keys D4 to D7 in FormMain_HotKeys.
			MenuViewCommenatary.Text         = ToolBtnViewCommentary.ToolTipText + " (&4)";
			MenuBookmark.Text                = ToolBtnBookmark.ToolTipText + " (&5)";
			MenuBack.Text                    = ToolBtnBack.ToolTipText + " (&6)";
			MenuForward.Text                 = ToolBtnForward.ToolTipText + " (&7)";

			//--Window Text
			MessageArray = SysMessages.GetMessage(TMessageId.FormCalmeVelParentForm);
			WndVersions.Text                 = MessageArray[(int)TFormParentMessage.paVersions];
			WndLexicons.Text                 = MessageArray[(int)TFormParentMessage.paLexicons];
			WndCommentaries.Text             = MessageArray[(int)TFormParentMessage.paCommentaries];
			WndDictionaries.Text             = MessageArray[(int)TFormParentMessage.paDictionaries];
			WndSearch.Text                   = MessageArray[(int)TFormParentMessage.paSearch];
			WndThemes.Text                   = MessageArray[(int)TFormParentMessage.paThemes];
			WndXrefs.Text                    = MessageArray[(int)TFormParentMessage.paXrefs];
			WndHypertextXrefs.Text           = MessageArray[(int)TFormParentMessage.paHypertext];
			WndBooks.Text                    = MessageArray[(int)TFormParentMessage.paBooks];
			// The designer leaves the form disabled; it is enabled only once its texts are in
			// place.
			Common.SetFormDefaults(this);
			Enabled                          = true;
			ControlBox                       = true;
			MessageArray = null;
		}

		/// <summary>
		/// Returns true when the key was used. Digits 0 to 7 run toolbar commands; any other key
		/// selects the first major tab whose caption starts with the key's character.
		/// </summary>
		private bool FormMain_HotKeys(Keys KeyCode, bool Alt, bool Control, bool Shift)
		{
			bool Result = true;
			switch (KeyCode)
			{
				case Keys.D0:
					ToolBar_ButtonClick(ButtonId.BackHistory);
					break;
				case Keys.D1:
					ToolBar_ButtonClick(ButtonId.ViewPassage);
					break;
				case Keys.D2:
					ToolBar_ButtonClick(ButtonId.Search);
					break;
				case Keys.D3:
					ToolBar_ButtonClick(ButtonId.ViewLibrary);
					break;
				case Keys.D4:
					ToolBar_ButtonClick(ButtonId.ViewCommentary);
					break;
				case Keys.D5:
					ToolBar_ButtonClick(ButtonId.Bookmark);
					break;
				case Keys.D6:
					ToolBar_ButtonClick(ButtonId.BackArrow);
					break;
				case Keys.D7:
					ToolBar_ButtonClick(ButtonId.ForwardArrow);
					break;
				default:
					Result = false;
					// For letter keys the Keys value equals the upper-case character code, so
					// Keys.V gives 'V'; the match is case-sensitive, and the page position is
					// taken as the window number.
					char KeyChar = (char)KeyCode;
					for (int i = 0; i < WndBaseTabSheet.TabPages.Count; i++)
					{
						TabPage Page = WndBaseTabSheet.TabPages[i];
						if (Page.Text[0] == KeyChar)
						{
							SelectMajorTab((WindowId)i);
							CanvasRefresh();
							Result = true;
							break;
						}
					}
					break;
			}
			return Result;
		}

		/// <summary>
		/// KeyPreview is on, so this sees keys before the child controls. Left and Right always
		/// page back and forward; other keys go first to the current Paint object, then to the hot
		/// keys, and Handled records whether either used them.
		/// </summary>
		private void FormMain_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			switch (e.KeyCode)
			{
				case Keys.Left:
					ToolBar_ButtonClick(ButtonId.BackArrow);
					e.Handled = true;
					break;
				case Keys.Right:
					ToolBar_ButtonClick(ButtonId.ForwardArrow);
					e.Handled = true;
					break;
				default:
					Paint PaintClass            = FindCurrentPaintClass();
					e.Handled = PaintClass != null && PaintClass.Canvas_KeyDown(e.KeyCode, e.Alt, e.Control, e.Shift);
					if (!e.Handled)
						e.Handled               = FormMain_HotKeys(e.KeyCode, e.Alt, e.Control, e.Shift);
					PaintClass = null;
					break;
			}

		}

		private void FormMain_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
		}

		private void FormMain_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
		{
		}

		/// <summary>
		/// Same as the three-output overload, with the abbreviation dropped.
		/// </summary>
		public void GetTabs(out int MajorTab, out int MinorTab)
		{
			string ModuleAbr;
			GetTabs(out MajorTab, out MinorTab, out ModuleAbr);
		}

		/// <summary>
		/// The major tab's Tag holds its minor TabControl, as set in InitialWindows. The returned
		/// abbreviation is the Text of that TabControl's selected page.
		/// </summary>
		public void GetTabs(out int MajorTab, out int MinorTab, out string ModuleAbr)
		{
			MajorTab = WndBaseTabSheet.SelectedIndex;
			TabPage MajorTabPage          = WndBaseTabSheet.TabPages[WndBaseTabSheet.SelectedIndex];
			TabControl MinorTabControl    = (TabControl)MajorTabPage.Tag;
			MinorTab                      = MinorTabControl.SelectedIndex;
			ModuleAbr                     = FindCurrentModuleAbr();
		}

		/// <summary>
		/// Only windows whose pages hold version modules (see ConfigureTabs) yield an abbreviation;
		/// elsewhere the empty string is returned and callers pass it on unchanged.
		/// </summary>
		private string GetVersionModuleAbr()
		{
			switch(FindCurrentWindow())
			{
				case WindowId.FirstWindowId:
				case WindowId.Search:
				case WindowId.HypertextXrefs:
				case WindowId.Xrefs:
					return FindCurrentModuleAbr() ;
			}
			return G.EmptyString;
		}

		/// <summary>
		/// Returns the selected commentary's abbreviation only while the commentaries window is
		/// current, otherwise the empty string.
		/// </summary>
		private string GetCommentaryModuleAbr()
		{
			WindowId WindowId = FindCurrentWindow();	
			if (WindowId == WindowId.Commentaries)
				return FindCurrentModuleAbr() ;
			return G.EmptyString;

		}

		private void InitializeGlobalVariables()
		{
			// Creates a Graphics for the form and disposes it at once; nothing is kept.
			this.CreateGraphics().Dispose();
		}

		/// <summary>
		/// Links each major page to its minor TabControl through Tag; FindTabPage, GetTabs and
		/// SelectWindowsTabForModule cast Tag back, so this runs before any of them.
		/// </summary>
		private void InitialWindows()
		{
			WndVersions.Tag         = TabVersions;
			WndLexicons.Tag         = TabLexicons;
			WndCommentaries.Tag     = TabCommentaries;
			WndDictionaries.Tag     = TabDictionaries;
			WndSearch.Tag           = TabSearch;
			WndThemes.Tag           = TabThemes;
			WndXrefs.Tag            = TabXrefs;
			WndHypertextXrefs.Tag   = TabHypertextXrefs;
			WndBooks.Tag            = TabBooks;
		}

		/// <summary>
		/// True only while the versions window is the selected major tab.
		/// </summary>
		public bool IsControlPageWindow()
		{
			WindowId WindowId       = (WindowId) WndBaseTabSheet.SelectedIndex;
			if (WindowId == WindowId.FirstWindowId)
				return true;
			return false;
		}

		public void MenuHistory_Click(object sender, System.EventArgs e)
		{
			// Clearing history is followed by releasing all cached data through FreeMemory.
			History.ResetToInitialValues();
			FreeMemory();
		}

		private void MenuCustomise_Click(object sender, System.EventArgs e)
		{
			// Made on first use and kept for later opens until FormMainDestructor releases it.
			if (Form_Customize == null)
				Form_Customize = new ValteTia.FormCustomize();
			Common.ModalFormShow(Form_Customize, this);
		}

		private void MenuShutDown_Click(object sender, System.EventArgs e)
		{
			string[] Strings;
			Strings = SysMessages.GetMessage(TMessageId.QueryShutdown);
			// Closes only after confirmation; Close then raises Closed, which saves settings and
			// releases the subforms.
			if (SysMessages.Query(Strings[(int)TQueryStrings.qsDefaultQuery], MenuShutDown.Text))
			{
				SysHelp.FreeAndNull();
				Close();
			}
			Strings = null;
		}

		private void MenuViewAlternates_Click(object sender, System.EventArgs e)
		{
			// Each view toggle flips its menu check, copies it into the user settings and asks for
			// a repaint.
			MenuViewAlternateReadings.Checked = !MenuViewAlternateReadings.Checked;
			User.ViewAlternateReadings   = MenuViewAlternateReadings.Checked;
			CanvasRefresh();
		}

		private void MenuViewFootNotes_Click(object sender, System.EventArgs e)
		{
			MenuViewFootNotes.Checked = !MenuViewFootNotes.Checked;
			User.ViewFootnotes           = MenuViewFootNotes.Checked;
			CanvasRefresh();
		}

		private void MenuViewStrongs_Click(object sender, System.EventArgs e)
		{
			MenuViewStrongsNumbers.Checked = !MenuViewStrongsNumbers.Checked;
			User.ViewStrongsNumbers      = MenuViewStrongsNumbers.Checked;
			CanvasRefresh();
		}

		private void MenuHelpClick(object sender, System.EventArgs e)
		{
			SysHelp.MenuHelp();
		}

		private void MenuViewCommenatary_Click(object sender, System.EventArgs e)
		{
			ToolBar_ButtonClick(ButtonId.ViewCommentary);
		}

		private void MenuBookmark_Click(object sender, System.EventArgs e)
		{
			ToolBar_ButtonClick(ButtonId.Bookmark);
		}

		private void MenuBack_Click(object sender, System.EventArgs e)
		{
			ToolBar_ButtonClick(ButtonId.BackArrow);
		}

		private void MenuForward_Click(object sender, System.EventArgs e)
		{
			ToolBar_ButtonClick(ButtonId.ForwardArrow);
		}
		#endregion
		//*********************************************************************************

		#region Tabs ***********************************************************************
		private void ConfigureTabs()
		{
			// Walks the configured modules for as long as SetBibleIniIndex accepts the index; each
			// call makes that module current in DBConfiguration, which the next two lines read.
			for (int i = 0; DBConfiguration.SetBibleIniIndex(i); i++)
			{
				TModuleCode ModuleCode        = DBConfiguration.ModuleCode;
				string ModuleAbr              = DBConfiguration.ModuleAbr;
				TNoteType NoteType            = Database.ModuleCodeToNoteType(ModuleCode);
				// A module named Themes that is not coded as a dictionary is reported and then
				// placed as a dictionary.
				if (Common.CompareModuleAbr(ModuleAbr, "Themes") && ModuleCode != TModuleCode.mcDictionary)
				{
					Debug.SignalErrorContinue("Obsolete Modules. Download Starter Pak to update");
					ModuleCode                = TModuleCode.mcDictionary;
					NoteType                  = Database.ModuleCodeToNoteType(ModuleCode);
				}
				// Greek and Hebrew go to Lexicons; topic modules go to Dictionaries or Books,
				// skipping the system ones; note modules go to Themes or Commentaries; a version
				// gets pages in Versions, Search and HypertextXrefs, plus Xrefs if it is a Bible,
				// so one version gives three or four pages, each with its own Paint. Other note
				// types get no page.
				switch (NoteType)
				{
					case TNoteType.Grk:
					case TNoteType.Heb:
						CreateSubTab(TabLexicons, ModuleAbr, NoteType, WindowId.Lexicons);
						break;
					case TNoteType.Tpc:
						if (ModuleCode == TModuleCode.mcDictionary)
						{
							if (!FormLibrary.IsSystemDictionary(ModuleAbr))
								CreateSubTab(TabDictionaries, ModuleAbr, NoteType, WindowId.Dictionaries);
						}
						else if (!FormLibrary.IsSystemLibrary(ModuleAbr))
							CreateSubTab(TabBooks, ModuleAbr, NoteType, WindowId.Books);
						break;
					case TNoteType.Nts:
						if (ModuleCode == TModuleCode.mcThemes)
							CreateSubTab(TabThemes, ModuleAbr, NoteType, WindowId.Themes);
						else
							CreateSubTab(TabCommentaries, ModuleAbr, NoteType, WindowId.Commentaries);
						break;
					case TNoteType.Vsn:
						CreateSubTab(TabVersions, ModuleAbr, NoteType, WindowId.FirstWindowId);
						CreateSubTab(TabSearch, ModuleAbr, NoteType, WindowId.Search);
						CreateSubTab(TabHypertextXrefs, ModuleAbr, NoteType, WindowId.HypertextXrefs);
						if (ModuleCode == TModuleCode.mcBible)
							CreateSubTab(TabXrefs, ModuleAbr, NoteType, WindowId.Xrefs);
						break;
				}
			}
		}

		/// <summary>
		/// The page's Text is the module abbreviation, the key used later to find and select it;
		/// its Tag holds the Paint object that draws this module on the canvas.
		/// </summary>
		private void CreateSubTab(TabControl Parent, string ModuleName, TNoteType NoteType, WindowId Id)
		{
			TabPage Win                   = new TabPage();
			Parent.Controls.Add(Win);
			Win.Location                  = new Point(0, 0);
			Win.Size                      = new Size(Panel.Width, Panel.Height / 2);
			Win.Text                      = ModuleName;
			Win.Tag                       = new Paint(ModuleName, NoteType, Id, Win);
		}

		private void DeleteUnusedTabs()
		{
			// Walks backwards so removing a page does not shift pages still to be visited. Each
			// major page's first child must be its minor TabControl, as the designer builds it;
			// pages with an empty one are removed and their field set to null.
			for (int i = WndBaseTabSheet.Controls.Count - 1; i >= 0; i--)
			{
				TabPage MajorTab          = (TabPage)WndBaseTabSheet.Controls[i];
				TabControl MinorTabs      = (TabControl)MajorTab.Controls[0];
				if (MinorTabs.Controls.Count == 0)
				{
					WndBaseTabSheet.Controls.Remove(MajorTab);
					if (MajorTab == WndVersions)
						WndVersions       = null;
					if (MajorTab == WndLexicons)
						WndLexicons       = null;
					if (MajorTab == WndCommentaries)
						WndCommentaries   = null;
					if (MajorTab == WndDictionaries)
						WndDictionaries   = null;
					if (MajorTab == WndSearch)
						WndSearch         = null;
					if (MajorTab == WndThemes)
						WndThemes         = null;
					if (MajorTab == WndXrefs)
						WndXrefs          = null;
					if (MajorTab == WndHypertextXrefs)
						WndHypertextXrefs = null;
					if (MajorTab == WndBooks)
						WndBooks          = null;
				}
			}
		}
		#endregion

		#region PopupContextMenu ************************************************************************
		private void ConfigureContextMenus()
		{
			string[] Strings;
			// One menu item per message string, in table order; that position is the index
			// PopupContextMenuItem_Click compares with TCtxtMsg.
			Strings = SysMessages.GetMessage(TMessageId.PopupContextMenu);
			foreach (string Text in Strings)
			{
				CreatePopupContextMenuItem(PopupContextMenu, Text);
			}
			Strings = null;
		}

		void CreatePopupContextMenuItem(System.Windows.Forms.ContextMenu PopupContextMenu, string Caption)
		{
			MenuItem MenuItem = new MenuItem();
			MenuItem.Text = Caption;
			PopupContextMenu.MenuItems.Add(MenuItem);
			MenuItem.Click += new EventHandler(PopupContextMenuItem_Click);
		}

		private void PopupContextMenu_Popup(object sender, System.EventArgs e)
		{
		}

		private void PopupContextMenuItem_Click(object sender, System.EventArgs e)
		{
			// The item's position in the menu identifies the command.
			int Index = PopupContextMenu.MenuItems.IndexOf((MenuItem)sender);
			switch (Index)
			{
				case (int)TCtxtMsg.cntxCopyRef:
					// Copying a verse works only in a window showing a version; elsewhere the
					// abbreviation is empty and nothing is copied.
					string ModuleAbr = GetVersionModuleAbr();
					if (ModuleAbr == G.EmptyString)
						break;
					Database Database= DBConfiguration.GetDatabaseForModule(ModuleAbr);
					if (Database != null)
					{
						// Uses the user's current passage, which
						// WndBaseTabSheet_SelectedIndexChanged updates when a passage window is
						// left.
						int PassageNmbr            = User.CurrentPassage;
						// The three preparation calls run before the verse is read as a vector of
						// codes and turned into text.
						Database.SetDBAttributes();
						Database.ActivateText();
						Database.GetTextForVerseClear();
						int[] BinaryTextVector     = Database.GetBinaryTextVectorForVerse(PassageNmbr);
						StringBuilder Text         = Database.GetTextForVerseFromBinaryVector(BinaryTextVector, PassageNmbr);
						Text.Append(VerseReferenceStart);
						Text.Append(Common.Trim(Database.VerseNumberToPassage(PassageNmbr, TPassageFormat.pfVersionAbbreviation, false)));
						Text.Append(VerseReferenceEnd);
						// DeleteAllFormattingCodes runs on the whole result, reference included,
						// before it goes to the clipboard.
						ValteTia.Paint.DeleteAllFormattingCodes(Text);
						ClipBoard.PutText(Text);
						Database.Suspend();
						Database=null;
						Text=null;
					}
					break;

				}
		}
		#endregion

		/// <summary>
		/// Hibernate handler. While no dialog is open it keeps the current caption for Activated
		/// and saves settings, ignoring save errors; whenever a user data path is set it then shows
		/// the primary caption. Cached data is released in every case.
		/// </summary>
		private void OnHibernate(Object sender, System.EventArgs e)
		{
			if (DBConfiguration.UDPath != null)
			{
				if (Common.ModalFormCount == 0)
				{
					CurrentFormCaption           = Text;
					try
					{
						User.SaveUserSettings();
					}
					catch
					{}
				}
				Text                         = PrimaryFormCaption;
			}
			FreeMemory();
		}

		/// <summary>
		/// With an empty stack the caption stays as it is; either way the caption now shown is
		/// returned.
		/// </summary>
		public string RestoreCaption()
		{
			if (Captions.Count > 0)
			    Text = Captions.Pop();
			return Text;
		}

		/// <summary>
		/// Scales icons by form width against a 240 pixel base: at width 480, Percent is 200 and 16
		/// by 16 icons become 32 by 32. Integer division truncates, so width 250 gives 104 percent.
		/// </summary>
		private void ScaleImageListIcons()
		{
			int Percent = this.Width * 100 / 240;
			int Width, Height;

			Width       = ImageList.ImageSize.Width  * Percent / 100;
			Height      = ImageList.ImageSize.Height * Percent / 100;

			ImageList.ImageSize = new Size(Width, Height);
		}

		/// <summary>
		/// Pairs with RestoreCaption; each call pushes the caption it replaces.
		/// </summary>
		public void SetCaption(string Caption)
		{
			Captions.Push(Text);
			Text = Caption;
		}
		/// <summary>
		/// Every SelectedIndexChanged handler here does nothing while its control is disabled, so
		/// disabling around the change selects the tab without history, refresh or module checks.
		/// The earlier enabled state is restored rather than forced to true, so an outer disable
		/// stays in force.
		/// </summary>
		private void SelectMajorTab(WindowId Id)
		{
			bool PreviousState                 = WndBaseTabSheet.Enabled;
			WndBaseTabSheet.Enabled            = false;
			WndBaseTabSheet.SelectedIndex      = (int)Id;
			PreviousSelectedIndex              = Id;
			WndBaseTabSheet.Enabled            = PreviousState;
		}

		public Paint SelectWindowsTabForModule(WindowId Id, string ModuleAbr)
		{
			return SelectWindowsTabForModule(Id, ModuleAbr, false);
		}

		/// <summary>
		/// Selects the major window, then the minor page whose caption matches ModuleAbr, both with
		/// their change handlers muted, records the page and returns its Paint. If no page matches,
		/// the major window stays switched, null is returned and, unless Loading, the miss is
		/// reported with the window's name and its module list.
		/// </summary>
		public Paint SelectWindowsTabForModule(WindowId Id, string ModuleAbr, bool Loading)
		{
			SelectMajorTab(Id);
			TabControl TabControl              = (TabControl)WndBaseTabSheet.TabPages[(int)Id].Tag;
			for (int i = 0; i < TabControl.TabPages.Count; i++)
			{
				TabPage Win                    = TabControl.TabPages[i];
				if (Common.CompareModuleAbr(ModuleAbr, Win.Text))
				{
					TabControl.Enabled         = false;
					TabControl.SelectedIndex   = i;
					TabControl.Enabled         = true;
					PreviousSelectedTabIndex[(int)Id]    = i;
					return (Paint)Win.Tag;
				}
			}
			if (!Loading)
				Debug.SignalErrorContinue("FormMain.SelectTabForWindow: Module not found: <"+ModuleAbr+"> ("+WindowNames[(int)Id]+")"+TabModules(TabControl));
			return null;
		}

		/// <summary>
		/// Lists page captions for error text: pages A and B give " [A B]", no pages give " []".
		/// </summary>
		private string TabModules(TabControl TabControl)
		{
			string ModuleNames            = G.EmptyString;
			for (int i = 0; i < TabControl.TabPages.Count; i++)
			{
				ModuleNames              += " " + TabControl.TabPages[i].Text;
			}
			ModuleNames                   = " [" + ModuleNames.Trim() + "]";
			return ModuleNames;

		}

		/// <summary>
		/// Books, commentaries, dictionaries, themes and cross references accept any page: the new
		/// index is remembered and the canvas repainted.
		/// </summary>
		private void TabBooks_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (TabBooks.Enabled)
			{
			int NewTab                    = TabBooks.SelectedIndex;
			PreviousSelectedTabIndex[(int)WindowId.Books]     = NewTab;
			CanvasRefresh();
			}
		}
		private void TabCommentaries_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (TabCommentaries.Enabled)
			{
			int NewTab                    = TabCommentaries.SelectedIndex;
			PreviousSelectedTabIndex[(int)WindowId.Commentaries]  = NewTab;
			CanvasRefresh();
			}
		}

		private void TabDictionaries_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (TabDictionaries.Enabled)
			{
			int NewTab                    = TabDictionaries.SelectedIndex;
			PreviousSelectedTabIndex[(int)WindowId.Dictionaries]  = NewTab;
			CanvasRefresh();
			}
		}

		private void TabHypertextXrefs_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			TabSelect(TabHypertextXrefs, (int)WindowId.HypertextXrefs);
		}

		private void TabLexicons_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			TabSelect(TabLexicons,       (int)WindowId.Lexicons);
		}

		private void TabSearch_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			TabSelect(TabSearch,         (int)WindowId.Search);
		}

		private void TabThemes_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (TabThemes.Enabled)
			{
			int NewTab                    = TabThemes.SelectedIndex;
			PreviousSelectedTabIndex[(int)WindowId.Themes]        = NewTab;
			CanvasRefresh();
			}
		}

		private void TabVersions_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			TabSelect(TabVersions,       (int)WindowId.FirstWindowId);
		}

		/// <summary>
		/// Used by versions, search, hypertext cross references and lexicons. A new page is kept
		/// only when its module code equals that of the previously selected page; otherwise the old
		/// selection is put back with the handler muted. FindModuleAbr makes a module current in
		/// DBConfiguration, and ModuleCode is read after each lookup.
		/// </summary>
		private void TabSelect(TabControl TabControl, int WindowID)
		{
			if (TabControl.Enabled)
			{
				int NewTabIndex               = TabControl.SelectedIndex;
				TabPage Win                   = TabControl.TabPages[NewTabIndex];
				string ModuleAbr              = Win.Text;
				DBConfiguration.FindModuleAbr(ModuleAbr);
				TModuleCode NewModuleCode     = DBConfiguration.ModuleCode;
				int OldTabIndex               = PreviousSelectedTabIndex[WindowID];
				if (OldTabIndex != -1)
				{
					TabPage OldWin            = TabControl.TabPages[PreviousSelectedTabIndex[WindowID]];
					string OldModuleAbr       = OldWin.Text;
					DBConfiguration.FindModuleAbr(OldModuleAbr);
				}
				// With no previous page the second lookup is skipped, so this reads the code the
				// new module's lookup left and the change is accepted.
				TModuleCode OldModuleCode     = DBConfiguration.ModuleCode;
				if (NewModuleCode == OldModuleCode)
				{
					PreviousSelectedTabIndex[WindowID]  = NewTabIndex;
					CanvasRefresh();
				}
				else
				{
					TabControl.Enabled        = false;
					TabControl.SelectedIndex  = PreviousSelectedTabIndex[WindowID];
					TabControl.Enabled        = true;
				}
			}
		}

		private void TabXrefs_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (TabXrefs.Enabled)
			{
			int NewTab                    = TabXrefs.SelectedIndex;
			PreviousSelectedTabIndex[(int)WindowId.Xrefs]         = NewTab;
			CanvasRefresh();
			}
		}

		private void ToolBar_ButtonClick(object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e)
		{
			// The device's toolbar never takes the keyboard. Here a click gives it the focus, and
			// the arrow keys would then only move the focus, so the tabs take it back.
			WndBaseTabSheet.Focus();
			// The constructor set each button's ImageIndex to its ButtonId, so the image index
			// names the command.
			ButtonId Id                           = (ButtonId)e.Button.ImageIndex;
			ToolBar_ButtonClick(Id);
		}

		/// <summary>
		/// Steps the current window one item back (-1) or forward (+1) through History.Add, then
		/// stores the new position with History.SetValue.
		/// </summary>
		private void WndAdjustContents(int Adjustment)
		{
			WindowId WindowId       = (WindowId) WndBaseTabSheet.SelectedIndex;
			Paint PaintCls          = FindCurrentPaintClass();
			if (PaintCls != null)
			{
				string ModuleAbr    = FindCurrentModuleAbr();
				int CurrentPassage  = PaintCls.CurrentNoteNmbr;
				int CurrentXref     = PaintCls.CurrentXrefNoteNmbr;
				int PassageNmbr     = History.Add(WindowId, CurrentPassage, ModuleAbr, Adjustment, PaintCls, History.Trace.Add_FormMain);
				bool Xrefs          = false;
				int LinCtlIndex     = -1;
			    // Cross reference style windows move through their own list via
			    // ButtonVerseIncrement and always record the result, together with the current
			    // line index.
			    switch (WindowId)
				{
					case WindowId.Xrefs:
					case WindowId.Search:
					case WindowId.HypertextXrefs:
						PaintCls.ButtonVerseIncrement = Adjustment;
						Xrefs                         = true;
						LinCtlIndex                   = PaintCls.LineCtlIndex;
						break;
					case WindowId.Commentaries:
					case WindowId.Themes:
						Database Database             = DBConfiguration.GetDatabaseForModule(ModuleAbr);
						// With an index map, stepping continues until a verse other than the one
						// shown has a note. It stops after TotalVerses tries, or when the next step
						// would leave the valid verse range, in which case the note shown is kept.
						if (Database.IsIndexMap())
						{
							int ModuleMaximumCount    = Database.DBVersionClass.TotalVerses;
							while (--ModuleMaximumCount > 0)
							{
								if (PassageNmbr != CurrentPassage && Database.IsNoteForVerseNumber(PassageNmbr))
									break;
								PassageNmbr          += Adjustment;
								if (!Database.IsValidVerseNumber(PassageNmbr))
								{
									PassageNmbr       = CurrentPassage;
									break;
								}
							}
						}
						Database=null;
						break;
				}

				// && binds tighter than ||: the position is stored when it moved to a number other
				// than -1, or in any cross reference style window.
				if (PassageNmbr != CurrentPassage && PassageNmbr != -1 || Xrefs)
				    History.SetValue(WindowId, PassageNmbr, CurrentXref, ModuleAbr, LinCtlIndex);
			}
			PaintCls = null;
		}

		/// <summary>
		/// ModalFormCount is raised for the whole command, so Activated and OnHibernate treat the
		/// form as busy while any dialog opened here is shown.
		/// </summary>
		public void ToolBar_ButtonClick(ButtonId ButtonPressed)
		{
			Common.ModalFormCount++;
			switch (ButtonPressed)
			{
				case ButtonId.BackHistory         : History.Pop(History.Trace.Pop_FormMain_BackArrow);
				break;
				// If the field has been cleared the viewer is rebuilt before use; outside version
				// windows it receives an empty version abbreviation.
				case ButtonId.ViewPassage         : if (Form_Passage == null)
					                                   Form_Passage     = new FormPassage(TNoteType.Vsn, (int)TSHelpContext.heAppPassage);
													Form_Passage.FormPassageExecute((int)TSHelpContext.heAppPassage, G.EmptyString, true, GetVersionModuleAbr(), -1);
													Common.ModalFormShow(Form_Passage, this);
				break;
				case ButtonId.ViewCommentary      : if (Form_Commentary == null)
					                                    Form_Commentary = new FormPassage(TNoteType.Nts, (int)TSHelpContext.heAppCommentaries);
				                                    // The commentary viewer is shown only when its
				                                    // execute step returns true.
				                                    if (Form_Commentary.FormPassageExecute((int)TSHelpContext.heAppCommentaries, G.EmptyString, true, GetCommentaryModuleAbr(), -1))
				                                          Common.ModalFormShow(Form_Commentary, this);
				break;
				// The library is shown only if initialisation returns a form, and the current
				// state is pushed to History before it opens.
				case ButtonId.ViewLibrary         : FormLibrary FormLibrary  = FormLibrary.FormLibraryInitialize(FormLibrary.SystemLibrary, FormLibrary.SystemLibraryIndex); 
													if (FormLibrary != null)
													{
														History.PushCurrentState(History.Trace.PushCurrentState_FormMainButtonLibrary);
														Common.ModalFormShow(FormLibrary, this);
														FormLibrary            = null;
													}
				break;
				// Maps open only when a map module is configured.
				case ButtonId.ViewMaps            : if (G.IsStringAssigned(DBConfiguration.MapModuleAbr))
													{
			                                            FormBook Form_Book     = FormBook.FormBookInitialize(DBConfiguration.MapModuleAbr, -1);
														Common.ModalFormShow(Form_Book, this);
														Form_Book              = null;
													}
				break;
				case ButtonId.Bookmark            : if (Form_Bookmark == null)
					                                    Form_Bookmark = new FormBookmark();
				                                    Common.ModalFormShow(Form_Bookmark, this);
				break;
				case ButtonId.Search              : if (Form_Search == null)
					                                    Form_Search   = new FormSearch();
													// Search needs a current Paint object, whose
													// hypertext word is passed as the starting text;
													// with no page selected the button does nothing.
													Paint PaintCls = FindCurrentPaintClass();
													if (PaintCls != null)
													{
														StringBuilder  SelectedTextBuilder = PaintCls.HypertextWord;
			                                            Form_Search.FormSearchExecute(GetVersionModuleAbr(), SelectedTextBuilder);
														Common.ModalFormShow(Form_Search, this);
														PaintCls = null;
													}
				break;
				case ButtonId.BackArrow           : WndAdjustContents(-1);
				break;
				case ButtonId.ForwardArrow        : WndAdjustContents(1);
				break;
			}
			Common.ModalFormCount--;
		}

		/// <summary>
		/// Runs only for user changes, since SelectMajorTab disables the control.
		/// PreviousSelectedIndex still names the window being left: its state is pushed to History
		/// and, for passage-based windows, its current note becomes the user's current passage.
		/// This handler does not change PreviousSelectedIndex.
		/// </summary>
		private void WndBaseTabSheet_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (WndBaseTabSheet.Enabled)
			{
			Paint PaintCls                      = FindPaintClass(PreviousSelectedIndex);
			if (PaintCls != null)
			{
				History.PushState(PreviousSelectedIndex, PaintCls, History.Trace.PushState_SelectIndexChanged);
				switch (PreviousSelectedIndex)
				{
					case WindowId.Lexicons: 
					case WindowId.Books: 
					case WindowId.Dictionaries: 
					case WindowId.Undefined: 
					break;
					case WindowId.FirstWindowId: User.CurrentPassage = PaintCls.CurrentNoteNmbr; 
					break;
					case WindowId.Commentaries: User.CurrentPassage = PaintCls.CurrentNoteNmbr; 
					break;
					case WindowId.Search: User.CurrentPassage = PaintCls.CurrentNoteNmbr; 
					break;
					case WindowId.Themes: User.CurrentPassage = PaintCls.CurrentNoteNmbr; 
					break;
					case WindowId.Xrefs: User.CurrentPassage = PaintCls.CurrentNoteNmbr; 
					break;
					case WindowId.HypertextXrefs: User.CurrentPassage = PaintCls.CurrentNoteNmbr; 
					break;
				}
			}
			WindowId SelectedWindowId      = (WindowId)WndBaseTabSheet.SelectedIndex;
			switch (SelectedWindowId)
			{
				// Entering the books window with no book selected opens the library.
				case WindowId.Books:if (TabBooks.SelectedIndex == -1)
									  ToolBar_ButtonClick(ButtonId.ViewLibrary);
					break;
				case WindowId.FirstWindowId:
					break;
				case WindowId.Commentaries:
					break;
				case WindowId.Xrefs:
					break;
				case WindowId.Themes:
					break;
				case WindowId.Search:
					break;
				case WindowId.HypertextXrefs:
					break;
				case WindowId.Lexicons:
					break;
				case WindowId.Dictionaries:
					break;

			}
			CanvasRefresh();
			}
		}
		#region Canvas *********************************************************************
		//*********************************************************************************
		private void Canvas_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// Mouse events go to the Paint object of the selected page; with no page selected they
			// are dropped.
			Paint PaintCls = FindCurrentPaintClass();
			if (PaintCls != null)
			{
				PaintCls.Canvas_MouseDown(sender, e);
				PaintCls       = null;
			}
		}

		private void Canvas_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			Paint PaintCls = FindCurrentPaintClass();
			if (PaintCls != null)
			{
				PaintCls.Canvas_MouseMove(sender, e);
				PaintCls       = null;
			}
		}

		private void Canvas_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			Paint PaintCls = FindCurrentPaintClass();
			if (PaintCls != null)
			{
				PaintCls.Canvas_MouseUp(sender, e);
				PaintCls       = null;
			}
		}

		/// <summary>
		/// Paints through the current Paint object, then clears the outstanding flag and re-arms
		/// CanvasDoRefresh even when there was nothing to draw, so the next CanvasRefresh posts
		/// again.
		/// </summary>
		private void Canvas_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			Paint PaintCls = FindCurrentPaintClass();
			if (PaintCls != null)
			{
				Graphics GraphicsObj = e.Graphics;
				PaintCls.Canvas_Paint(sender, GraphicsObj);
				GraphicsObj    = null;
				PaintCls       = null;
				Common.GarbageCollect();
			}
			PaintTextBoxMsgOutstanding = false;
			CanvasDoRefresh            = true;
		}

		/// <summary>
		/// Asks for a repaint by posting WM_PaintTextBox, at most once until Canvas_Paint runs. If
		/// CanvasDoRefresh is false the call only sets it, so that one request is skipped.
		/// </summary>
		public void CanvasRefresh()
		{
			if (FormOpen)
			{
				if (CanvasDoRefresh)
				{
					if (!PaintTextBoxMsgOutstanding)
					{
						PaintTextBoxMsgOutstanding = true;
						Common.PostUserMessage(G.WM_PaintTextBox);
					}
				}
				else
					CanvasDoRefresh            = true;
			}
		}

		/// <summary>
		/// Writes are ignored until the form is fully built.
		/// </summary>
		public bool CanvasDoRefresh
		{
			get
			{
				return _DoRefresh;
			}
			set
			{
				if (FormOpen)
					_DoRefresh = value;
			}
		}
		#endregion
		//******************************************************************
        #region Find Stuff **********************************************
		//******************************************************************
		public string FindCurrentModuleAbr()
		{
			// Empty string when the current window has no selected page.
			TabPage MinorTab            = FindCurrentTabPage();
			if (MinorTab != null)
				return MinorTab.Text;
			return G.EmptyString;
		}

		public string FindModuleAbr(WindowId Window)
		{
			TabPage MinorTab            = FindTabPage(Window);
			if (MinorTab != null)
				return MinorTab.Text;
			return G.EmptyString;
		}

		/// <summary>
		/// Returns the Paint object in the selected page's Tag, or null when the current window has
		/// no selected page.
		/// </summary>
		public Paint FindCurrentPaintClass()
		{
			return FindPaintClass(FindCurrentWindow());
		}

		public Paint FindPaintClass(WindowId Window)
		{
			TabPage MinorTab            = FindTabPage(Window);
			if (MinorTab != null)
				return (Paint)MinorTab.Tag;
			return null;
		}

		/// <summary>
		/// The window id is used as the major page index; that page's Tag gives its minor
		/// TabControl, whose selected page is returned, or null when SelectedIndex is -1.
		/// </summary>
		public TabPage FindTabPage(WindowId Id)
		{
			int MajorTab                        = (int)Id;
			TabPage Major                       = WndBaseTabSheet.TabPages[MajorTab];
			TabControl Tabs                     = (TabControl) Major.Tag;
			int MinorTab                        = Tabs.SelectedIndex;					
			if (MinorTab != -1)
			    return Tabs.TabPages[MinorTab];
			return null;
		}

		private TabPage FindCurrentTabPage()
		{
			return FindTabPage(FindCurrentWindow());
		}

		public WindowId FindCurrentWindow()
		{
			return (WindowId) WndBaseTabSheet.SelectedIndex ;
		}
		#endregion
		//******************************************************************

		#region Component Designer generated code
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

		private System.Windows.Forms.MainMenu MainMenu;
		private System.Windows.Forms.ToolBar ToolBar;
		/// <summary>
		/// Toolbar icons; their index is the ButtonId, and ScaleImageListIcons resizes them to the
		/// form width.
		/// </summary>
		private System.Windows.Forms.ImageList ImageList;
		private System.Windows.Forms.ToolBarButton ToolBtnBack;
		private System.Windows.Forms.ToolBarButton ToolBtnViewPassage;
		private System.Windows.Forms.ToolBarButton ToolBtnSearch;
		private System.Windows.Forms.ToolBarButton ToolBtnViewCommentary;
		private System.Windows.Forms.ToolBarButton ToolBtnViewLibrary;
		private System.Windows.Forms.ToolBarButton ToolBtnBookmark;
		private System.Windows.Forms.ToolBarButton ToolBtnForward;
		private System.Windows.Forms.MenuItem MenuAnchor;
		private System.Windows.Forms.MenuItem MenuBar1;
		private System.Windows.Forms.MenuItem MenuCustomise;
		private System.Windows.Forms.MenuItem MenuBar2;
		private System.Windows.Forms.ContextMenu PopupContextMenu;
		/// <summary>
		/// Major tab control; its page order defines the window numbers and each page's Tag is its
		/// minor TabControl.
		/// </summary>
		public System.Windows.Forms.TabControl WndBaseTabSheet;
		private System.Windows.Forms.TabPage WndVersions;
		private System.Windows.Forms.TabPage WndLexicons;
		private System.Windows.Forms.TabPage WndCommentaries;
		private System.Windows.Forms.TabPage WndDictionaries;
		private System.Windows.Forms.TabPage WndSearch;
		private System.Windows.Forms.TabPage WndThemes;
		private System.Windows.Forms.TabPage WndXrefs;
		private System.Windows.Forms.TabPage WndBooks;
		private System.Windows.Forms.TabControl TabDictionaries;
		private System.Windows.Forms.TabControl TabSearch;
		public System.Windows.Forms.TabControl TabLexicons;
		public System.Windows.Forms.TabControl TabCommentaries;
		public System.Windows.Forms.TabControl TabThemes;
		public System.Windows.Forms.TabControl TabXrefs;
		public System.Windows.Forms.TabControl TabBooks;
		public System.Windows.Forms.TabControl TabVersions;
		/// <summary>
		/// Shared drawing surface; the selected page's Paint object draws on it and receives its
		/// mouse events.
		/// </summary>
		public System.Windows.Forms.Panel Canvas;
		public System.Windows.Forms.Panel Panel;
		private System.Windows.Forms.MenuItem MenuHelp;
		private System.Windows.Forms.TabPage WndHypertextXrefs;
		public System.Windows.Forms.TabControl TabHypertextXrefs;
		private System.Windows.Forms.MenuItem MenuHistory;
		private System.Windows.Forms.MenuItem MenuShutDown;
		public System.Windows.Forms.MenuItem MenuViewStrongsNumbers;
		public System.Windows.Forms.MenuItem MenuViewFootNotes;
		private System.Windows.Forms.ToolBarButton ToolBtnHistory;
		private System.Windows.Forms.MenuItem MenuViewAlternateReadings;
		private System.Windows.Forms.MenuItem MenuViewCommenatary;
		private System.Windows.Forms.MenuItem MenuBookmark;
		private System.Windows.Forms.MenuItem MenuForward;
		private System.Windows.Forms.MenuItem MenuBack;
		private System.Windows.Forms.MenuItem MenuBar0;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// When disposing with components present, the closing work of FormMain_Closed also
			// runs here.
			if ( disposing )
			{
				if ( components != null )
				{
					components.Dispose();
					FormMain_Closed(null, null);
				}
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormMain));
			this.MainMenu = new System.Windows.Forms.MainMenu();
			this.MenuAnchor = new System.Windows.Forms.MenuItem();
			this.MenuViewCommenatary = new System.Windows.Forms.MenuItem();
			this.MenuBookmark = new System.Windows.Forms.MenuItem();
			this.MenuBack = new System.Windows.Forms.MenuItem();
			this.MenuForward = new System.Windows.Forms.MenuItem();
			this.MenuBar0 = new System.Windows.Forms.MenuItem();
			this.MenuCustomise = new System.Windows.Forms.MenuItem();
			this.MenuHistory = new System.Windows.Forms.MenuItem();
			this.MenuBar1 = new System.Windows.Forms.MenuItem();
			this.MenuViewStrongsNumbers = new System.Windows.Forms.MenuItem();
			this.MenuViewFootNotes = new System.Windows.Forms.MenuItem();
			this.MenuViewAlternateReadings = new System.Windows.Forms.MenuItem();
			this.MenuBar2 = new System.Windows.Forms.MenuItem();
			this.MenuHelp = new System.Windows.Forms.MenuItem();
			this.MenuShutDown = new System.Windows.Forms.MenuItem();
			this.ToolBar = new System.Windows.Forms.ToolBar();
			this.ToolBtnHistory = new System.Windows.Forms.ToolBarButton();
			this.ToolBtnViewPassage = new System.Windows.Forms.ToolBarButton();
			this.ToolBtnSearch = new System.Windows.Forms.ToolBarButton();
			this.ToolBtnViewLibrary = new System.Windows.Forms.ToolBarButton();
			this.ToolBtnViewCommentary = new System.Windows.Forms.ToolBarButton();
			this.ToolBtnBookmark = new System.Windows.Forms.ToolBarButton();
			this.ToolBtnBack = new System.Windows.Forms.ToolBarButton();
			this.ToolBtnForward = new System.Windows.Forms.ToolBarButton();
			this.ImageList = new System.Windows.Forms.ImageList();
			this.PopupContextMenu = new System.Windows.Forms.ContextMenu();
			this.Panel = new System.Windows.Forms.Panel();
			this.WndBaseTabSheet = new System.Windows.Forms.TabControl();
			this.WndVersions = new System.Windows.Forms.TabPage();
			this.TabVersions = new System.Windows.Forms.TabControl();
			this.WndCommentaries = new System.Windows.Forms.TabPage();
			this.TabCommentaries = new System.Windows.Forms.TabControl();
			this.WndXrefs = new System.Windows.Forms.TabPage();
			this.TabXrefs = new System.Windows.Forms.TabControl();
			this.WndThemes = new System.Windows.Forms.TabPage();
			this.TabThemes = new System.Windows.Forms.TabControl();
			this.WndSearch = new System.Windows.Forms.TabPage();
			this.TabSearch = new System.Windows.Forms.TabControl();
			this.WndHypertextXrefs = new System.Windows.Forms.TabPage();
			this.TabHypertextXrefs = new System.Windows.Forms.TabControl();
			this.WndLexicons = new System.Windows.Forms.TabPage();
			this.TabLexicons = new System.Windows.Forms.TabControl();
			this.WndBooks = new System.Windows.Forms.TabPage();
			this.TabBooks = new System.Windows.Forms.TabControl();
			this.WndDictionaries = new System.Windows.Forms.TabPage();
			this.TabDictionaries = new System.Windows.Forms.TabControl();
			this.Canvas = new System.Windows.Forms.Panel();
			this.Panel.SuspendLayout();
			this.WndBaseTabSheet.SuspendLayout();
			this.WndVersions.SuspendLayout();
			this.WndCommentaries.SuspendLayout();
			this.WndXrefs.SuspendLayout();
			this.WndThemes.SuspendLayout();
			this.WndSearch.SuspendLayout();
			this.WndHypertextXrefs.SuspendLayout();
			this.WndLexicons.SuspendLayout();
			this.WndBooks.SuspendLayout();
			this.WndDictionaries.SuspendLayout();
			this.SuspendLayout();
			// 
			// MainMenu
			// 
			this.MainMenu.MenuItems.Add(this.MenuAnchor);
			// 
			// MenuAnchor
			// 
			this.MenuAnchor.MenuItems.Add(this.MenuViewCommenatary);
			this.MenuAnchor.MenuItems.Add(this.MenuBookmark);
			this.MenuAnchor.MenuItems.Add(this.MenuBack);
			this.MenuAnchor.MenuItems.Add(this.MenuForward);
			this.MenuAnchor.MenuItems.Add(this.MenuBar0);
			this.MenuAnchor.MenuItems.Add(this.MenuCustomise);
			this.MenuAnchor.MenuItems.Add(this.MenuHistory);
			this.MenuAnchor.MenuItems.Add(this.MenuBar1);
			this.MenuAnchor.MenuItems.Add(this.MenuViewStrongsNumbers);
			this.MenuAnchor.MenuItems.Add(this.MenuViewFootNotes);
			this.MenuAnchor.MenuItems.Add(this.MenuViewAlternateReadings);
			this.MenuAnchor.MenuItems.Add(this.MenuBar2);
			this.MenuAnchor.MenuItems.Add(this.MenuHelp);
			this.MenuAnchor.MenuItems.Add(this.MenuShutDown);
			this.MenuAnchor.Text = "Menu*";
			// 
			// MenuViewCommenatary
			// 
			this.MenuViewCommenatary.Text = "View Commenatary (&4)*";
			this.MenuViewCommenatary.Click += new System.EventHandler(this.MenuViewCommenatary_Click);
			// 
			// MenuBookmark
			// 
			this.MenuBookmark.Text = "Select Bookmark (&5)*";
			this.MenuBookmark.Click += new System.EventHandler(this.MenuBookmark_Click);
			// 
			// MenuBack
			// 
			this.MenuBack.Text = "Back (&6)*";
			this.MenuBack.Click += new System.EventHandler(this.MenuBack_Click);
			// 
			// MenuForward
			// 
			this.MenuForward.Text = "Forward (&7)*";
			this.MenuForward.Click += new System.EventHandler(this.MenuForward_Click);
			// 
			// MenuBar0
			// 
			this.MenuBar0.Text = "-";
			// 
			// MenuCustomise
			// 
			this.MenuCustomise.Text = "Customize*";
			this.MenuCustomise.Click += new System.EventHandler(this.MenuCustomise_Click);
			// 
			// MenuHistory
			// 
			this.MenuHistory.Text = "Clear History Stack*";
			this.MenuHistory.Click += new System.EventHandler(this.MenuHistory_Click);
			// 
			// MenuBar1
			// 
			this.MenuBar1.Text = "-";
			// 
			// MenuViewStrongsNumbers
			// 
			this.MenuViewStrongsNumbers.Text = "View Strongs*";
			this.MenuViewStrongsNumbers.Click += new System.EventHandler(this.MenuViewStrongs_Click);
			// 
			// MenuViewFootNotes
			// 
			this.MenuViewFootNotes.Text = "View Footnotes*";
			this.MenuViewFootNotes.Click += new System.EventHandler(this.MenuViewFootNotes_Click);
			// 
			// MenuViewAlternateReadings
			// 
			this.MenuViewAlternateReadings.Text = "View Alternate Readings*";
			this.MenuViewAlternateReadings.Click += new System.EventHandler(this.MenuViewAlternates_Click);
			// 
			// MenuBar2
			// 
			this.MenuBar2.Text = "-";
			// 
			// MenuHelp
			// 
			this.MenuHelp.Text = "Help*";
			this.MenuHelp.Click += new System.EventHandler(this.MenuHelpClick);
			// 
			// MenuShutDown
			// 
			this.MenuShutDown.Text = "Shutdown*";
			this.MenuShutDown.Click += new System.EventHandler(this.MenuShutDown_Click);
			// 
			// ToolBar
			// 
			this.ToolBar.Buttons.Add(this.ToolBtnHistory);
			this.ToolBar.Buttons.Add(this.ToolBtnViewPassage);
			this.ToolBar.Buttons.Add(this.ToolBtnSearch);
			this.ToolBar.Buttons.Add(this.ToolBtnViewLibrary);
			this.ToolBar.Buttons.Add(this.ToolBtnViewCommentary);
			this.ToolBar.Buttons.Add(this.ToolBtnBookmark);
			this.ToolBar.Buttons.Add(this.ToolBtnBack);
			this.ToolBar.Buttons.Add(this.ToolBtnForward);
			this.ToolBar.ImageList = this.ImageList;
			this.ToolBar.Name = "ToolBar";
			this.ToolBar.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.ToolBar_ButtonClick);
			// 
			// ToolBtnHistory
			// 
			this.ToolBtnHistory.ImageIndex = 0;
			this.ToolBtnHistory.ToolTipText = "History*";
			// 
			// ToolBtnViewPassage
			// 
			this.ToolBtnViewPassage.ImageIndex = 1;
			this.ToolBtnViewPassage.ToolTipText = "View Passage*";
			// 
			// ToolBtnSearch
			// 
			this.ToolBtnSearch.ImageIndex = 7;
			this.ToolBtnSearch.ToolTipText = "Search*";
			// 
			// ToolBtnViewLibrary
			// 
			this.ToolBtnViewLibrary.ImageIndex = 2;
			this.ToolBtnViewLibrary.ToolTipText = "View Library*";
			// 
			// ToolBtnViewCommentary
			// 
			this.ToolBtnViewCommentary.ImageIndex = 3;
			this.ToolBtnViewCommentary.ToolTipText = "View Commentary*";
			// 
			// ToolBtnBookmark
			// 
			this.ToolBtnBookmark.ImageIndex = 5;
			this.ToolBtnBookmark.ToolTipText = "View Bookmarks*";
			// 
			// ToolBtnBack
			// 
			this.ToolBtnBack.ImageIndex = 0;
			this.ToolBtnBack.ToolTipText = "Back*";
			// 
			// ToolBtnForward
			// 
			this.ToolBtnForward.ImageIndex = 10;
			this.ToolBtnForward.ToolTipText = "Forward*";
			// 
			// ImageList
			// 
			this.ImageList.Images.Clear();
			this.ImageList.Images.Add(((System.Drawing.Image)(resources.GetObject("resource"))));
			this.ImageList.Images.Add(((System.Drawing.Image)(resources.GetObject("resource1"))));
			this.ImageList.Images.Add(((System.Drawing.Image)(resources.GetObject("resource2"))));
			this.ImageList.Images.Add(((System.Drawing.Image)(resources.GetObject("resource3"))));
			this.ImageList.Images.Add(((System.Drawing.Image)(resources.GetObject("resource4"))));
			this.ImageList.Images.Add(((System.Drawing.Image)(resources.GetObject("resource5"))));
			this.ImageList.Images.Add(((System.Drawing.Image)(resources.GetObject("resource6"))));
			this.ImageList.Images.Add(((System.Drawing.Image)(resources.GetObject("resource7"))));
			this.ImageList.Images.Add(((System.Drawing.Image)(resources.GetObject("resource8"))));
			this.ImageList.Images.Add(((System.Drawing.Image)(resources.GetObject("resource9"))));
			this.ImageList.Images.Add(((System.Drawing.Image)(resources.GetObject("resource10"))));
			this.ImageList.Images.Add(((System.Drawing.Image)(resources.GetObject("resource11"))));
			// 
			// PopupContextMenu
			// 
			this.PopupContextMenu.Popup += new System.EventHandler(this.PopupContextMenu_Popup);
			// 
			// Panel
			// 
			this.Panel.BackColor = System.Drawing.SystemColors.ActiveCaption;
			this.Panel.Controls.Add(this.WndBaseTabSheet);
			this.Panel.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.Panel.Location = new System.Drawing.Point(0, 228);
			this.Panel.Name = "Panel";
			this.Panel.Size = new System.Drawing.Size(240, 40);
			// 
			// WndBaseTabSheet
			// 
			this.WndBaseTabSheet.Controls.Add(this.WndVersions);
			this.WndBaseTabSheet.Controls.Add(this.WndCommentaries);
			this.WndBaseTabSheet.Controls.Add(this.WndXrefs);
			this.WndBaseTabSheet.Controls.Add(this.WndThemes);
			this.WndBaseTabSheet.Controls.Add(this.WndSearch);
			this.WndBaseTabSheet.Controls.Add(this.WndHypertextXrefs);
			this.WndBaseTabSheet.Controls.Add(this.WndLexicons);
			this.WndBaseTabSheet.Controls.Add(this.WndBooks);
			this.WndBaseTabSheet.Controls.Add(this.WndDictionaries);
			this.WndBaseTabSheet.Dock = System.Windows.Forms.DockStyle.Fill;
			this.WndBaseTabSheet.Font = new System.Drawing.Font("Tahoma", 5.5F, System.Drawing.FontStyle.Bold);
			this.WndBaseTabSheet.Location = new System.Drawing.Point(0, 0);
			this.WndBaseTabSheet.Name = "WndBaseTabSheet";
			this.WndBaseTabSheet.SelectedIndex = 0;
			this.WndBaseTabSheet.Size = new System.Drawing.Size(240, 40);
			this.WndBaseTabSheet.TabIndex = 0;
			this.WndBaseTabSheet.SelectedIndexChanged += new System.EventHandler(this.WndBaseTabSheet_SelectedIndexChanged);
			// 
			// WndVersions
			// 
			this.WndVersions.Controls.Add(this.TabVersions);
			this.WndVersions.Location = new System.Drawing.Point(0, 0);
			this.WndVersions.Name = "WndVersions";
			this.WndVersions.Size = new System.Drawing.Size(240, 21);
			this.WndVersions.Text = "V";
			// 
			// TabVersions
			// 
			this.TabVersions.Dock = System.Windows.Forms.DockStyle.Fill;
			this.TabVersions.Font = new System.Drawing.Font("Tahoma", 6.5F, System.Drawing.FontStyle.Bold);
			this.TabVersions.Location = new System.Drawing.Point(0, 0);
			this.TabVersions.Name = "TabVersions";
			this.TabVersions.SelectedIndex = 0;
			this.TabVersions.Size = new System.Drawing.Size(240, 21);
			this.TabVersions.TabIndex = 0;
			this.TabVersions.SelectedIndexChanged += new System.EventHandler(this.TabVersions_SelectedIndexChanged);
			// 
			// WndCommentaries
			// 
			this.WndCommentaries.Controls.Add(this.TabCommentaries);
			this.WndCommentaries.Location = new System.Drawing.Point(0, 0);
			this.WndCommentaries.Name = "WndCommentaries";
			this.WndCommentaries.Size = new System.Drawing.Size(232, 19);
			this.WndCommentaries.Text = "C";
			// 
			// TabCommentaries
			// 
			this.TabCommentaries.Dock = System.Windows.Forms.DockStyle.Fill;
			this.TabCommentaries.Font = new System.Drawing.Font("Tahoma", 6.5F, System.Drawing.FontStyle.Bold);
			this.TabCommentaries.Location = new System.Drawing.Point(0, 0);
			this.TabCommentaries.Name = "TabCommentaries";
			this.TabCommentaries.SelectedIndex = 0;
			this.TabCommentaries.Size = new System.Drawing.Size(232, 19);
			this.TabCommentaries.TabIndex = 0;
			this.TabCommentaries.SelectedIndexChanged += new System.EventHandler(this.TabCommentaries_SelectedIndexChanged);
			// 
			// WndXrefs
			// 
			this.WndXrefs.Controls.Add(this.TabXrefs);
			this.WndXrefs.Location = new System.Drawing.Point(0, 0);
			this.WndXrefs.Name = "WndXrefs";
			this.WndXrefs.Size = new System.Drawing.Size(232, 19);
			this.WndXrefs.Text = "X";
			// 
			// TabXrefs
			// 
			this.TabXrefs.Dock = System.Windows.Forms.DockStyle.Fill;
			this.TabXrefs.Font = new System.Drawing.Font("Tahoma", 6.5F, System.Drawing.FontStyle.Bold);
			this.TabXrefs.Location = new System.Drawing.Point(0, 0);
			this.TabXrefs.Name = "TabXrefs";
			this.TabXrefs.SelectedIndex = 0;
			this.TabXrefs.Size = new System.Drawing.Size(232, 19);
			this.TabXrefs.TabIndex = 0;
			this.TabXrefs.SelectedIndexChanged += new System.EventHandler(this.TabXrefs_SelectedIndexChanged);
			// 
			// WndThemes
			// 
			this.WndThemes.Controls.Add(this.TabThemes);
			this.WndThemes.Location = new System.Drawing.Point(0, 0);
			this.WndThemes.Name = "WndThemes";
			this.WndThemes.Size = new System.Drawing.Size(232, 19);
			this.WndThemes.Text = "T";
			// 
			// TabThemes
			// 
			this.TabThemes.Dock = System.Windows.Forms.DockStyle.Fill;
			this.TabThemes.Font = new System.Drawing.Font("Tahoma", 6.5F, System.Drawing.FontStyle.Bold);
			this.TabThemes.Location = new System.Drawing.Point(0, 0);
			this.TabThemes.Name = "TabThemes";
			this.TabThemes.SelectedIndex = 0;
			this.TabThemes.Size = new System.Drawing.Size(232, 19);
			this.TabThemes.TabIndex = 0;
			this.TabThemes.SelectedIndexChanged += new System.EventHandler(this.TabThemes_SelectedIndexChanged);
			// 
			// WndSearch
			// 
			this.WndSearch.Controls.Add(this.TabSearch);
			this.WndSearch.Location = new System.Drawing.Point(0, 0);
			this.WndSearch.Name = "WndSearch";
			this.WndSearch.Size = new System.Drawing.Size(232, 19);
			this.WndSearch.Text = "S";
			// 
			// TabSearch
			// 
			this.TabSearch.Dock = System.Windows.Forms.DockStyle.Fill;
			this.TabSearch.Font = new System.Drawing.Font("Tahoma", 6.5F, System.Drawing.FontStyle.Bold);
			this.TabSearch.Location = new System.Drawing.Point(0, 0);
			this.TabSearch.Name = "TabSearch";
			this.TabSearch.SelectedIndex = 0;
			this.TabSearch.Size = new System.Drawing.Size(232, 19);
			this.TabSearch.TabIndex = 0;
			this.TabSearch.SelectedIndexChanged += new System.EventHandler(this.TabSearch_SelectedIndexChanged);
			// 
			// WndHypertextXrefs
			// 
			this.WndHypertextXrefs.Controls.Add(this.TabHypertextXrefs);
			this.WndHypertextXrefs.Location = new System.Drawing.Point(0, 0);
			this.WndHypertextXrefs.Name = "WndHypertextXrefs";
			this.WndHypertextXrefs.Size = new System.Drawing.Size(232, 19);
			this.WndHypertextXrefs.Text = "H";
			// 
			// TabHypertextXrefs
			// 
			this.TabHypertextXrefs.Dock = System.Windows.Forms.DockStyle.Fill;
			this.TabHypertextXrefs.Font = new System.Drawing.Font("Tahoma", 6.5F, System.Drawing.FontStyle.Bold);
			this.TabHypertextXrefs.Location = new System.Drawing.Point(0, 0);
			this.TabHypertextXrefs.Name = "TabHypertextXrefs";
			this.TabHypertextXrefs.SelectedIndex = 0;
			this.TabHypertextXrefs.Size = new System.Drawing.Size(232, 19);
			this.TabHypertextXrefs.TabIndex = 0;
			this.TabHypertextXrefs.SelectedIndexChanged += new System.EventHandler(this.TabHypertextXrefs_SelectedIndexChanged);
			// 
			// WndLexicons
			// 
			this.WndLexicons.Controls.Add(this.TabLexicons);
			this.WndLexicons.Location = new System.Drawing.Point(0, 0);
			this.WndLexicons.Name = "WndLexicons";
			this.WndLexicons.Size = new System.Drawing.Size(232, 19);
			this.WndLexicons.Text = "L";
			// 
			// TabLexicons
			// 
			this.TabLexicons.Dock = System.Windows.Forms.DockStyle.Fill;
			this.TabLexicons.Font = new System.Drawing.Font("Tahoma", 6.5F, System.Drawing.FontStyle.Bold);
			this.TabLexicons.Location = new System.Drawing.Point(0, 0);
			this.TabLexicons.Name = "TabLexicons";
			this.TabLexicons.SelectedIndex = 0;
			this.TabLexicons.Size = new System.Drawing.Size(232, 19);
			this.TabLexicons.TabIndex = 0;
			this.TabLexicons.SelectedIndexChanged += new System.EventHandler(this.TabLexicons_SelectedIndexChanged);
			// 
			// WndBooks
			// 
			this.WndBooks.Controls.Add(this.TabBooks);
			this.WndBooks.Location = new System.Drawing.Point(0, 0);
			this.WndBooks.Name = "WndBooks";
			this.WndBooks.Size = new System.Drawing.Size(240, 21);
			this.WndBooks.Text = "B";
			// 
			// TabBooks
			// 
			this.TabBooks.Dock = System.Windows.Forms.DockStyle.Fill;
			this.TabBooks.Font = new System.Drawing.Font("Tahoma", 6.5F, System.Drawing.FontStyle.Bold);
			this.TabBooks.Location = new System.Drawing.Point(0, 0);
			this.TabBooks.Name = "TabBooks";
			this.TabBooks.SelectedIndex = 0;
			this.TabBooks.Size = new System.Drawing.Size(240, 21);
			this.TabBooks.TabIndex = 0;
			this.TabBooks.SelectedIndexChanged += new System.EventHandler(this.TabBooks_SelectedIndexChanged);
			// 
			// WndDictionaries
			// 
			this.WndDictionaries.Controls.Add(this.TabDictionaries);
			this.WndDictionaries.Location = new System.Drawing.Point(0, 0);
			this.WndDictionaries.Name = "WndDictionaries";
			this.WndDictionaries.Size = new System.Drawing.Size(232, 19);
			this.WndDictionaries.Text = "D";
			// 
			// TabDictionaries
			// 
			this.TabDictionaries.Dock = System.Windows.Forms.DockStyle.Fill;
			this.TabDictionaries.Font = new System.Drawing.Font("Tahoma", 6.5F, System.Drawing.FontStyle.Bold);
			this.TabDictionaries.Location = new System.Drawing.Point(0, 0);
			this.TabDictionaries.Name = "TabDictionaries";
			this.TabDictionaries.SelectedIndex = 0;
			this.TabDictionaries.Size = new System.Drawing.Size(232, 19);
			this.TabDictionaries.TabIndex = 0;
			this.TabDictionaries.SelectedIndexChanged += new System.EventHandler(this.TabDictionaries_SelectedIndexChanged);
			// 
			// Canvas
			// 
			this.Canvas.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(255)), ((System.Byte)(255)), ((System.Byte)(192)));
			this.Canvas.ContextMenu = this.PopupContextMenu;
			this.Canvas.Dock = System.Windows.Forms.DockStyle.Fill;
			this.Canvas.Location = new System.Drawing.Point(0, 0);
			this.Canvas.Name = "Canvas";
			this.Canvas.Size = new System.Drawing.Size(240, 228);
			this.Canvas.Paint += new System.Windows.Forms.PaintEventHandler(this.Canvas_Paint);
			this.Canvas.MouseMove += new System.Windows.Forms.MouseEventHandler(this.Canvas_MouseMove);
			this.Canvas.MouseDown += new System.Windows.Forms.MouseEventHandler(this.Canvas_MouseDown);
			this.Canvas.MouseUp += new System.Windows.Forms.MouseEventHandler(this.Canvas_MouseUp);
			// 
			// FormMain
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.ClientSize = new System.Drawing.Size(240, 268);
			this.Controls.Add(this.Canvas);
			this.Controls.Add(this.Panel);
			this.Controls.Add(this.ToolBar);
			this.Enabled = false;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.KeyPreview = true;
			this.Menu = this.MainMenu;
			this.Name = "FormMain";
			this.Text = "ValteTia";
			this.Deactivate += new System.EventHandler(this.FormMain_Deactivate);
			this.Closed += new System.EventHandler(this.FormMain_Closed);
			this.Activated += new System.EventHandler(this.FormMain_Activated);
			this.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.FormMain_KeyPress);
			this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.FormMain_KeyUp);
			this.Resize += new System.EventHandler(this.FormMain_Resize);
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.FormMain_KeyDown);
			this.Panel.ResumeLayout(false);
			this.WndBaseTabSheet.ResumeLayout(false);
			this.WndVersions.ResumeLayout(false);
			this.WndCommentaries.ResumeLayout(false);
			this.WndXrefs.ResumeLayout(false);
			this.WndThemes.ResumeLayout(false);
			this.WndSearch.ResumeLayout(false);
			this.WndHypertextXrefs.ResumeLayout(false);
			this.WndLexicons.ResumeLayout(false);
			this.WndBooks.ResumeLayout(false);
			this.WndDictionaries.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion
	}
}
