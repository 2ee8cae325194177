// Stands in for aapt's compiled resources: ids from the app's Resource class, values, layouts and assets beside the app.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace Android.StandIn
{
    public static class ResourceTable
    {
        private static readonly Dictionary<string, Dictionary<string, int>> Ids = new Dictionary<string, Dictionary<string, int>>();
        private static readonly Dictionary<(string Kind, int Id), string> Names = new Dictionary<(string, int), string>();
        private static readonly Dictionary<string, string> Values = new Dictionary<string, string>();
        private static int nextId = 0x7f7f0000;

        public static Type ResourceClass { get; private set; }

        /// <summary>Reads the ids of the assembly's Resource class (kinds: Layout, Id, String, Color, Dimension, Drawable, Style) and the values files.</summary>
        public static void Load(Assembly app)
        {
            Ids.Clear();
            Names.Clear();
            Values.Clear();
            ResourceClass = app?.GetTypes().FirstOrDefault(t => t.Name == "Resource" && !t.IsNested && t.Namespace == app.GetName().Name)
                ?? app?.GetTypes().FirstOrDefault(t => t.Name == "Resource" && !t.IsNested);
            AddClass(typeof(Resource), "android:");
            if (ResourceClass != null)
            {
                AddClass(ResourceClass, string.Empty);
            }
            var folder = Path.Combine(Platform.AppDirectory, "Resources", "values");
            if (Directory.Exists(folder))
            {
                foreach (var file in Directory.GetFiles(folder, "*.xml"))
                {
                    foreach (var element in XDocument.Load(file).Root.Elements())
                    {
                        var name = (string)element.Attribute("name");
                        if (name != null)
                        {
                            Values[element.Name.LocalName + "/" + name] = element.Value.Trim();
                        }
                    }
                }
            }
            // A fixed English "OK". On Android, the framework's ok string follows the device
            // language.
            Values["string/android:ok"] = "OK";
        }

        /// <summary>The name of a resource id of one kind ("Id", "Drawable", ...), android ones without prefix; null if unknown.</summary>
        public static string NameOf(string kind, int id)
        {
            return Names.TryGetValue((kind, id), out var name) ? (name.StartsWith("android:") ? name.Substring(8) : name) : null;
        }

        /// <summary>The id of a named resource; unknown view ids get a fresh one, as aapt would have made.</summary>
        public static int IdOf(string kind, string name)
        {
            if (Ids.TryGetValue(kind, out var table) && table.TryGetValue(name, out var id))
            {
                return id;
            }
            if (kind != "Id")
            {
                throw new InvalidOperationException("No resource " + kind + "/" + name + " in the app's Resource class.");
            }
            // On Android, aapt numbers every @+id at build time, and no ids are added at run time.
            // Here, a view id missing from the Resource class gets the next number from the
            // counter the first time it is asked for.
            id = nextId++;
            Add(kind, name, id);
            return id;
        }

        /// <summary>Resolves "@+id/x", "@id/x", "@android:id/list", "@drawable/x" ... to an id.</summary>
        public static int IdOfReference(string reference)
        {
            var text = reference.TrimStart('@', '+');
            var android = text.StartsWith("android:");
            var parts = (android ? text.Substring(8) : text).Split('/');
            var kind = parts[0] switch { "id" => "Id", "drawable" => "Drawable", "mipmap" => "Drawable", "string" => "String", "color" => "Color", "dimen" => "Dimension", "layout" => "Layout", _ => parts[0] };
            return IdOf(kind, (android ? "android:" : string.Empty) + parts[1]);
        }

        /// <summary>A value from Resources/values ("string", "color", "dimen"), following @references.</summary>
        public static string Value(string type, string name)
        {
            if (!Values.TryGetValue(type + "/" + name, out var value))
            {
                throw new InvalidOperationException("Resource " + type + "/" + name + " not found in Resources/values.");
            }
            return value.StartsWith("@") && value.Contains('/') ? Value(value.Substring(1).Split('/')[0], value.Split('/')[1]) : value;
        }

        public static string Value(string type, string kind, int id)
        {
            var name = Names.TryGetValue((kind, id), out var n) ? n : throw new InvalidOperationException("Unknown " + kind + " resource id 0x" + id.ToString("x"));
            return Value(type, name);
        }

        /// <summary>Text of android:text-like attributes: a literal or @string/x.</summary>
        public static string Text(string raw)
        {
            return raw != null && raw.StartsWith("@string/") ? Value("string", raw.Substring(8)) : raw?.Replace("\\n", "\n").Replace("\\'", "'");
        }

        public static string LayoutFile(int layoutId)
        {
            var name = NameOf("Layout", layoutId) ?? throw new InvalidOperationException("Unknown layout id 0x" + layoutId.ToString("x"));
            var folder = Path.Combine(Platform.AppDirectory, "Resources", "layout");
            var file = Directory.Exists(folder)
                ? Directory.GetFiles(folder).FirstOrDefault(f => string.Equals(Path.GetFileNameWithoutExtension(f), name, StringComparison.OrdinalIgnoreCase))
                : null;
            return file ?? throw new InvalidOperationException("Layout file Resources/layout/" + name + ".axml not found beside the app.");
        }

        public static string AssetFile(string name)
        {
            return Path.Combine(Platform.AppDirectory, "Assets", name);
        }

        private static void AddClass(Type resourceClass, string prefix)
        {
            foreach (var nested in resourceClass.GetNestedTypes())
            {
                foreach (var field in nested.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(int)))
                {
                    Add(nested.Name, prefix + (prefix.Length > 0 ? field.Name.ToLowerInvariant() : field.Name), (int)field.GetValue(null));
                }
            }
        }

        private static void Add(string kind, string name, int id)
        {
            if (!Ids.TryGetValue(kind, out var table))
            {
                Ids[kind] = table = new Dictionary<string, int>();
            }
            table[name] = id;
            Names.TryAdd((kind, id), name);
        }
    }
}
