/*
 * Static helpers move text to and from the Windows Forms clipboard. Reads take Unicode text from
 * whatever data object is there, and writes store plain or RTF text in one shared DataObject and
 * publish it.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Forms;

namespace ValteTia
{
    class ClipBoard : BaseClass
    {
        /// <summary>
        /// Kept across calls, so each Put adds or replaces one format on the same object: text put
        /// after RTF is published along with it.
        /// </summary>
        private static DataObject ClipboardData = new DataObject();
        private static readonly string RichTextFormat = "Rich Text Format";



        public static void Clear()
        {
        }

        protected override void Dispose(bool Disposing)
        {
            if (!Disposed)
            {
                ClipboardData = null;
            }
        }

        /// <summary>
        /// Gives an empty string when the clipboard has no data object or holds no Unicode text.
        /// </summary>
        public static string GetText()
        {
            return (Clipboard.GetDataObject()?.GetData(DataFormats.UnicodeText) as string) ?? String.Empty;
        }

        public static void PutRTFText(string Text)
        {
            ClipboardData.SetData(RichTextFormat, Text);
            Clipboard.SetDataObject(ClipboardData);
        }

        public static void PutText(string Text)
        {
            ClipboardData.SetData(DataFormats.UnicodeText, Text);
            Clipboard.SetDataObject(ClipboardData);
        }

        public static void PutText(StringBuilder Text)
        {
            PutText(Text.ToString());
        }

        private ClipBoard() { }
    }
}
