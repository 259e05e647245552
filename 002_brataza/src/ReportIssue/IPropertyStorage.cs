/*
 * Key-value store with explicit Save and Load, plus registration of the types it may hold.
 */
using System;

namespace brataza.ReportIssue
{
    public interface IPropertyStorage
    {
        object Get(string key);
        void Store(string key, object value);
        void Delete(string key);
        void Save();
        void Load();
        void AddSupportedTypes(Type[] types);
    }
}
