/*
 * Offers one entry point that branches on the id of the selected window. Each listed WindowId case
 * and the default case contain only a break, so a call returns without reading or changing any
 * state.
 */
using System.Windows.Forms;

namespace ValteTia
{
    static class ProcBookmark
    {
        public static void ProcessBookmark(WindowId SelectedIndex)
        {
            switch (SelectedIndex)
            {
                case WindowId.FirstWindowId:
                    break;
                case WindowId.Commentaries:
                    break;
                case WindowId.Xrefs:
                    break;
                case WindowId.Themes:
                    break;
                case WindowId.Search:
                    break;
                case WindowId.HypertextXrefs:
                    break;
                case WindowId.Lexicons:
                    break;
                case WindowId.Books:
                    break;
                case WindowId.Dictionaries:
                    break;
                default:
                    break;
            }
        }
    }
}
