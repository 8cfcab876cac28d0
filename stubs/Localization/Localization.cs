// Stand-in for UnityEngine.Localization (+ .Settings, .Tables, .Metadata):
// locales (en-GB selected by default; a few more available), LocalizationSettings (initialised at
// once; SelectedLocaleChanged fires when SelectedLocale changes), string tables by name and locale
// whose GetEntry(key) always returns an entry (value = the key unless one was set with
// StringTable.AddEntry), LocalizedString and LocalizedStringTable.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.Localization
{
    [Serializable]
    public struct LocaleIdentifier : IEquatable<LocaleIdentifier>
    {
        private readonly string m_Code;

        public LocaleIdentifier(string code) { m_Code = code ?? ""; }
        public LocaleIdentifier(CultureInfo culture) { m_Code = culture != null ? culture.Name : ""; }

        public string Code { get { return m_Code ?? ""; } }

        /// <summary>The .NET culture for the code, or null when the code names none.</summary>
        public CultureInfo CultureInfo
        {
            get
            {
                if (string.IsNullOrEmpty(m_Code)) return null;
                try { return CultureInfo.GetCultureInfo(m_Code); }
                catch (CultureNotFoundException) { return null; }
            }
        }

        /// <summary>"English name(code)", e.g. "English (United Kingdom)(en-GB)".</summary>
        public override string ToString()
        {
            var ci = CultureInfo;
            string name = ci != null && !string.IsNullOrEmpty(ci.EnglishName) && ci.Name == Code ? ci.EnglishName : KnownEnglishName(Code);
            return name + "(" + Code + ")";
        }

        private static string KnownEnglishName(string code)
        {
            switch (code)
            {
                case "en-GB": return "English (United Kingdom)";
                case "fr-FR": return "French (France)";
                case "de-DE": return "German (Germany)";
                case "es-ES": return "Spanish (Spain)";
                case "zh-Hans": return "Chinese (Simplified)";
                default: return "Custom";
            }
        }

        public bool Equals(LocaleIdentifier other) { return Code == other.Code; }
        public override bool Equals(object obj) { return obj is LocaleIdentifier && Equals((LocaleIdentifier)obj); }
        public override int GetHashCode() { return Code.GetHashCode(); }
        public static bool operator ==(LocaleIdentifier a, LocaleIdentifier b) { return a.Equals(b); }
        public static bool operator !=(LocaleIdentifier a, LocaleIdentifier b) { return !a.Equals(b); }
        public static implicit operator LocaleIdentifier(string code) { return new LocaleIdentifier(code); }
    }

    /// <summary>A language the game can be shown in (a plain object, compared by reference).</summary>
    public class Locale
    {
        public Locale() { }
        public Locale(LocaleIdentifier identifier) { Identifier = identifier; }

        public LocaleIdentifier Identifier { get; set; }
        public string LocaleName { get { return Identifier.ToString(); } }

        public static Locale CreateLocale(string code) { return new Locale(new LocaleIdentifier(code)); }
        public override string ToString() { return LocaleName; }
    }

    /// <summary>A reference to a string table by name (null on a LocalizedStringTable that names none).</summary>
    [Serializable]
    public class LocalizedStringTable
    {
        public LocalizedStringTable() { }
        public LocalizedStringTable(string tableReference) { TableReference = string.IsNullOrEmpty(tableReference) ? null : new TableReference(tableReference); }
        public LocalizedStringTable(TableReference tableReference) { TableReference = tableReference; }

        public TableReference TableReference { get; set; }
        public bool IsEmpty { get { return TableReference == null; } }

        /// <summary>The table for the selected locale (never null: an unnamed reference gives an empty table).</summary>
        public StringTable GetTable()
        {
            return LocalizationSettings.StringDatabase.GetTable(TableReference != null ? TableReference.TableCollectionName : "", LocalizationSettings.SelectedLocale);
        }

        public AsyncOperationHandle<StringTable> GetTableAsync() { return new AsyncOperationHandle<StringTable>(GetTable()); }
    }

    /// <summary>A reference to one entry of a string table.</summary>
    [Serializable]
    public class LocalizedString
    {
        public LocalizedString() { }
        public LocalizedString(string tableReference, string entryReference)
        {
            TableReference = string.IsNullOrEmpty(tableReference) ? null : new TableReference(tableReference);
            TableEntryReference = entryReference;
        }

        public TableReference TableReference { get; set; }
        public string TableEntryReference { get; set; }
        public bool IsEmpty { get { return TableReference == null || string.IsNullOrEmpty(TableEntryReference); } }

        /// <summary>The entry's value in the selected locale ("" when the reference is empty).</summary>
        public string GetLocalizedString()
        {
            if (IsEmpty) return "";
            return LocalizationSettings.StringDatabase.GetTable(TableReference.TableCollectionName, LocalizationSettings.SelectedLocale)
                .GetEntry(TableEntryReference).LocalizedValue;
        }

        public string GetLocalizedString(params object[] arguments)
        {
            string s = GetLocalizedString();
            return arguments == null || arguments.Length == 0 ? s : string.Format(s, arguments);
        }

        public override string ToString() { return GetLocalizedString(); }
    }
}

