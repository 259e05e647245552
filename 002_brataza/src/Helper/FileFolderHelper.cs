/*
 * Creates the folder a file is about to be written to (the screenshot file of BitmapScreen).
 */
using System.IO;

namespace brataza
{
    static class FileFolderHelper
    {
        public static void CreateParentFolder(string filePath)
        {
            var folder = Path.GetDirectoryName(filePath);
            if (!string.IsNullOrEmpty(folder))
            {
                Directory.CreateDirectory(folder);
            }
        }
    }
}
