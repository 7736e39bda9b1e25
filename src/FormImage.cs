/*
 * Shows one image note in a panel and pans across it by tapping. A picture box in the panel
 * switches between a full-canvas stretched copy of the image and a small preview in the
 * bottom-right corner. LoadImage must run before the form paints: it loads the note's file into
 * the static ImageFile and resets the pan state. A tap takes three steps: MouseUp stores the point
 * and sets Reposition, Click invalidates the panel, and Paint moves the origin through
 * PositionImage before drawing. The bitmap and pan fields are static, so every instance shares
 * them.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace ValteTia
{
    public class FormImage : Form
    {
        private const char ImageSuffix = 'i';
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.MainMenu MainMenu;
        private System.Windows.Forms.MenuItem CmdExit;
        private System.Windows.Forms.MenuItem CmdFill;
        private System.Windows.Forms.Panel Canvas;
        private System.Windows.Forms.PictureBox PictureBox;
        /// <summary>
        /// Pan state shared by the mouse, paint and load handlers: the last tap point, and the
        /// image pixel drawn at the panel's top-left. Reposition asks the next paint to recompute
        /// that pixel.
        /// </summary>
        private static int MouseX;
        private static int MouseY;
        private static int OriginX;
        private static int OriginY;
        private static bool Reposition;
        /// <summary>
        /// Also assigned to PictureBox.Image, so both names refer to one bitmap and disposing
        /// either frees it.
        /// </summary>
        private static Bitmap ImageFile = null;
        private static readonly string OlbImage = "Image";
        /// <summary>
        /// Appended to the module path for modules that are not binary, giving the folder searched
        /// for image files.
        /// </summary>
        private static readonly string ControlDirectory = "00";
        private static readonly string AnyImageType = ".*";

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.MainMenu = new System.Windows.Forms.MainMenu();
            this.CmdExit = new System.Windows.Forms.MenuItem();
            this.CmdFill = new System.Windows.Forms.MenuItem();
            this.Canvas = new System.Windows.Forms.Panel();
            this.PictureBox = new System.Windows.Forms.PictureBox();
            this.Canvas.SuspendLayout();
            this.SuspendLayout();
            // 
            // MainMenu
            // 
            this.MainMenu.MenuItems.Add(this.CmdExit);
            this.MainMenu.MenuItems.Add(this.CmdFill);
            // 
            // CmdExit
            // 
            this.CmdExit.Text = "Exit*";
            this.CmdExit.Click += new System.EventHandler(this.CmdExit_Click);
            // 
            // CmdFill
            // 
            this.CmdFill.Text = "Fill*";
            this.CmdFill.Click += new System.EventHandler(this.CmdFill_Click);
            // 
            // Canvas
            // 
            this.Canvas.Controls.Add(this.PictureBox);
            this.Canvas.Dock = System.Windows.Forms.DockStyle.Fill;
            this.Canvas.Location = new System.Drawing.Point(0, 0);
            this.Canvas.Name = "Canvas";
            this.Canvas.Size = new System.Drawing.Size(240, 268);
            this.Canvas.Click += new System.EventHandler(this.Canvas_Click);
            this.Canvas.Paint += new System.Windows.Forms.PaintEventHandler(this.Canvas_Paint);
            this.Canvas.MouseUp += new System.Windows.Forms.MouseEventHandler(this.Canvas_MouseUp);
            // 
            // PictureBox
            // 
            this.PictureBox.BackColor = System.Drawing.SystemColors.HighlightText;
            this.PictureBox.Location = new System.Drawing.Point(181, 218);
            this.PictureBox.Name = "PictureBox";
            this.PictureBox.Size = new System.Drawing.Size(50, 50);
            this.PictureBox.Click += new System.EventHandler(this.PictureBox_Click);
            // 
            // FormImage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.Controls.Add(this.Canvas);
            this.Enabled = false;
            this.Menu = this.MainMenu;
            this.Name = "FormImage";
            this.Text = "FormImage";
            this.Canvas.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private void Canvas_Click(object sender, EventArgs e)
        {
            Canvas.Invalidate();
        }

        private void Canvas_MouseUp(object sender, MouseEventArgs e)
        {
            // Only records the tap point for the next paint; the following Click invalidates, and
            // the Paint handler pans using this point.
            MouseX = e.X;
            MouseY = e.Y;
            Reposition = true;
        }

        private void Canvas_Paint(object sender, PaintEventArgs e)
        {
            // Only the first repaint after a tap or a load moves the origin; any other repaint
            // draws the image where it is.
            if (Reposition)
            {
                OriginX = PositionImage(MouseX, OriginX, ImageFile.Width, Canvas.Width);
                OriginY = PositionImage(MouseY, OriginY, ImageFile.Height, Canvas.Height);
                Reposition = false;
            }
            Graphics Graphics = e.Graphics;
            // Drawing at the negated origin puts pixel (OriginX, OriginY) at the panel corner. A
            // negative origin, as for a centred small image, moves the image right or down
            // instead.
            Graphics.DrawImage(ImageFile, -OriginX, -OriginY);
            Graphics = null;
        }

        private void CmdExit_Click(object sender, EventArgs e)
        {
            if (PictureBox.Image != null)
            {
                // The picture box and ImageFile share one bitmap, so a single Dispose frees it and
                // both references are cleared.
                PictureBox.Image.Dispose();
                PictureBox.Image = null;
                ImageFile = null;
            }
            History.Pop(History.Trace.Pop_FormImage);
            CmdTerminate(DialogResult.Cancel, -1);
        }

        private void CmdFill_Click(object sender, EventArgs e)
        {
            // Toggles the same way as tapping the picture box: a full-canvas box becomes the
            // corner preview, and any other size becomes full-canvas.
            MinimizePictureBox(PictureBox.Width == Canvas.Width);
            IsImageLargerThanScreen(ImageFile);
        }

        private void CmdTerminate(DialogResult Result, int MsgId)
        {
            Common.ModalFormEnd(this, MsgId, Result);
        }

        public FormImage()
        {
            InitializeComponent();
            PictureBox.SizeMode = PictureBoxSizeMode.StretchImage;
            string[] FormStrings = SysMessages.GetMessage(TMessageId.FormImage);
            Text = FormStrings[0];
            CmdFill.Text = FormStrings[1];
            FormStrings = null;
            Common.SetFormDefaults(this);
            // Built hidden; it is shown modally only after an image has loaded.
            Visible = false;
        }

        public static void FreeAndNull(ref FormImage Object)
        {
            if (Object != null)
            {
                // ImageFile is static, so it is disposed together with the form here.
                if (ImageFile != null)
                {
                    ImageFile.Dispose();
                    ImageFile = null;
                }
                Object.Dispose();
            }
            Object = null;
        }

        public static bool IsImage(string ModuleAbr)
        {
            return Common.CompareModuleAbr(ModuleAbr, OlbImage);
        }

        private bool IsImageLargerThanScreen(Bitmap ImageFile)
        {
            return (ImageFile.Width > Canvas.Width) || (ImageFile.Height > Canvas.Height);
        }

        public bool LoadImage(string ModuleAbr, int NoteNmbr, string Caption)
        {
            bool Result = false;
            Database Database = DBConfiguration.GetDatabaseForModule(ModuleAbr);
            string Path;
            if (Database.DBVersionClass.IsModuleBinary)
            {
                Path = Database.ModulePath;
            }
            else
            {
                Path = Database.ModulePath + ControlDirectory;
            }
            string FileName = Common.MakeNoteFileNameString(ImageSuffix, NoteNmbr) + AnyImageType;
            // Only the first matching file is used when several image types exist for the same
            // note.
            string[] Files = IO.DirectoryFilenames(Path, FileName);
            if (Files.Length > 0)
            {
                string File = Files[0];
                Common.GarbageCollect();
                string Suffix = System.IO.Path.GetExtension(File);
                // Files with the .Olb extension get the legacy-format message and are never passed
                // to Bitmap.
                if (Common.CompareText(Suffix, ".Olb"))
                {
                    SysMessages.ShowErrorMessage(TMessageId.ErrorLegacyImageFormat, File, Text);
                }
                else
                {
                    try
                    {
                        ImageFile = new Bitmap(System.IO.Path.Combine(Path, File));
                        Result = true;
                    }
                    catch (OutOfMemoryException)
                    {
                        SysMessages.ShowErrorMessage(TMessageId.ErrorOutOfMemory, File, Text);
                    }
                    catch (ArgumentException)
                    {
                        // A file that is not a readable image.
                        SysMessages.ShowErrorMessage(TMessageId.ErrorLegacyImageFormat, File, Text);
                    }
                }
                File = null;
                if (Result)
                {
                    // Each new image starts at the top-left corner with no pending tap; the first
                    // paint places it.
                    OriginX = 0;
                    OriginY = 0;
                    MouseX = 0;
                    MouseY = 0;
                    Reposition = true;
                    Text = Caption;
                    PictureBox.Image = ImageFile;
                    // An image larger than the canvas starts as a corner preview, so the panned
                    // view stays visible. A smaller one fills the canvas, stretched.
                    MinimizePictureBox(IsImageLargerThanScreen(ImageFile));
                }
            }
            Database = null;
            Files = null;
            Path = null;
            return Result;
        }

        private void MinimizePictureBox(bool MinimizeImage)
        {
            if (MinimizeImage)
            {
                // Example: a 240 by 268 canvas gives a 48 by 53 preview at left 192, top 215,
                // flush with the bottom-right corner.
                PictureBox.Width = Canvas.Width / 5;
                PictureBox.Height = Canvas.Height / 5;
                PictureBox.Top = Canvas.Height - PictureBox.Height;
                PictureBox.Left = Canvas.Width - PictureBox.Width;
            }
            else
            {
                PictureBox.Width = Canvas.Width;
                PictureBox.Height = Canvas.Height;
                PictureBox.Top = 0;
                PictureBox.Left = 0;
            }
        }

        private void PictureBox_Click(object sender, EventArgs e)
        {
            MinimizePictureBox(PictureBox.Width == Canvas.Width);
        }

        /// <summary>
        /// Returns the new offset for one axis. An image no larger than the canvas gets a negative
        /// offset that centres it: canvas 240 and image 100 give -70, so the image is drawn 70
        /// pixels in. A larger image moves two thirds of the canvas toward the tapped half and is
        /// clamped. For canvas 240, image 600, origin 0 and tap 200, the increment is 160; 400 &gt;
        /// 240, so the origin becomes 160. A tap at 100 gives -160, clamped to 0.
        /// </summary>
        private int PositionImage(int MouseA, int OriginA, int ImageA, int CanvasA)
        {
            int Result = OriginA;
            if (ImageA <= CanvasA)
            {
                Result = -((CanvasA - ImageA) / 2);
            }
            else
            {
                int Increment = (CanvasA * 2) / 3;
                Result += (MouseA * 2) > CanvasA ? Increment : -Increment;
                if (Result < 0)
                {
                    Result = 0;
                }
                // Keeps the view from running past the far edge. It runs after the zero clamp, and
                // because the image is larger than the canvas here, the result stays non-negative.
                if ((Result + CanvasA) > ImageA)
                {
                    Result = ImageA - CanvasA;
                }
            }
            return Result;
        }
    }
}
