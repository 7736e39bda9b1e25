/*
 * Builds and runs a tabbed settings dialog for font, colours, default module, display options and
 * a memory readout. The constructor lays out the controls, loads captions from the message table
 * and fills the font and version lists from the saved User settings, copying the three colours
 * into working fields. Edits stay in those fields and controls until the OK menu item copies
 * changed values back to User, frees cached fonts or flushes painted output where needed, saves
 * the settings and ends the modal form. Exit ends it with Cancel and discards the edits. The
 * colour palette is painted and hit-tested by the same grid walk, so both must keep the same
 * square size and wrapping rule.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Text;

namespace ValteTia
{
    public class FormCustomize : Form
    {
        /// <summary>
        /// Which working colour the next palette click replaces; set by the three colour buttons
        /// and read in ColourPanel_MouseUp.
        /// </summary>
        private enum TColourState
        {
            Background = 0,
            Highlight = 1,
            Normal = 2
        }
        /// <summary>
        /// Values follow the order in which the tab pages are added to TabControl, so casting
        /// SelectedIndex to this type only holds while that order is kept.
        /// </summary>
        private enum TIndex
        {
            Fonts = 0,
            Colours = 1,
            Version = 2,
            Options = 3,
            About = 4
        }

        private System.ComponentModel.IContainer components;
        private MenuItem CmdOK;
        public MainMenu MainMenu;
        private MenuItem CmdExit;
        private TabControl TabControl;
        private TabPage TabFonts;
        private TabPage TabColours;
        private TrackBar FontSize;
        private Label FontSizeLab;
        private Button CmdFontDefaults;
        private Button CmdColourBackground;
        private Button CmdColourHighlight;
        private Button CmdColourText;
        private Button CmdColourDefaults;
        private Panel ColourPanel;
        private Label HighlightSample;
        private Label NormalSample;
        private TabPage TabVersion;
        private Label DefaultVersionLab;
        private ListBox DefaultVersion;
        private ListBox Fontnames;
        public Panel Canvas;
        private TabPage TabAbout;
        private Label Copyright2;
        private Label Copyright1;
        private Label Date;
        private Label Version;
        private Label ValteTia;
        private Label Copyright4;
        private Label Copyright3;
        private Label Memory;
        private Button CmdFreeMemory;
        private TabPage TabOptions;
        private CheckBox OptBoldText;
        private CheckBox OptVerseStart;
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.MainMenu = new System.Windows.Forms.MainMenu();
            this.CmdOK = new System.Windows.Forms.MenuItem();
            this.CmdExit = new System.Windows.Forms.MenuItem();
            this.TabControl = new System.Windows.Forms.TabControl();
            this.TabFonts = new System.Windows.Forms.TabPage();
            this.Fontnames = new System.Windows.Forms.ListBox();
            this.CmdFontDefaults = new System.Windows.Forms.Button();
            this.Canvas = new System.Windows.Forms.Panel();
            this.FontSize = new System.Windows.Forms.TrackBar();
            this.FontSizeLab = new System.Windows.Forms.Label();
            this.TabColours = new System.Windows.Forms.TabPage();
            this.NormalSample = new System.Windows.Forms.Label();
            this.HighlightSample = new System.Windows.Forms.Label();
            this.ColourPanel = new System.Windows.Forms.Panel();
            this.CmdColourDefaults = new System.Windows.Forms.Button();
            this.CmdColourBackground = new System.Windows.Forms.Button();
            this.CmdColourHighlight = new System.Windows.Forms.Button();
            this.CmdColourText = new System.Windows.Forms.Button();
            this.TabVersion = new System.Windows.Forms.TabPage();
            this.DefaultVersion = new System.Windows.Forms.ListBox();
            this.DefaultVersionLab = new System.Windows.Forms.Label();
            this.TabOptions = new System.Windows.Forms.TabPage();
            this.OptBoldText = new System.Windows.Forms.CheckBox();
            this.OptVerseStart = new System.Windows.Forms.CheckBox();
            this.TabAbout = new System.Windows.Forms.TabPage();
            this.CmdFreeMemory = new System.Windows.Forms.Button();
            this.Memory = new System.Windows.Forms.Label();
            this.Copyright4 = new System.Windows.Forms.Label();
            this.Copyright3 = new System.Windows.Forms.Label();
            this.Copyright2 = new System.Windows.Forms.Label();
            this.Copyright1 = new System.Windows.Forms.Label();
            this.Date = new System.Windows.Forms.Label();
            this.Version = new System.Windows.Forms.Label();
            this.ValteTia = new System.Windows.Forms.Label();
            this.TabControl.SuspendLayout();
            this.TabFonts.SuspendLayout();
            this.TabColours.SuspendLayout();
            this.TabVersion.SuspendLayout();
            this.TabOptions.SuspendLayout();
            this.TabAbout.SuspendLayout();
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
            // TabControl
            // 
            this.TabControl.Controls.Add(TabFonts);
            this.TabControl.Controls.Add(TabColours);
            this.TabControl.Controls.Add(TabVersion);
            this.TabControl.Controls.Add(TabOptions);
            this.TabControl.Controls.Add(TabAbout);
            this.TabControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.TabControl.Location = new System.Drawing.Point(0, 0);
            this.TabControl.Name = "TabControl";
            this.TabControl.SelectedIndex = 0;
            this.TabControl.Size = new System.Drawing.Size(240, 268);
            this.TabControl.TabIndex = 0;
            this.TabControl.SelectedIndexChanged += new System.EventHandler(this.TabControl_SelectedIndexChanged);
            // 
            // TabFonts
            // 
            this.TabFonts.Controls.Add(this.Fontnames);
            this.TabFonts.Controls.Add(this.CmdFontDefaults);
            this.TabFonts.Controls.Add(this.Canvas);
            this.TabFonts.Controls.Add(this.FontSize);
            this.TabFonts.Controls.Add(this.FontSizeLab);
            this.TabFonts.Location = new System.Drawing.Point(0, 0);
            this.TabFonts.Name = "TabFonts";
            this.TabFonts.Size = new System.Drawing.Size(240, 245);
            this.TabFonts.Text = "Fonts*";
           // 
            // Fontnames
            // 
            this.Fontnames.Items.Add("");
            this.Fontnames.Location = new System.Drawing.Point(72, 100);
            this.Fontnames.Name = "Fontnames";
            this.Fontnames.Size = new System.Drawing.Size(100, 58);
            this.Fontnames.TabIndex = 6;
            this.Fontnames.SelectedIndexChanged += new System.EventHandler(this.Fonts_SelectedIndexChanged);
            // 
            // CmdFontDefaults
            // 
            this.CmdFontDefaults.Location = new System.Drawing.Point(72, 164);
            this.CmdFontDefaults.Name = "CmdFontDefaults";
            this.CmdFontDefaults.Size = new System.Drawing.Size(100, 25);
            this.CmdFontDefaults.TabIndex = 3;
            this.CmdFontDefaults.Text = "Defaults*";
            this.CmdFontDefaults.Click += new System.EventHandler(this.CmdFontDefaults_Click);
            // 
            // Canvas
            // 
            this.Canvas.Location = new System.Drawing.Point(10, 55);
            this.Canvas.Name = "Canvas";
            this.Canvas.Size = new System.Drawing.Size(220, 30);
            this.Canvas.Paint += new System.Windows.Forms.PaintEventHandler(this.Canvas_Paint);
            // 
            // FontSize
            // 
            this.FontSize.LargeChange = 1;
            this.FontSize.Location = new System.Drawing.Point(10, 20);
            this.FontSize.Maximum = 18;
            this.FontSize.Minimum = 6;
            this.FontSize.Name = "FontSize";
            this.FontSize.Size = new System.Drawing.Size(220, 30);
            this.FontSize.TabIndex = 1;
            this.FontSize.Value = 7;
            this.FontSize.ValueChanged += new System.EventHandler(this.FontSize_ValueChanged);
            // 
            // FontSizeLab
            // 
            this.FontSizeLab.Location = new System.Drawing.Point(10, 0);
            this.FontSizeLab.Name = "FontSizeLab";
            this.FontSizeLab.Size = new System.Drawing.Size(220, 20);
            this.FontSizeLab.Text = "FontSize*";
            this.FontSizeLab.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // TabColours
            // 
            this.TabColours.Controls.Add(this.NormalSample);
            this.TabColours.Controls.Add(this.HighlightSample);
            this.TabColours.Controls.Add(this.ColourPanel);
            this.TabColours.Controls.Add(this.CmdColourDefaults);
            this.TabColours.Controls.Add(this.CmdColourBackground);
            this.TabColours.Controls.Add(this.CmdColourHighlight);
            this.TabColours.Controls.Add(this.CmdColourText);
            this.TabColours.Location = new System.Drawing.Point(0, 0);
            this.TabColours.Name = "TabColours";
            this.TabColours.Size = new System.Drawing.Size(232, 242);
            this.TabColours.Text = "Colours*";
            // 
            // NormalSample
            // 
            this.NormalSample.Location = new System.Drawing.Point(118, 85);
            this.NormalSample.Name = "NormalSample";
            this.NormalSample.Size = new System.Drawing.Size(115, 20);
            this.NormalSample.Text = "Normal Sample*";
            this.NormalSample.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // HighlightSample
            // 
            this.HighlightSample.Location = new System.Drawing.Point(7, 85);
            this.HighlightSample.Name = "HighlightSample";
            this.HighlightSample.Size = new System.Drawing.Size(108, 20);
            this.HighlightSample.Text = "Highlight Sample*";
            this.HighlightSample.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // ColourPanel
            // 
            this.ColourPanel.Location = new System.Drawing.Point(7, 7);
            this.ColourPanel.Name = "ColourPanel";
            this.ColourPanel.Size = new System.Drawing.Size(226, 70);
            this.ColourPanel.Paint += new System.Windows.Forms.PaintEventHandler(this.ColourPanel_Paint);
            this.ColourPanel.MouseUp += new System.Windows.Forms.MouseEventHandler(this.ColourPanel_MouseUp);
            // 
            // CmdColourDefaults
            // 
            this.CmdColourDefaults.Location = new System.Drawing.Point(128, 140);
            this.CmdColourDefaults.Name = "CmdColourDefaults";
            this.CmdColourDefaults.Size = new System.Drawing.Size(105, 22);
            this.CmdColourDefaults.TabIndex = 3;
            this.CmdColourDefaults.Text = "Defaults*";
            this.CmdColourDefaults.Click += new System.EventHandler(this.CmdColourDefaults_Click);
            // 
            // CmdColourBackground
            // 
            this.CmdColourBackground.Location = new System.Drawing.Point(7, 140);
            this.CmdColourBackground.Name = "CmdColourBackground";
            this.CmdColourBackground.Size = new System.Drawing.Size(105, 22);
            this.CmdColourBackground.TabIndex = 2;
            this.CmdColourBackground.Text = "Background*";
            this.CmdColourBackground.Click += new System.EventHandler(this.CmdBackground_Click);
            // 
            // CmdColourHighlight
            // 
            this.CmdColourHighlight.Location = new System.Drawing.Point(128, 110);
            this.CmdColourHighlight.Name = "CmdColourHighlight";
            this.CmdColourHighlight.Size = new System.Drawing.Size(105, 22);
            this.CmdColourHighlight.TabIndex = 1;
            this.CmdColourHighlight.Text = "Highlight*";
            this.CmdColourHighlight.Click += new System.EventHandler(this.CmdColourHighlight_Click);
            // 
            // CmdColourText
            // 
            this.CmdColourText.Location = new System.Drawing.Point(7, 110);
            this.CmdColourText.Name = "CmdColourText";
            this.CmdColourText.Size = new System.Drawing.Size(105, 22);
            this.CmdColourText.TabIndex = 0;
            this.CmdColourText.Text = "Text*";
            this.CmdColourText.Click += new System.EventHandler(this.CmdColourText_Click);
            // 
            // TabVersion
            // 
            this.TabVersion.Controls.Add(this.DefaultVersion);
            this.TabVersion.Controls.Add(this.DefaultVersionLab);
            this.TabVersion.Location = new System.Drawing.Point(0, 0);
            this.TabVersion.Name = "TabVersion";
            this.TabVersion.Size = new System.Drawing.Size(232, 242);
            this.TabVersion.Text = "Version*";
            // 
            // DefaultVersion
            // 
            this.DefaultVersion.Items.Add("");
            this.DefaultVersion.Location = new System.Drawing.Point(10, 20);
            this.DefaultVersion.Name = "DefaultVersion";
            this.DefaultVersion.Size = new System.Drawing.Size(220, 212);
            this.DefaultVersion.TabIndex = 1;
            // 
            // DefaultVersionLab
            // 
            this.DefaultVersionLab.Location = new System.Drawing.Point(10, 0);
            this.DefaultVersionLab.Name = "DefaultVersionLab";
            this.DefaultVersionLab.Size = new System.Drawing.Size(220, 20);
            this.DefaultVersionLab.Text = "Default Version*";
            this.DefaultVersionLab.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // TabOptions
            // 
            this.TabOptions.Controls.Add(this.OptBoldText);
            this.TabOptions.Controls.Add(this.OptVerseStart);
            this.TabOptions.Location = new System.Drawing.Point(0, 0);
            this.TabOptions.Name = "TabOptions";
            this.TabOptions.Size = new System.Drawing.Size(232, 242);
            this.TabOptions.Text = "Options*";
            // 
            // OptBoldText
            // 
            this.OptBoldText.Location = new System.Drawing.Point(5, 35);
            this.OptBoldText.Name = "OptBoldText";
            this.OptBoldText.Size = new System.Drawing.Size(223, 20);
            this.OptBoldText.TabIndex = 1;
            this.OptBoldText.Text = "Bold text on non-vga screens*";
            // 
            // OptVerseStart
            // 
            this.OptVerseStart.Location = new System.Drawing.Point(5, 10);
            this.OptVerseStart.Name = "OptVerseStart";
            this.OptVerseStart.Size = new System.Drawing.Size(223, 20);
            this.OptVerseStart.TabIndex = 0;
            this.OptVerseStart.Text = "Start verses on new line*";
            // 
            // TabAbout
            // 
            this.TabAbout.Controls.Add(this.CmdFreeMemory);
            this.TabAbout.Controls.Add(this.Memory);
            this.TabAbout.Controls.Add(this.Copyright4);
            this.TabAbout.Controls.Add(this.Copyright3);
            this.TabAbout.Controls.Add(this.Copyright2);
            this.TabAbout.Controls.Add(this.Copyright1);
            this.TabAbout.Controls.Add(this.Date);
            this.TabAbout.Controls.Add(this.Version);
            this.TabAbout.Controls.Add(this.ValteTia);
            this.TabAbout.Location = new System.Drawing.Point(0, 0);
            this.TabAbout.Name = "TabAbout";
            this.TabAbout.Size = new System.Drawing.Size(240, 245);
            this.TabAbout.Text = "About*";
            // 
            // CmdFreeMemory
            // 
            this.CmdFreeMemory.Location = new System.Drawing.Point(10, 125);
            this.CmdFreeMemory.Name = "CmdFreeMemory";
            this.CmdFreeMemory.Size = new System.Drawing.Size(217, 22);
            this.CmdFreeMemory.TabIndex = 8;
            this.CmdFreeMemory.Text = "Free Cached Memory*";
            this.CmdFreeMemory.Click += new System.EventHandler(this.CmdFreeMemory_Click);
            // 
            // Memory
            // 
            this.Memory.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.Memory.Location = new System.Drawing.Point(0, 105);
            this.Memory.Name = "Memory";
            this.Memory.Size = new System.Drawing.Size(240, 15);
            this.Memory.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // Copyright4
            // 
            this.Copyright4.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.Copyright4.Location = new System.Drawing.Point(10, 90);
            this.Copyright4.Name = "Copyright4";
            this.Copyright4.Size = new System.Drawing.Size(220, 15);
            this.Copyright4.Text = "Examplecountry, A1A 1A1";
            this.Copyright4.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // Copyright3
            // 
            this.Copyright3.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.Copyright3.Location = new System.Drawing.Point(10, 75);
            this.Copyright3.Name = "Copyright3";
            this.Copyright3.Size = new System.Drawing.Size(220, 15);
            this.Copyright3.Text = "1 Sample St., Exampleville,";
            this.Copyright3.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // Copyright2
            // 
            this.Copyright2.Location = new System.Drawing.Point(7, 60);
            this.Copyright2.Name = "Copyright2";
            this.Copyright2.Size = new System.Drawing.Size(220, 15);
            this.Copyright2.Text = "by Jane Example";
            this.Copyright2.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // Copyright1
            // 
            this.Copyright1.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.Copyright1.Location = new System.Drawing.Point(3, 45);
            this.Copyright1.Name = "Copyright1";
            this.Copyright1.Size = new System.Drawing.Size(230, 15);
            this.Copyright1.Text = "Copyright (c) 2006-10, Exampleville";
            this.Copyright1.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // Date
            // 
            this.Date.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.Date.Location = new System.Drawing.Point(5, 30);
            this.Date.Name = "Date";
            this.Date.Size = new System.Drawing.Size(230, 15);
            this.Date.Text = "Date*";
            this.Date.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // Version
            // 
            this.Version.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.Version.Location = new System.Drawing.Point(5, 15);
            this.Version.Name = "Version";
            this.Version.Size = new System.Drawing.Size(230, 15);
            this.Version.Text = "Version*";
            this.Version.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // ValteTia
            // 
            this.ValteTia.Font = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Bold);
            this.ValteTia.Location = new System.Drawing.Point(7, 0);
            this.ValteTia.Name = "ValteTia";
            this.ValteTia.Size = new System.Drawing.Size(220, 19);
            this.ValteTia.Text = "Pocket/Tablet CalmeVel";
            this.ValteTia.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // FormCustomize
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.Controls.Add(this.TabControl);
            this.Enabled = false;
            this.Menu = this.MainMenu;
            this.Name = "FormCustomize";
            this.Text = "FormCustomize";
            this.VisibleChanged += new System.EventHandler(this.FormCustomize_Activated);
            this.TabControl.ResumeLayout(false);
            this.TabFonts.ResumeLayout(false);
            this.TabColours.ResumeLayout(false);
            this.TabVersion.ResumeLayout(false);
            this.TabOptions.ResumeLayout(false);
            this.TabAbout.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion
        /// <summary>
        /// Palette of 48 entries drawn as a 12 by 4 grid; the constructor sizes ColourPanel for
        /// exactly 12 columns and 4 rows, so changing the count means changing that layout too.
        /// </summary>
        private static Color[] Colours = new Color[]{
            Color.FromArgb(0,0,0),Color.FromArgb(0,0,64),Color.FromArgb(0,0,128),Color.FromArgb(0,0,160),Color.FromArgb(0,0,255),
            Color.FromArgb(0,64,0),Color.FromArgb(0,64,64),Color.FromArgb(0,64,128),Color.FromArgb(0,128,0),Color.FromArgb(0,128,64),
            Color.FromArgb(0,128,128),Color.FromArgb(0,128,192),Color.FromArgb(0,128,255),Color.FromArgb(0,255,0),Color.FromArgb(0,255,64),
            Color.FromArgb(0,255,128),Color.FromArgb(0,255,255),Color.FromArgb(64,0,0),Color.FromArgb(64,0,64),Color.FromArgb(64,0,64),
            Color.FromArgb(64,0,128),Color.FromArgb(64,128,128),Color.FromArgb(128,0,0),Color.FromArgb(128,0,64),Color.FromArgb(128,0,128),
            Color.FromArgb(128,0,255),Color.FromArgb(128,64,0),Color.FromArgb(128,64,64),Color.FromArgb(128,128,0),Color.FromArgb(128,128,64),
            Color.FromArgb(128,128,128),Color.FromArgb(128,128,192),Color.FromArgb(128,128,255),Color.FromArgb(128,255,0),Color.FromArgb(128,255,128),
            Color.FromArgb(128,255,255),Color.FromArgb(192,192,192),Color.FromArgb(255,0,0),Color.FromArgb(255,0,128),Color.FromArgb(255,0,255),
            Color.FromArgb(255,128,0),Color.FromArgb(255,128,64),Color.FromArgb(255,128,128),Color.FromArgb(255,128,192),Color.FromArgb(255,128,255),
            Color.FromArgb(255,255,0),Color.FromArgb(255,255,128),Color.FromArgb(255,255,255)
        };
        /// <summary>
        /// Static, so the chosen target carries over to the next instance of the form.
        /// </summary>
        private static TColourState ColourState = TColourState.Background;
        /// <summary>
        /// One brush shared by Canvas_Paint and ColourPanel_Paint; each sets its Color before
        /// drawing rather than relying on the colour another left behind.
        /// </summary>
        private static SolidBrush Brush = new SolidBrush(User.NormalColour);
        /// <summary>
        /// Working copies of the three colours, loaded from User in the constructor and written
        /// back only in CmdOK_Click.
        /// </summary>
        private Color Background;
        private Color Highlight;
        private Color Normal;
        /// <summary>
        /// Palette cell size set in the constructor; SquareSize adds a 2 pixel gap between cells.
        /// </summary>
        private int SquareSizeWithoutMargin;
        private int SquareSize;
        /// <summary>
        /// The only font names offered; LoadFonts falls back to the first when the saved name is
        /// not among them.
        /// </summary>
        private static readonly string[] PPCFonts = new string[] { "Courier New",
                                                                        "Tahoma",
                                                                        "Verdana",
                                                                                "Times New Roman"};
        public static int DatabaseGarbageCollects = 0;
        /// <summary>
        /// Set by FormInitializeText from the message table and drawn by Canvas_Paint.
        /// </summary>
        private static string SampleText = null;
        private static string MemoryUsedText;
        /// <summary>
        /// Draws the sample text in the chosen font and size, centred horizontally: a string 100
        /// pixels wide on the 220 pixel canvas gives an offset of 60. A new Font is made on each
        /// paint and disposed at the end.
        /// </summary>
        private void Canvas_Paint(object sender, PaintEventArgs e)
        {
            Graphics Graph = e.Graphics;
            float Size = FontSize.Value;
            // Needs a selected font name; LoadFonts falls back to index 0 so there is one whenever
            // the list has entries.
            Font F = new Font((string)Fontnames.Items[Fontnames.SelectedIndex], Size, Fonts.GetFontStyle(System.Drawing.FontStyle.Regular));
            Size Sz = Graph.MeasureString(SampleText, F).ToSize();
            int Offset = (Canvas.Width - Sz.Width) / 2;
            Brush.Color = Normal;
            Graph.DrawString(SampleText, F, Brush, Offset, 0);
            F.Dispose();
            F = null;
            Graph = null;
        }
        private void CmdBackground_Click(System.Object sender, System.EventArgs e)
        {
            ColourState = TColourState.Background;
        }
        /// <summary>
        /// Resets only the working colours; nothing reaches User until OK. A null sender skips the
        /// sample refresh.
        /// </summary>
        private void CmdColourDefaults_Click(System.Object sender, System.EventArgs e)
        {
            Background = Color.White;
            Highlight = Color.Green;
            Normal = Color.Black;
            if (sender != null)
            {
                RefreshSample();
            }
        }
        private void CmdColourHighlight_Click(System.Object sender, System.EventArgs e)
        {
            ColourState = TColourState.Highlight;
        }
        private void CmdColourText_Click(System.Object sender, System.EventArgs e)
        {
            ColourState = TColourState.Normal;
        }
        private void CmdExit_Click(System.Object sender, System.EventArgs e)
        {
            CmdTerminate(DialogResult.Cancel, -1);
        }
        /// <summary>
        /// Setting size 9 raises FontSize_ValueChanged, which redraws the sample; the system font
        /// name is then selected if the list has it, otherwise the current selection stays.
        /// </summary>
        private void CmdFontDefaults_Click(System.Object sender, System.EventArgs e)
        {
            FontSize.Value = 9;
            for (int I = 0; I < Fontnames.Items.Count; I++)
            {
                if ((string)Fontnames.Items[I] == User.SystemFontname)
                {
                    Fontnames.SelectedIndex = I;
                    return;
                }
            }
        }
        private void CmdFreeMemory_Click(System.Object sender, System.EventArgs e)
        {
            // The readout is updated after freeing so it shows the figure that remains.
            FormMain.FreeMemory();
            UpdateMemory();
        }
        /// <summary>
        /// Applies each setting only where it differs from User, so unchanged values cause no font
        /// free or repaint. A size or name change frees all cached fonts, and a verse-start or bold
        /// change also flushes painted output. Settings are saved before the form ends with OK.
        /// </summary>
        private void CmdOK_Click(System.Object sender, System.EventArgs e)
        {
            float NewSize = FontSize.Value;
            bool FontChanged = false;
            if (NewSize != User.NormalFontSize)
            {
                User.NormalFontSize = NewSize;
                FontChanged = true;
            }
            if (User.Fontname != (string)Fontnames.Items[Fontnames.SelectedIndex])
            {
                User.Fontname = (string)Fontnames.Items[Fontnames.SelectedIndex];
                FontChanged = true;
            }
            if (Background != User.BackgroundColour)
            {
                User.BackgroundColour = Background;
                // The new background is also set on the main form's canvas straight away.
                FormMain.Form_Main.Canvas.BackColor = Background;
            }
            if (Normal != User.NormalColour)
            {
                User.NormalColour = Normal;
            }
            if (Highlight != User.HighlightColour)
            {
                User.HighlightColour = Highlight;
            }
            if (FontChanged)
            {
                Fonts.FreeAndNullAllFonts();
            }
            // Maps the list position back to a module by walking the configuration in the same
            // order LoadDefaultVersion used and counting only mcBible entries. I-- tests before it
            // decrements, so position 2 picks the third mcBible module met.
            int I = DefaultVersion.SelectedIndex;
            for (int J = 0; DBConfiguration.SetBibleIniIndex(J); J++)
            {
                TModuleCode ModuleCode = DBConfiguration.ModuleCode;
                if (ModuleCode == TModuleCode.mcBible)
                {
                    if (I-- == 0)
                    {
                        User.DefaultVersion = DBConfiguration.ModuleAbr;
                        break;
                    }
                }
            }
            bool RefreshRequired = false;
            if (User.StartVersesOnNewLine != OptVerseStart.Checked)
            {
                User.StartVersesOnNewLine = OptVerseStart.Checked;
                RefreshRequired = true;
            }
            if (User.BoldScreenText != OptBoldText.Checked)
            {
                User.BoldScreenText = OptBoldText.Checked;
                Fonts.FreeAndNullAllFonts();
                RefreshRequired = true;
            }
            if (RefreshRequired)
            {
                // The global qualifier is needed because inside a Form the name Paint resolves to
                // the inherited Paint event, not the ValteTia.Paint type.
                global::ValteTia.Paint.FlushAll();
            }
            User.SaveUserSettings();
            CmdTerminate(DialogResult.OK, -1);
        }
        private void CmdTerminate(DialogResult Result, int MsgId)
        {
            Common.ModalFormEnd(this, MsgId, Result);
        }
        /// <summary>
        /// Walks the grid as ColourPanel_Paint does and takes the first cell whose square, edges
        /// included, holds the point. With SquareSize 18, a click at (40, 20) misses all of row 0
        /// on y and matches cell 14, the third cell of the second row. A click on a gap line at x
        /// 18 goes to the left cell, and a click matching no cell changes nothing.
        /// </summary>
        private void ColourPanel_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            int x = 0;
            int y = 0;
            int ColourIndex = -1;
            for (int i = Colours.GetLowerBound(0); i <= Colours.GetUpperBound(0); i++)
            {
                if (x <= e.X && e.X <= x + SquareSize && y <= e.Y && e.Y <= y + SquareSize)
                {
                    ColourIndex = i;
                    break;
                }
                x += SquareSize;
                // Wraps after 12 cells: with the panel 214 wide, x reaches 216 after the twelfth
                // cell.
                if (x >= ColourPanel.Width)
                {
                    x = 0;
                    y += SquareSize;
                }
            }
            if (ColourIndex != -1)
            {
                switch (ColourState)
                {
                    case TColourState.Background:
                        Background = Colours[ColourIndex];
                        break;

                    case TColourState.Highlight:
                        Highlight = Colours[ColourIndex];
                        break;

                    case TColourState.Normal:
                        Normal = Colours[ColourIndex];
                        break;
                }
                RefreshSample();
            }
        }
        private void ColourPanel_Paint(object sender, PaintEventArgs e)
        {
            Graphics Graph = e.Graphics;
            int x = 0;
            int y = 0;
            for (int i = Colours.GetLowerBound(0); i <= Colours.GetUpperBound(0); i++)
            {
                Brush.Color = Colours[i];
                // Each square is drawn 2 pixels smaller than its step, which leaves the visible
                // gaps.
                Graph.FillRectangle(Brush, x, y, SquareSizeWithoutMargin, SquareSizeWithoutMargin);
                x += SquareSize;
                if (x >= ColourPanel.Width)
                {
                    x = 0;
                    y += SquareSize;
                }
            }
            Graph = null;
        }
        private void Fonts_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            Canvas.Invalidate();
        }
        private void FontSize_ValueChanged(object sender, System.EventArgs e)
        {
            // The background is reapplied too, so the sample shows on the working background
            // colour.
            Canvas.BackColor = Background;
            Canvas.Invalidate();
        }
        /// <summary>
        /// This runs each time the form is shown or hidden (a form shown without a window manager
        /// is never activated) and reloads the slider from the saved size, truncating it to an
        /// integer, e.g. 9.5 becomes 9.
        /// </summary>
        private void FormCustomize_Activated(object sender, System.EventArgs e)
        {
            int I = (int)User.NormalFontSize;
            FontSize.Value = I;
            UpdateMemory();
            // Reapplies the working colours to the samples each time the form's visibility
            // changes.
            RefreshSample();
        }
        /// <summary>
        /// With the designer width 226, SquareSizeWithoutMargin is 226 / 12 - 2 = 16 and SquareSize
        /// is 18, so the panel becomes 214 by 70 and, on the 232 wide tab, is centred at left 9.
        /// </summary>
        public FormCustomize()
        {
            InitializeComponent();
            FormInitializeText();
            SquareSizeWithoutMargin = ((ColourPanel.Width) / 12) - 2;
            SquareSize = SquareSizeWithoutMargin + 2;
            ColourPanel.Width = (12 * SquareSize) - 2;
            ColourPanel.Height = (4 * SquareSize) - 2;
            ColourPanel.Left = (TabColours.Width - ColourPanel.Width) / 2;
            Background = User.BackgroundColour;
            Highlight = User.HighlightColour;
            Normal = User.NormalColour;
            // When the defaults button would reach past the bottom of the tab, the list and button
            // are placed side by side: with canvas left 10 and width 220 each is 105 wide, the
            // list at left 10 and the button at 125. The version list is stretched to the tab
            // height less its top and a bottom margin equal to its left.
            if ((CmdFontDefaults.Height + CmdFontDefaults.Top) >= TabFonts.Height)
            {
                int FontWidth = (Canvas.Width - Canvas.Left) / 2;
                Fontnames.Left = Canvas.Left;
                Fontnames.Width = FontWidth;
                CmdFontDefaults.Top = Fontnames.Top;
                CmdFontDefaults.Left = Fontnames.Left + (Canvas.Width + Canvas.Left) / 2;
                CmdFontDefaults.Width = FontWidth;
                DefaultVersion.Height = TabVersion.Height - DefaultVersion.Top - DefaultVersion.Left;
            }
            UpdateMemory();
        }
        /// <summary>
        /// Takes captions by fixed index, so the message array needs at least 20 entries. It also
        /// fills both lists and the check boxes from User, so it must run after InitializeComponent
        /// has created them.
        /// </summary>
        private void FormInitializeText()
        {
            string[] Messages = SysMessages.GetMessage(TMessageId.FormCustomize);
            Text = Messages[0];
            TabFonts.Text = Messages[1];
            FontSizeLab.Text = Messages[2];
            CmdFontDefaults.Text = Messages[3];
            SampleText = Messages[4];
            TabColours.Text = Messages[5];
            CmdColourBackground.Text = Messages[6];
            CmdColourDefaults.Text = Messages[7];
            CmdColourHighlight.Text = Messages[8];
            CmdColourText.Text = Messages[9];
            HighlightSample.Text = Messages[10];
            NormalSample.Text = Messages[11];
            TabVersion.Text = Messages[12];
            DefaultVersionLab.Text = Messages[13];
            LoadDefaultVersion();
            TabAbout.Text = Messages[14];
            MemoryUsedText = Messages[15];
            CmdFreeMemory.Text = Messages[16];
            TabOptions.Text = Messages[17];
            OptVerseStart.Text = Messages[18];
            OptBoldText.Text = Messages[19];
            OptVerseStart.Checked = User.StartVersesOnNewLine;
            OptBoldText.Checked = User.BoldScreenText;
            Version.Text = FormMain.ProgramVersion;
            Date.Text = IO.ApplicationDate();
            LoadFonts();
            Common.SetFormDefaults(this);
            TabControl.SelectedIndex = 0;
            Messages = null;
        }
        /// <summary>
        /// Disposes the form if there is one and clears the caller's variable through ref; a null
        /// reference is simply left null.
        /// </summary>
        public static void FreeAndNull(ref FormCustomize Object)
        {
            if (Object != null)
            {
                Object.Dispose();
            }
            Object = null;
        }
        /// <summary>
        /// Lists titles of mcBible entries only, in configuration order, and selects the one whose
        /// abbreviation matches User.DefaultVersion; with no match the first is selected.
        /// CmdOK_Click relies on this same order.
        /// </summary>
        private void LoadDefaultVersion()
        {
            DefaultVersion.Items.Clear();
            DefaultVersion.SelectedIndex = -1;
            StringBuilder Buf = new StringBuilder(128);
            for (int Index = 0; DBConfiguration.SetBibleIniIndex(Index); Index++)
            {
                TModuleCode ModuleCode = DBConfiguration.ModuleCode;
                if (ModuleCode == TModuleCode.mcBible)
                {
                    DBConfiguration.ModuleTitleGet(Buf);
                    DefaultVersion.Items.Add(Buf.ToString());
                    if (Common.CompareModuleAbr(DBConfiguration.ModuleAbr, User.DefaultVersion))
                    {
                        // If several entries match, the last one stays selected.
                        DefaultVersion.SelectedIndex = DefaultVersion.Items.Count - 1;
                    }
                }
            }
            if (DefaultVersion.SelectedIndex == -1)
            {
                DefaultVersion.SelectedIndex = 0;
            }
            Buf = null;
        }
        private void LoadFonts()
        {
            Fontnames.Items.Clear();
            Fontnames.SelectedIndex = -1;
            for (int I = PPCFonts.GetLowerBound(0); I <= PPCFonts.GetUpperBound(0); I++)
            {
                Fontnames.Items.Add(PPCFonts[I]);
                // An exact, case-sensitive match; a saved name differing only in case is not
                // selected, and OK would then store the first name.
                if (PPCFonts[I] == User.Fontname)
                {
                    Fontnames.SelectedIndex = Fontnames.Items.Count - 1;
                }
            }
            if (Fontnames.SelectedIndex == -1)
            {
                Fontnames.SelectedIndex = 0;
            }
        }
        /// <summary>
        /// Applies the working colours to the canvas and both sample labels; the canvas text colour
        /// comes from Normal in Canvas_Paint.
        /// </summary>
        private void RefreshSample()
        {
            Canvas.BackColor = Background;
            HighlightSample.BackColor = Background;
            NormalSample.BackColor = Background;
            HighlightSample.ForeColor = Highlight;
            NormalSample.ForeColor = Normal;
            NormalSample.Invalidate();
            HighlightSample.Invalidate();
        }
        private void TabControl_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            TIndex Indx = (TIndex)TabControl.SelectedIndex;
            switch (Indx)
            {
                // Only the About tab needs work on selection, so its readout is current whenever
                // it is shown.
                case TIndex.About:
                    UpdateMemory();
                    break;
            }
        }
        /// <summary>
        /// Rounds the value from Common.GarbageCollect up to whole units of 1024: 1500 gives 2, and
        /// 2048 also gives 2.
        /// </summary>
        private void UpdateMemory()
        {
            int I = Common.GarbageCollect();
            I = (I + 1024 - 1) / 1024;
            Memory.Text = MemoryUsedText + " " + I.ToString() + "K " + "4096K (.Net)";
        }
    }
}
