/*
 * Holds the application's local storage folder and its property file. InitLocalStorageManager
 * builds the single instance; Instance stays null until it is called, and calling it again
 * replaces the instance.
 */
using brataza.Helper;
using brataza.ReportIssue;
using System;
using System.IO;

namespace brataza
{
    class LocalStorageManager
    {
        private static LocalStorageManager instance;
        internal static LocalStorageManager Instance
        {
            get
            {
                return instance;
            }
        }
        public static void InitLocalStorageManager()
        {
            instance = new LocalStorageManager();
        }

        private const string appPropertyStorageName = "app.dat";
        private LocalStorageManager()
        {
            // Builds the Ellemex folder under local application data and the BriveVan folder
            // inside it. CreateDirectory does nothing for a folder that already exists.
            var toolboxStoroagePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Ellemex");//add the directory for the ellemex group

            Directory.CreateDirectory(Path.Combine(toolboxStoroagePath));
            LocalStoragePath = Path.Combine(toolboxStoroagePath, "BriveVan");
            Directory.CreateDirectory(Path.Combine(LocalStoragePath));

            string appStorageFullName = Path.Combine(LocalStoragePath,appPropertyStorageName);

            // LocalPropertyStorage is created over app.dat in that folder through
            // PropertyStorageFactory.
            LocalPropertyStorage = PropertyStorageFactory.CreateFileStorage(appStorageFullName);
        }

        public string LocalStoragePath { get; private set; }
        public IPropertyStorage LocalPropertyStorage { get; private set; }
    }
}
