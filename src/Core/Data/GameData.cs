/*
 * Converts game data objects to and from JSON by reflection, and finds and reads the data files.
 * parse passes an entry to Serializer.ReadFields, which matches each JSON key to a cached public
 * field and converts the value by the field's type through Read, recursing into lists,
 * dictionaries, structs and nested objects. getJSONObject and its coroutine form both drain
 * Serializer.WriteRootSteps, which writes one root field per step through the recursive Write and
 * then wraps the result with Envelope. load and loadAll read files with ReadFile and pick entries
 * with EntriesFor; loadAll builds each object with Serializer.Create before parsing it. Field
 * lists, skip lists and registry lookups are cached in static dictionaries that share one lock.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Defective.JSON;
using JALNERO.Core.Attributes;
using JALNERO.Sys;

namespace JALNERO.Core.Data
{
    /// <summary>
    /// Base of every data, campaign, faction, star map and save class. The public instance fields
    /// of a subclass are its file format: parse() fills them from a JSONObject and getJSONObject()
    /// prints them back (field name = key), leaving out the names a [JSONOutputSkip] on the class
    /// lists.
    ///
    /// File envelope: getJSONObject() returns { "&lt;ClassName&gt;": [ {entry} ] }, so [0][0] is the
    /// entry itself. load&lt;T&gt;(file) returns the entries under T's class name (a file may hold
    /// several entries and several class names); loadAll&lt;T&gt;() parses them into T objects.
    ///
    /// Encoding: numbers and bools as JSON numbers/bools, enums by member name (a number is read
    /// too), Vector3/Quaternion/Color and other structs as objects of their fields, lists and
    /// arrays as arrays, Dictionary fields as objects, nested objects as objects. Unity assets
    /// (Sprite, Material, AudioClip, …) are written as their name and read back with
    /// Resources.Load. A field whose type is a registry class (a GameDataGlobal subclass with a
    /// static "list" keyed by prefabName, such as ShipData or WeaponData) is written as that
    /// prefabName and read back as the registry's own object, so identity checks keep working;
    /// a full object in its place is also read.
    /// </summary>
    public class GameData
    {
        /// <summary>
        /// Key of this object in a registry class's static list; written instead of the whole
        /// object when another object's field refers to it, and used to build translation keys and
        /// globalTechList keys.
        /// </summary>
        public string prefabName = "";
        [LocalizedTextField]
        public string displayName = "";
        /// <summary>
        /// Written and read like any other public field unless the class's nearest [JSONOutputSkip]
        /// lists it; FactionData lists it together with prefabName and displayName.
        /// </summary>
        public int tradeCost;

        /// <summary>Default extension of data files (no leading dot); subclasses may declare their own.</summary>
        public static string extension = "json";

        /// <summary>Every loaded IGameDataTechUnlock (ships, turrets, modules), keyed by prefabName.</summary>
        public static Dictionary<string, IGameDataTechUnlock> globalTechList = new Dictionary<string, IGameDataTechUnlock>();

        // The file this object was read from by loadAll (for messages); not part of the file format.
        private string loadedFromFile = "";

        /// <summary>
        /// loadAll and Create call this parameterless constructor through reflection, so the field
        /// initializers above run for every object built that way.
        /// </summary>
        public GameData()
        {
        }

        /// <summary>
        /// Localization key of a field: "&lt;Class&gt;:&lt;prefabName&gt;/&lt;field&gt;"; null when the object has no
        /// prefabName to name it by.
        /// </summary>
        public virtual string getTranslationKey(string field)
        {
            // An empty or null prefabName gives null rather than a key such as
            // "ShipData:/displayName", which would be shared by every unnamed object of the class.
            if (string.IsNullOrEmpty(prefabName))
            {
                return null;
            }
            // For example, a ShipData with prefabName "frigate" and field "displayName" gives
            // "ShipData:frigate/displayName".
            return GetType().Name + ":" + prefabName + "/" + field;
        }

        /// <summary>The data file this object was loaded from, or "" when it was not loaded from a file.</summary>
        public string getFilename()
        {
            // Create resets this field to "" on objects built without a constructor; the ?? still
            // turns a null into "".
            return loadedFromFile ?? "";
        }

        /// <summary>Runs after parse() has filled the fields.</summary>
        public virtual void PostLoadProcess()
        {
        }

        /// <summary>Fills the public fields from an entry (an OBJECT of field name → value).</summary>
        public void parse(JSONObject json)
        {
            // A missing entry is ignored: the fields stay as they are and PostLoadProcess does not
            // run.
            if (json == null)
            {
                return;
            }
            // A non-object entry, such as an array or a plain string, is logged with at most 200
            // characters of its text, and no field changes.
            if (!json.isObject)
            {
                UnityEngine.Debug.LogError("Data entry for " + GetType().Name + " is not an object: " + Shorten(json.Print(false)));
                return;
            }
            // Fields come first so that PostLoadProcess sees the loaded values; keys with no
            // matching public field are ignored, and a field whose value cannot be read is logged
            // and keeps its previous value.
            Serializer.ReadFields(this, json);
            PostLoadProcess();
        }

        /// <summary>
        /// The object as { "&lt;ClassName&gt;": [ {fields} ] }. With includeSkippedFields the
        /// [JSONOutputSkip] names are written too.
        /// </summary>
        public JSONObject getJSONObject(bool includeSkippedFields)
        {
            // The same WriteRootSteps enumeration that the coroutine uses, drained in one go, so
            // both forms write identical output.
            JSONObject entry = Serializer.WriteRoot(this, includeSkippedFields);
            return Envelope(entry);
        }

        /// <summary>
        /// Same result as getJSONObject, built over several frames when spreadOverFrames is set (it
        /// yields whenever a slice of work has used its frame budget); callback receives the result.
        /// </summary>
        public IEnumerator getJSONObjectCoroutine(bool includeSkippedFields, Action<JSONObject> callback, bool spreadOverFrames)
        {
            // The entry is filled in place by WriteRootSteps, one root field per step, so the
            // result is complete only once the loop ends.
            JSONObject entry = new JSONObject(JSONObject.Type.OBJECT);
            Stopwatch watch = Stopwatch.StartNew();
            foreach (bool unused in Serializer.WriteRootSteps(this, includeSkippedFields, entry))
            {
                // The time is checked after each root field, so one large field, such as a long
                // list, is always written within a single step and can run past the budget.
                if (spreadOverFrames && watch.ElapsedMilliseconds > FrameBudgetMs)
                {
                    yield return null;
                    // Restarting the watch after each yield gives every frame a fresh budget of
                    // FrameBudgetMs.
                    watch.Reset();
                    watch.Start();
                }
            }
            JSONObject result = Envelope(entry);
            // The callback runs only when the loop finishes; if the coroutine is stopped before
            // that, it never runs.
            if (callback != null)
            {
                callback(result);
            }
        }

        /// <summary>
        /// Milliseconds of writing allowed per frame before getJSONObjectCoroutine yields.
        /// </summary>
        private const long FrameBudgetMs = 10;

        /// <summary>
        /// Wraps one entry as { "&lt;ClassName&gt;": [entry] }; a FactionData, for example, becomes
        /// { "FactionData": [ {...} ] }, which EntriesFor later finds by that same class name.
        /// </summary>
        private JSONObject Envelope(JSONObject entry)
        {
            JSONObject entries = new JSONObject(JSONObject.Type.ARRAY);
            entries.Add(entry);
            JSONObject root = new JSONObject(JSONObject.Type.OBJECT);
            root.AddField(GetType().Name, entries);
            return root;
        }

        /// <summary>
        /// The entries for T in one file: those under T's class name; a file without that name
        /// whose root is a bare entry (or an array of entries) gives those. A missing or damaged
        /// file is reported in the log and gives an empty list.
        /// </summary>
        public static List<JSONObject> load<T>(string file) where T : GameData
        {
            List<JSONObject> result = new List<JSONObject>();
            // The path is used as given, so a relative path is resolved by File.Exists and
            // File.ReadAllText against the process's current directory.
            string path = file;
            if (!File.Exists(path))
            {
                UnityEngine.Debug.LogError("Data file not found: " + file);
                return result;
            }
            // ReadFile has already logged any read or parse failure before it returns null.
            JSONObject root = ReadFile(path);
            if (root == null)
            {
                return result;
            }
            // Unlike loadAll's default folders, a single named file may also hold a bare entry or
            // a bare array of entries.
            return EntriesFor(root, typeof(T).Name, true);
        }

        /// <summary>
        /// Parses every entry for T in every file with the extension under path (all subfolders).
        /// path null = the stock and custom data folders (Paths.getDataPaths), where only entries
        /// under T's class name count; extension null = T's static "extension" (GameData's by
        /// default). Damaged files and entries are reported in the log and skipped. Loaded
        /// IGameDataTechUnlock items are entered in globalTechList.
        /// </summary>
        public static List<T> loadAll<T>(string path = null, string extension = null) where T : GameData
        {
            List<T> result = new List<T>();
            // An explicit extension overrides T's; either one may carry a leading dot, so ".json"
            // and "json" both become "json".
            string ext = extension ?? ExtensionOf(typeof(T));
            if (ext.StartsWith("."))
            {
                ext = ext.Substring(1);
            }
            List<string> folders = new List<string>();
            // With the default folders, only entries filed under T's class name are taken; with an
            // explicit path, bare entries are accepted too (see EntriesFor).
            bool strict = path == null;
            if (path == null)
            {
                // Only the folder paths are used; the dictionary keys are ignored.
                folders.AddRange(new Paths().getDataPaths(true).Values);
            }
            else
            {
                folders.Add(path);
            }

            string typeName = typeof(T).Name;
            for (int d = 0; d < folders.Count; d++)
            {
                // A missing folder is skipped silently, so an absent custom-data folder gives no
                // error.
                if (!Directory.Exists(folders[d]))
                {
                    continue;
                }
                // Files in every subfolder match case-insensitively, so with ext "json" both
                // "a.json" and "b.JSON" count; the ordinal sort fixes the load order within a
                // folder regardless of file-system order.
                List<string> files = Directory.GetFiles(folders[d], "*", SearchOption.AllDirectories)
                    .Where(f => string.Equals(Path.GetExtension(f), "." + ext, StringComparison.OrdinalIgnoreCase))
                    .OrderBy(f => f, StringComparer.Ordinal)
                    .ToList();
                for (int i = 0; i < files.Count; i++)
                {
                    JSONObject root = ReadFile(files[i]);
                    if (root == null)
                    {
                        continue;
                    }
                    // allowBare is the opposite of strict, so it is true only when the caller
                    // passed a path.
                    List<JSONObject> entries = EntriesFor(root, typeName, !strict);
                    for (int e = 0; e < entries.Count; e++)
                    {
                        T item;
                        // The try covers only one entry, so one damaged entry is logged and
                        // skipped while the other entries and files still load.
                        try
                        {
                            item = (T)Serializer.Create(typeof(T));
                            // Set before parse so that PostLoadProcess can already report
                            // getFilename().
                            item.loadedFromFile = files[i];
                            item.parse(entries[e]);
                        }
                        catch (Exception ex)
                        {
                            UnityEngine.Debug.LogError("Damaged " + typeName + " entry " + e + " in " + files[i] + ": " + ex);
                            continue;
                        }
                        // Entries are registered in load order, so when two entries share a
                        // prefabName, the one loaded later replaces the earlier one in
                        // globalTechList, while both stay in the returned list.
                        IGameDataTechUnlock tech = item as IGameDataTechUnlock;
                        if (tech != null && !string.IsNullOrEmpty(item.prefabName))
                        {
                            globalTechList[item.prefabName] = tech;
                        }
                        result.Add(item);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Text of a JSON string value as the game shows it. The JSON reader already turns escape
        /// sequences into their characters, so the text is returned as it is (null stays null).
        /// </summary>
        public static string convertStringFromJson(string s)
        {
            // Identity: the value the JSON reader returns is already the final text.
            return s;
        }

        // ---------------------------------------------------------------- files

        private static JSONObject ReadFile(string path)
        {
            // Read and parse errors are logged with the path and become null, so callers only need
            // a null check.
            string text;
            try
            {
                text = File.ReadAllText(path);
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogError("Unable to read data file " + path + ": " + e.Message);
                return null;
            }
            JSONObject root;
            string error;
            // TryParse reports syntax errors through its error string, so damaged JSON does not
            // throw here.
            if (!JSONObject.TryParse(text, out root, out error))
            {
                UnityEngine.Debug.LogError("Damaged data file " + path + ": " + error);
                return null;
            }
            return root;
        }

        /// <summary>
        /// Turns a parsed file root into the entries for typeName; allowBare controls whether a
        /// root without that name is itself taken as an entry.
        /// </summary>
        private static List<JSONObject> EntriesFor(JSONObject root, string typeName, bool allowBare)
        {
            List<JSONObject> result = new List<JSONObject>();
            if (root.isObject)
            {
                // When the class name is present, only what it holds is used, and the bare-entry
                // fallback below is not tried even if it yields nothing.
                JSONObject under = root.GetField(typeName);
                if (under != null)
                {
                    if (under.isArray)
                    {
                        for (int i = 0; i < under.count; i++)
                        {
                            // Non-object array elements, such as numbers or strings, are dropped
                            // without a message.
                            if (under[i].isObject) result.Add(under[i]);
                        }
                    }
                    else if (under.isObject)
                    {
                        // A single object under the name, instead of an array, is accepted as one
                        // entry.
                        result.Add(under);
                    }
                    return result;
                }
                // A root like { "ShipData": [ ... ] } read for some other type looks like another
                // class's envelope and gives no entries, whereas { "prefabName": "x" } becomes one
                // entry; an empty root {} is not an envelope, so it becomes one entry that leaves
                // every field at its default.
                if (allowBare && !LooksLikeEnvelope(root))
                {
                    result.Add(root);
                }
                return result;
            }
            // A root array of entries counts only when bare entries are allowed; roots of any
            // other kind give an empty list.
            if (root.isArray && allowBare)
            {
                for (int i = 0; i < root.count; i++)
                {
                    if (root[i].isObject) result.Add(root[i]);
                }
            }
            return result;
        }

        // An envelope of other classes: every key a class name (capitalised) holding an array.
        private static bool LooksLikeEnvelope(JSONObject root)
        {
            // An empty object is not treated as an envelope, so EntriesFor may take it as a bare
            // entry.
            if (root.count == 0)
            {
                return false;
            }
            for (int i = 0; i < root.count; i++)
            {
                string key = root.keys[i];
                // A single lowercase key or non-array value is enough to count the root as a plain
                // entry; field names in entries are lowercase, class names are not.
                if (string.IsNullOrEmpty(key) || !char.IsUpper(key[0]) || !root.list[i].isArray)
                {
                    return false;
                }
            }
            return true;
        }

        private static string ExtensionOf(System.Type t)
        {
            // Walks from t up through its base classes, using each class's own static "extension"
            // (DeclaredOnly), so the nearest class that declares a non-empty one wins.
            for (System.Type c = t; c != null; c = c.BaseType)
            {
                FieldInfo f = c.GetField("extension", BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly);
                if (f != null && f.FieldType == typeof(string))
                {
                    string value = (string)f.GetValue(null);
                    if (!string.IsNullOrEmpty(value))
                    {
                        return value;
                    }
                }
            }
            // Reached only if no class in the chain, GameData included, holds a non-empty
            // extension.
            return "json";
        }

        private static string Shorten(string s)
        {
            // Keeps log lines short: text over 200 characters is cut to its first 200 and ends
            // with "…".
            return s != null && s.Length > 200 ? s.Substring(0, 200) + "…" : s;
        }

        /// <summary>
        /// A registry class's own object for a prefabName (the class's static "list"), or null.
        /// </summary>
        internal static object FindInRegistry(System.Type t, string prefabName)
        {
            // A null name would make IDictionary.Contains throw, so it returns null here first.
            if (prefabName == null)
            {
                return null;
            }
            // The registry is looked up on each call, so entries added to a class's list after the
            // first lookup are still found.
            IDictionary registry = Serializer.RegistryOf(t);
            if (registry == null || !registry.Contains(prefabName))
            {
                return null;
            }
            // Returns the stored object itself, not a copy, which is why registry references keep
            // their identity after loading.
            return registry[prefabName];
        }

        // ---------------------------------------------------------------- reflection reader/writer

        private static class Serializer
        {
            /// <summary>
            /// Nesting depth past which Write stops and writes null, so deep or cyclic data ends
            /// instead of recursing without limit.
            /// </summary>
            private const int MaxDepth = 256;
            /// <summary>
            /// All five caches are static and shared by every caller, so each one is read and
            /// filled only while this lock is held.
            /// </summary>
            private static readonly object cacheLock = new object();
            private static readonly Dictionary<System.Type, FieldInfo[]> fieldCache = new Dictionary<System.Type, FieldInfo[]>();
            private static readonly Dictionary<System.Type, Dictionary<string, FieldInfo>> fieldMapCache = new Dictionary<System.Type, Dictionary<string, FieldInfo>>();
            private static readonly Dictionary<System.Type, HashSet<string>> skipCache = new Dictionary<System.Type, HashSet<string>>();
            private static readonly Dictionary<System.Type, FieldInfo> registryCache = new Dictionary<System.Type, FieldInfo>();

            // Public instance fields, base class first; a field redeclared lower down replaces the
            // one above it.
            private static FieldInfo[] FieldsOf(System.Type t)
            {
                // Results are cached per type, so the reflection walk runs once for each type.
                lock (cacheLock)
                {
                    FieldInfo[] cached;
                    if (fieldCache.TryGetValue(t, out cached))
                    {
                        return cached;
                    }
                    List<System.Type> chain = new List<System.Type>();
                    // Insert at position 0 puts the most basic class first; for FactionData the
                    // chain is GameData then FactionData, so prefabName, displayName and tradeCost
                    // come before factions in written output.
                    for (System.Type c = t; c != null && c != typeof(object) && c != typeof(ValueType); c = c.BaseType)
                    {
                        chain.Insert(0, c);
                    }
                    List<FieldInfo> fields = new List<FieldInfo>();
                    for (int i = 0; i < chain.Count; i++)
                    {
                        foreach (FieldInfo f in chain[i].GetFields(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                        {
                            // Const fields are static literals and carry no instance data, so they
                            // are never written or read.
                            if (f.IsLiteral || f.IsStatic)
                            {
                                continue;
                            }
                            int existing = fields.FindIndex(x => x.Name == f.Name);
                            if (existing >= 0)
                            {
                                // A field redeclared with new keeps the base field's position in
                                // the order but is read and written through the derived
                                // declaration.
                                fields[existing] = f;
                            }
                            else
                            {
                                fields.Add(f);
                            }
                        }
                    }
                    cached = fields.ToArray();
                    fieldCache[t] = cached;
                    return cached;
                }
            }

            private static Dictionary<string, FieldInfo> FieldMapOf(System.Type t)
            {
                // Fetched before taking the lock; FieldsOf takes and releases the same lock
                // itself.
                FieldInfo[] fields = FieldsOf(t);
                lock (cacheLock)
                {
                    Dictionary<string, FieldInfo> map;
                    if (!fieldMapCache.TryGetValue(t, out map))
                    {
                        map = new Dictionary<string, FieldInfo>();
                        for (int i = 0; i < fields.Length; i++)
                        {
                            // FieldsOf has already merged redeclared names, so each key appears
                            // once here.
                            map[fields[i].Name] = fields[i];
                        }
                        fieldMapCache[t] = map;
                    }
                    return map;
                }
            }

            // The names the closest [JSONOutputSkip] (on the class or its nearest base) lists.
            private static HashSet<string> SkipOf(System.Type t)
            {
                lock (cacheLock)
                {
                    HashSet<string> skip;
                    if (skipCache.TryGetValue(t, out skip))
                    {
                        return skip;
                    }
                    skip = new HashSet<string>();
                    for (System.Type c = t; c != null; c = c.BaseType)
                    {
                        // inherit is false, so each class is checked on its own; the walk stops at
                        // the first class that has the attribute, and lists on classes further up
                        // are not merged in.
                        object[] attrs = c.GetCustomAttributes(typeof(JSONOutputSkipAttribute), false);
                        if (attrs.Length > 0)
                        {
                            foreach (object a in attrs)
                            {
                                string[] names = ((JSONOutputSkipAttribute)a).fieldNames;
                                if (names != null)
                                {
                                    skip.UnionWith(names);
                                }
                            }
                            // The break ends the walk at that class, even if all its lists were
                            // null.
                            break;
                        }
                    }
                    skipCache[t] = skip;
                    return skip;
                }
            }

            // The static "list" (keyed by prefabName) of a registry class, or null.
            internal static IDictionary RegistryOf(System.Type t)
            {
                FieldInfo f;
                lock (cacheLock)
                {
                    // A type with no registry is cached as null too, so the field search runs once
                    // per type.
                    if (!registryCache.TryGetValue(t, out f))
                    {
                        f = null;
                        if (typeof(GameDataGlobal).IsAssignableFrom(t))
                        {
                            // The search stops before GameData, so only a "list" declared on
                            // GameDataGlobal or one of its subclasses counts.
                            for (System.Type c = t; c != null && c != typeof(GameData); c = c.BaseType)
                            {
                                FieldInfo candidate = c.GetField("list", BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly);
                                // The field must be a public static generic dictionary keyed by
                                // string, such as Dictionary<string, ShipData>; a list with any
                                // other key type is not a registry.
                                if (candidate != null && typeof(IDictionary).IsAssignableFrom(candidate.FieldType)
                                    && candidate.FieldType.IsGenericType
                                    && candidate.FieldType.GetGenericArguments()[0] == typeof(string))
                                {
                                    f = candidate;
                                    break;
                                }
                            }
                        }
                        registryCache[t] = f;
                    }
                }
                // Only the FieldInfo is cached, and the field is read again on each call, so a
                // list replaced after the first call is still seen.
                return f == null ? null : f.GetValue(null) as IDictionary;
            }

            private static bool IsRegistryType(System.Type t)
            {
                // Also false while the class's static list is null, so such values are written and
                // read as full objects.
                return typeof(GameDataGlobal).IsAssignableFrom(t) && RegistryOf(t) != null;
            }

            /// <summary>A new object of t: its parameterless constructor, or an empty object when it has none.</summary>
            internal static object Create(System.Type t)
            {
                // Nothing can be created for an abstract type or an interface; Read then logs a
                // warning and keeps the old value, and loadAll's try/catch catches the failure and
                // skips the entry.
                if (t.IsAbstract || t.IsInterface)
                {
                    return null;
                }
                // Non-public parameterless constructors count too, so a class may hide its
                // constructor and still be loaded.
                ConstructorInfo ctor = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, System.Type.EmptyTypes, null);
                if (ctor != null)
                {
                    return ctor.Invoke(null);
                }
                if (t.IsValueType)
                {
                    return Activator.CreateInstance(t);
                }
                // Without a parameterless constructor, no constructor or field initializer runs,
                // so every field starts at null or zero; GameData's own strings are set to "" by
                // hand so they keep the documented empty default.
                object o = RuntimeHelpers.GetUninitializedObject(t);
                GameData gd = o as GameData;
                if (gd != null)
                {
                    gd.prefabName = "";
                    gd.displayName = "";
                    gd.loadedFromFile = "";
                }
                return o;
            }

            // ------------------------------------------------------------ writing

            internal static JSONObject WriteRoot(GameData root, bool includeSkipped)
            {
                // Drains the step enumeration in one go; every step writes into entry, and the
                // yielded values carry no meaning.
                JSONObject entry = new JSONObject(JSONObject.Type.OBJECT);
                foreach (bool unused in WriteRootSteps(root, includeSkipped, entry))
                {
                }
                return entry;
            }

            // Writes the root's fields into entry, one field per step.
            internal static IEnumerable<bool> WriteRootSteps(GameData root, bool includeSkipped, JSONObject entry)
            {
                // Reference equality, so two distinct objects whose Equals says they match are not
                // mistaken for a cycle.
                HashSet<object> path = new HashSet<object>(ReferenceEqualityComparer.Instance);
                // Seeding the path with the root writes any field that refers back to the root
                // object as null instead of recursing.
                path.Add(root);
                System.Type t = root.GetType();
                // With includeSkipped set, no skip set is fetched, and every field is written.
                HashSet<string> skip = includeSkipped ? null : SkipOf(t);
                FieldInfo[] fields = FieldsOf(t);
                for (int i = 0; i < fields.Length; i++)
                {
                    if (skip != null && skip.Contains(fields[i].Name))
                    {
                        continue;
                    }
                    entry.AddField(fields[i].Name, Write(fields[i].GetValue(root), includeSkipped, 1, path));
                    // One yield per written field lets getJSONObjectCoroutine pause between root
                    // fields; skipped fields take no step.
                    yield return true;
                }
            }

            /// <summary>
            /// Writes a nested class object in the same way as WriteRootSteps writes the root,
            /// honouring that class's own skip list, without steps.
            /// </summary>
            private static JSONObject WriteFields(object obj, bool includeSkipped, int depth, HashSet<object> path)
            {
                System.Type t = obj.GetType();
                JSONObject o = new JSONObject(JSONObject.Type.OBJECT);
                HashSet<string> skip = includeSkipped ? null : SkipOf(t);
                FieldInfo[] fields = FieldsOf(t);
                for (int i = 0; i < fields.Length; i++)
                {
                    if (skip != null && skip.Contains(fields[i].Name))
                    {
                        continue;
                    }
                    o.AddField(fields[i].Name, Write(fields[i].GetValue(obj), includeSkipped, depth + 1, path));
                }
                return o;
            }

            /// <summary>
            /// Recursive writer: the order of the checks below matters, since registry objects,
            /// assets and primitives must be caught before the generic dictionary, list, struct and
            /// object branches.
            /// </summary>
            private static JSONObject Write(object value, bool includeSkipped, int depth, HashSet<object> path)
            {
                if (value == null)
                {
                    // A parameterless JSONObject is JSON null.
                    return new JSONObject();
                }
                System.Type t = value.GetType();
                if (t == typeof(string))
                {
                    return JSONObject.CreateStringObject((string)value);
                }
                if (t == typeof(bool))
                {
                    return new JSONObject((bool)value);
                }
                if (t.IsEnum)
                {
                    // Enum values are written by member name; a value matching no member is
                    // written as ToString's number text, which Read parses back as well.
                    return JSONObject.CreateStringObject(value.ToString());
                }
                if (t == typeof(int) || t == typeof(long) || t == typeof(short) || t == typeof(byte)
                    || t == typeof(sbyte) || t == typeof(ushort) || t == typeof(uint))
                {
                    // Every integer type that fits in a long is written as a whole number through
                    // Convert.ToInt64.
                    return new JSONObject(Convert.ToInt64(value, CultureInfo.InvariantCulture));
                }
                if (t == typeof(ulong))
                {
                    ulong u = (ulong)value;
                    // A ulong above long.MaxValue is written as a double, since no signed whole
                    // number can hold it.
                    return u <= long.MaxValue ? new JSONObject((long)u) : new JSONObject((double)u);
                }
                if (t == typeof(float))
                {
                    return new JSONObject((float)value);
                }
                if (t == typeof(double))
                {
                    return new JSONObject((double)value);
                }
                if (t == typeof(decimal))
                {
                    return new JSONObject((double)(decimal)value);
                }
                if (t == typeof(char))
                {
                    return JSONObject.CreateStringObject(value.ToString());
                }
                if (value is UnityEngine.Object)
                {
                    UnityEngine.Object asset = (UnityEngine.Object)value;
                    // A destroyed asset compares equal to null.
                    return asset == null ? new JSONObject() : JSONObject.CreateStringObject(asset.name);
                }
                if (value is Delegate || value is System.Type || value is IntPtr)
                {
                    // Delegates, types and pointers cannot be rebuilt from JSON, so they are
                    // written as null; Read keeps the field's current value for delegates and
                    // types.
                    return new JSONObject();
                }
                if (value is GameData && IsRegistryType(t))
                {
                    // This check comes before the cycle and depth checks, so a reference to a
                    // registry object is always written as its prefabName and never expanded, even
                    // when the object refers back to itself.
                    return JSONObject.CreateStringObject(((GameData)value).prefabName);
                }
                // Value types never enter path since each boxing is a new object, so only depth
                // limits them.
                if (depth > MaxDepth || (!t.IsValueType && path.Contains(value)))
                {
                    UnityEngine.Debug.LogWarning("JSON output: a " + t.Name + " refers back to itself or nests too deep; written as null.");
                    return new JSONObject();
                }
                if (value is IDictionary)
                {
                    // path holds only the chain from the root down to this value, and the value is
                    // removed again afterwards, so an object reached through two separate branches
                    // is written in full both times; only a true loop is cut.
                    path.Add(value);
                    JSONObject o = new JSONObject(JSONObject.Type.OBJECT);
                    foreach (DictionaryEntry entry in (IDictionary)value)
                    {
                        // Keys are written as invariant-culture text, so an int key 5 becomes "5"
                        // and an enum key becomes its member name; ReadKey parses them back.
                        o.AddField(Convert.ToString(entry.Key, CultureInfo.InvariantCulture), Write(entry.Value, includeSkipped, depth + 1, path));
                    }
                    path.Remove(value);
                    return o;
                }
                // Arrays also implement IList, so they take this branch as well and are written as
                // JSON arrays.
                if (value is IList)
                {
                    path.Add(value);
                    JSONObject a = new JSONObject(JSONObject.Type.ARRAY);
                    foreach (object item in (IList)value)
                    {
                        a.Add(Write(item, includeSkipped, depth + 1, path));
                    }
                    path.Remove(value);
                    return a;
                }
                if (t.IsValueType)
                {
                    // Structs are handed over without path tracking, since a boxed copy cannot be
                    // part of a cycle.
                    return WriteStruct(value, t, includeSkipped, depth, path);
                }
                path.Add(value);
                // Any other class is written as an object of its public fields, with its own
                // [JSONOutputSkip] applied.
                JSONObject result = WriteFields(value, includeSkipped, depth, path);
                path.Remove(value);
                return result;
            }

            // A struct as an object of its public fields (or, with none, its settable properties).
            private static JSONObject WriteStruct(object value, System.Type t, bool includeSkipped, int depth, HashSet<object> path)
            {
                // Struct fields ignore [JSONOutputSkip]; every public field is written.
                JSONObject o = new JSONObject(JSONObject.Type.OBJECT);
                FieldInfo[] fields = FieldsOf(t);
                // A Vector3, for example, has public fields x, y and z and is written as { "x": 1,
                // "y": 2, "z": 3 }.
                if (fields.Length > 0)
                {
                    for (int i = 0; i < fields.Length; i++)
                    {
                        o.AddField(fields[i].Name, Write(fields[i].GetValue(value), includeSkipped, depth + 1, path));
                    }
                    return o;
                }
                // A struct with no public fields falls back to its readable and writable
                // properties; with neither, it is written as {}.
                foreach (PropertyInfo p in StructProperties(t))
                {
                    o.AddField(p.Name, Write(p.GetValue(value), includeSkipped, depth + 1, path));
                }
                return o;
            }

            private static IEnumerable<PropertyInfo> StructProperties(System.Type t)
            {
                // Only properties that can both be read and set, and take no index, count;
                // ReadStruct uses the same set, so what is written can be read back.
                return t.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                    .Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0);
            }

            // ------------------------------------------------------------ reading

            internal static void ReadFields(object target, JSONObject node)
            {
                // Fills target field by field from node; used for entries, nested objects and
                // structs with public fields.
                Dictionary<string, FieldInfo> fields = FieldMapOf(target.GetType());
                for (int i = 0; i < node.count; i++)
                {
                    FieldInfo f;
                    // A key with no matching public field is skipped silently, so unknown or
                    // outdated keys do not stop loading.
                    if (!fields.TryGetValue(node.keys[i], out f))
                    {
                        continue;
                    }
                    try
                    {
                        // The current value is passed to Read so that nested objects and structs
                        // are filled in place and value types can keep their value on null.
                        object current = f.GetValue(target);
                        object value = Read(node.list[i], f.FieldType, current, f.Name);
                        f.SetValue(target, value);
                    }
                    catch (Exception e)
                    {
                        // Only this field is lost: the exception is logged, the field keeps its
                        // previous value and the remaining keys are still read.
                        UnityEngine.Debug.LogError("Unable to read field '" + f.Name + "' of " + target.GetType().Name + ": " + e.Message);
                    }
                }
            }

            /// <summary>
            /// Converts node to type t; existing is the field's current value, and name is used
            /// only in messages.
            /// </summary>
            private static object Read(JSONObject node, System.Type t, object existing, string name)
            {
                if (node == null)
                {
                    // A null node, as with ReadStruct's absent property keys, leaves the current
                    // value in place.
                    return existing;
                }
                System.Type underlying = Nullable.GetUnderlyingType(t);
                if (underlying != null)
                {
                    // For a Nullable<T> field, JSON null gives null; any other value is read as
                    // the underlying type.
                    if (node.isNull)
                    {
                        return null;
                    }
                    t = underlying;
                }
                if (node.isNull)
                {
                    // null for objects, lists and text; value types keep what they hold.
                    return t.IsValueType ? (existing ?? Activator.CreateInstance(t)) : null;
                }
                if (t == typeof(string))
                {
                    if (node.isString) return node.stringValue;
                    // A non-string value fills a string field with its JSON text, so 5 becomes "5"
                    // and { "a": 1 } becomes its printed object.
                    return node.Print(false);
                }
                if (t == typeof(bool))
                {
                    if (node.isBool) return node.boolValue;
                    // A number counts as true when it is not zero, so 0 reads as false and 2 as
                    // true.
                    if (node.isNumber) return node.doubleValue != 0;
                    if (node.isString)
                    {
                        bool b;
                        if (bool.TryParse(node.stringValue.Trim(), out b)) return b;
                        double d;
                        // Strings other than "true"/"false" are tried as numbers, so "1" reads as
                        // true and "0" as false.
                        if (double.TryParse(node.stringValue, NumberStyles.Float, CultureInfo.InvariantCulture, out d)) return d != 0;
                    }
                    throw new FormatException("not a bool: " + Shorten(node.Print(false)));
                }
                if (t.IsEnum)
                {
                    if (node.isNumber)
                    {
                        // A number is cast to the enum without checking that a member has that
                        // value, so 99 into an enum without a 99 is kept as 99.
                        return Enum.ToObject(t, node.longValue);
                    }
                    if (node.isString)
                    {
                        object e;
                        // Member names match without regard to case, so "red" reads as Red.
                        if (Enum.TryParse(t, node.stringValue.Trim(), true, out e))
                        {
                            return e;
                        }
                    }
                    throw new FormatException("'" + Shorten(node.Print(false)) + "' is not a " + t.Name);
                }
                if (IsIntegral(t))
                {
                    // The value is read as a long and then narrowed; a value that does not fit,
                    // such as 300 into a byte, makes ChangeType throw, and ReadFields logs it and
                    // keeps the field's old value.
                    return Convert.ChangeType(ReadLong(node), t, CultureInfo.InvariantCulture);
                }
                if (t == typeof(float))
                {
                    // The double is cast to float, so precision beyond float range is lost.
                    return (float)ReadDouble(node);
                }
                if (t == typeof(double))
                {
                    return ReadDouble(node);
                }
                if (t == typeof(decimal))
                {
                    if (node.isString)
                    {
                        // A string decimal is parsed directly, so it keeps all of its digits
                        // rather than passing through a double.
                        return decimal.Parse(node.stringValue, NumberStyles.Float, CultureInfo.InvariantCulture);
                    }
                    // Whole numbers go through long exactly; fractions go through double and carry
                    // double's precision.
                    return node.isInteger ? (decimal)node.longValue : (decimal)ReadDouble(node);
                }
                if (t == typeof(char))
                {
                    string s = node.isString ? node.stringValue : node.Print(false);
                    // Only the first character is used, and an empty string gives '\0'; a
                    // non-string such as 7 is read through its text and gives '7'.
                    return s.Length > 0 ? s[0] : '\0';
                }
                if (typeof(UnityEngine.Object).IsAssignableFrom(t))
                {
                    return ReadAsset(node, t);
                }
                if (t == typeof(object) || typeof(Delegate).IsAssignableFrom(t) || t == typeof(System.Type))
                {
                    // object, delegate and Type fields are never loaded from a file; they keep the
                    // value the object already holds.
                    return existing;
                }
                // This comes before the array, dictionary and object branches, so a string in a
                // registry-typed field is a reference by prefabName, while an object in that place
                // falls through and builds a new object.
                if (node.isString && IsRegistryType(t))
                {
                    if (node.stringValue == "")
                    {
                        // An empty name is read as "no reference" without a warning.
                        return null;
                    }
                    object found = FindInRegistry(t, node.stringValue);
                    // A name whose entry is missing or of another registry subclass gives null and
                    // a warning naming the field.
                    if (found == null || !t.IsInstanceOfType(found))
                    {
                        UnityEngine.Debug.LogWarning(t.Name + " '" + node.stringValue + "' (field '" + name + "') was not found.");
                        return null;
                    }
                    return found;
                }
                // Arrays are checked before the generic interfaces, since an array also implements
                // IList<T>.
                if (t.IsArray)
                {
                    return ReadArray(node, t, name);
                }
                // Dictionaries are checked before lists, so a type implementing both generic
                // interfaces is read as a dictionary.
                System.Type dictionaryType = GenericInterface(t, typeof(IDictionary<,>));
                if (dictionaryType != null)
                {
                    return ReadDictionary(node, t, dictionaryType, name);
                }
                System.Type listType = GenericInterface(t, typeof(IList<>));
                if (listType != null)
                {
                    return ReadList(node, t, listType.GetGenericArguments()[0], name);
                }
                if (t.IsValueType)
                {
                    // Structs are read into the field's current value when it has the same type,
                    // so their absent keys keep that value.
                    return ReadStruct(node, t, existing);
                }
                if (!node.isObject)
                {
                    throw new FormatException("expected an object for " + t.Name + ", found " + Shorten(node.Print(false)));
                }
                // Fill the object the field already holds (its defaults stay for absent fields),
                // except a registry object, which must not be changed: a new one is made then.
                object instance = existing;
                // A registry object held by the field is shared with the registry, so a full
                // object in the file builds a new object instead of changing the shared one.
                if (instance == null || !t.IsInstanceOfType(instance) || IsRegistryType(t))
                {
                    instance = Create(t);
                }
                if (instance == null)
                {
                    // Create gives null only for abstract types and interfaces; the field then
                    // keeps what it held.
                    UnityEngine.Debug.LogWarning("Cannot create a " + t.Name + " for field '" + name + "'.");
                    return existing;
                }
                ReadFields(instance, node);
                GameData gd = instance as GameData;
                if (gd != null)
                {
                    // Nested GameData objects get their PostLoadProcess as soon as their own
                    // fields are read, so they are ready before the outer object's hook runs.
                    gd.PostLoadProcess();
                }
                return instance;
            }

            private static bool IsIntegral(System.Type t)
            {
                return t == typeof(int) || t == typeof(long) || t == typeof(short) || t == typeof(byte)
                    || t == typeof(sbyte) || t == typeof(ushort) || t == typeof(uint) || t == typeof(ulong);
            }

            private static long ReadLong(JSONObject node)
            {
                if (node.isNumber)
                {
                    // Fractions are rounded to the nearest whole number, with halves going to the
                    // even one: 2.5 gives 2 and 3.5 gives 4.
                    return node.isInteger ? node.longValue : (long)Math.Round(node.doubleValue);
                }
                if (node.isBool)
                {
                    // true reads as 1 and false as 0.
                    return node.boolValue ? 1 : 0;
                }
                if (node.isString)
                {
                    long l;
                    // Whole-number text is parsed exactly first; text like "2.7" fails that, is
                    // read as a double, and rounds to 3.
                    if (long.TryParse(node.stringValue.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out l)) return l;
                    double d;
                    if (double.TryParse(node.stringValue, NumberStyles.Float, CultureInfo.InvariantCulture, out d)) return (long)Math.Round(d);
                }
                throw new FormatException("not a whole number: " + Shorten(node.Print(false)));
            }

            private static double ReadDouble(JSONObject node)
            {
                if (node.isNumber)
                {
                    return node.doubleValue;
                }
                if (node.isBool)
                {
                    // true reads as 1 and false as 0, as in ReadLong.
                    return node.boolValue ? 1 : 0;
                }
                if (node.isString)
                {
                    double d;
                    // Also "NaN", "Infinity", "-Infinity" (how the writer prints those).
                    if (double.TryParse(node.stringValue.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out d)) return d;
                }
                throw new FormatException("not a number: " + Shorten(node.Print(false)));
            }

            private static object ReadAsset(JSONObject node, System.Type t)
            {
                // A non-string or empty name gives null, which matches how Write stores a missing
                // or destroyed asset.
                if (!node.isString || node.stringValue == "")
                {
                    return null;
                }
                // The stored name is used as a Resources path, so the asset is found only when it
                // can be loaded from Resources under that path.
                UnityEngine.Object asset = UnityEngine.Resources.Load(node.stringValue);
                // An asset found under the name but of a type the field cannot hold gives null.
                if (asset != null && t.IsInstanceOfType(asset))
                {
                    return asset;
                }
                return null;
            }

            private static System.Type GenericInterface(System.Type t, System.Type generic)
            {
                // When t is itself the generic interface, such as IList<int>, it is returned as it
                // stands, since GetInterfaces does not list a type itself.
                if (t.IsGenericType && t.GetGenericTypeDefinition() == generic)
                {
                    return t;
                }
                // For a concrete type, such as List<int>, the matching implemented interface gives
                // the element or key and value types.
                foreach (System.Type i in t.GetInterfaces())
                {
                    if (i.IsGenericType && i.GetGenericTypeDefinition() == generic)
                    {
                        return i;
                    }
                }
                return null;
            }

            private static object ReadElement(JSONObject item, System.Type elementType, string name)
            {
                // Elements have no current value to keep, so null is passed as existing.
                object value = Read(item, elementType, null, name);
                // Makes sure that a null never fills a non-nullable value-type slot; such an
                // element gets its default value, such as 0 for int.
                if (value == null && elementType.IsValueType && Nullable.GetUnderlyingType(elementType) == null)
                {
                    value = Activator.CreateInstance(elementType);
                }
                return value;
            }

            private static object ReadArray(JSONObject node, System.Type t, string name)
            {
                if (!node.isArray)
                {
                    throw new FormatException("expected an array, found " + Shorten(node.Print(false)));
                }
                System.Type elementType = t.GetElementType();
                // The array is sized to the JSON array, so its length is always that of the file's
                // list.
                Array array = Array.CreateInstance(elementType, node.count);
                for (int i = 0; i < node.count; i++)
                {
                    array.SetValue(ReadElement(node[i], elementType, name), i);
                }
                return array;
            }

            private static object ReadList(JSONObject node, System.Type t, System.Type elementType, string name)
            {
                if (!node.isArray)
                {
                    throw new FormatException("expected an array, found " + Shorten(node.Print(false)));
                }
                // An interface or abstract field type, such as IList<T>, is filled with a List<T>;
                // a concrete type is created as it is.
                System.Type concrete = (t.IsInterface || t.IsAbstract) ? typeof(List<>).MakeGenericType(elementType) : t;
                // A new list is made on every read, so a default list in the field is replaced,
                // not added to.
                IList list = (IList)Activator.CreateInstance(concrete);
                for (int i = 0; i < node.count; i++)
                {
                    list.Add(ReadElement(node[i], elementType, name));
                }
                return list;
            }

            private static object ReadDictionary(JSONObject node, System.Type t, System.Type dictionaryType, string name)
            {
                if (!node.isObject)
                {
                    throw new FormatException("expected an object, found " + Shorten(node.Print(false)));
                }
                System.Type[] args = dictionaryType.GetGenericArguments();
                // An interface or abstract field type, such as IDictionary<K,V>, is filled with a
                // Dictionary<K,V>; a concrete type is created as it is.
                System.Type concrete = (t.IsInterface || t.IsAbstract) ? typeof(Dictionary<,>).MakeGenericType(args) : t;
                IDictionary dict = (IDictionary)Activator.CreateInstance(concrete);
                for (int i = 0; i < node.count; i++)
                {
                    object key = ReadKey(node.keys[i], args[0]);
                    // The indexer is used, not Add, so a repeated key does not throw, and its last
                    // value wins.
                    dict[key] = ReadElement(node.list[i], args[1], name);
                }
                return dict;
            }

            private static object ReadKey(string key, System.Type keyType)
            {
                if (keyType == typeof(string) || keyType == typeof(object))
                {
                    return key;
                }
                if (keyType.IsEnum)
                {
                    // Enum keys match member names without regard to case, such as "red" for Red;
                    // a name matching no member throws, and ReadFields then logs the whole field.
                    return Enum.Parse(keyType, key, true);
                }
                // Other key types are converted from their text with the invariant culture, so "5"
                // becomes the int 5.
                return Convert.ChangeType(key, keyType, CultureInfo.InvariantCulture);
            }

            private static object ReadStruct(JSONObject node, System.Type t, object existing)
            {
                if (!node.isObject)
                {
                    throw new FormatException("expected an object for " + t.Name + ", found " + Shorten(node.Print(false)));
                }
                // The current value is reused when it is the same struct type, so keys the file
                // omits keep their values; otherwise the struct starts at its default.
                object boxed = (existing != null && existing.GetType() == t) ? existing : Activator.CreateInstance(t);
                FieldInfo[] fields = FieldsOf(t);
                if (fields.Length > 0)
                {
                    // ReadFields sets fields on the boxed copy through reflection, and that box is
                    // what is returned, so the changes are not lost.
                    ReadFields(boxed, node);
                    return boxed;
                }
                foreach (PropertyInfo p in StructProperties(t))
                {
                    // Properties are looked up by exact name; a missing key leaves the property as
                    // it was.
                    JSONObject value = node.GetField(p.Name);
                    if (value != null)
                    {
                        p.SetValue(boxed, Read(value, p.PropertyType, p.GetValue(boxed), p.Name));
                    }
                }
                return boxed;
            }
        }
    }
}
