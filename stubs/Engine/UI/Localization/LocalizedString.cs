// Stand-in for UnityEngine.Localization (Locale, LocalizedString, LocalizedStringTable) and its .Tables: no tables ship, so an entry reads as its key.
using System;
using System.Collections.Generic;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.Localization
{
    [Serializable]
    public struct LocaleIdentifier
    {
        [SerializeField] private string m_Code;

        public LocaleIdentifier(string code)
        {
            m_Code = code;
        }

        public string Code => m_Code;

        public static implicit operator LocaleIdentifier(string code) => new LocaleIdentifier(code);
    }

    public class Locale : ScriptableObject
    {
        [SerializeField] private LocaleIdentifier m_Identifier;

        public LocaleIdentifier Identifier
        {
            get => m_Identifier;
            set => m_Identifier = value;
        }

        public static Locale CreateLocale(LocaleIdentifier identifier)
        {
            var locale = CreateInstance<Locale>();
            locale.m_Identifier = identifier;
            locale.name = identifier.Code;
            return locale;
        }
    }

    [Serializable]
    public abstract class LocalizedReference
    {
        [SerializeField] private TableReference m_TableReference;
        [SerializeField] private TableEntryReference m_TableEntryReference;

        public bool IsEmpty => m_TableReference.ReferenceType == TableReference.Type.Empty || m_TableEntryReference.ReferenceType == TableEntryReference.Type.Empty;

        protected TableEntryReference TableEntryReference => m_TableEntryReference;

        protected void SetReference(TableReference table, TableEntryReference entry)
        {
            m_TableReference = table;
            m_TableEntryReference = entry;
        }
    }

    [Serializable]
    public class LocalizedString : LocalizedReference
    {
        public LocalizedString()
        {
        }

        public LocalizedString(TableReference tableReference, TableEntryReference entryReference)
        {
            SetReference(tableReference, entryReference);
        }

        /// <summary>The entry's key ("" when empty): no string tables ship.</summary>
        public string GetLocalizedString() => TableEntryReference.ToString();

        /// <summary>Already done when it returns, as a lookup in preloaded tables is.</summary>
        public AsyncOperationHandle<string> GetLocalizedStringAsync() => LocalizationSettings.CompletedOperation(GetLocalizedString());
    }

    [Serializable]
    public abstract class LocalizedTable<TTable, TEntry> where TTable : DetailedLocalizationTable<TEntry> where TEntry : TableEntry
    {
        [SerializeField] private TableReference m_TableReference;

        /// <summary>The table, already loaded; it holds no entries of its own.</summary>
        public AsyncOperationHandle<TTable> GetTableAsync()
        {
            // A new table on every call, so entries made through one result are not in the next;
            // Unity gives the loaded table.
            var table = ScriptableObject.CreateInstance<TTable>();
            table.name = m_TableReference.TableCollectionName;
            return LocalizationSettings.CompletedOperation(table);
        }
    }

    [Serializable]
    public class LocalizedStringTable : LocalizedTable<StringTable, StringTableEntry>
    {
    }
}

namespace UnityEngine.Localization.Tables
{
    [Serializable]
    public struct TableReference
    {
        public enum Type
        {
            Empty,
            Name
        }

        [SerializeField] private string m_TableCollectionName;

        internal Type ReferenceType => string.IsNullOrEmpty(m_TableCollectionName) ? Type.Empty : Type.Name;
        internal string TableCollectionName => m_TableCollectionName;

        public static implicit operator TableReference(string tableCollectionName) => new TableReference { m_TableCollectionName = tableCollectionName };
    }

    [Serializable]
    public struct TableEntryReference
    {
        public enum Type
        {
            Empty,
            Name
        }

        [SerializeField] private string m_Key;

        internal Type ReferenceType => string.IsNullOrEmpty(m_Key) ? Type.Empty : Type.Name;

        public static implicit operator TableEntryReference(string key) => new TableEntryReference { m_Key = key };

        public override string ToString() => m_Key ?? "";
    }

    public abstract class TableEntry
    {
    }

    public class StringTableEntry : TableEntry
    {
        internal string Value { get; set; }

        public string GetLocalizedString() => Value;
    }

    public abstract class LocalizationTable : ScriptableObject
    {
    }

    public abstract class DetailedLocalizationTable<TEntry> : LocalizationTable where TEntry : TableEntry
    {
        private readonly Dictionary<string, TEntry> _entries = new Dictionary<string, TEntry>();

        /// <summary>No tables ship: an entry is made when first asked for, and its value is its key.</summary>
        public TEntry GetEntry(string key)
        {
            // Unity's GetEntry gives null for a key the table lacks; here it never gives null.
            if (!_entries.TryGetValue(key, out TEntry entry))
            {
                entry = CreateEntry(key);
                _entries[key] = entry;
            }

            return entry;
        }

        protected abstract TEntry CreateEntry(string key);
    }

    public class StringTable : DetailedLocalizationTable<StringTableEntry>
    {
        protected override StringTableEntry CreateEntry(string key) => new StringTableEntry { Value = key };
    }
}
