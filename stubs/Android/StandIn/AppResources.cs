// Stand-in for the Android resource table: the app's Resource ids (made by aapt) matched to
// the files under Resources/ and to the values in values/*.xml.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace StandIn
{
    public static class AppResources
    {
        public static readonly XNamespace A = "http://schemas.android.com/apk/res/android";
        static readonly Dictionary<int, (string kind, string name)> byId = new Dictionary<int, (string, string)>();
        static readonly Dictionary<string, int> byName = new Dictionary<string, int>();
        static readonly Dictionary<string, string> strings = new Dictionary<string, string>();
        static readonly Dictionary<string, string[]> arrays = new Dictionary<string, string[]>();
        static readonly Dictionary<string, string> values = new Dictionary<string, string>();
        public static string Dir => Path.Combine(Host.AppDir, "Resources");

        public static void Load()
        {
            byId.Clear(); byName.Clear(); strings.Clear(); arrays.Clear(); values.Clear();
            var resource = Host.AppAssembly.GetTypes().FirstOrDefault(t => t.Name == "Resource" && t.GetNestedType("Id") != null);
            if (resource != null)
                foreach (var kind in resource.GetNestedTypes())
                    foreach (var f in kind.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(int)))
                    {
                        int id = (int)f.GetValue(null);
                        byId[id] = (kind.Name, f.Name);
                        byName[kind.Name + "/" + f.Name] = id;
                    }
            var dir = Path.Combine(Dir, "values");
            if (Directory.Exists(dir))
                foreach (var file in Directory.GetFiles(dir, "*.xml"))
                    foreach (var e in XDocument.Load(file).Root.Elements())
                    {
                        string name = (string)e.Attribute("name");
                        if (e.Name == "string") strings[name] = Unescape(e.Value);
                        else if (e.Name.LocalName.EndsWith("array")) arrays[name] = e.Elements("item").Select(i => Unescape(i.Value)).ToArray();
                        else values[e.Name.LocalName + "/" + name] = e.Value.Trim();
                    }
        }

        static string Unescape(string s) => s.Replace("\\n", "\n").Replace("\\'", "'").Replace("\\\"", "\"");

        public static string Name(int id) => byId.TryGetValue(id, out var r) ? r.name : null;
        public static int Id(string kind, string name) => byName.TryGetValue(kind + "/" + name, out var id) ? id : 0;

        public static string String(int id)
        {
            var n = Name(id);
            if (n == null || !strings.TryGetValue(n, out var s)) throw new Android.Content.Res.Resources.NotFoundException("String resource ID #0x" + id.ToString("x"));
            return s;
        }

        public static string Value(string kind, string name) => values.TryGetValue(kind + "/" + name, out var v) ? v : null;

        /// <summary>Resolves "@string/x" and plain text.</summary>
        public static string Text(string attr)
        {
            if (attr == null) return null;
            // A reference to a string that is not defined is returned as the literal "@string/..."
            // text in this stub, where Android's build stops with an error that the resource is
            // not found.
            if (attr.StartsWith("@string/")) return strings.TryGetValue(attr.Substring(8), out var s) ? s : attr;
            return Unescape(attr);
        }

        /// <summary>The file of a layout/menu/xml resource, looked up by its original-case name.</summary>
        public static string File(string folder, int id)
        {
            var n = Name(id) ?? throw new Android.Content.Res.Resources.NotFoundException("Resource ID #0x" + id.ToString("x"));
            var path = Path.Combine(Dir, folder, n + ".xml");
            if (System.IO.File.Exists(path)) return path;
            return Directory.GetFiles(Path.Combine(Dir, folder), "*.xml").First(f => string.Equals(Path.GetFileNameWithoutExtension(f), n, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>"@+id/name" or "@id/name" -> the id.</summary>
        public static int IdOf(string attr)
        {
            if (attr == null) return 0;
            int slash = attr.IndexOf('/');
            return slash < 0 ? 0 : Id("Id", attr.Substring(slash + 1));
        }
    }
}
