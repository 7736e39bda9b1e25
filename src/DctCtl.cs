/*
 * Answers dictionary key queries from a DBHyperIndex when HyperIndex is set, and otherwise from
 * the parallel arrays _BinaryKeys and _TextKeys. Each accessor checks HyperIndex first, so that
 * object replaces the arrays when it exists.
 */
using System;
using System.Text;
using System.Windows.Forms;
namespace ValteTia {
/// <summary>Summary description for DctCtl.</summary>
public class DctCtl : BaseClass
{
/// <summary>
/// One shared buffer: each call to TextKeys without HyperIndex overwrites the text returned by the
/// previous call.
/// </summary>
private StringBuilder _TextKey = new StringBuilder(64);
public string ModuleAbr = null;
public int ModuleIndex = 0;
public DBHyperIndex HyperIndex = null;
public string[] Modules = null;
public int[] _BinaryKeys = null;
public string[] _TextKeys = null;

public int BinaryKeys(int Index)
{
   if (HyperIndex != null) { return HyperIndex.Key(Index); }
   else return _BinaryKeys[Index];
}


/// <summary>
/// Without HyperIndex, the count comes from _BinaryKeys, so _TextKeys needs at least as many
/// entries.
/// </summary>
public int Count()
{
   if (HyperIndex != null) { return HyperIndex.Count; }
   else return _BinaryKeys.Length;
}

protected override void Dispose(bool Disposing)
{
   if (!Disposed)
   {
      ModuleAbr=null;
      Modules=null;
      DBHyperIndex.FreeAndNull(ref HyperIndex);
      _BinaryKeys=null;
      _TextKeys=null;
      _TextKey=null;

      Disposed=true;
   }
}

public static void FreeAndNull(ref DctCtl Object)
{
   if (Object != null)
   {
      Object.Dispose();
      Object = null;
   }
}

public bool IsPrimaryIndexEntry(int Index)
{
   if (HyperIndex != null) { return HyperIndex.IsPrimaryIndexEntry(Index); }
   else {
      // A text key is a primary entry when it starts with a space; an empty key never is.
      if (_TextKeys[Index].Length > 0) { return _TextKeys[Index][0] == ' '; }
      return false;
   }
}

public StringBuilder TextKeys(int Index)
{
   if (HyperIndex != null) { return HyperIndex.Line(Index); }
   else {
      Common.Assign(_TextKey, _TextKeys[Index]);
      return _TextKey;
   }
}
} // Class DctCtl
}
