/*
 * Runs a modal search dialog: the user builds a query in SearchText with operator buttons, picks a
 * module and a verse range, and the choices are read back through FormSearchTerminate.
 * FormSearchExecute fills the form from saved user settings before it is shown; the Search menu
 * item saves them again and ends the modal loop with OK, while Exit ends it with Cancel. The verse
 * range sits in two static fields that the range list, the typed range text and the passage form
 * (via ProcessSetLowerRange and ProcessSetUpperRange) all update, with FormatSearchRange clamping
 * them to the current module. The Database object is held only while the form is active:
 * Deactivate stores its module abbreviation and Activated looks it up again, so code that may run
 * while the form is inactive calls FormSearch_Activated first.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

namespace ValteTia
{
	public class FormSearch : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Tab indexes match the TabControl page order (search page first, range page second),
		/// which is also what the page Tag values "0" and "1" hold.
		/// </summary>
		private const int TabSearchId = 0;
		private const int TabRangeId = 1;
        
		/// <summary>
		/// The wildcard word as inserted in word mode, a star with a trailing blank and no leading
		/// one.
		/// </summary>
		static readonly string WordSearchAnyWord = '*'.ToString() + " ";
        /// <summary>
        /// Module abbreviation kept while the form is inactive and SearchDatabase is null; empty
        /// means no module.
        /// </summary>
        private string _SearchModuleAbr = G.EmptyString;
		/// <summary>
		/// Static, so the range survives between instances and calls; -1 means not yet loaded.
		/// </summary>
		private static int LowerVerseRange = -1, UpperVerseRange = -1;
		public FormSearch()
		{
			// Controls must exist before their text is set, and the module list needs
			// SearchModule; the list is limited to Vsn modules.
			InitializeComponent();
			FormInitializeText(true);
			FormLoadSearchModules(TNoteType.Vsn);
		}

		#region Controls.
		private System.Windows.Forms.MainMenu MainMenu;
		private System.Windows.Forms.TabControl TabControl;
        private System.Windows.Forms.TabPage TabSearch;
		private System.Windows.Forms.TabPage TabRange;
        private System.Windows.Forms.Label SearchTextLab;
		private Microsoft.WindowsCE.Forms.InputPanel InputPanel;
		private System.Windows.Forms.MenuItem CmdSearch;
		private System.Windows.Forms.MenuItem CmdExit;
        private System.Windows.Forms.Button CmdProximity;
		private System.Windows.Forms.Button CmdNot;
		private System.Windows.Forms.Button CmdOr;
		private System.Windows.Forms.Button CmdAnd;
        private System.Windows.Forms.Label SearchOperatorLab;
        private System.Windows.Forms.Button CmdSearchWordPhrase;
        private System.Windows.Forms.Label SearchModuleLab;
		private System.Windows.Forms.ComboBox SearchModule;
		private System.Windows.Forms.Button CmdWildCharacter;
		private System.Windows.Forms.Button CmdWildWord;
		private System.Windows.Forms.ComboBox SearchRange;
        private System.Windows.Forms.Label SearchRangeLab;
        private System.Windows.Forms.ComboBox SearchText;
		private System.Windows.Forms.Button CmdAnyWords;
		private System.Windows.Forms.ListBox SearchRanges;
		private System.Windows.Forms.Button SearchRangeCopy;
		private System.Windows.Forms.Label SearchRangeCopyLab;
		#endregion

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Only managed components are released on an explicit dispose; the finalizer path
			// skips them.
			if( disposing )
			{
				if(components != null)
					components.Dispose();
			}
			base.Dispose( disposing );
		}
        
		#region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
		private void InitializeComponent()
		{
			this.MainMenu = new System.Windows.Forms.MainMenu();
			this.CmdSearch = new System.Windows.Forms.MenuItem();
			this.CmdExit = new System.Windows.Forms.MenuItem();
			this.TabControl = new System.Windows.Forms.TabControl();
			this.TabSearch = new System.Windows.Forms.TabPage();
			this.SearchRangeCopyLab = new System.Windows.Forms.Label();
			this.SearchRangeCopy = new System.Windows.Forms.Button();
			this.CmdAnyWords = new System.Windows.Forms.Button();
			this.SearchText = new System.Windows.Forms.ComboBox();
			this.CmdWildCharacter = new System.Windows.Forms.Button();
			this.CmdWildWord = new System.Windows.Forms.Button();
			this.SearchModule = new System.Windows.Forms.ComboBox();
			this.SearchModuleLab = new System.Windows.Forms.Label();
			this.CmdSearchWordPhrase = new System.Windows.Forms.Button();
			this.SearchOperatorLab = new System.Windows.Forms.Label();
			this.CmdProximity = new System.Windows.Forms.Button();
			this.CmdNot = new System.Windows.Forms.Button();
			this.CmdOr = new System.Windows.Forms.Button();
			this.CmdAnd = new System.Windows.Forms.Button();
			this.SearchTextLab = new System.Windows.Forms.Label();
			this.TabRange = new System.Windows.Forms.TabPage();
			this.SearchRanges = new System.Windows.Forms.ListBox();
			this.SearchRangeLab = new System.Windows.Forms.Label();
			this.SearchRange = new System.Windows.Forms.ComboBox();
			this.InputPanel = new Microsoft.WindowsCE.Forms.InputPanel();
			this.TabControl.SuspendLayout();
			this.TabSearch.SuspendLayout();
			this.TabRange.SuspendLayout();
			this.SuspendLayout();
			// 
			// MainMenu
			// 
			this.MainMenu.MenuItems.Add(this.CmdSearch);
			this.MainMenu.MenuItems.Add(this.CmdExit);
			// 
			// CmdSearch
			// 
			this.CmdSearch.Text = "Search*";
			this.CmdSearch.Click += new System.EventHandler(this.CmdSearch_Click);
			// 
			// CmdExit
			// 
			this.CmdExit.Text = "Exit*";
			this.CmdExit.Click += new System.EventHandler(this.CmdExit_Click);
			// 
			// TabControl
			// 
			this.TabControl.Controls.Add(this.TabSearch);
			this.TabControl.Controls.Add(this.TabRange);
			this.TabControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.TabControl.Location = new System.Drawing.Point(0, 0);
			this.TabControl.Name = "TabControl";
			this.TabControl.SelectedIndex = 0;
			this.TabControl.Size = new System.Drawing.Size(240, 268);
			this.TabControl.TabIndex = 0;
			// 
			// TabSearch
			// 
			this.TabSearch.Controls.Add(this.SearchRangeCopyLab);
			this.TabSearch.Controls.Add(this.SearchRangeCopy);
			this.TabSearch.Controls.Add(this.CmdAnyWords);
			this.TabSearch.Controls.Add(this.SearchText);
			this.TabSearch.Controls.Add(this.CmdWildCharacter);
			this.TabSearch.Controls.Add(this.CmdWildWord);
			this.TabSearch.Controls.Add(this.SearchModule);
			this.TabSearch.Controls.Add(this.SearchModuleLab);
			this.TabSearch.Controls.Add(this.CmdSearchWordPhrase);
			this.TabSearch.Controls.Add(this.SearchOperatorLab);
			this.TabSearch.Controls.Add(this.CmdProximity);
			this.TabSearch.Controls.Add(this.CmdNot);
			this.TabSearch.Controls.Add(this.CmdOr);
			this.TabSearch.Controls.Add(this.CmdAnd);
			this.TabSearch.Controls.Add(this.SearchTextLab);
			this.TabSearch.Location = new System.Drawing.Point(0, 0);
			this.TabSearch.Name = "TabSearch";
			this.TabSearch.Size = new System.Drawing.Size(240, 245);
			this.TabSearch.Tag = "0";
			this.TabSearch.Text = "Parameters*";
			this.TabSearch.MouseDown += new System.Windows.Forms.MouseEventHandler(this.TabSearch_MouseDown);
			// 
			// SearchRangeCopyLab
			// 
			this.SearchRangeCopyLab.Location = new System.Drawing.Point(7, 175);
			this.SearchRangeCopyLab.Name = "SearchRangeCopyLab";
			this.SearchRangeCopyLab.Size = new System.Drawing.Size(222, 20);
			this.SearchRangeCopyLab.Text = "Search Range*";
			this.SearchRangeCopyLab.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// SearchRangeCopy
			// 
			this.SearchRangeCopy.BackColor = System.Drawing.SystemColors.Info;
			this.SearchRangeCopy.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.SearchRangeCopy.Location = new System.Drawing.Point(7, 200);
			this.SearchRangeCopy.Name = "SearchRangeCopy";
			this.SearchRangeCopy.Size = new System.Drawing.Size(222, 20);
			this.SearchRangeCopy.TabIndex = 19;
			// 
			// CmdAnyWords
			// 
			this.CmdAnyWords.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(192)), ((System.Byte)(255)), ((System.Byte)(192)));
			this.CmdAnyWords.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.CmdAnyWords.Location = new System.Drawing.Point(7, 118);
			this.CmdAnyWords.Name = "CmdAnyWord";
			this.CmdAnyWords.Size = new System.Drawing.Size(70, 20);
			this.CmdAnyWords.TabIndex = 15;
			this.CmdAnyWords.Text = "... Words";
			this.CmdAnyWords.Click += new System.EventHandler(this.CmdAnyWords_Click);
			// 
			// SearchText
			// 
			this.SearchText.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDown;
			this.SearchText.Location = new System.Drawing.Point(7, 20);
			this.SearchText.Name = "SearchText";
			this.SearchText.Size = new System.Drawing.Size(222, 22);
			this.SearchText.TabIndex = 0;
			// 
			// CmdWildCharacter
			// 
			this.CmdWildCharacter.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(192)), ((System.Byte)(255)), ((System.Byte)(192)));
			this.CmdWildCharacter.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.CmdWildCharacter.Location = new System.Drawing.Point(159, 92);
			this.CmdWildCharacter.Name = "CmdWildCharacter";
			this.CmdWildCharacter.Size = new System.Drawing.Size(70, 20);
			this.CmdWildCharacter.TabIndex = 10;
			this.CmdWildCharacter.Text = "? Char*";
			this.CmdWildCharacter.Click += new System.EventHandler(this.CmdWildCharacter_Click);
			// 
			// CmdWildWord
			// 
			this.CmdWildWord.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(192)), ((System.Byte)(255)), ((System.Byte)(192)));
			this.CmdWildWord.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.CmdWildWord.Location = new System.Drawing.Point(83, 92);
			this.CmdWildWord.Name = "CmdWildWord";
			this.CmdWildWord.Size = new System.Drawing.Size(70, 20);
			this.CmdWildWord.TabIndex = 9;
			this.CmdWildWord.Text = "* Word*";
			this.CmdWildWord.Click += new System.EventHandler(this.CmdWildWord_Click);
			// 
			// SearchModule
			// 
			this.SearchModule.Location = new System.Drawing.Point(135, 143);
			this.SearchModule.Name = "SearchModule";
			this.SearchModule.Size = new System.Drawing.Size(94, 22);
			this.SearchModule.TabIndex = 3;
			this.SearchModule.SelectedIndexChanged += new System.EventHandler(this.SearchModule_SelectedIndexChanged);
			// 
			// SearchModuleLab
			// 
			this.SearchModuleLab.Location = new System.Drawing.Point(3, 145);
			this.SearchModuleLab.Name = "SearchModuleLab";
			this.SearchModuleLab.Size = new System.Drawing.Size(125, 20);
			this.SearchModuleLab.Text = "Search Module*";
			this.SearchModuleLab.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// CmdSearchWordPhrase
			// 
			this.CmdSearchWordPhrase.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(192)), ((System.Byte)(255)), ((System.Byte)(255)));
			this.CmdSearchWordPhrase.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
			this.CmdSearchWordPhrase.Location = new System.Drawing.Point(83, 118);
			this.CmdSearchWordPhrase.Name = "CmdSearchWordPhrase";
			this.CmdSearchWordPhrase.Size = new System.Drawing.Size(146, 20);
			this.CmdSearchWordPhrase.TabIndex = 4;
			this.CmdSearchWordPhrase.Text = "Word Search*";
			this.CmdSearchWordPhrase.Click += new System.EventHandler(this.CmdWordPhrase_Click);
			// 
			// SearchOperatorLab
			// 
			this.SearchOperatorLab.Location = new System.Drawing.Point(45, 40);
			this.SearchOperatorLab.Name = "SearchOperatorLab";
			this.SearchOperatorLab.Size = new System.Drawing.Size(157, 20);
			this.SearchOperatorLab.Text = "Search Operators*";
			this.SearchOperatorLab.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// CmdProximity
			// 
			this.CmdProximity.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(192)), ((System.Byte)(255)), ((System.Byte)(192)));
			this.CmdProximity.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.CmdProximity.Location = new System.Drawing.Point(7, 92);
			this.CmdProximity.Name = "CmdProximity";
			this.CmdProximity.Size = new System.Drawing.Size(70, 20);
			this.CmdProximity.TabIndex = 8;
			this.CmdProximity.Text = "@ Prox*";
			this.CmdProximity.Click += new System.EventHandler(this.CmdProximity_Click);
			// 
			// CmdNot
			// 
			this.CmdNot.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(192)), ((System.Byte)(255)), ((System.Byte)(192)));
			this.CmdNot.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.CmdNot.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.CmdNot.Location = new System.Drawing.Point(159, 65);
			this.CmdNot.Name = "CmdNot";
			this.CmdNot.Size = new System.Drawing.Size(70, 20);
			this.CmdNot.TabIndex = 7;
			this.CmdNot.Text = "~ Not*";
			this.CmdNot.Click += new System.EventHandler(this.CmdNot_Click);
			// 
			// CmdOr
			// 
			this.CmdOr.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(192)), ((System.Byte)(255)), ((System.Byte)(192)));
			this.CmdOr.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.CmdOr.Location = new System.Drawing.Point(83, 65);
			this.CmdOr.Name = "CmdOr";
			this.CmdOr.Size = new System.Drawing.Size(70, 20);
			this.CmdOr.TabIndex = 6;
			this.CmdOr.Text = "| Or*";
			this.CmdOr.Click += new System.EventHandler(this.CmdOr_Click);
			// 
			// CmdAnd
			// 
			this.CmdAnd.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(192)), ((System.Byte)(255)), ((System.Byte)(192)));
			this.CmdAnd.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.CmdAnd.Location = new System.Drawing.Point(7, 65);
			this.CmdAnd.Name = "CmdAnd";
			this.CmdAnd.Size = new System.Drawing.Size(70, 20);
			this.CmdAnd.TabIndex = 5;
			this.CmdAnd.Text = "&& And*";
			this.CmdAnd.Click += new System.EventHandler(this.CmdAnd_Click);
			// 
			// SearchTextLab
			// 
			this.SearchTextLab.Dock = System.Windows.Forms.DockStyle.Top;
			this.SearchTextLab.Location = new System.Drawing.Point(0, 0);
			this.SearchTextLab.Name = "SearchTextLab";
			this.SearchTextLab.Size = new System.Drawing.Size(240, 20);
			this.SearchTextLab.Text = "Search Text*";
			this.SearchTextLab.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// TabRange
			// 
			this.TabRange.Controls.Add(this.SearchRanges);
			this.TabRange.Controls.Add(this.SearchRangeLab);
			this.TabRange.Controls.Add(this.SearchRange);
			this.TabRange.Location = new System.Drawing.Point(0, 0);
			this.TabRange.Name = "TabRange";
			this.TabRange.Size = new System.Drawing.Size(232, 242);
			this.TabRange.Tag = "1";
			this.TabRange.Text = "Change Range*";
			this.TabRange.MouseDown += new System.Windows.Forms.MouseEventHandler(this.TabRange_MouseDown);
			// 
			// SearchRanges
			// 
			this.SearchRanges.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.SearchRanges.Items.Add(" ");
			this.SearchRanges.Location = new System.Drawing.Point(10, 49);
			this.SearchRanges.Name = "SearchRanges";
			this.SearchRanges.Size = new System.Drawing.Size(220, 106);
			this.SearchRanges.TabIndex = 6;
			this.SearchRanges.SelectedIndexChanged += new System.EventHandler(this.SearchRanges_SelectedIndexChanged);
			// 
			// SearchRangeLab
			// 
			this.SearchRangeLab.Location = new System.Drawing.Point(10, 0);
			this.SearchRangeLab.Name = "SearchRangeLab";
			this.SearchRangeLab.Size = new System.Drawing.Size(220, 20);
			this.SearchRangeLab.Text = "Search Range*";
			this.SearchRangeLab.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// SearchRange
			// 
			this.SearchRange.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDown;
			this.SearchRange.Location = new System.Drawing.Point(10, 20);
			this.SearchRange.Name = "SearchRange";
			this.SearchRange.Size = new System.Drawing.Size(220, 22);
			this.SearchRange.TabIndex = 1;
			this.SearchRange.TextChanged += new System.EventHandler(this.SearchRange_SelectedValueChanged);
			// 
			// InputPanel
			// 
			this.InputPanel.EnabledChanged += new System.EventHandler(this.InputPanel_EnabledChanged);
			// 
			// FormSearch
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoScroll = true;
			this.ClientSize = new System.Drawing.Size(240, 268);
			this.Controls.Add(this.TabControl);
			this.Enabled = false;
			this.KeyPreview = true;
			this.Menu = this.MainMenu;
			this.Name = "FormSearch";
			this.Text = "Search*";
			this.Deactivate += new System.EventHandler(this.FormSearch_Deactivate);
			this.Activated += new System.EventHandler(this.FormSearch_Activated);
			this.TabControl.ResumeLayout(false);
			this.TabSearch.ResumeLayout(false);
			this.TabRange.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		#region Private Subroutines.
		/// <summary>
		/// Forwards a single operator character to the string overload.
		/// </summary>
		private void AddToSearchText(char c, bool AddBlank)
		{
			AddToSearchText(c.ToString(), AddBlank);
		}
		/// <summary>
		/// Pads S with a blank on each side only when AddBlank is set and the text is non-empty and
		/// does not already end in a blank. For example, "love" plus '&amp;' gives "love &amp; ",
		/// while "love " plus '&amp;' gives "love &amp;" and an empty box gets just "&amp;".
		/// </summary>
		private void AddToSearchText(string S, bool AddBlank)
		{
			string S0;
			if (SearchText.Text.Length > 0)
			{
				if (SearchText.Text[SearchText.Text.Length - 1] != ' ' && AddBlank)
				{
					S0 = " " + S + " ";
				}
				else
				{
					S0 = S;
				}
			}
			else
			{
				S0 = S;
			}
			// Focus comes before the append so the End key posted afterwards goes to SearchText
			// and leaves the caret after the inserted text.
			SearchText.Focus();
			SearchText.Text = SearchText.Text + S0;
			S0 = null;
			Common.PostKeyCodeLater(SearchText.Handle, Keys.End);
		}
		private void CmdAnd_Click(object sender, EventArgs e)
		{
			AddToSearchText('&', true);
		}

        private void CmdAnyWords_Click(object sender, EventArgs e)
        {
            // The any-words marker forces phrase mode before it is inserted.
            CmdSearchWordPhrase.Text = SearchPhraseButtonText;
            AddToSearchText(Database.AnyWords, true);
        }

        private void CmdExit_Click(object sender, EventArgs e)
        {
            // Ends the dialog with Cancel and -1 as the message id, then drops the module so a
            // later Activated finds nothing to reload.
            CmdTerminate(DialogResult.Cancel, -1);
            SearchDatabase = null;
            _SearchModuleAbr = G.EmptyString;
        }

        private void CmdNot_Click(object sender, EventArgs e)
        {
            AddToSearchText('~', true);
        }

        private void CmdOr_Click(object sender, EventArgs e)
        {
            AddToSearchText('|', true);
        }

        private void CmdProximity_Click(object sender, EventArgs e)
        {
            AddToSearchText('@', true);
        }

        private void CmdSearch_Click(object sender, EventArgs e)
        {
            // A blank query is treated like Exit, so nothing is saved.
            if (!G.IsStringAssigned(SearchText.Text.Trim()))
            {
                CmdExit_Click(sender, e);
                return;
            }
            // The first argument is true when the form is in phrase mode; the range, the typed
            // texts and the module are saved for the next FormSearchExecute.
            User.FormSearchSave(CmdSearchWordPhrase.Text == SearchPhraseButtonText,
											LowerVerseRange, UpperVerseRange,
											SearchRange.Text, SearchText.Text, SearchDatabase.ModuleAbr);
            CmdTerminate(DialogResult.OK, G.WM_FormSearch);
        }

        /// <summary>
        /// Shows the passage form modally over this one with the current lower bound; its answer
        /// comes back under G.WM_FormSearchSetLowerRange.
        /// </summary>
        private void CmdSetLowerSearch()
        {
            string ModuleAbr = SearchDatabase.ModuleAbr;
            FormMain.Form_Passage.FormPassageExecute(G.WM_FormSearchSetLowerRange,
                LowerRangeCaption, true, ModuleAbr, LowerVerseRange);
            ModuleAbr = null;
            Common.ModalFormShow(FormMain.Form_Passage, this);
        }
        /// <summary>
        /// Same as CmdSetLowerSearch for the upper bound; false is passed where the lower bound
        /// passes true.
        /// </summary>
        private void CmdSetUpperSearch()
        {
            string ModuleAbr = SearchDatabase.ModuleAbr;
            FormMain.Form_Passage.FormPassageExecute(G.WM_FormSearchSetUpperRange,
                UpperRangeCaption, false, ModuleAbr, UpperVerseRange);
            ModuleAbr = null;
            Common.ModalFormShow(FormMain.Form_Passage, this);
        }

        /// <summary>
        /// Returns to the search tab and hides the input panel before ending, so the next show
        /// starts in the same state.
        /// </summary>
        private void CmdTerminate(DialogResult Result, int MsgId)
        {
            TabControl.SelectedIndex = TabSearchId;
            InputPanel.Enabled = false;
            Common.ModalFormEnd(this, MsgId, Result);
        }

        private void CmdWildWord_Click(object sender, EventArgs e)
        {
            // In phrase mode the star is spaced like an operator; in word mode it is added as
            // WordSearchAnyWord with no leading blank.
            if (CmdSearchWordPhrase.Text == SearchPhraseButtonText)
            {
                AddToSearchText('*', true);
                return;
            }
            AddToSearchText(WordSearchAnyWord, false);
        }

        private void CmdWildCharacter_Click(object sender, EventArgs e)
        {
            // The single-character wildcard joins the word it follows, so no blanks are added.
            AddToSearchText('?', false);
        }

        private void CmdWordPhrase_Click(object sender, EventArgs e)
        {
            // Toggles between the two localized captions; the caption text itself is the only
            // record of the mode.
            CmdSearchWordPhrase.Text = CmdSearchWordPhrase.Text == SearchWordButtonText ? SearchPhraseButtonText : SearchWordButtonText;
        }

        private void FormatSearchRange()
        {
            // The order matters: the upper bound is first raised to at least the lower bound, then
            // capped at the module's verse count, then the lower bound is cut to the upper. For
            // example, lower 500 and upper 40000 with 31102 verses gives 500..31102, lower 900
            // with upper 100 gives 900..900, and lower 40000 gives 31102..31102.
            UpperVerseRange = Math.Max(LowerVerseRange, UpperVerseRange);
            // Assumes SearchDatabase is set; the caps come from the module's TotalVerses.
            UpperVerseRange = Math.Min(UpperVerseRange, SearchDatabase.DBVersionClass.TotalVerses);
            LowerVerseRange = Math.Min(LowerVerseRange, UpperVerseRange);
            // Writes the clamped range back in both the range box and its read-only copy on the
            // search tab.
            SearchRange.Text = SearchDatabase.VerseNumberRangeToPassage(LowerVerseRange, UpperVerseRange, TPassageFormat.pfVersionAbbreviation);
            SearchRangeCopy.Text = SearchRange.Text;
        }

		 private void FormSearch_Activated(object sender, EventArgs e)
		{
			// Focus goes to the text box of whichever tab is showing.
			if (TabControl.SelectedIndex == TabSearchId)
				{SearchText.Focus();}
			else
				{SearchRange.Focus();}
			// Rebuilds SearchDatabase from the abbreviation stored by Deactivate.
			if (G.IsStringAssigned(_SearchModuleAbr))
			{
				SearchDatabase = DBConfiguration.GetDatabaseForModule(_SearchModuleAbr);
            }
			else
			{
				SearchDatabase = null;
            }
        }
        /// <summary>
        /// Releases the database while the form is inactive, keeping only its abbreviation for the
        /// next Activated.
        /// </summary>
        private void FormSearch_Deactivate(object sender, EventArgs e)
		{
			if (SearchDatabase != null)
			{
				_SearchModuleAbr = SearchDatabase.ModuleAbr;
				SearchDatabase = null;
			}
			else
			{
				_SearchModuleAbr = G.EmptyString;
			}
        }

		/// <summary>
		/// Loads all captions from the FormSearch message table by fixed index; PhraseSearch picks
		/// the starting button caption. The ranges list gets two fixed items first (set lower and
		/// set upper bound), then one item per name in ControlRangeNames, and Ranges holds the
		/// matching range texts in the same order.
		/// </summary>
		private void FormInitializeText(bool PhraseSearch)
		{
			string[] Message = SysMessages.GetMessage(TMessageId.FormSearch);
			this.Text = Message[0];
			TabSearch.Text = Message[1];
			TabRange.Text = Message[2];
			CmdSearch.Text = Message[3];
			SearchTextLab.Text = Message[4];
			SearchOperatorLab.Text = Message[5];
			CmdAnd.Text = "&&" + ' ' + Message[6];
			CmdOr.Text = "|" + ' ' + Message[7];
			CmdNot.Text = "~" + ' ' + Message[8];
			CmdProximity.Text = "@" + ' ' + Message[9];
			CmdWildWord.Text = "*" + ' ' + Message[10];
			CmdWildCharacter.Text = "?" + ' ' + Message[11];
			CmdAnyWords.Text = Database.AnyWords + ' ' + Message[12];
			SearchRangeLab.Text = Message[13];
			SearchRangeCopyLab.Text = Message[13];
			SearchModuleLab.Text = Message[14];
            SearchPhraseButtonText = Message[15];
            SearchWordButtonText = Message[16];
			SearchRanges.Items.Clear();
			SearchRanges.Items.Add(Message[17]);
			SearchRanges.Items.Add(Message[18]);
			LowerRangeCaption = Message[19];
			UpperRangeCaption = Message[20];
			CmdSearchWordPhrase.Text = PhraseSearch ? SearchPhraseButtonText : SearchWordButtonText;
			Ranges = SysMessages.GetMessage(TMessageId.ControlRanges);
			Message = SysMessages.GetMessage(TMessageId.ControlRangeNames);
			int i;
			for (i = Message.GetLowerBound(0); i <= Message.GetUpperBound(0); i++)
			{
				SearchRanges.Items.Add(Message[i]);
			}
			// Stretches the list to the bottom of the tab, leaving a bottom margin equal to its
			// left offset.
			SearchRanges.Height = TabRange.ClientSize.Height - SearchRanges.Top - SearchRanges.Left;
			Common.SetFormDefaults(this);
			Message = null;
		}
		/// <summary>
		/// Walks module indexes from 0 until SetBibleIniIndex returns false, adding every module of
		/// NoteType, or all modules when NoteType is ntUndefined. Each module matching the default
		/// version or commentary becomes the selection, so the last such match wins.
		/// </summary>
		private void FormLoadSearchModules(TNoteType NoteType)
		{
			SearchModule.Items.Clear();
			int i = -1;
			while (DBConfiguration.SetBibleIniIndex(++i))
			{
				if (DBConfiguration.ModuleNoteType == NoteType || NoteType == TNoteType.ntUndefined)
				{
					SearchModule.Items.Add(DBConfiguration.ModuleAbr);
					if (Common.CompareModuleAbr(DBConfiguration.ModuleAbr, User.DefaultVersion) ||
						Common.CompareModuleAbr(DBConfiguration.ModuleAbr, User.DefaultCommentary))
						{
							SearchModule.Text = DBConfiguration.ModuleAbr;
							SearchModule.SelectedIndex = SearchModule.Items.Count - 1;
						}
				}
			}
		}
        #endregion

		#region References Outside Code (Public).
		/// <summary>
		/// Pushes the history state, then loads saved settings; a non-empty ModuleAbr overrides the
		/// saved module. SetSearchDatabase is called with SetLimits false so the loaded range is
		/// kept, and FormatSearchRange then clamps it to that module.
		/// </summary>
		public void FormSearchExecute(string ModuleAbr, StringBuilder SearchWord)
		{
			History.PushCurrentState(History.Trace.PushCurrentState_FormSearch);
			SearchRange.BeginUpdate();
			SearchText.BeginUpdate();
			bool PhraseSearch;
			string S;
			User.FormSearchLoad(out PhraseSearch, out LowerVerseRange, out UpperVerseRange,
				SearchRange.Items, SearchText.Items, out S);
			if (G.IsStringAssigned(ModuleAbr))
				{S = ModuleAbr;}
			CmdSearchWordPhrase.Text = PhraseSearch ? SearchPhraseButtonText : SearchWordButtonText;
			SetSearchDatabase(DBConfiguration.GetDatabaseForModule(S), false);
			S = null;
			FormatSearchRange();
			SearchText.Text = SearchWord.ToString();
			SearchRangeCopy.Text = SearchRange.Text;
			SearchRange.EndUpdate();
			SearchText.EndUpdate();
			// The range copy is hidden when it would fall below the bottom of the search tab.
			if (SearchRangeCopy.Height + SearchRangeCopy.Top > TabSearch.Height)
			{
				SearchRangeCopy.Enabled = false;
				SearchRangeCopy.Visible = false;
				SearchRangeCopyLab.Enabled = false;
				SearchRangeCopyLab.Visible = false;
			}
			_SearchModuleAbr = SearchDatabase.ModuleAbr;
		}
		/// <summary>
		/// The out parameters shadow the static range fields, so those are read through the class
		/// name.
		/// </summary>
		public void FormSearchTerminate(out Database DB,
			out int LowerVerseRange, out int UpperVerseRange, out string SearchText, out bool PhraseSearch)
		{
			// Reloads SearchDatabase, which may be null while the form is inactive, before handing
			// it out and clearing it.
			FormSearch_Activated(null, null); // So we can save the module selected.
			DB = SearchDatabase;
			SearchDatabase = null;
			_SearchModuleAbr = G.EmptyString;
			LowerVerseRange = FormSearch.LowerVerseRange;
			UpperVerseRange = FormSearch.UpperVerseRange;
			 SearchText = this.SearchText.Text;
			PhraseSearch = CmdSearchWordPhrase.Text == SearchPhraseButtonText;
		}
		/// <summary>
		/// Disposes the form and clears the caller's reference; a null reference just stays null.
		/// </summary>
		public static void FreeAndNull(ref FormSearch Object)
		{
			if (Object != null)
			{
				Object.Dispose();
				GC.SuppressFinalize(Object);
			}
			Object = null;
		}
		/// <summary>
		/// Posts a message instead of acting here, so the work happens after the panel change has
		/// finished.
		/// </summary>
		private void InputPanel_EnabledChanged(object sender, EventArgs e)
		{
			Common.PostUserMessage(G.WM_FormSearchSetInputFocus);
		}
		public void ProcessSetInputFocus()
		{
			SearchText.BeginUpdate();
			SearchText.EndUpdate();
		}
		/// <summary>
		/// The form may be inactive while the passage form is shown, so the database is restored
		/// first; FormatSearchRange runs only when the bound changed.
		/// </summary>
		public void ProcessSetLowerRange(Database DB, int VerseNumber)
		{
			FormSearch_Activated(null, null);
			SetSearchDatabase(DB, true);
			if (LowerVerseRange != VerseNumber)
			{
				LowerVerseRange = VerseNumber;
				FormatSearchRange();
			}
        }
        public void ProcessSetUpperRange(Database DB, int VerseNumber)
        {
            FormSearch_Activated(null, null);
            SetSearchDatabase(DB, true);
            if (UpperVerseRange != VerseNumber)
            {
                UpperVerseRange = VerseNumber;
                FormatSearchRange();
            }
        }
        #endregion

		#region Private Properties.
		private string SearchPhraseButtonText;
		private string SearchWordButtonText;
		private string LowerRangeCaption;
		private string UpperRangeCaption;
		private string[] Ranges;
		private Database SearchDatabase = null;
		#endregion

		/// <summary>
		/// Works only for Bible modules. Items 0 and 1 open the passage form for the lower and
		/// upper bound; item i from 2 on maps to Ranges[i-2], so item 2 uses Ranges[0].
		/// </summary>
		private void SearchRanges_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (SearchDatabase.DBVersionClass.ModuleCode == TModuleCode.mcBible)
			{
				int i = SearchRanges.SelectedIndex;
				switch (i)
				{
					case 0:
						CmdSetLowerSearch(); break;
					case 1:
						CmdSetUpperSearch(); break;
					default:
						SetSearchRange(i-1-1); break;
				}
            }
        }

		private void SearchModule_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Resets the range when the new module has another module code.
			SetSearchDatabase(DBConfiguration.GetDatabaseForModule(SearchModule.Text), true);
		}
		private void SearchRange_SelectedValueChanged(object sender, EventArgs e)
		{
			// Typed text is taken only once both of its passages are valid. The range ends with
			// the last verse of the upper passage, so "Joh 3" takes in the whole chapter.
			int i = SearchRange.Text.IndexOf('-');
			// Splits at the first '-': no dash, or a dash as the first character, gives -1 and the
			// text is ignored. The part before the dash must parse as a passage in the current
			// module.
			int Lower = i < 1 ? -1 : SearchDatabase.PassageToVerseNumber(SearchRange.Text.Substring(0, i));
			int Upper = 1;
			Database DB = SearchDatabase;
			int[] Verses = new int[G.MinimumArrayAllocation];
			// The upper part must parse and resolve to this same database, otherwise the range
			// stays unchanged.
			if (Lower == -1 || !DBHyperText.VerseList(new StringBuilder(SearchRange.Text.Substring(i + 1)), ref Upper, ref DB, ref Verses) || DB != SearchDatabase) return;
			LowerVerseRange = Lower;
			UpperVerseRange = Upper;
			// Only the copy is updated; the typed text is left as typed and is not clamped here.
			SearchRangeCopy.Text = SearchRange.Text;
		}
		/// <summary>
		/// Does nothing when DB is already current. When there was no database before, or the
		/// module code changes, the range list is enabled only for Bible modules and, with
		/// SetLimits, the range resets to 1..31102 and FormatSearchRange caps the upper bound at
		/// the module's total. A new module with the same code keeps the current range.
		/// </summary>
		private void SetSearchDatabase(Database DB, bool SetLimits)
		{
			if (SearchDatabase != DB)
			{
                SearchModule.Text = DB.ModuleAbr;
				if (SearchDatabase == null || DB.DBVersionClass.ModuleCode != SearchDatabase.DBVersionClass.ModuleCode)
				{
					SearchRanges.Enabled = (DB.DBVersionClass.ModuleCode == TModuleCode.mcBible);
					SearchDatabase = DB;
					if (SetLimits)
					{
						LowerVerseRange = 1;
						UpperVerseRange = 31102;
						FormatSearchRange();
					}
				}
				else
				{
					SearchDatabase = DB;
				}
            }
        }
		/// <summary>
		/// Tokens 0 and 2 of the Ranges entry are the lower and upper passages.
		/// </summary>
		private void SetSearchRange(int SelectedIndex)
		{
			string S = Ranges[SelectedIndex];
			LowerVerseRange = SearchDatabase.PassageToVerseNumber(Common.Token(S, 0));
			UpperVerseRange = SearchDatabase.PassageToVerseNumber(Common.Token(S, 2));
			int BookNumber, ChapterNumber, VerseNumber;
			// The upper bound is widened to the last verse of the last chapter of its book, so a
			// range ending in any verse of a book covers that whole book.
			SearchDatabase.VerseNumberToBookChapterVerse(UpperVerseRange, out BookNumber, out ChapterNumber, out VerseNumber);
			ChapterNumber = SearchDatabase.LastChapterInBook(BookNumber);
			VerseNumber = SearchDatabase.LastVerseInChapter(BookNumber, ChapterNumber);
			UpperVerseRange = SearchDatabase.BookChapterVerseToVerseNumber(BookNumber, ChapterNumber, VerseNumber, true);
			FormatSearchRange();
			S = null;
		}
		private void TabRange_MouseDown(object sender, MouseEventArgs e)
		{
			// Tapping either tab page toggles the on-screen input panel.
			InputPanel.Enabled = !InputPanel.Enabled;
		}

		private void TabSearch_MouseDown(object sender, MouseEventArgs e)
		{
			InputPanel.Enabled = !InputPanel.Enabled;
		}
	}
}
