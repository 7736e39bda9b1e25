using System.Runtime.InteropServices;			// use this for MarshalAs
namespace ValteTia {
/*********************************************************
 * This struct is accessed many times for each screen    *
 * update.  Helps with the speed, defaults are set below *
 * that represent common values for a verse line control.*
 * Therefore, we do not set default values in this       *
 * struct.                                               *
 *********************************************************/
/// <summary>Summary description for LineControl.</summary>
public struct LineControl
{
   /// <summary>
   /// Start is an offset into the source buffer. Length is at most short.MaxValue.
   /// </summary>
   public int Start;
   public short Length;
   /// <summary>
   /// This is the indent after RoundIndent, so it is a multiple of StringWidth.
   /// </summary>
   public byte Indent;
   public TIndent IndentType;
   public FormatState State;

   /// <summary>
   /// Debug text only. Each line ends with CR/LF so that several controls can be concatenated.
   /// </summary>
   public override string ToString()
   {
      return
         "Start=" + Start.ToString() +
         " Length=" + Length.ToString() +
         " Indent=" + Indent.ToString() +
         " IndentType=" + IndentType.ToString() +
         " FormatState=" + State.ToString() + "\r\n";
   }
}
}
