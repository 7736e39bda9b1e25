/*
 * Drives the library tree, the book and dictionary indexes and the picture form through the
 * handlers that keys, taps and menu items reach, then checks what the forms show. The helpers
 * build on each other: CloseForms ends owned forms, ChooseInLibrary opens the library with the key
 * 3 and selects a tree node by title, OpenBookIndex does both and returns the index form, and
 * ChooseInBookIndex selects an index row by its caption. Most tests start and end with CloseForms,
 * so that a form one test leaves visible doesn't change what the next one finds. Private controls
 * and fields of the forms are reached by name through Ui.Get and Ui.Call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Xunit;

namespace ValteTia.Tests
{
    /// <summary>
    /// The library PPCLib, the book Book with its $Index note, and the map module MapAtlas with
    /// its pictures, used as a person would: toolbar, tabs, the library tree, the book index and
    /// the picture form.
    /// </summary>
    public class LibraryTests
    {
        /// <summary>
        /// Looked up by name on every access, so each use reads the tree control the library form
        /// holds at that moment.
        /// </summary>
        private static TreeView Tree { get { return (TreeView)Ui.Get(FormMain.Form_Library, "LibraryTree"); } }

        /// <summary>Hides the forms a test left open, as their Exit would, without the history.</summary>
        private static void CloseForms()
        {
            Ui.Pump();
            Ui.Run(() =>
            {
                // The forms are collected first and ended in a second loop, so no form is ended
                // while Application.OpenForms is being enumerated.
                List<Form> Open = new List<Form>();
                foreach (Form Form in Application.OpenForms)
                    if (Form != Ui.Main && Form.Visible && Form.Owner != null) Open.Add(Form);
                foreach (Form Form in Open)
                    Common.ModalFormEnd(Form, -1, DialogResult.Cancel);
            });
            Ui.Pump();
        }

        /// <summary>Opens the library with the key 3 and chooses the item of that title.</summary>
        private static void ChooseInLibrary(string Title)
        {
            // The three false flags are passed as they stand; only the key 3 matters here.
            Ui.Run(() => Ui.Call(Ui.Main, "FormMain_HotKeys", Keys.D3, false, false, false));
            Ui.Pump();
            Ui.Run(() =>
            {
                TreeNode Found = null;
                // Depth-first walk with an explicit stack, so nodes at every level are searched,
                // not only the top ones.
                Stack<TreeNode> Nodes = new Stack<TreeNode>();
                foreach (TreeNode Node in Tree.Nodes) Nodes.Push(Node);
                while (Nodes.Count > 0)
                {
                    TreeNode Node = Nodes.Pop();
                    // A later match overwrites an earlier one, so with duplicate titles the node
                    // visited last is chosen.
                    if (Node.Text == Title) Found = Node;
                    foreach (TreeNode Child in Node.Nodes) Nodes.Push(Child);
                }
                // The title is the failure message, so a failing test names the item it could not
                // find.
                Assert.True(Found != null, Title);
                Tree.SelectedNode = Found;
            });
            Ui.Pump();
        }

        /// <summary>Chooses the row of the open book index, as a tap on it does.</summary>
        private static void ChooseInBookIndex(string ModuleAbr, string Caption)
        {
            Ui.Run(() =>
            {
                // The index form must already be open, because the assertion requires it to be
                // visible; callers open it first through the library.
                FormBook Book = FormBook.FormBookInitialize(ModuleAbr, -1);
                Assert.True(Book.Visible);
                ListBox Index = (ListBox)Ui.Get(Book, "Index");
                // Captions are compared trimmed; if several rows match, the last one stays
                // selected.
                for (int i = 0; i < Index.Items.Count; i++)
                    if (Index.Items[i].ToString().Trim() == Caption) Index.SelectedIndex = i;
            });
            Ui.Pump();
        }

        /// <summary>
        /// Only "Book" maps to the reader's title; any other abbreviation chooses the atlas item.
        /// </summary>
        private static FormBook OpenBookIndex(string ModuleAbr)
        {
            CloseForms();
            ChooseInLibrary(ModuleAbr == "Book" ? "The Patriarchs, a short reader" : "Bible Atlas");
            return Ui.Run(() => FormBook.FormBookInitialize(ModuleAbr, -1));
        }

        /// <summary>
        /// Captions are returned in list order, so position i of the result matches position i of
        /// the form's pointer list.
        /// </summary>
        private static List<string> Rows(FormBook Book)
        {
            return Ui.Run(() =>
            {
                List<string> Result = new List<string>();
                foreach (object Item in ((ListBox)Ui.Get(Book, "Index")).Items) Result.Add(Item.ToString().Trim());
                return Result;
            });
        }

        private static bool ImageShown
        {
            // True only when the picture form is visible and its picture box actually holds an
            // image.
            get { return Ui.Run(() => FormMain.Form_Image.Visible && ((PictureBox)Ui.Get(FormMain.Form_Image, "PictureBox")).Image != null); }
        }

        // ------------------------------ Jobs ------------------------------

        [Fact]
        public void TheKey3OpensTheLibraryTreeOfPPCLib()
        {
            CloseForms();
            Ui.Run(() => Ui.Call(Ui.Main, "FormMain_HotKeys", Keys.D3, false, false, false));
            Ui.Pump();
            Assert.True(Ui.Run(() => FormMain.Form_Library.Visible));
            // The three top-level headings, trimmed and joined with single spaces, in tree order.
            Assert.Equal("Books Dictionaries Maps", Ui.Run(() =>
            {
                List<string> Top = new List<string>();
                foreach (TreeNode Node in Tree.Nodes) Top.Add(Node.Text.Trim());
                return string.Join(" ", Top.ToArray());
            }));
            CloseForms();
        }

        [Fact]
        public void EnteringTheBooksTabWithNoBookOpenOpensTheLibrary()
        {
            CloseForms();
            Ui.Run(() =>
            {
                // AV goes on the first window, the book tab selection is cleared to -1 so no book
                // is open, and only then is the Books tab entered; this order is what makes the
                // library open.
                Ui.Main.SelectWindowsTabForModule(WindowId.FirstWindowId, "AV");
                Ui.Main.TabBooks.SelectedIndex = -1;
                Ui.Main.WndBaseTabSheet.SelectedIndex = (int)WindowId.Books;
            });
            Ui.Pump();
            Assert.True(Ui.Run(() => FormMain.Form_Library.Visible));
            CloseForms();
        }

        [Fact]
        public void ALibraryItemOpensTheBooksIndex()
        {
            FormBook Book = OpenBookIndex("Book");
            Assert.True(Ui.Run(() => Book.Visible));
            Assert.Equal("Book Index", Ui.Run(() => Book.Text));
            // The rows include sections of the reader as well as its headings.
            Assert.Contains("Jacob at Bethel", Rows(Book));
            CloseForms();
        }

        [Fact]
        public void ALibraryItemShowsASectionOnTheBooksTab()
        {
            CloseForms();
            // A section title chosen straight from the tree shows its text on the Books tab
            // without going through the index.
            ChooseInLibrary("The Covenant under the Stars");
            Assert.Equal("Book", Ui.Run(() => Ui.Main.FindCurrentModuleAbr()));
            Assert.Contains("count the stars", Ui.ShownText(WindowId.Books));
            CloseForms();
        }

        [Fact]
        public void ALibraryItemOpensADictionaryIndexThatShowsItsEntries()
        {
            CloseForms();
            ChooseInLibrary("English Dictionary");
            FormBook Index = Ui.Run(() => FormBook.FormBookInitialize("Dictionary", -1));
            Assert.Equal("Dictionary Index", Ui.Run(() => Index.Text));
            // An entry of the dictionary index switches to the Dictionaries window and shows the
            // entry there.
            ChooseInBookIndex("Dictionary", "light (noun)");
            Assert.Equal(WindowId.Dictionaries, Ui.Run(() => Ui.Main.FindCurrentWindow()));
            Assert.Equal("Dictionary", Ui.Run(() => Ui.Main.FindCurrentModuleAbr()));
            Assert.Contains("brightness of the sun", Ui.ShownText(WindowId.Dictionaries));
            CloseForms();
        }

        [Fact]
        public void ChoosingASectionInTheBookIndexShowsItOnTheBooksTab()
        {
            OpenBookIndex("Book");
            ChooseInBookIndex("Book", "The Wells of Isaac");
            // Choosing a section hides the index form again.
            Assert.False(Ui.Run(() => FormBook.FormBookInitialize("Book", -1).Visible));
            Assert.Equal(WindowId.Books, Ui.Run(() => Ui.Main.FindCurrentWindow()));
            Assert.Contains("Rehoboth", Ui.ShownText(WindowId.Books));
            CloseForms();
        }

        [Fact]
        public void AMapChosenInTheAtlasShowsItsPictureAndFillAndTapsMoveIt()
        {
            OpenBookIndex("MapAtlas");
            ChooseInBookIndex("MapAtlas", "The Journey of Abram");
            Assert.True(ImageShown);
            Ui.Run(() =>
            {
                FormImage Image = FormMain.Form_Image;
                PictureBox Box = (PictureBox)Ui.Get(Image, "PictureBox");
                Panel Canvas = (Panel)Ui.Get(Image, "Canvas");
                // The test map is 480 pixels wide.
                Assert.Equal(480, Box.Image.Width);
                // The map is larger than the screen: it starts as a corner thumbnail, and Fill
                // makes the picture box fill the canvas.
                Assert.True(Box.Width < Canvas.Width);
                ((MenuItem)Ui.Get(Image, "CmdFill")).PerformClick();
                Assert.Equal(Canvas.Width, Box.Width);
                // A tap on the right half moves the picture left.
                Ui.Call(Image, "Canvas_MouseUp", Canvas, new MouseEventArgs(MouseButtons.Left, 1, Canvas.Width - 5, 5, 0));
                // Canvas_Paint needs a PaintEventArgs, so it gets the graphics of an off-screen
                // bitmap of the canvas's size; OriginX is read only after that paint has run
                // following the tap.
                using (System.Drawing.Bitmap Shot = new System.Drawing.Bitmap(Canvas.Width, Canvas.Height))
                using (System.Drawing.Graphics G = System.Drawing.Graphics.FromImage(Shot))
                    Ui.Call(Image, "Canvas_Paint", Canvas, new PaintEventArgs(G, Canvas.ClientRectangle));
                Assert.True((int)Ui.Get(Image, "OriginX") > 0);
            });
            CloseForms();
        }

        [Fact]
        public void AMapRepaintWithNoTapLeavesItWhereItIsAndTheGraphicsToTheFramework()
        {
            OpenBookIndex("MapAtlas");
            ChooseInBookIndex("MapAtlas", "The Journey of Abram");
            Ui.Run(() =>
            {
                FormImage Image = FormMain.Form_Image;
                Panel Canvas = (Panel)Ui.Get(Image, "Canvas");
                using (System.Drawing.Bitmap Shot = new System.Drawing.Bitmap(Canvas.Width, Canvas.Height))
                using (System.Drawing.Graphics G = System.Drawing.Graphics.FromImage(Shot))
                {
                    // One PaintEventArgs is used for both paints, as the framework would reuse one
                    // graphics surface.
                    PaintEventArgs E = new PaintEventArgs(G, Canvas.ClientRectangle);
                    Ui.Call(Image, "Canvas_MouseUp", Canvas, new MouseEventArgs(MouseButtons.Left, 1, Canvas.Width - 5, 5, 0));
                    Ui.Call(Image, "Canvas_Paint", Canvas, E);
                    // The framework still draws with its graphics after the handler.
                    G.Clear(System.Drawing.Color.White);
                    // X is the position after the first paint, which has applied the tap; the
                    // second paint, with no new tap, must leave it unchanged.
                    int X = (int)Ui.Get(Image, "OriginX");
                    // A tap on the thumbnail repaints the canvas with no tap on it.
                    Ui.Call(Image, "PictureBox_Click", null, EventArgs.Empty);
                    Ui.Call(Image, "Canvas_Paint", Canvas, E);
                    Assert.Equal(X, (int)Ui.Get(Image, "OriginX"));
                }
            });
            CloseForms();
        }

        [Fact]
        public void ASeeMapLinkInTheAtlasShowsThePicture()
        {
            CloseForms();
            ChooseInLibrary("About the maps");
            Assert.Equal("MapAtlas", Ui.Run(() => Ui.Main.FindCurrentModuleAbr()));
            // The link text in the shown section is tapped; the picture it names should open.
            Ui.Tap(WindowId.Books, "see map 1");
            Assert.True(ImageShown);
            CloseForms();
        }

        [Fact]
        public void APictureLinkToTheAtlasFromABookShowsThePicture()
        {
            CloseForms();
            ChooseInLibrary("The Covenant under the Stars");
            // A number above 1000000 names a picture of the module the link names.
            Ui.Run(() => typeof(FormMain).Assembly.GetType("ValteTia.ProcHypertext").GetMethod("ProcessHypertext")
                .Invoke(null, new object[] { new StringBuilder("see MapAtlas 1000002"), Ui.Main }));
            // The picture number in the link opens the atlas picture directly from a book section.
            Assert.True(ImageShown);
            CloseForms();
        }

        [Fact]
        public void TheBookIndexOffersTheAtlasMaps()
        {
            OpenBookIndex("Book");
            // This caption in the Book index points to an atlas map and opens it as a picture.
            ChooseInBookIndex("Book", "The Lands of the Patriarchs");
            Assert.True(ImageShown);
            CloseForms();
        }

        // ------------------------------ Rules ------------------------------

        [Fact]
        public void TheLibraryTreeKeepsItsLevelsTitlesAndLinks()
        {
            CloseForms();
            // The system library is opened straight through its initializer with 0, without the
            // hot key.
            Ui.Run(() => FormLibrary.FormLibraryInitialize(FormLibrary.SystemLibrary, 0));
            Ui.Run(() =>
            {
                TreeNode Books = Tree.Nodes[0];
                Assert.Equal(3, Tree.Nodes.Count);
                // Headings carry no Tag; items carry their link as the Tag.
                Assert.Null(Books.Tag);
                TreeNode Reader = Books.Nodes[0];
                // The title ends before the blank that stands before the link mark.
                Assert.Equal("The Patriarchs, a short reader", Reader.Text);
                // The link part, split off from the title, becomes the node's Tag.
                Assert.Equal("see Book 0", Reader.Tag);
                Assert.Equal(4, Reader.Nodes.Count);
                Assert.Equal("see Book 4", Reader.Nodes[3].Tag);
                // Back from level 2 to level 1 under the next heading.
                Assert.Equal("see MapAtlas 1", Tree.Nodes[2].Nodes[1].Tag);
                // The map item is a leaf: nothing in the library sits below it.
                Assert.Empty(Tree.Nodes[2].Nodes[1].Nodes);
            });
            // Text that begins with $Library counts as a library; text that begins with $Index
            // does not.
            Assert.True(FormLibrary.IsLibrary(new StringBuilder("$Library \uff47")));
            Assert.False(FormLibrary.IsLibrary(new StringBuilder("$Index \uff47")));
        }

        [Fact]
        public void TheBookIndexReadsItsModulesPointersAndHeadings()
        {
            FormBook Book = OpenBookIndex("Book");
            // The index lists its modules in this order: the book itself, then the images.
            Assert.Equal(new[] { "Book", "Image" }, ((List<string>)Ui.Get(Book, "Modules")).ToArray());
            List<int> Pointers = (List<int>)Ui.Get(Book, "ModuleIndexPtrs");
            List<string> Captions = Rows(Book);
            // There is one pointer per row, so a caption's position also indexes its pointer.
            Assert.Equal(Pointers.Count, Captions.Count);
            // A heading's pointer is 0; an atlas picture row carries 100002.
            Assert.Equal(0, Pointers[Captions.IndexOf("Part Two: Isaac and Jacob")]);
            Assert.Equal(100002, Pointers[Captions.IndexOf("The Journey of Abram")]);
            // A heading has no section of its own: choosing it shows the next section.
            ChooseInBookIndex("Book", "Part Two: Isaac and Jacob");
            Assert.Contains("Rehoboth", Ui.ShownText(WindowId.Books));
            CloseForms();
        }

        [Fact]
        public void APictureInTheLegacyFormatIsReportedAndNotShown()
        {
            OpenBookIndex("MapAtlas");
            ChooseInBookIndex("MapAtlas", "The Tribes of Israel (old format)");
            Assert.False(Ui.Run(() => FormMain.Form_Image.Visible));
            // RemoveAll returns how many messages it removed: exactly one must name the old format
            // and the file, and removing it keeps it out of later tests' message checks.
            Assert.Equal(1, Ui.Messages.RemoveAll(M => M.Contains("old format") && M.Contains("i00003.Olb")));
            CloseForms();
        }
    }
}
