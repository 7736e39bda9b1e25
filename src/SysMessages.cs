namespace ValteTia {
  using System;
  using System.Collections.Generic;
  using System.IO;
  using System.Windows.Forms;

/// <summary>
/// Routines for processing system messages
/// </summary>
// ----------------
public static class SysMessages {
  public enum TMessageClass {
    mscUndefined,
    mscControl,
    mscError,
    mscForm,
    mscHint,
    mscList,
    mscPopup,
    mscQuery,
    mscStatus,
    mscWarning,
    mscZEnd
  }
  private static readonly string LastMessage = "_ZEnd"; // Must be last entry in MessageNames
  // Array is maintained in the same sequence as TMessageId

  private static readonly string[] MessageNames = {
    "_Control",
    "_ControlBaseModules",
    "_ControlButtons",
    "_ControlRangeNames",
    "_ControlRanges",
    "_ErrorInvalidPassage",
    "_ErrorInvalidPassageForLockedProgram",
    "_ErrorLegacyImageFormat",
    "_ErrorOutOfMemory",
    "_ErrorSearchListEmpty",
    "_FormBook",
    "_FormBookmark",
    "_FormCustomize",
    "_FormImage",
    "_FormLibrary",
    "_FormNotes",
    "_FormCalmeVelParentForm",
    "_FormPassage",
    "_FormSearch",
    "_FormSelectItem",
    "_HintsCalmeVel",
    "_PopupContextMenu",
    "_PopupCalmeVel",
    "_QueryShutdown",
    LastMessage
  };

  private static readonly string[] MessageClasses = {
    G.EmptyString,
    "_Control",
    "_Error",
    "_Form",
    "_Hints",
    "_List",
    "_Popup",
    "_Query",
    "_Status",
    "_Warning",
    "_ZEnd"
  };
  private static readonly bool[] VariableLengthMessage = {
    false, // mscUndefined,
    false, // mscControl
    true , // mscError,
    false, // mscForm,
    false, // mscHint,
    true , // mscList,
    false, // mscPopup,
    true , // mscQuery,
    true , // mscStatus,
    true  // mscWarning,
  };
  private static readonly string[] CmdButtonNames = { "OK*", "Cancel*", "Exit*" }; // values of the localized menu items to translate
  private static readonly string LeftBracket = " <";
  private static readonly string RightBracket = ">";

  private static string[][] Messages;
  private static TMessageClass[] MessageClass;


  /// <summary>
  /// Pairs each "_" header line with the text lines that follow it. The text of a message is stored
  /// only when the next header is reached, so the last real message needs a header after it.
  /// </summary>
  private static void BuildMessages(List<string> MessageFile, string MessagePath) {
    if (TMessageId.LastEntry != (TMessageId)MessageNames.GetUpperBound(0) || MessageNames[(int)TMessageId.LastEntry] != LastMessage) {
      Debug.SignalError("Messages File " + MessagePath + " Dimension mismatch between TMessageId and MessageClasses");
    }
    Messages = new string[MessageNames.Length][];
    MessageClass = new TMessageClass[MessageNames.Length];

    // The final line of the file holds the checksum, not a message. It is overwritten with "_ZEnd"
    // so the last real message gets a closing header. The "_ZEnd" header itself never gets stored.
    MessageFile[MessageFile.Count - 1] = MessageNames[MessageNames.GetUpperBound(0)]; // put a dummy entry in the list so we don't have lose the last message in the list
    int iPrevMessageEntry = -1; // We are processing the previous text, so save off the pointer to that to be processed when we find we found the next message
    int iSequenceNumber = -1; // We want to check MessageNames sequence and MessageFile sequence as we read the file
    int iNextEntry = -1;
    for (int i = 0; i < MessageFile.Count; i++) {
      string S = MessageFile[i];
      if (IsNewMessage(S)) { // we just found a new message, so it is time to save off the previous one
        iSequenceNumber++;
        // A sequence mismatch is reported but loading goes on. Entries are still filled in file
        // order, so a missing or extra header shifts every later message.
        if (MessageNames[iSequenceNumber] != S) {
          Debug.SignalErrorContinue("Messages File " + MessagePath + " Sequence Error at Message " + MessageNames[iSequenceNumber]);
        }
        if (iPrevMessageEntry != -1) {
          MessageClass[++iNextEntry] = GetMessageClassFromHeader(MessageFile[iPrevMessageEntry]);
          // Error, list, query and status messages come back as one joined string. The other
          // classes keep one array element per line.
          if (VariableLengthMessage[(int)MessageClass[iNextEntry]]) {
            Messages[iNextEntry] = BuildVariableLengthMessage(MessageFile, iPrevMessageEntry + 1, i - 1);
          } else {
            Messages[iNextEntry] = BuildFixedLengthMessage(MessageFile, iPrevMessageEntry + 1, i - 1);
          }
        }
        iPrevMessageEntry = i;
      }
    }
  }
  private static string[] BuildFixedLengthMessage(List<string> MessageFile, int StartOfMessageText, int EndofMessageText) {
    // An empty range gives a zero-length array. This happens when two headers are adjacent: the
    // start is one past the end.
    int Dimension = EndofMessageText - StartOfMessageText + 1;
    string[] Msg = new string[Dimension];
    int iNextEntry = 0;
    for (int i = StartOfMessageText; i <= EndofMessageText; i++) {
      Msg[iNextEntry++] = MessageFile[i];
    }
    return Msg;
  }
  /// <summary>
  /// Lines are joined with a trailing space after each one, so the result always ends in a space.
  /// With no lines, Msg[0] stays null.
  /// </summary>
  private static string[] BuildVariableLengthMessage(List<string> MessageFile, int StartOfMessageText, int EndofMessageText) {
    string[] Msg = new string[1];
    for (int i = StartOfMessageText; i <= EndofMessageText; i++) {
      Msg[0] += MessageFile[i] + " ";
    }
    return Msg;
  }
  /// <summary>
  /// Returns true only when the menu text matches one of CmdButtonNames. The replacement is taken
  /// from the ControlButtons message at the same position, so both lists must keep the same order.
  /// </summary>
  public static bool AssignDefaultCmdButtonCaptions(MenuItem MenuItem) { // Assign pre-defined captions that are stored in CmdButtonCaptions
  // if the caption is one of the defajult captions then assign it and we are done
  // if the caption is not one of the default captions, then return false so the caller can handle it
    int iField = Common.LookupWord(MenuItem.Text, CmdButtonNames);
    if (iField != -1) {
      MenuItem.Text = GetMessage(TMessageId.ControlButtons) [iField];
      return true;
    }
    return false;
  }
  public static void Dispose() {
    for (int i = Messages.GetLowerBound(0); i <= Messages.GetUpperBound(0); i++) {
      // The "_ZEnd" slot is never filled.
      if (Messages[i] == null) {
        continue;
      }
      for (int j = Messages[i].GetLowerBound(0); j <= Messages[i].GetUpperBound(0); j++) {
        Messages[i][j] = null;
      }
    }
    Messages = null;
    MessageClass = null;
  }
  public static string[] GetMessage(TMessageId MessageId) {
    return Messages[(int)MessageId];
  }

  private static TMessageClass GetMessageClassFromHeader(string S) {
    // Starts at 1 to skip the empty undefined entry, which would match any header. The first
    // prefix that matches wins.
    for (int i = MessageClasses.GetLowerBound(0) + 1; i <= MessageClasses.GetUpperBound(0); i++) {
      // Substring throws if the header is shorter than the class prefix being tested.
      if (MessageClasses[i] == S.Substring(0, MessageClasses[i].Length)) {
        return (TMessageClass)i;
      }
    }
    return TMessageClass.mscUndefined;    
  }
  private static string GetMessageFilename(string DBPath) {
    string ApplicationDirectory = IO.ApplicationDirectory();
    string[] Filenames = IO.DirectoryFilenames(ApplicationDirectory, "Messages.*");
    return Path.Combine(DBPath, Filenames[0]);
  }
  /// <summary>
  /// Load order matters: the checksum is checked first, then comments are stripped, then messages
  /// are built. The checksum covers the raw lines, comments included.
  /// </summary>
  public static void  Initialize(string DBPath) {
    if (MessageNames.GetUpperBound(0) != (int)TMessageId.LastEntry) {
      Debug.SignalError("Mismatch in Form Names in", DBPath);
    }
    List<string> MessageFile;
    string MessagePath = GetMessageFilename(DBPath);
    if (!IO.LoadFromFile(out MessageFile, MessagePath)) {
      Debug.SignalError("Unable to open message file: ", MessagePath);
    }

    // A bad checksum is only reported; the file is still used.
    if (!VerifyMessageFileCrc(MessageFile)) {
      Debug.SignalErrorContinue("Corrupted Message File CRC ", MessagePath);
    }
    StripComments(MessageFile);
    BuildMessages(MessageFile, MessagePath);
    for (int i = 0; i < MessageFile.Count; i++) {
      MessageFile[i] = null;
    }
    MessageFile = null;
  }
  /// <summary>
  /// Returns the position of "//", or -1. A "//" anywhere in the line, even inside text, counts as
  /// a comment.
  /// </summary>
  private static int IsCommentLine(string S) {
    return S.IndexOf("//");
  }
  private  static bool IsNewMessage(string S) {
    if (S.Length < 1) {
      return false;
    }
    return (S[0] == '_');
  }
  /// <summary>
  /// ModalFormCount is raised for as long as the box is shown, so the rest of the app can tell a
  /// modal dialog is open.
  /// </summary>
  public static bool Query(string MessageText, string Caption) {
    Common.ModalFormCount++;
    bool Result = (ShowBox(MessageText, Caption, MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.OK);
    Common.ModalFormCount--;
    return Result;
  }
  /// <summary>
  /// Only the first line of the message is shown. A non-empty modifier is appended in brackets, for
  /// example "text &lt;abc&gt;".
  /// </summary>
  public static void ShowErrorMessage(TMessageId MessageId, string Modifier, string Caption) {
    Common.ModalFormCount++;
    string[] Msg = GetMessage(MessageId);
    string FormattedText;
    if (string.IsNullOrEmpty(Modifier)) {
      FormattedText = Msg[0];
    } else {
      FormattedText = Msg[0] + LeftBracket + Modifier + RightBracket;
    }
    ShowBox(FormattedText, Caption, MessageBoxButtons.OK, MessageBoxIcon.Hand);
    Common.ModalFormCount--;
  }
  public static void ShowMessage(string MessageText, string Caption) {
    Common.ModalFormCount++;
    ShowBox(MessageText, Caption, MessageBoxButtons.OK, MessageBoxIcon.Hand);
    Common.ModalFormCount--;
  }
  /// <summary>
  /// The box has no owner. On the device the form that had the keyboard gets it back when the box
  /// closes; here no window would have it, so that form is given the focus again.
  /// </summary>
  private static DialogResult ShowBox(string MessageText, string Caption, MessageBoxButtons Buttons, MessageBoxIcon Icon) {
    Form Focused = null;
    foreach (Form Form in Application.OpenForms) {
      if (Form.ContainsFocus) {
        Focused = Form;
      }
    }
    DialogResult Result = MessageBox.Show(MessageText, Caption, Buttons, Icon, MessageBoxDefaultButton.Button1);
    if (Focused != null) {
      Focused.Focus();
    }
    return Result;
  }
  private static void StripComments(List<string> Messages) {
    // Walks backwards so RemoveAt does not shift lines that have not been visited yet. Only lines
    // that contained "//" and end up empty are removed; blank lines without "//" are kept.
    for (int i = Messages.Count - 1; i >= 0; i--) {
      int Index = IsCommentLine(Messages[i]);
      if (Index >= 0) {
        if (Index == 0) {
          Messages[i] = string.Empty;
        } else {
          // Cuts at Index, so only the comment and the blanks before it are dropped.
          Messages[i] = Messages[i].Substring(0, Index).TrimEnd(null);
        }
        if (string.IsNullOrEmpty(Messages[i])) {
          Messages.RemoveAt(i);
        }
      }
    }
  }
  private static bool VerifyMessageFileCrc(List<string> Messages) {
    int CRC = 2310;
    int t = 4222;
    // Skips the last line, which carries the stored checksum. Trailing whitespace is trimmed in
    // place, so later steps see the trimmed lines.
    for (int i = 0; i <= Messages.Count - 2; i++) {
      string S = Messages[i].TrimEnd(null);
      if (S != Messages[i]) {
        Messages[i] = S;
      }
      for (int j = 0; j < S.Length; j++) {
        // Each character is narrowed to its low byte and weighted by a step-increasing multiplier.
        // The result is masked to 28 bits so the sum stays non-negative.
        CRC = ((byte)S[j] * ++t + CRC) & 0x0fffffff;
      }
    }
    string S2 = MsgCRCCreator(CRC) + MsgCRCCreator(CRC ^ 0x0fffffff);
    // The first two encoded characters are dropped and the next seven are compared with characters
    // 8 to 14 of the last line. A last line shorter than 15 characters throws.
    S2 = S2.Substring(2, 7);
    string CRCString = Messages[Messages.Count - 1].Substring(8, 7);
    return (S2 == CRCString);
  }
  /// <summary>
  /// Encodes a value as printable characters, one per division by 29, each in the range 37 to 123.
  /// Zero gives an empty string.
  /// </summary>
  private static string MsgCRCCreator(int CRC) {
    string R = "";
    while (CRC > 0) {
      int CRC2 = CRC % 87 + 37;
      R += ((char)CRC2);
      CRC /= 29;
    }
    return R;
  }
}
}
