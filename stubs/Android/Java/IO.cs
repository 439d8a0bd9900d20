// Stand-in for Java.IO.File: a path on the device's data folder.
using System.IO;
using System.Linq;

namespace Java.IO
{
    /// <summary>
    /// Wraps a path string; Mkdirs always gives true, where Java's mkdirs gives false if the folder
    /// already exists.
    /// </summary>
    public class File : Java.Lang.Object
    {
        public string Path { get; }
        public File(string path) { Path = path; }
        public File(File parent, string child) { Path = System.IO.Path.Combine(parent.Path, child); }
        public string AbsolutePath => System.IO.Path.GetFullPath(Path);
        public string Name => System.IO.Path.GetFileName(Path);
        public bool Exists() => System.IO.File.Exists(Path) || Directory.Exists(Path);
        public bool Mkdirs() { Directory.CreateDirectory(Path); return true; }
        public File[] ListFiles() => Directory.Exists(Path) ? Directory.GetFileSystemEntries(Path).Select(p => new File(p)).ToArray() : null;
        public override string ToString() => Path;
    }
}
