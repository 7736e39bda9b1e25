/*
 * Shows a module's library as a tree of headings in one form that is hidden rather than closed, so
 * it can be used again. FormLibraryInitialize gets the library text from the LibCtl cache or from
 * the module's database. It builds the tree with LoadLibraryTree and returns the shared instance
 * from FormMain. Choosing a node that carries a hyperlink pushes a history state, stores the link
 * in the static _Hypertext and ends the modal form. The caller then reads the link and the form
 * through FormLibraryTerminate. Node selections are ignored until FormLibraryOpen sets
 * FormLibraryOpenFlg, which each tree load clears.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Text;
using System.ComponentModel;
using System.Drawing;

namespace ValteTia {


  public class FormLibrary : Form {
    /// <summary>
    /// Cache entry keyed by module abbreviation and note index, holding that note's library text as
    /// read from the database.
    /// </summary>
    public struct TLibCtl {
      public string ModuleAbr;
      public int ModuleIndex;
      public StringBuilder LibraryText;
    }
    public const int SystemLibraryIndex = 0;
    private IContainer components;
    private MainMenu MainMenu;
    private TreeView LibraryTree;
    private MenuItem CmdExit;
    /// <summary>
    /// Cleared at the start of CmdOK_Click and by FreeAndNull, and set to this instance only once a
    /// hyperlink node is accepted.
    /// </summary>
    private static Form Form;
    public static readonly string SystemDictionary = "PPCDct";
    public static readonly string SystemLibrary = "PPCLib";
    /// <summary>
    /// Filled by FindLibrary, searched by IsLibraryLoaded and emptied only by
    /// FreeAndNullAllLibraries.
    /// </summary>
    private static List<TLibCtl> LibCtl = new List<TLibCtl>();
    private static string _ModuleAbr;
    private static int _ModuleItem;
    private StringBuilder _Text = new StringBuilder(64);
    /// <summary>
    /// Static, so the chosen link stays readable through FormLibraryTerminate after the form ends.
    /// </summary>
    private static StringBuilder _Hypertext = new StringBuilder(64);
    private StringBuilder _HyperText = new StringBuilder(64);
    private static readonly string LibraryIndicator = "$Library";
    private static bool FormLibraryOpenFlg = false;

    protected override void Dispose(bool disposing) {
      if (disposing && components != null) {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    private void InitializeComponent() {
      this.MainMenu = new MainMenu();
      this.CmdExit = new MenuItem();
      this.LibraryTree = new TreeView();
      this.SuspendLayout();
      // 
      // MainMenu
      // 
      this.MainMenu.MenuItems.Add(this.CmdExit);
      // 
      // CmdExit
      // 
      this.CmdExit.Text = "Exit*";
      this.CmdExit.Click += new EventHandler(this.CmdExit_Click);
      // 
      // LibraryTree
      // 
      this.LibraryTree.Dock = DockStyle.Fill;
      this.LibraryTree.Location = new Point(0, 0);
      this.LibraryTree.Name = "LibraryTree";
      this.LibraryTree.Size = new Size(240, 268);
      this.LibraryTree.TabIndex = 0;
      this.LibraryTree.AfterSelect += new TreeViewEventHandler(this.LibraryTree_AfterSelect);
      // 
      // FormLibrary
      // 
      this.AutoScaleDimensions = new SizeF(96F, 96F);
      this.AutoScaleMode = AutoScaleMode.Dpi;
      this.AutoScroll = true;
      this.ClientSize = new Size(240, 268);
      this.Controls.Add(this.LibraryTree);
      this.Enabled = false;
      this.Menu = this.MainMenu;
      this.Name = "FormLibrary";
      this.Text = "Library*";
      this.Closed += new EventHandler(this.FormLibrary_Closed);
      this.Closing += new CancelEventHandler(this.Library_Closing);
      this.ResumeLayout(false);
    }

    // -------------   Public Methods   -------------

    private void AddNodeToParent(TreeNodeCollection Parent, TreeNode TreeNode) {
      Parent.Add(TreeNode);
    }

    /// <summary>
    /// Tag is set only when G.IsStringAssigned accepts the link, and CmdOK_Click treats an untagged
    /// node as a heading.
    /// </summary>
    private TreeNode BuildNode(string Text, string Hyperlink) {
      TreeNode Node = new TreeNode(Text);
      if (G.IsStringAssigned(Hyperlink)) {
        Node.Tag = Hyperlink;
      }
      return Node;
    }
    private static void ClearLibraryControlEntry(TLibCtl LibCtl) {
      LibCtl.ModuleAbr = null;
      LibCtl.LibraryText = null;
    }
    private void CmdExit_Click(object sender, EventArgs e) {
      // Ends the form with Cancel and message id -1, leaving Form as it was.
      History.Pop(History.Trace.Pop_FormLibrary);
      CmdTerminate(DialogResult.Cancel, -1);
    }
    private void CmdOK_Click(object sender, EventArgs e) {
      Form = null;
      TreeNode Node = LibraryTree.SelectedNode;
      if (Node == null) {
        CmdExit_Click(sender, e);
        return;
      }
      // A node with no link only toggles open or shut and the form stays up. The selection is
      // cleared so that picking the same node again raises AfterSelect again.
      if (Node.Tag == null) {
        if (Node.IsExpanded) {
        Node.Collapse();
        } else {
          Node.Expand();
        }
        LibraryTree.SelectedNode = null;
        Node = null;
        return;
      }
      History.PushCurrentModalState(History.THistoryType.LibraryIndex, _ModuleAbr, _ModuleItem,
                                    History.Trace.PushCurrentModalState_FormLibrary);
      Common.Assign(_Hypertext, (string)Node.Tag);
      Form = this;
      CmdTerminate(DialogResult.OK, G.WM_FormLibrary);
    }
    private void CmdTerminate(DialogResult Result, int MsgId) {
      Common.ModalFormEnd(this, MsgId, Result);
    }
    /// <summary>
    /// Uses the cached text when IsLibraryLoaded finds the module and index. Otherwise, if
    /// DBConfiguration knows the module, it loads the note and caches it. Returns null for an
    /// unknown module.
    /// </summary>
    private static StringBuilder FindLibrary(string ModuleAbr, int ModuleIndex) {
      int iFound = IsLibraryLoaded(ModuleAbr, ModuleIndex);
      StringBuilder LibraryText = null;
      if (iFound != -1) {
        LibraryText = LibCtl[iFound].LibraryText;
      } else { // Load Library from Database
        if (DBConfiguration.FindModuleAbr(ModuleAbr)) {
          Database Database = DBConfiguration.GetDatabaseForModule(ModuleAbr);
          StringBuilder S = Database.GetTextForNote(ModuleIndex);
          TLibCtl Item = new TLibCtl();
          Item.ModuleAbr = ModuleAbr;
          Item.ModuleIndex = ModuleIndex;
          // The cache gets its own copy of S, sized to fit, while the caller receives S itself.
          Item.LibraryText = new StringBuilder(S.Length);
          Item.LibraryText.Append(S);
          LibCtl.Add(Item);
          LibraryText = S;
          S = null;
          ClearLibraryControlEntry(Item);
          Database = null;
        }
      }
      return LibraryText;
    }
    private void FormInitializeText() {
      string[] MessageLines = SysMessages.GetMessage(TMessageId.FormLibrary);
      Text = MessageLines[0];
      Common.SetFormDefaults(this);
      MessageLines = null;
    }
    
    public FormLibrary() {
      InitializeComponent();
      FormInitializeText();
    }
    
    /// <summary>
    /// On success it records the module and item for the history push in CmdOK_Click. Without
    /// library text it resets them and returns null.
    /// </summary>
    public static FormLibrary FormLibraryInitialize(string ModuleAbr, int ModuleItem) {
      StringBuilder LibraryText = FindLibrary(ModuleAbr, ModuleItem);
      if (LibraryText != null) {
        _ModuleAbr = ModuleAbr;
        _ModuleItem = ModuleItem;
        FormLibrary FormLibrary = FormMain.Form_Library;
        FormLibrary.LoadLibraryTree(LibraryText);
        LibraryText = null;
        return FormLibrary;
      }
      _ModuleAbr = G.EmptyString;
      _ModuleItem = -1;
      return null;
    }
    public static void FormLibraryOpen() { // invoked from FormMain when bringing the document up the first time
      FormLibraryOpenFlg = true; // flag is so when we bring the library up for the first time, expand the current reference that was last in context
    }
    public static Form FormLibraryTerminate(out StringBuilder Hypertext) {
      Hypertext = _Hypertext;
      return Form;
    }
    /// <summary>
    /// With a null argument only the reference is cleared, and the cache is kept.
    /// </summary>
    public static void FreeAndNull(ref FormLibrary Object) {
      Form = null;
      if (Object != null) {
        Object._Text = null;
        Object._HyperText = null;
        Object.FormLibrary_Closed(null,null);
        Object.Dispose();
        FreeAndNullAllLibraries();
      }
      Object = null;
    }
    private static void FreeAndNullAllLibraries() {
      while(LibCtl.Count > 0) {
        TLibCtl LibraryEntry = LibCtl[0];
        ClearLibraryControlEntry(LibraryEntry);
        LibCtl.RemoveAt(0);
      }
    }
    private void FormLibrary_Closed(object sender, EventArgs e) {
    }
    /// <summary>
    /// True when Common.TokenSubstring reports a positive length and the text at the returned Left
    /// matches LibraryIndicator.
    /// </summary>
    public static bool IsLibrary(StringBuilder Text) {
      int Left;
      int Length = Common.TokenSubstring(Text, 0, 0, out Left);
      bool Result = false;
      if (Length > 0) {
        Result = (Common.Compare(Text, Left, LibraryIndicator)) == 0;
      }
      return Result;
    }
    /// <summary>
    /// Every entry is scanned without stopping, so the last match wins, and -1 means none matched.
    /// </summary>
    public static int IsLibraryLoaded(string ModuleAbr, int ModuleIndex) {
      int iFound = -1;
      for (int i = 0; i < LibCtl.Count; i++) {
        if (ModuleIndex == LibCtl[i].ModuleIndex && Common.CompareModuleAbr(ModuleAbr, LibCtl[i].ModuleAbr)) {
          iFound = i;
        }
      }
      return iFound;
    }
    public static bool IsSystemDictionary(string ModuleAbr) {
      return Common.CompareModuleAbr(ModuleAbr, SystemDictionary);
    }
    public static bool IsSystemLibrary(string ModuleAbr) {
      return Common.CompareModuleAbr(ModuleAbr, SystemLibrary);
    }
    /// <summary>
    /// Closing is cancelled and the form only hidden, so the FormMain.Form_Library instance
    /// survives until FreeAndNull disposes it.
    /// </summary>
    private void Library_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
      e.Cancel = true;
      this.Hide();
    }
    private void LibraryTree_AfterSelect(object sender, TreeViewEventArgs e) {
      if (FormLibraryOpenFlg) {
        CmdOK_Click(null, e);
      }
    }
    /// <summary>
    /// Each record ends with CarriageGroupSeparator. Its leading spaces set the depth at two per
    /// level, its text runs up to the first HyperLinkIndicator, and its link lies between that and
    /// the next one.
    /// </summary>
    private void LoadLibraryTree(StringBuilder LibraryText) {
      const char CarriageGroupSeparator = '\uFF47';
      const char HeirarchyIndicator = ' ';
      const char HyperLinkIndicator = '\uFF51';
      int Level = 0;
      int TextIndex = -1;
      int TextLength = -1;
      int HyperTextIndex = -1;
      int HyperTextLength = -1;
      int NumberOfLeadingSpaces = 0;
      bool FinishedLeadingSpaces = false;
      FormLibraryOpenFlg = false; // default to no autoexpand in case there is no Library imbedded in the file
      
      // LevelParent[k] holds the collection that takes nodes of level k, with the root collection
      // at index 0.
      List<TreeNodeCollection> LevelParent =  new List<TreeNodeCollection>(8);
      LibraryTree.Nodes.Clear();
      LevelParent.Add(LibraryTree.Nodes);
      TreeNode Node;
      
      // Parsing begins just past the first separator, so text before it belongs to no node.
      int i = Common.Pos(CarriageGroupSeparator, LibraryText) + 1;
      for (; i <LibraryText.Length; i++) {
        char chr = LibraryText[i];
        if (chr != HeirarchyIndicator) {
          FinishedLeadingSpaces = true;
        }
        switch(chr) {
          case CarriageGroupSeparator:                    
            _Text.Length = 0;
            // No hyperlink was seen, so the text runs up to the separator.
            if (TextLength == -1) {
              TextLength = i - TextIndex;
            }
            if (TextIndex != -1) {
              Common.Assign(_Text, LibraryText, TextIndex, TextLength);
            }
            _HyperText.Length = 0;
            if (HyperTextIndex != -1) {
              Common.Assign(_HyperText, LibraryText, HyperTextIndex, HyperTextLength);
            }
            Level = NumberOfLeadingSpaces/2;
            
            Node = BuildNode(_Text.ToString(), _HyperText.ToString());
            
            // Example with levels 0,1,1,0: the stack becomes [root,A], then [root,A,B], is trimmed
            // to [root,A] for the second level 1 record and then to [root] for the last level 0
            // record. A record more than one level deeper than the last goes under the newest
            // shallower node.
            while((LevelParent.Count-1) > Level) {
              LevelParent.RemoveAt(LevelParent.Count-1);
            }
            AddNodeToParent(LevelParent[LevelParent.Count-1], Node);
            if ((Level) >= (LevelParent.Count-1)) {
              LevelParent.Add(Node.Nodes);
            }
            
            TextLength = -1;
            HyperTextIndex = -1;
            HyperTextLength = -1;
            TextIndex = -1;
            NumberOfLeadingSpaces = 0;
            FinishedLeadingSpaces = false;
            break;
          case HeirarchyIndicator:
            if (FinishedLeadingSpaces) {
              break;
            }
            NumberOfLeadingSpaces++;
            break;            
          // Example with a record starting at index 10 as two spaces, Intro, a blank, indicator,
          // a1, indicator, separator. TextIndex is 12, and the indicator at 18 gives
          // HyperTextIndex 19 and TextLength 5. The one at 21 gives HyperTextLength 2, and the
          // separator at 22 adds Intro at level 1.
          case HyperLinkIndicator:
            if (HyperTextIndex == -1) {
              HyperTextIndex = i + 1;
              // The character just before the indicator, the blank between text and link, is left
              // out of the node text.
              TextLength = i - 1 - TextIndex;
            } else {
              // A third or later indicator in one record is ignored.
              if (HyperTextLength != -1) {
                break;
              }
              HyperTextLength = i - HyperTextIndex;
            }      
            break;          
          default:
            if (TextIndex == -1) {
              TextIndex = i;
            }
            break;
        }
      }
      // Text after the last separator never becomes a node, since nodes are built only at a
      // separator.
      LevelParent = null;
      if (LibraryTree.Nodes.Count > 0) {
        LibraryTree.Nodes[0].Expand();
      }  
      Common.PostUserMessage(G.WM_FormLibraryOpen);
    }
  }
}