namespace UnityEngine.Localization.Tables
{
    [Serializable]
    public class TableReference
    {
        public TableReference(string tableCollectionName) { TableCollectionName = tableCollectionName ?? ""; }
        public string TableCollectionName { get; private set; }
        public override string ToString() { return TableCollectionName; }
        public static implicit operator TableReference(string tableCollectionName) { return string.IsNullOrEmpty(tableCollectionName) ? null : new TableReference(tableCollectionName); }
    }

    public class StringTableEntry
    {
        internal StringTableEntry(StringTable table, string key, string value) { Table = table; Key = key; Value = value; }

        public StringTable Table { get; private set; }
        public string Key { get; private set; }
        /// <summary>The stored value; the key itself until a value is set.</summary>
        public string Value { get; set; }
        public string LocalizedValue { get { return Value; } }
        public string GetLocalizedString() { return Value; }
        public string GetLocalizedString(params object[] args) { return args == null || args.Length == 0 ? Value : string.Format(Value, args); }
    }

    /// <summary>The entries of one table in one locale.</summary>
    public class StringTable
    {
        private readonly Dictionary<string, StringTableEntry> m_Entries = new Dictionary<string, StringTableEntry>();

        public StringTable() { TableCollectionName = ""; }
        public StringTable(string tableCollectionName, LocaleIdentifier localeIdentifier)
        {
            TableCollectionName = tableCollectionName ?? "";
            LocaleIdentifier = localeIdentifier;
        }

        public string TableCollectionName { get; private set; }
        public LocaleIdentifier LocaleIdentifier { get; private set; }

        /// <summary>Always an entry: one with the key as its value when nothing was set for the key.</summary>
        public StringTableEntry GetEntry(string key)
        {
            // Unlike Unity Localization, whose StringTable.GetEntry returns null for a key the
            // table lacks, this stub never fails a lookup. It stores a new entry whose value is
            // the key itself, so a later GetEntry or AddEntry finds that same entry.
            if (key == null) key = "";
            StringTableEntry e;
            if (!m_Entries.TryGetValue(key, out e))
            {
                e = new StringTableEntry(this, key, key);
                m_Entries[key] = e;
            }
            return e;
        }

        /// <summary>Sets (or adds) the value of an entry.</summary>
        public StringTableEntry AddEntry(string key, string localized)
        {
            var e = GetEntry(key);
            e.Value = localized;
            return e;
        }

        public bool RemoveEntry(string key) { return m_Entries.Remove(key ?? ""); }
        public ICollection<StringTableEntry> Values { get { return m_Entries.Values; } }
    }
}

