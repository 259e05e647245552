/*
 * Builds a file-backed property store and loads it from the given file before returning it, so
 * callers see stored values at once.
 */
using brataza.ReportIssue;

namespace brataza.Helper
{
    sealed class PropertyStorageFactory
    {
        public static IPropertyStorage CreateFileStorage(string storageFile)
        {
            FilePropertyStorage storage = new FilePropertyStorage(storageFile);
            storage.Load();
            return storage;
        }
    }
}
