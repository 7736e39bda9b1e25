using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace ValteTia
  {
  /// <summary>The entire collection of keys for one Hyper note file.</summary>
  public partial class DBHyperIndex : BaseClass
    {
    private const int DataModulus = 64;
    public const int MaximumEntryLength = DataModulus;
    private const char ModuleSuffix = ']';

    private List<string> ModuleAbrs;
    public int Count;
    private int IndexDataOffsetInBytes;
    private byte[] IndexData;
    #region Private routines
    protected override void Dispose(bool Disposing)
      {
      if (!Disposed)
        {
        if (ModuleAbrs != null)
          ModuleAbrs.Clear();
        ModuleAbrs = null;
        IndexData = null;
        // Always do this last: - 
        Disposed = true;
        }
      }

    public static void FreeAndNull(ref DBHyperIndex Object)
      {
      // Ensure that the object and its data are destroyed.
      if (Object != null)
        {
        Object.Dispose();
        Object = null;
        }
      }

    private static void HyperPaths(
      string ModuleAbr,
      int IndexNumber,
      out string BinaryPath,
      out string TextPath)
      {
      // Both paths stay empty when the module abbreviation is not configured.
      BinaryPath = G.EmptyString;
      TextPath = G.EmptyString;
      if (DBConfiguration.FindModuleAbr(ModuleAbr))
        {
        string Directory = Common.MakeNotePathName(
          ModuleAbr,
          IndexNumber).ToString();
        string Pfx =
          System.IO.Path.Combine(
          Directory,
          Common.MakeNoteFileName('y', IndexNumber).ToString());
        BinaryPath = Pfx + BinarySuffix;
        TextPath = Pfx + TextSuffix;
        Directory = null;
        Pfx = null;
        }
      }

    #endregion Private routines
    #region Public routines
    /// <summary>Establishes whether a given binary and text index exist.</summary>
    public static Boolean IsHyperIndex(
      string ModuleAbr,
      int IndexNumber)
      {
      string Bin;
      string Text;
      HyperPaths(
        ModuleAbr,
        IndexNumber,
        out Bin,
        out Text);
      // The index counts as present only when both the binary and the text file exist.
      Boolean Result = IO.FileExists(Bin) &&
        IO.FileExists(Text);
      Bin = null;
      Text = null;
      return Result;
      }
    /// <summary>Returns true if this is a primary hypertext entry.</summary>
    public Boolean IsPrimaryIndexEntry(int Index)
      {
      int LengthInChar;
      int Offset = LineOffset(Index, out LengthInChar);
      // Only the low byte of the first character is read; a leading space marks a secondary entry
      // and anything else marks a primary one.
      char Selector = (char)IndexData[Offset];
      return Selector != ' ';
      }
    private static StringBuilder DataLine =
      new StringBuilder(MaximumEntryLength);
    private static readonly string BinarySuffix = ".Dat";
    private static readonly string TextSuffix = ".Ext";
    private static readonly string ModulePrefix = "  [";
    /// <summary>Returns the Unicode characters that comprise the 
    /// 'Index'th string.</summary>
    public StringBuilder Line(int Index)
      {
      int LengthInChar;
      int Offset = LineOffset(Index, out LengthInChar);
      // DataLine is one static buffer shared by every instance, so the returned builder is
      // overwritten by the next call to Line and must be copied before keeping it.
      DataLine.Length = 0;
      for (int I = Offset;
        I < Offset + (LengthInChar * 2);
        I = I + (2))
        {
        int Low = IndexData[I];
        int High = IndexData[I + 1];
        // Each character is stored as two bytes, low byte first.
        DataLine.Append((char)(Low + (High << 8)));
        }
      // If the module number is non-zero, append the 
      // module as a suffix.
      int ModuleNumber = Key(Index) / G.NoteFileModulus;
      if (ModuleNumber > 0)
        {
        DataLine.Append(ModulePrefix);
        DataLine.Append(ModuleAbrs[ModuleNumber]);
        DataLine.Append(ModuleSuffix);
        }
      return DataLine;
      }
    private int LineOffset(int Index, out int LengthInChar)
      {
      // Split the packed offset and length of the 'Index'th entry.
      int IndexOut = OffsetAndLength(Index);
      // The packed value holds a character count below 64 in its low part and a character offset
      // above it; e.g. 6405 gives 5 characters starting at character 100.
      LengthInChar = (IndexOut % DataModulus);
      IndexOut = IndexOut / DataModulus;
      // The offset counts UTF-16 characters, so it is doubled to bytes and shifted past the start
      // of the index data in IndexData.
      IndexOut = (IndexOut * 2) + IndexDataOffsetInBytes;
      return IndexOut;
      }

    /// <summary>Loads the binary index (a count, then the keys, then the packed offsets and
    /// lengths, then the UTF-16 key text) and the module list of the text file, one a line,
    /// this module's own first.</summary>
    public Boolean Open(
      string ModuleAbr,
      int IndexNumber)
      {
      string Bin;
      string Text;
      HyperPaths(
        ModuleAbr,
        IndexNumber,
        out Bin,
        out Text);
      if (!(IO.FileExists(Bin) &&
        IO.LoadFromFile(out ModuleAbrs, Text)))
        return false;
      IndexData = IO.ReadFileIntoMemory(Bin, 0);
      if (IndexData == null)
        return false;
      Count = BitConverter.ToInt32(IndexData, 0);
      IndexDataOffsetInBytes = G.IntSize * (1 + 2 * Count);
      return true;
      }
    /// <summary>The 'Index'th key: module number * 100000 + note number.</summary>
    public int Key(int Index)
      {
      return BitConverter.ToInt32(IndexData, G.IntSize * (1 + Index));
      }
    private int OffsetAndLength(int Index)
      {
      return BitConverter.ToInt32(IndexData, G.IntSize * (1 + Count + Index));
      }

    public String[] Modules()
      {
      return ModuleAbrs.ToArray();
      }
    #endregion Public routines
    #region Constructors and destructors
    public DBHyperIndex()
      {
      }
    #endregion Constructors and destructors
    }
  }
