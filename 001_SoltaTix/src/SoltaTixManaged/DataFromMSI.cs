/*
 * What the installer reads from the product's MSI before running it: its version and the
 * application data folder and registry key names Tormera will use.
 */
namespace SoltaTixManaged
{
    public class DataFromMSI
    {
        public string versionFromMsi = string.Empty;
        public string appDataFolderFromMsi = string.Empty;
        public string regKeyNameFromMsi = string.Empty;
        public string appDataChildFolderName = string.Empty;
    }
}
