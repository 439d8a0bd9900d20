// Stand-in for Java.IO.File: a path on the device's data folder.
using System.IO;
using System.Linq;

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public string Path { get; }
        public File(string path) { Path = path; }
        public File(string parent, string child) { Path = System.IO.Path.Combine(parent, child); }
        public File(File parent, string child) { Path = System.IO.Path.Combine(parent.Path, child); }
        public string AbsolutePath => System.IO.Path.GetFullPath(Path);
        public string CanonicalPath => AbsolutePath;
        public File AbsoluteFile => new File(AbsolutePath);
        public string Name => System.IO.Path.GetFileName(Path);
        public string Parent => System.IO.Path.GetDirectoryName(AbsolutePath);
        public File ParentFile => new File(Parent);
        public bool Exists() => System.IO.File.Exists(Path) || Directory.Exists(Path);
        public bool IsDirectory => Directory.Exists(Path);
        public bool IsFile => System.IO.File.Exists(Path);
        public long Length() => System.IO.File.Exists(Path) ? new FileInfo(Path).Length : 0;
        public bool Mkdirs() { Directory.CreateDirectory(Path); return true; }
        public bool Mkdir() => Mkdirs();
        public bool CreateNewFile() { if (Exists()) return false; System.IO.File.WriteAllBytes(Path, new byte[0]); return true; }
        public bool Delete()
        {
            if (System.IO.File.Exists(Path)) { System.IO.File.Delete(Path); return true; }
            if (Directory.Exists(Path)) { Directory.Delete(Path); return true; }
            return false;
        }
        public File[] ListFiles() => Directory.Exists(Path) ? Directory.GetFileSystemEntries(Path).Select(p => new File(p)).ToArray() : null;
        public static File CreateTempFile(string prefix, string suffix, File directory)
        {
            directory.Mkdirs();
            var f = new File(directory, prefix + System.DateTime.Now.Ticks + suffix);
            f.CreateNewFile();
            return f;
        }
        public override string ToString() => Path;
    }
}
