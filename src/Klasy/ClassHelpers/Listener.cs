using System.Collections.Generic;
using System.Linq;
using Android.Views;

namespace FW_Android.Klasy.ClassHelpers
{
    /// <summary>
    /// Opens a closed part of a screen and closes an open one.
    /// </summary>
    public static class Listener
    {
        public static void toggle(View v)
        {
            v.Visibility = v.Visibility == ViewStates.Visible ? ViewStates.Gone : ViewStates.Visible;
        }
    }

    public static class FolderRozszerzenia
    {
        /// <summary>
        /// The entries of a folder with the given name (none when the folder is missing).
        /// </summary>
        public static IEnumerable<Java.IO.File> EnumerateFiles(this Java.IO.File folder, string nazwa)
        {
            return (folder.ListFiles() ?? new Java.IO.File[0]).Where(f => f.Name == nazwa);
        }
    }

    /// <summary>
    /// Formats the values the job screen shows; the screen keeps one as Formatter.
    /// </summary>
    public class RxFormatter
    {
    }

    /// <summary>
    /// The adapter of the job screen's product list (adapterProductList), which reports a chosen
    /// product through productSelectListener.
    /// </summary>
    public class RadDataBoundListAdapter
    {
    }
}
