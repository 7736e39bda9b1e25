/*
 * Wraps one file stream at a time for text or binary reading and writing, and adds static helpers
 * for paths, directories and whole-file loads and saves. Open sanitizes the path, creates the
 * reader or writer the eFileMode needs, and on success registers the instance in the static
 * OpenFiles list. Dispose closes the stream and takes the instance out of that list, so
 * CloseAllOpenFiles can shut every registered file. The static LoadFromFile, SaveToFile and
 * ReadFileIntoMemory helpers each create an IO, open it, read or write, then release it with
 * Close. Suspend and Activate close a file and later reopen it with the same path and mode.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace ValteTia
{
    /// <summary>
    /// Each instance tracks one open file. A successful Open clears the inherited Disposed flag, so
    /// an instance closed by Suspend can be opened again.
    /// </summary>
    public class IO : BaseClass
    {
        /// <summary>
        /// Only the reader or writer matching the open mode is created and the others stay null, so
        /// a method meant for another mode throws inside its try block and returns false.
        /// </summary>
        private FileStream fileStream;
        private StreamReader streamReader;
        private StreamWriter streamWriter;
        private BinaryReader binaryReader;
        private BinaryWriter binaryWriter;
        /// <summary>
        /// Holds the sanitized path of the open or last opened file, for error messages and for
        /// Suspend.
        /// </summary>
        private string filePath;
        /// <summary>
        /// Holds NotOpen whenever no file is open. DisposeFile reads it to choose which flushes to
        /// do, and Activate reopens only when it is NotOpen.
        /// </summary>
        private eFileMode fileMode;
        /// <summary>
        /// A successful Open adds the instance here and Dispose removes it, so CloseAllOpenFiles
        /// can reach files still open. The 20 is only the list's starting capacity.
        /// </summary>
        private static List<IO> OpenFiles = new List<IO>(20);  //OpenFiles used for safety close on carshs

        /// <summary>
        /// Set only by Suspend and read only by Activate.
        /// </summary>
        private string SuspendFilePath;                        //Suspend file path
        private eFileMode SuspendFileMode;                     //Suspend file mode

        /// <summary>
        /// Cached once for use by CreateValidFileName.
        /// </summary>
        private static readonly char[] InvalidPathChars = Path.GetInvalidPathChars();   //Invalid path characters

        /// <summary>
        /// When a file is already open this returns true without doing anything. Reopening goes
        /// through Open, so OutputText and OutputBinary files are recreated empty by
        /// FileMode.Create, and every reopened stream starts again at its initial position.
        /// </summary>
        public bool Activate()
        {
            bool Result = true;

            if (fileMode == eFileMode.NotOpen)
            {
                Result = Open(SuspendFilePath, SuspendFileMode);
                if (!Result)
                    SysMessages.ShowMessage("Unable to active file: " + SuspendFilePath, "IO.Activate");
            }

            return Result;   //indicate if open
        }  //used to reactive on restart

        /// <summary>
        /// Reads the creation time of the executable under DBConfiguration.HDPath twice, once for
        /// the long date and once for the short time, and joins the two with a space.
        /// </summary>
        public static string ApplicationDate()
                              => File.GetCreationTime(Path.Combine(DBConfiguration.HDPath, "ValteTia.exe")).ToLongDateString() + " " +
                                 File.GetCreationTime(Path.Combine(DBConfiguration.HDPath, "ValteTia.exe")).ToShortTimeString();

        /// <summary>
        /// Uses the location of the executing assembly, so the result is the folder holding this
        /// assembly, not the current working directory.
        /// </summary>
        public static string ApplicationDirectory()
                              => Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);

        /// <summary>
        /// Disposes the instance and sets the caller's variable to null, so the caller is left with
        /// no reference to the closed object.
        /// </summary>
        public static void Close(ref IO IOCtl)
                          => FreeAndNull(ref IOCtl);


        /// <summary>
        /// Works from the end of the list. Dispose normally removes the entry itself, and the
        /// Remove that follows takes it out when Dispose did not, so each pass shrinks the list and
        /// the loop ends.
        /// </summary>
        public static void CloseAllOpenFiles()
        {
            IO IOCtl;
            while (OpenFiles.Count > 0)
            {
                IOCtl = OpenFiles[OpenFiles.Count - 1];
                IOCtl.Dispose();
                _ = OpenFiles.Remove(IOCtl);
            }
            OpenFiles.Clear();  //because things are not being removed as they should.
        }

        /// <summary>
        /// Replaces every invalid path character with '_'. Each pass finds the first invalid
        /// character and Replace changes all its occurrences, so the loop runs once per distinct
        /// invalid character. A path with none comes back unchanged.
        /// </summary>
        private static string CreateValidFileName(string PathName)
        {
            string ValidPathName = PathName;

            int index;
            while ((index = ValidPathName.IndexOfAny(InvalidPathChars)) >= 0)
                ValidPathName = ValidPathName.Replace(ValidPathName[index], '_');

            return ValidPathName;
        }

        /// <summary>
        /// A path ending in a directory separator gives an empty file name, and GetDirectoryName
        /// then drops the separator, e.g. 'C:\Data\' is tested as 'C:\Data'. Any other path is
        /// tested exactly as given.
        /// </summary>
        public static bool DirectoryExists(string DirectoryPath)
        {
            //we could have been given a filename so check we have a directory.
            if (Path.GetFileName(DirectoryPath).Length == 0) //if we have a directory then no filename will be returned.
                DirectoryPath = Path.GetDirectoryName(DirectoryPath);
            return Directory.Exists(DirectoryPath);
        }

        /// <summary>
        /// Any exception from Directory.GetFiles, such as a missing directory, yields an empty
        /// array rather than an error. Names are sorted with the default string comparer.
        /// </summary>
        public static string[] DirectoryFilenames(string DirectoryPath, string FilePattern)
        {
            string[] Names;

            try
            {
                Names = Directory.GetFiles(DirectoryPath, FilePattern);
            }
            catch
            {
                Names = new string[0];
            }

            // Strips the directory part so only bare names such as 'a.txt' remain.
            for (int X = Names.GetLowerBound(0); X <= Names.GetUpperBound(0); X++)
                Names[X] = Path.GetFileName(Names[X]);
            Array.Sort(Names);
            return Names;
        }

        public static string[] DirectoryNames(string DirectoryPath) => DirectoryNames(DirectoryPath, "*.*");

        /// <summary>
        /// Unlike DirectoryFilenames, this does not catch exceptions from Directory.GetDirectories,
        /// so a missing or unreadable directory throws to the caller. Results are bare, sorted
        /// names.
        /// </summary>
        private static string[] DirectoryNames(string DirectoryPath, string DirectoryPattern)
        {
            var Names = Directory.GetDirectories(DirectoryPath, DirectoryPattern);
            for (int X = Names.GetLowerBound(0); X <= Names.GetUpperBound(0); X++)
                Names[X] = Path.GetFileName(Names[X]);
            Array.Sort(Names);
            return Names;
        }

        /// <summary>
        /// Does the same work whatever Disposing is. Cleanup runs once and only when a stream
        /// exists, and Disposed is set even when no stream was open.
        /// </summary>
        protected override void Dispose(bool Disposing)     //appears to be all things to dispose
        {
            if (!Disposed)
            {
                if (fileStream != null)
                {
                    // DisposeFile still needs the old fileMode and writers in order to flush, so
                    // the mode and references are cleared only after it returns.
                    DisposeFile(true);
                    fileMode = eFileMode.NotOpen;
                    streamReader = null;
                    streamWriter = null;
                    binaryReader = null;
                    binaryWriter = null;
                    OpenFiles.Remove(this);  //here to cover processes that adjust the set of files to remove
                }
            }
            Disposed = true;
        }

        /// <summary>
        /// Sets fileStream to null only if Close succeeds. An exception from flushing or closing is
        /// caught, reported when ShowError is true, and leaves fileStream set.
        /// </summary>
        private void DisposeFile(bool ShowError)
        {
            try
            {
                // Writers are flushed before the stream is closed so buffered data reaches the
                // file. Modes that can write also flush the stream itself. The stream is closed
                // even when a flush fails.
                try
                {
                    if (fileMode != eFileMode.NotOpen)
                    {
                        if (streamWriter != null) streamWriter.Flush();
                        if (binaryWriter != null) binaryWriter.Flush();
                        if (fileMode == eFileMode.AppendText || fileMode == eFileMode.OutputBinary || fileMode == eFileMode.OutputText || fileMode == eFileMode.UpdateBinary)
                            fileStream.Flush();
                    }
                }
                finally
                {
                    fileStream.Close();
                }
                fileStream = null;
            }
            catch (Exception E)
            {
                if (ShowError)
                    Debug.ShowError(E, "IO.Dispose: Error closing file: <" + filePath + ">");
            }
        }

        /// <summary>
        /// Returns true whenever File.Delete raises no exception. File.Delete does not throw for a
        /// missing file, so deleting a file that is not there also returns true.
        /// </summary>
        public static bool FileDelete(string PathName)
        {
            bool Result = false;

            try
            {
                File.Delete(PathName);

                Result = true;
            }
            catch (Exception E)
            {
                Debug.ShowError(E, "IO.FileDelete: Error deleting file: " + PathName);
            }

            return Result;
        }

        /// <summary>
        /// File.Exists returns false rather than throwing for bad or inaccessible paths, so the
        /// catch covers only unexpected failures.
        /// </summary>
        public static bool FileExists(string FileName)
        {
            bool Result = false;

            try
            {
                Result = File.Exists(FileName);
            }
            catch (Exception E)
            {
                Debug.ShowError(E, "IO.FileExists: File: " + FileName);
            }

            return Result;
        }

        /// <summary>
        /// Returns -1 when the length cannot be read, e.g. for a missing file, because
        /// FileInfo.Length throws then. The long length is cast to int.
        /// </summary>
        public static int FileLength(string FileName)
        {
            int Result = -1;

            try
            {
                FileInfo FInfo = new FileInfo(FileName);
                Result = (int)FInfo.Length;
                FInfo = null;
            }
            catch (Exception E)
            {
                Debug.ShowError(E, "IO.FileLength: Error getting file length: " + FileName);
            }

            return Result;
        }

        /// <summary>
        /// Compares without regard to case by lowering both names with the current culture.
        /// </summary>
        private static bool FileNameCompare(string PathName1, string PathName2)
                             => PathName1.ToLower() == PathName2.ToLower();

        /// <summary>
        /// A null reference is set to null again without any call on it.
        /// </summary>
        private static void FreeAndNull(ref IO Object)
        {
            if (Object != null)
                Object.Dispose();
            Object = null;
        }

        /// <summary>
        /// Returns true while lines remain. At end of stream ReadLine gives null, so DataLine comes
        /// back null and the result is false. On a read error DataLine is reset to G.EmptyString
        /// and the result is also false. LoadFromFile loops on this result.
        /// </summary>
        public bool GetLine(out string DataLine)
        {
            bool Result = false;

            DataLine = G.EmptyString;

            try
            {
                DataLine = streamReader.ReadLine();
                Result = !(DataLine == null);
            }
            catch (Exception E)
            {
                Debug.ShowError(E, "IO.GetLineA: Error reading data for file: " + filePath);
                DataLine = G.EmptyString;
            }
            return Result;
        }

        /// <summary>
        /// Returns null at end of stream and G.EmptyString when ReadLine throws, so callers test
        /// for null to detect the end.
        /// </summary>
        public string GetLine()
        {
            string Result = G.EmptyString;
            try
            {
                Result = streamReader.ReadLine();
            }
            catch (Exception E)
            {
                Debug.ShowError(E, "IO.GetLineB: Error reading data for file: " + filePath);
            }
            return Result;
        }

        /// <summary>
        /// Runs the same cleanup as Dispose when an unclosed instance is collected.
        /// </summary>
        ~IO() => Dispose(false);

        /// <summary>
        /// Lines are kept as read, without trimming. Data is null and the result false when Open
        /// fails, e.g. for a missing file, while an empty file gives an empty list and true. The IO
        /// is closed on both paths.
        /// </summary>
        public static bool LoadFromFile(out List<string> Data, string FilePath)
        {
            IO IOCtl = new IO();
            bool Result = false;
            string Line;

            if (IOCtl.Open(FilePath, eFileMode.InputText))
            {
                Common.GarbageCollect();
                Data = new List<string>();
                while (IOCtl.GetLine(out Line))
                    Data.Add(Line);
                Result = true;
            }
            else Data = null;

            Close(ref IOCtl);
            return Result;
        }

        /// <summary>
        /// Works like the List&lt;string&gt; overload, but TrimEnd(null) removes trailing white
        /// space from each line, and each builder is sized to the trimmed length.
        /// </summary>
        public static bool LoadFromFile(out List<StringBuilder> Data, string FilePath)
        {
            IO IOCtl = new IO();
            bool Result = false;
            string Line;
            StringBuilder StrBldr;

            if (IOCtl.Open(FilePath, eFileMode.InputText))
            {
                Common.GarbageCollect();  //because we can have large Data storage requirements
                Data = new List<StringBuilder>();
                while (IOCtl.GetLine(out Line))
                {
                    Line = Line.TrimEnd(null);
                    StrBldr = new StringBuilder(Line.Length);
                    StrBldr.Append(Line);
                    Data.Add(StrBldr);
                }
                Result = true;
            }
            else Data = null;

            Close(ref IOCtl);
            return Result;
        }

        /// <summary>
        /// Loads file content into a single string builder, each line trimmed at the end and followed by ' ' and the 'ｇ' end of line marker.
        /// </summary>
        public static bool LoadFromFile(out StringBuilder Data, string FilePath)
        {
            IO IOCtl = new IO();
            bool Result = false;
            string Line;
            Data = null;

            if (IOCtl.Open(FilePath, eFileMode.InputText))
            {
                // The byte length serves only as the builder's starting capacity. If it cannot be
                // read, Data stays null and the result is false even though the file opened.
                int Size = FileLength(FilePath);
                if (Size != -1)
                {
                    Common.GarbageCollect();                    //because we often have large Data storage requirements
                    Data = new StringBuilder(Size);

                    while (IOCtl.GetLine(out Line))
                    {
                        // A line 'ab  ' becomes 'ab', then gains ' ' and G.FCNewLine, adding four
                        // chars to Data.
                        Line = Line.TrimEnd(null);
                        Data.Append(Line);
                        Data.Append(' ');
                        Data.Append(G.FCNewLine);
                    }

                    Result = true;
                }
            }

            Close(ref IOCtl);
            return Result;
        }

        /// <summary>
        /// InputText, OutputText and AppendText keep a 4096-byte buffer, and the three binary modes
        /// get 1024. The size is passed on to the FileStream.
        /// </summary>
        public bool Open(string PathName, eFileMode fileMode)
        {
            int BufferSize = 4096;
            switch (fileMode)
            {
                case eFileMode.InputBinary:
                    BufferSize = 1024;
                    break;
                case eFileMode.OutputBinary:
                case eFileMode.UpdateBinary:
                    BufferSize = 1024;
                    break;
            }
            return Open(PathName, fileMode, BufferSize);
        }

        /// <summary>
        /// Read and update modes return false without an error message when the file does not
        /// exist. OutputText and OutputBinary create or truncate the file, and AppendText creates
        /// it if missing and writes at its end. A mode with no case here, such as NotOpen, returns
        /// false.
        /// </summary>
        public bool Open(string PathName, eFileMode fileMode, int BufferSize)
        {
            bool Result = false;
            PathName = CreateValidFileName(PathName);

            switch (fileMode)
            {
                case eFileMode.InputText:
                    try
                    {
                        if (FileExists(PathName))
                        {
                            // FileShare.Read lets other handles read the file while it is open,
                            // but not write to it.
                            fileStream = new FileStream(PathName, System.IO.FileMode.Open, FileAccess.Read,
                            FileShare.Read, BufferSize, false);
                            streamReader = new StreamReader(fileStream, Encoding.Default);
                            Result = true;
                        }
                    }
                    catch (Exception E1)
                    {
                        Debug.ShowError(E1, "IO.Open.InputText: Error opening file: " + PathName);
                    }
                    break;
                case eFileMode.InputBinary:
                    try
                    {
                        if (FileExists(PathName))
                        {
                            fileStream = new FileStream(PathName, System.IO.FileMode.Open, FileAccess.Read,
                                FileShare.Read, BufferSize, false);
                            binaryReader = new BinaryReader(fileStream);
                            Result = true;
                        }
                    }
                    catch (Exception E2)
                    {
                        Debug.ShowError(E2, "IO.Open.InputBinary: Error opening file: " + PathName);
                    }
                    break;
                case eFileMode.OutputText:
                    try
                    {
                        // FileShare.Write lets other handles write to the same file while it is
                        // open.
                        fileStream = new FileStream(PathName, System.IO.FileMode.Create, FileAccess.Write, FileShare.Write, BufferSize, false);
                        streamWriter = new StreamWriter(fileStream, Encoding.Default);
                        Result = true;
                    }
                    catch (Exception E3)
                    {
                        Debug.ShowError(E3, "IO.Open.OutputText: Error opening file: " + PathName);
                    }
                    break;
                case eFileMode.OutputBinary:
                    try
                    {
                        fileStream = new FileStream(PathName, System.IO.FileMode.Create, FileAccess.Write, FileShare.Write, BufferSize, false);
                        binaryWriter = new BinaryWriter(fileStream);
                        Result = true;
                    }
                    catch (Exception E4)
                    {
                        Debug.ShowError(E4, "IO.Open.OutputBinary: Error opening file: " + PathName);
                    }
                    break;
                case eFileMode.UpdateBinary:
                    try
                    {
                        if (FileExists(PathName))
                        {
                            // Opens for reading and writing with no sharing, with only a
                            // BinaryWriter attached.
                            fileStream = new FileStream(PathName, System.IO.FileMode.Open, FileAccess.ReadWrite, FileShare.None, BufferSize, false);
                            binaryWriter = new BinaryWriter(fileStream);
                            Result = true;
                        }
                    }
                    catch (Exception E5)
                    {
                        Debug.ShowError(E5, "IO.Open.UpdateBinary: Error opening file: " + PathName);
                    }
                    break;
                case eFileMode.AppendText:
                    try
                    {
                        fileStream = new FileStream(PathName, System.IO.FileMode.Append, FileAccess.Write, FileShare.None, BufferSize, false);
                        streamWriter = new StreamWriter(fileStream, Encoding.Default);
                        Result = true;
                    }
                    catch (Exception E6)
                    {
                        Debug.ShowError(E6, "IO.Open.AppendText: Error opening file: " + PathName);
                    }
                    break;
            }

            if (Result)
            {
                // Registers the instance for CloseAllOpenFiles and keeps the sanitized path for
                // messages and for Suspend.
                OpenFiles.Add(this);
                filePath = PathName;
                this.fileMode = fileMode;
                Disposed = false;
            }
            else
            {
                // Disposes the instance through a temporary reference so the caller's variable is
                // not nulled. A later Open can still succeed because success clears Disposed.
                this.fileMode = eFileMode.NotOpen;
                IO Temp = this;
                Close(ref Temp);
            }

            return Result;
        }

        /// <summary>
        /// Writes DataLine plus the writer's line terminator. Returns false if the write throws,
        /// including when no text writer is open and streamWriter is null.
        /// </summary>
        public bool PutLine(string DataLine)
        {
            bool Result = false;

            try
            {
                streamWriter.WriteLine(DataLine);
                Result = true;
            }
            catch (Exception E)
            {
                Debug.ShowError(E, "IO.PutLine: Error writing data to file: " + filePath);
            }

            return Result;
        }

        /// <summary>
        /// Reads up to Size bytes from the current position into the start of DataBlock and zeroes
        /// the rest, so DataBlock must hold at least Size bytes. With Size 10 and 6 bytes left,
        /// bytes 6 to 9 become 0. A read count is never negative, so the result is false only when
        /// an exception is caught.
        /// </summary>
        private bool ReadBlock(byte[] DataBlock, int Size)
        {
            bool Result = false;

            try
            {
                int Bytes = 0;
                if (Size != 0) Bytes = binaryReader.Read(DataBlock, 0, Size);
                for (int X = Bytes; X < Size; X++) DataBlock[X] = 0; //zero any 'empty' bytes
                Result = Bytes >= 0;
            }
            catch (Exception E)
            {
                Debug.ShowError(E, "IO.ReadBlock: Error reading data for file: " + filePath);
            }

            return Result;
        }

        /// <summary>
        /// Seeks to Offset bytes from the start of the file, then reads. If either step fails, the
        /// whole DataBlock is passed to Debug.ZeroArray.
        /// </summary>
        public bool ReadBlock(byte[] DataBlock, int Size, int Offset)
        {
            bool Result = Seek(Offset);
            if (Result)
                Result = ReadBlock(DataBlock, Size);
            if (!Result) Debug.ZeroArray(DataBlock);
            return Result;
        }

        /// <summary>
        /// Reads the whole file, plus SlackBytes zeroed bytes, into memory. Returns null on failure.
        /// </summary>
        public static byte[] ReadFileIntoMemory(string FilePath, int SlackBytes)
        {
            bool Result = false;
            IO IOCtl = new IO();
            byte[] ReadBlock = null;

            if (IOCtl.Open(FilePath, eFileMode.InputBinary))
            {
                // A 100-byte file with SlackBytes 4 gives a 104-byte array. The read stops at 100
                // and ReadBlock zeroes the last 4.
                int Size = FileLength(FilePath);
                if (Size != -1)
                {
                    Size += SlackBytes;
                    ReadBlock = new byte[Size];
                    Result = IOCtl.ReadBlock(ReadBlock, Size);
                }
            }
            // The IO is closed before failure is checked. On failure the error is signalled and
            // null is returned.
            Close(ref IOCtl);
            if (!Result)
            {
                Debug.SignalErrorContinue("IO:ReadFileIntoMemory Error: ", FilePath);
                ReadBlock = null;
            }

            return ReadBlock;
        }

        /// <summary>
        /// Result stays false when Data is empty, so an empty list creates an empty file yet
        /// reports false. Writing stops at the first line that fails.
        /// </summary>
        public static bool SaveToFile(List<string> Data, string FilePath)
        {
            IO IOCtl = new IO();
            bool Result = false;

            if (IOCtl.Open(FilePath, eFileMode.OutputText))
                foreach (string Line in Data)
                {
                    Result = IOCtl.PutLine(Line);
                    if (!Result) break;
                }

            Close(ref IOCtl);
            return Result;
        }

        /// <summary>
        /// Follows the same rules as the List&lt;string&gt; overload, writing each builder's text
        /// as one line.
        /// </summary>
        public static bool SaveToFile(List<StringBuilder> Data, string FilePath)
        {
            IO IOCtl = new IO();
            bool Result = false;

            if (IOCtl.Open(FilePath, eFileMode.OutputText))
                foreach (StringBuilder StrBld in Data)
                {
                    Result = IOCtl.PutLine(StrBld.ToString());
                    if (!Result) break;
                }

            Close(ref IOCtl);
            return Result;
        }

        /// <summary>
        /// Same as the List&lt;StringBuilder&gt; overload, for an array.
        /// </summary>
        public static bool SaveToFile(StringBuilder[] Data, string FilePath)
        {
            IO IOCtl = new IO();
            bool Result = false;

            if (IOCtl.Open(FilePath, eFileMode.OutputText))
                foreach (StringBuilder StrBld in Data)
                {
                    Result = IOCtl.PutLine(StrBld.ToString());
                    if (!Result) break;
                }

            Close(ref IOCtl);
            return Result;
        }

        /// <summary>
        /// Saves coded text without having to break it up into StringBuilders. Coded chars are written
        /// as '\' followed by their letter, a line break follows each 'ｇ' end of line marker, and a
        /// definition line is then written for each code used.
        /// </summary>
        public static bool SaveToFile(StringBuilder Data, string FilePath)
        {
            IO IOCtl = new IO();
            bool Result = false;
            if (IOCtl.Open(FilePath, eFileMode.OutputText))
            {
                // Indexed by the low byte minus '@', so a coded char whose low byte is 'C' marks
                // entry 3. The index must stay below 33.
                bool[] CodedDef = new bool[33];
                StringBuilder StrBld = new StringBuilder(Data.Length);

                for (int X = 0; X < Data.Length; X++)
                {
                    char Ch = Data[X];
                    // Keeps the unmasked char, because masking changes Ch before the G.FCNewLine
                    // test.
                    char oCh = Ch;   //[EOL] signal

                    // Characters from \xff40 to the last format code carry a code in their high
                    // byte. Only the low byte is written, after a backslash.
                    if (Ch >= G.FCFormatBase && Ch <= G.FCStrongsNumbers)   //if it's a coded char
                    {
                        StrBld.Append('\\');
                        // A coded char whose low byte is 'C' is written as the two chars '\C'.
                        Ch = (char)(Ch & '\x00ff'); //mask off coding
                        int def = Ch - '@';
                        CodedDef[def] = true;
                    }

                    StrBld.Append(Ch);  //include the restoration code
                    // Only G.FCNewLine is followed by CRLF, giving one output line per marker.
                    // PutLine then adds one more terminator after the last one.
                    if (oCh == G.FCNewLine) StrBld.Append("\r\n");  //[EOL] signal
                }

                Result = IOCtl.PutLine(StrBld.ToString());

                // Definitions follow in ascending code order, one line per code used. Each is a
                // backslash, the letter, a space and the G.FormatCodeNames entry at the same
                // index, e.g. index 3 gives '\C ' and FormatCodeNames[3].
                if (Result)  //Write out the coded definitions.
                    for (int X = CodedDef.GetLowerBound(0); X <= CodedDef.GetUpperBound(0); X++)
                    {
                        if (CodedDef[X])
                        {
                            char LtrDef = (char)(X + '@');
                            Result = IOCtl.PutLine("\\" + LtrDef + " " + G.FormatCodeNames[X]);
                            if (!Result) break;
                        }
                    }
                StrBld = null;
            }

            Close(ref IOCtl);
            return Result;
        }

        /// <summary>
        /// PutLine adds a line terminator, so the file ends with one after Data.
        /// </summary>
        public static bool SaveToFile(string Data, string FilePath)
        {
            IO IOCtl = new IO();
            bool Result = false;

            if (IOCtl.Open(FilePath, eFileMode.OutputText))
                Result = IOCtl.PutLine(Data);

            Close(ref IOCtl);
            return Result;
        }

        /// <summary>
        /// Seeks from the start of the file. A negative Offset throws inside the try and returns
        /// false.
        /// </summary>
        private bool Seek(int Offset)
        {
            bool Result = false;

            try
            {
                fileStream.Seek(Offset, SeekOrigin.Begin);
                Result = true;
            }
            catch (Exception E)
            {
                Debug.ShowError(E, "IO.Seek: Seek Error: " + filePath + " " + Offset.ToString());
            }
            return Result;
        }

        /// <summary>
        /// Records the path and mode, then closes the file and removes it from OpenFiles so
        /// Activate can reopen it. On an instance already disposed this does nothing and keeps any
        /// earlier suspend data.
        /// </summary>
        public void Suspend()
            {
            if (!Disposed)
                {
                SuspendFilePath = filePath;
                SuspendFileMode = fileMode;
                Dispose(true);
                }
            }

    }
}
