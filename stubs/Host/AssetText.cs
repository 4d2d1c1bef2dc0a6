// Stand-in for the host's asset store: a plain text list of assets. A line "Kind key [= name]"
// starts an asset; under a GameObject, indented lines name children, and "+ Type f=v; f=v" adds a
// component with field values. A value "@path" points into the same object ("@" alone is its root),
// "$key" at another asset of the same list. The game's own assets are in stubs/assets.txt.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Host
{
    public class AssetText
    {
        private class Entry { public string kind, key, name; public List<(int depth, string text)> lines = new List<(int, string)>(); }

        private readonly Dictionary<string, Entry> entries = new Dictionary<string, Entry>();
        private readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();
        public static readonly Dictionary<string, Action<GameObject>> Builders = new Dictionary<string, Action<GameObject>>();

        static AssetText()
        {
            // Arrays of structs that the plain list can't say: the model's renderer infos.
            Builders["Prefabs/CharacterBodies/CommandoBody"] = root =>
            {
                Transform model = root.transform.Find("ModelBase/mdlCommandoDualies");
                var r = model.Find("CommandoMesh").GetComponent<SkinnedMeshRenderer>();
                model.GetComponent<RoR2.CharacterModel>().baseRendererInfos = new[] { new RoR2.CharacterModel.RendererInfo { renderer = r, defaultMaterial = r.material } };
            };
        }

        private static AssetText game;
        public static AssetText Game
        {
            get
            {
                if (game != null) return game;
                using (var s = typeof(AssetText).Assembly.GetManifestResourceStream("assets.txt"))
                using (var r = new StreamReader(s)) game = new AssetText(r.ReadToEnd());
                return game;
            }
        }

        public AssetText(string text)
        {
            Entry current = null;
            foreach (string raw in text.Replace("\r", "").Split('\n'))
            {
                if (raw.Trim().Length == 0 || raw.TrimStart().StartsWith("#")) continue;
                int indent = raw.Length - raw.TrimStart(' ').Length;
                if (indent == 0)
                {
                    string head = raw.Trim();
                    int sp = head.IndexOf(' ');
                    current = new Entry { kind = head.Substring(0, sp) };
                    string rest = head.Substring(sp + 1);
                    int eq = rest.IndexOf(" = ");
                    current.key = eq < 0 ? rest : rest.Substring(0, eq);
                    current.name = eq < 0 ? Path.GetFileNameWithoutExtension(current.key) : rest.Substring(eq + 3);
                    entries[current.key] = current;
                }
                else current.lines.Add((indent / 2, raw.Trim()));
            }
        }

        public bool Has(string key) => entries.ContainsKey(key);

        public T Load<T>(string key) where T : Object
        {
            if (!loaded.TryGetValue(key, out Object o))
            {
                if (!entries.TryGetValue(key, out Entry e)) return null;
                loaded[key] = o = Build(e);
            }
            return o as T;
        }

        private Object Build(Entry e)
        {
            Type type = FindType(e.kind);
            if (type != typeof(GameObject))
            {
                var asset = (Object)Activator.CreateInstance(type);
                asset.name = e.name;
                return asset;
            }
            var root = new GameObject(e.name, false);
            var stack = new List<GameObject> { root };
            var fields = new List<(Component c, string text)>();
            foreach (var (depth, text) in e.lines)
            {
                GameObject owner = stack[depth - 1];
                if (text.StartsWith("+ "))
                {
                    string spec = text.Substring(2);
                    int sp = spec.IndexOf(' ');
                    Type ct = FindType(sp < 0 ? spec : spec.Substring(0, sp));
                    var c = ct == typeof(Transform) ? owner.transform : owner.AddComponent(ct);
                    if (sp >= 0) fields.Add((c, spec.Substring(sp + 1)));
                }
                else
                {
                    var child = new GameObject(text, false);
                    child.isPrefab = false;
                    child.transform.parentInternal(owner.transform);
                    if (stack.Count > depth) stack.RemoveRange(depth, stack.Count - depth);
                    stack.Add(child);
                }
            }
            foreach (var (c, text) in fields)
                foreach (string pair in text.Split(';'))
                {
                    int eq = pair.IndexOf('=');
                    string fname = pair.Substring(0, eq).Trim(), val = pair.Substring(eq + 1).Trim();
                    var f = c.GetType().GetField(fname, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    if (f != null) f.SetValue(c, Parse(f.FieldType, val, root));
                    else c.GetType().GetProperty(fname).SetValue(c, Parse(c.GetType().GetProperty(fname).PropertyType, val, root));
                }
            if (Builders.TryGetValue(e.key, out var build)) build(root);
            return root;
        }

        private object Parse(Type t, string val, GameObject root)
        {
            if (val.StartsWith("@"))
            {
                Transform tr = val.Length == 1 ? root.transform : root.transform.Find(val.Substring(1));
                if (t == typeof(GameObject)) return tr.gameObject;
                if (t == typeof(Transform)) return tr;
                return tr.GetComponent(t);
            }
            if (val.StartsWith("$")) return typeof(AssetText).GetMethod("Load").MakeGenericMethod(t).Invoke(Game.Has(val.Substring(1)) ? Game : this, new object[] { val.Substring(1) });
            if (t == typeof(string)) return val;
            if (t == typeof(bool)) return bool.Parse(val);
            if (t == typeof(float)) return float.Parse(val, CultureInfo.InvariantCulture);
            if (t == typeof(int)) return int.Parse(val, CultureInfo.InvariantCulture);
            if (t.IsEnum) return Enum.Parse(t, val.Replace("|", ","));
            if (t == typeof(Vector3)) { var p = val.Trim('(', ')').Split(',').Select(x => float.Parse(x, CultureInfo.InvariantCulture)).ToArray(); return new Vector3(p[0], p[1], p[2]); }
            var fromString = t.GetMethod("FromString", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            if (fromString != null) return fromString.Invoke(null, new object[] { val });
            throw new FormatException($"can't read {val} as {t}");
        }

        private static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();
        public static Type FindType(string name)
        {
            if (types.TryGetValue(name, out Type t)) return t;
            t = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => { try { return a.GetTypes(); } catch { return new Type[0]; } })
                .FirstOrDefault(x => x.FullName == name || (x.Name == name && typeof(Object).IsAssignableFrom(x)));
            return types[name] = t ?? throw new TypeLoadException(name);
        }
    }
}
