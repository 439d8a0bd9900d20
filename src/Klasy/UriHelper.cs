using System;
using Android.Content;

namespace FW_Android.Klasy
{
    /// <summary>
    /// Turns the URI a camera or a picker hands back into a file path.
    /// </summary>
    public static class UriHelper
    {
        /// <summary>
        /// A file URI gives its path, a content URI the _data column of its row; anything else,
        /// or a row without a file, gives null.
        /// </summary>
        public static String GetActualPathFromFile(Android.Net.Uri uri, Context context)
        {
            if (uri == null) return null;
            if ("file".Equals(uri.Scheme, StringComparison.OrdinalIgnoreCase)) return uri.Path;
            if (!"content".Equals(uri.Scheme, StringComparison.OrdinalIgnoreCase)) return null;

            String[] projection = { Android.Provider.MediaStore.Images.Media.InterfaceConsts.Data };
            using (var cursor = context.ContentResolver.Query(uri, projection, null, null, null))
            {
                if (cursor != null && cursor.MoveToFirst())
                {
                    return cursor.GetString(cursor.GetColumnIndexOrThrow(projection[0]));
                }
            }
            return null;
        }
    }
}
