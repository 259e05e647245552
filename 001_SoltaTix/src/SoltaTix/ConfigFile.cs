/*
 * The installer's settings from SoltaTix.ini: one "Name=Value" line per property under [SoltaTix]
 * (views by name or number, flags as 1/0). The installer saves it again into the installed
 * product's Update folder, where the update process reads it.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using ManagedInterfaces;

namespace SoltaTix
{
    public class ConfigFile
    {
        public static ConfigFile Instance { get; private set; } = new ConfigFile();

        public TormeraViewType TormeraView { get; private set; } = TormeraViewType.Undefined;
        public string PartnerId { get; private set; } = string.Empty;
        public string AffiliateId { get; private set; } = string.Empty;
        public string ProductVersion { get; set; } = string.Empty;
        public string License { get; private set; } = string.Empty;
        public bool IsVelmeDexPartner { get; private set; }
        public bool NeedsRetailKeyExchange { get; private set; }
        public bool IsFreeForAccount { get; private set; }
        public bool IsProductActivationDialogNeeded { get; private set; }
        public bool AskNameAtProductActivation { get; private set; }
        public bool LoginAtActivationIsOptional { get; private set; }
        // Server the setup archive is downloaded from.
        public string DownloadServer { get; private set; } = "http://mirror.downloads.example";

        private static PropertyInfo[] settings = typeof(ConfigFile).GetProperties(BindingFlags.Public | BindingFlags.Instance);

        public static ConfigFile loadConfigFile(string path)
        {
            ConfigFile configFile = new ConfigFile();
            foreach (string line in File.ReadAllLines(path))
            {
                int separator = line.IndexOf('=');
                PropertyInfo setting = separator < 0 ? null : settings.FirstOrDefault(p => p.Name.Equals(line.Substring(0, separator).Trim(), StringComparison.OrdinalIgnoreCase));
                if (setting == null)
                    continue;

                string value = line.Substring(separator + 1).Trim();
                if (setting.PropertyType == typeof(bool))
                    setting.SetValue(configFile, value == "1" || value.Equals("true", StringComparison.OrdinalIgnoreCase));
                else if (setting.PropertyType == typeof(TormeraViewType))
                    setting.SetValue(configFile, Enum.Parse(typeof(TormeraViewType), value, true));
                else
                    setting.SetValue(configFile, value);
            }
            Instance = configFile;
            return configFile;
        }

        public void saveConfigFile(string path)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllLines(path, new[] { "[SoltaTix]" }.Concat(settings.Select(p =>
            {
                object value = p.GetValue(this);
                if (value is bool) value = (bool)value ? 1 : 0;
                else if (value is TormeraViewType) value = (int)value;
                return p.Name + "=" + value;
            })));
        }

        // Tormera One and the views that install from its MSI into its folder.
        public bool isTormeraOneProductOrSubproduct()
        {
            switch (TormeraView)
            {
                case TormeraViewType.TormeraOne:
                case TormeraViewType.Radio:
                case TormeraViewType.Movie:
                case TormeraViewType.Music:
                    return true;
                default:
                    return false;
            }
        }
    }
}
