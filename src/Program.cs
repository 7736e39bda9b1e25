/*
 * Runs FormMain as the message loop; an escaping exception is shown, then user settings are saved
 * if DBConfiguration.UDPath is set, ignoring save failures.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace ValteTia {
internal static class Program {
  /// <summary>
  ///  The main entry point for this program
  /// </summary>

  [MTAThread]
  static void Main() {
    try {
        Application.Run(new FormMain());
    }
    catch (Exception e) {
      ValteTia.Debug.ShowError(e, "Generic Exception Handler");
      try {
        if (ValteTia.DBConfiguration.UDPath != null) {
          ValteTia.User.SaveUserSettings();
        }
      }
      catch {}
    }
  }
}
}