namespace UnityEngine.Localization.Settings
{
    /// <summary>The available locales.</summary>
    public class LocalesProvider
    {
        private readonly List<Locale> m_Locales = new List<Locale>();
        public List<Locale> Locales { get { return m_Locales; } }

        public Locale GetLocale(string code)
        {
            foreach (var l in m_Locales) if (l != null && l.Identifier.Code == code) return l;
            return null;
        }

        public void AddLocale(Locale locale) { if (locale != null && !m_Locales.Contains(locale)) m_Locales.Add(locale); }
        public bool RemoveLocale(Locale locale) { return m_Locales.Remove(locale); }
    }

    /// <summary>String tables by (table name, locale code), created on first request.</summary>
    public class LocalizedStringDatabase
    {
        private readonly Dictionary<string, StringTable> m_Tables = new Dictionary<string, StringTable>();

        public StringTable GetTable(string tableName, Locale locale = null)
        {
            if (locale == null) locale = LocalizationSettings.SelectedLocale;
            string code = locale != null ? locale.Identifier.Code : "";
            string key = (tableName ?? "") + "\n" + code;
            StringTable t;
            if (!m_Tables.TryGetValue(key, out t))
            {
                t = new StringTable(tableName, new LocaleIdentifier(code));
                m_Tables[key] = t;
            }
            return t;
        }

        public StringTable GetTable(TableReference tableReference, Locale locale = null)
        {
            return GetTable(tableReference != null ? tableReference.TableCollectionName : "", locale);
        }

        public string GetLocalizedString(string tableName, string entryKey, Locale locale = null)
        {
            return GetTable(tableName, locale).GetEntry(entryKey).LocalizedValue;
        }
    }

    /// <summary>Constructed by the game; selects nothing by itself (the selected locale stays as it is).</summary>
    public class SystemLocaleSelector
    {
        public Locale GetStartupLocale(LocalesProvider availableLocales)
        {
            // Always asks for en-GB, whatever the system language, where Unity's selector picks
            // the locale from the system's culture. A provider without an en-GB locale gives null.
            return availableLocales != null ? availableLocales.GetLocale("en-GB") : null;
        }
    }

    public class LocalizationSettings
    {
        private static readonly LocalizationSettings s_Instance = new LocalizationSettings();
        private static readonly LocalesProvider s_Available = CreateDefaultLocales();
        private static readonly LocalizedStringDatabase s_StringDatabase = new LocalizedStringDatabase();
        private static Locale s_Selected = s_Available.GetLocale("en-GB");

        private LocalizationSettings() { }

        private static LocalesProvider CreateDefaultLocales()
        {
            var p = new LocalesProvider();
            foreach (var code in new[] { "en-GB", "fr-FR", "de-DE", "es-ES", "zh-Hans" })
                p.AddLocale(Locale.CreateLocale(code));
            return p;
        }

        public static LocalizationSettings Instance { get { return s_Instance; } }

        /// <summary>Raised when SelectedLocale is set to a different locale.</summary>
        public static event Action<Locale> SelectedLocaleChanged;

        public static Locale SelectedLocale
        {
            get { return s_Selected; }
            set
            {
                if (ReferenceEquals(s_Selected, value)) return;
                s_Selected = value;
                var h = SelectedLocaleChanged;
                if (h != null) h(value);
            }
        }

        public static AsyncOperationHandle<Locale> SelectedLocaleAsync { get { return new AsyncOperationHandle<Locale>(s_Selected); } }
        public static AsyncOperationHandle<LocalizationSettings> InitializationOperation { get { return new AsyncOperationHandle<LocalizationSettings>(s_Instance); } }
        public static LocalesProvider AvailableLocales { get { return s_Available; } }
        public static LocalizedStringDatabase StringDatabase { get { return s_StringDatabase; } }
    }
}

namespace UnityEngine.Localization.Metadata
{
    /// <summary>Only so that the namespace exists (the game imports it and uses nothing from it).</summary>
    public interface IMetadata { }
}
