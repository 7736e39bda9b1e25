using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace ValteTia
{
    /// <summary>
    /// Provides support for displayed messages, exception handling, logging, TDebug setting, and dump support.
    /// </summary>
    internal static class Debug
    {
        /// <summary>
        /// The breakpoint can be used for debugging.
        /// </summary>
        public static void BreakPoint()
        {
        }

        /// <summary>
        /// All debug and error files are written in the UDPath folder.
        /// </summary>
        public static string DebugPath(string DebugPath)
        {
            return Path.Combine(DBConfiguration.UDPath, DebugPath);
        }

        /// <summary>
        /// Dump an array to a debug file.
        /// </summary>
        public static void Dump(string Title, Byte[] A, string Path)
        {
            // Appends to the file, so repeated dumps to the same name accumulate.
            IO File = new IO();
            if (File.Open(DebugPath(Path), eFileMode.AppendText))
            {
                File.PutLine(Title);
                // Trailing zero elements are not written. An array that is all zeros still writes
                // element 0.
                for (int I = 0; (I <= EndOfArray(A)); ++I)
                {
                    File.PutLine(I.ToString() + ' ' + A[I].ToString());
                }
                IO.Close(ref File);
            }
        }

        /// <summary>
        /// Dump an array to a debug file.
        /// </summary>
        public static void Dump(string Title, int[] A, string Path)
        {
            IO File = new IO();
            if (File.Open(DebugPath(Path), eFileMode.AppendText))
            {
                File.PutLine(Title);
                for (int I = 0; (I <= EndOfArray(A)); ++I)
                {
                    File.PutLine(I.ToString() + ' ' + A[I].ToString());
                }
                IO.Close(ref File);
            }
        }

        /// <summary>
        /// Dump the string builder to a debug file.
        /// </summary>
        public static void Dump(string Title, StringBuilder SB, string Path)
        {
            IO File = new IO();
            if (File.Open(DebugPath(Path), eFileMode.AppendText))
            {
                File.PutLine(Title);
                File.PutLine(SB.ToString());
                IO.Close(ref File);
            }
        }

        /// <summary>
        /// Dump a string to the debug file.
        /// </summary>
        public static void Dump(string Title, string S, string Path)
        {
            IO File = new IO();
            if (File.Open(DebugPath(Path), eFileMode.AppendText))
            {
                File.PutLine(Title);
                File.PutLine(S);
                IO.Close(ref File);
            }
        }

        /// <summary>
        /// Dump the search control bytes.
        /// </summary>
        public static void DumpSearchCtl(string Title, Database.TSearchCtl[] SearchCtl, int SearchCtlHead, int SearchCtlEnd, string Path)
        {
            IO File = new IO();
            if (File.Open(DebugPath(Path), eFileMode.AppendText))
            {
                File.PutLine(Title);
                // Both bounds are inclusive, so the head and end entries are both written.
                for (int I = SearchCtlHead; (I <= SearchCtlEnd); ++I)
                {
                    File.PutLine(
                          "OperandNumber: " + SearchCtl[I].OperandNumber.ToString()
                        + " LowWordId: " + SearchCtl[I].LowWordId.ToString()
                        + " HighWordId: " + SearchCtl[I].HighWordId.ToString()); 
                }
                IO.Close(ref File);
            }
        }

        /// <summary>
        /// Dump the an integer array representing a list of verse numbers. 
        /// </summary>
        public static void DumpVerseList(Database DB, string Title, int[] VerseList, string Path)
        {
            IO File = new IO();
            if (File.Open(DebugPath(Path), eFileMode.AppendText))
            {
                // Element 0 holds the count, and the verses are at indexes 1 through the count.
                File.PutLine(Title + " Count: " + VerseList[0].ToString());
                for (Int32 I = 1; (I <= VerseList[0]); I++)
                {
                    StringBuilder SB = DB.VerseNumberToPassage(VerseList[I], TPassageFormat.pfStandardAbbreviation, false);
                    File.PutLine(SB.ToString());
                }
                IO.Close(ref File);
            }
        }

        /// <summary>
        /// Returns the index of the last byte not zero in the valid range of the byte array.
        /// </summary>
        private static int EndOfArray(byte[] A)
        {
            // Scans down from the top and stops above the lower bound, so the lower bound is
            // returned when every other element is zero.
            for (int I = A.GetUpperBound(0); (I > A.GetLowerBound(0)); --I)
            {
                if (A[I] != 0)
                {
                    return I;
                }
            }
            return A.GetLowerBound(0);
        }

        /// <summary>
        /// Returns the index of the last integer not zero in the valid range of the integer array.
        /// </summary>
        private static int EndOfArray(int[] A)
        {
            for (int I = A.GetUpperBound(0); (I > A.GetLowerBound(0)); --I)
            {
                if (A[I] != 0)
                {
                    return I;
                }
            }
            return A.GetLowerBound(0);
        }

        /// <summary>
        /// For debugging purposes, checks that the start and length parameters are withing the string range.
        /// </summary>
        public static void RangeCheck(string S, int Start, int Length)
        {
            // A zero length is treated as out of range, just like a start below zero or a range
            // that runs past the end.
            if ((Start < 0) || ((Start + Length) > S.Length) || (Length == 0))
            {
                BreakPoint();
            }
        }

        /// <summary>
        /// For debugging purposes, checks that the start and length parameters are withing the string builder range.
        /// </summary>
        public static void RangeCheck(StringBuilder SB, int Start, int Length)
        {
            if ((Start < 0) || ((Start + Length) > SB.Length) || (Length == 0))
            {
                BreakPoint();
            }
        }

        /// <summary>
        /// Shows the exception error message and saves it to a file. 
        /// </summary>
        public static void ShowError(Exception e, string Title)
        {
            string S = e.ToString();
            // The shown text is compacted onto one line for the message box. The saved file keeps
            // the full e.ToString() output.
            S = S.Replace("\r\n", " ");
            S = S.Replace("ValteTia.", " ");
            S = S.Replace("() at", " ");
            S = S.Replace("()", " ");
            S = S.Replace("  ", " "); 
            SysMessages.ShowMessage(S, Title); 
            DateTime NowTime = DateTime.Now;
            S = Title + "\r\n" + FormMain.ProgramVersion + ' ' + IO.ApplicationDate()
                + "\r\nTime of Error: " + NowTime.ToLongDateString() + ' ' + NowTime.ToLongTimeString()
                + "\r\n" + e.ToString() + "\r\n\r\n"; 
            string[] Files = IO.DirectoryFilenames(DBConfiguration.UDPath, "Error*.*");
            // The id is the count of existing error files, given at least two digits. For
            // example, 3 existing files give Error03.Txt, and 100 give Error100.Txt.
            Int32 ErrorFileId = Files.GetUpperBound(0) + 1;
            string FName = "Error" + ErrorFileId.ToString("00") + ".Txt";
            // The file is written only when the folder path is set. The message is shown either
            // way.
            if (G.IsStringAssigned(DBConfiguration.UDPath))
            {
                IO.SaveToFile(S, DebugPath(FName));  
            }
            Files = null; FName = null; S = null;
        }

        /// <summary>
        /// For debugging, Shrinks an array's length to a power of 2 just large enough to contain the current number of verses. 
        /// </summary>
        public static Int32[] ShrinkArray(Int32[] A)
        {
            // When debugging is off, the array is returned unchanged.
            if (!DebugFlg) return A; // No shrinking until no debugging

            // A[0] is the count, so the array needs count + 1 slots. Power becomes the smallest
            // power of two that is at least that size, and never less than 2. For example, a count
            // of 5 needs 6 slots, giving 8.
            Int32 NextWordId = A[0] + 1;
            int Power = 2;
            while (Power < NextWordId)
            {
                Power *= 2;
            }
            // When the size already matches, everything past the last used slot is cleared to zero
            // instead of reallocating the array.
            if (Power == A.GetLength(0)) 
            {
                // Clears everythign past the verse list in the array memory. 
                for (int I = A[0] + 1; (I < A.GetLength(0)); ++I)
                {
                    A[I] = 0;
                }
                return A; // If already requested size, made zero, just return it
            }
            Int32[] NewA = A;
            // The array is only ever shrunk, never grown. A smaller array than Power is returned
            // as it is.
            if (A.Length > Power)
            {
                NewA = new Int32[Power];
                for (int I = 0; (I <= A[0]); ++I)
                {
                    NewA[I] = A[I];
                }
            }
            return NewA;
        }

        /// <summary>
        /// Signals an error program flow error.
        /// </summary>
        public static void SignalError(string ErrorText)
        {
            SignalErrorContinue(ErrorText);
            // The error is shown and logged first, and then the exception is thrown so the
            // caller's flow stops.
            throw new ApplicationException(ErrorText);
        }

        /// <summary>
        /// Signals an error program flow error.
        /// </summary>
        public static void SignalError(string ErrorText, string Modifier)
        {
            SignalError(ErrorText + " <" + Modifier + ">");
        }

        /// <summary>
        /// Signals an error program flow error.
        /// </summary>
        public static void SignalErrorContinue(string ErrorText)
        {
            try
            {
                // Throwing and catching the exception gives it a stack trace, so the logged error
                // records where the error was signalled.
                throw new ApplicationException(ErrorText);
            }
            catch (Exception e)
            {
                Debug.ShowError(e, ErrorText);
            }
        }

        /// <summary>
        /// Signals an error program flow error.
        /// </summary>
        public static void SignalErrorContinue(string ErrorText, string Modifier)
        {
            SignalErrorContinue(ErrorText + " <" + Modifier + ">");
        }

        /// <summary>
        /// Zeroes the array.
        /// </summary>
        public static void ZeroArray(Byte[] A)
        {
            for (int I = A.GetLowerBound(0); (I <= A.GetUpperBound(0)); ++I)
            {
                A[I] = 0;
            }
        }

        /// <summary>
        /// Zeroes the array.
        /// </summary>
        public static void ZeroArray(Int32[] A)
        {
            for (int I = A.GetLowerBound(0); (I <= A.GetUpperBound(0)); ++I)
            {
                A[I] = 0;
            }
        }

        // Global Enable to Pause Debuging Activities
        public static Boolean DebugFlg = true;
    }
}
