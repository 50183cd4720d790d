using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace ME_Game_Servers_Blocker.Services
{
    /// <summary>
    /// Maps rule names to icon paths in one JSON file. The file is read on each call and written
    /// on each change, since several instances live at once.
    /// </summary>
    public class IconConfigService
    {
        private const string DEFAULT_ICON = "/icons/Default_icon.png";
        private readonly string _configPath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "ME_Game_Servers_Blocker",
            "icon_config.json");

        public string GetIconPath(string ruleName)
        {
            return Load().TryGetValue(ruleName, out var iconPath) ? iconPath : DEFAULT_ICON;
        }

        public void SaveIconPath(string ruleName, string iconPath)
        {
            var mapping = Load();
            mapping[ruleName] = iconPath;
            Save(mapping);
        }

        public void DeleteIconMapping(string ruleName)
        {
            var mapping = Load();
            if (mapping.Remove(ruleName))
            {
                Save(mapping);
            }
        }

        private Dictionary<string, string> Load()
        {
            // A missing file is an empty mapping.
            return File.Exists(_configPath)
                ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(_configPath))
                : new Dictionary<string, string>();
        }

        private void Save(Dictionary<string, string> mapping)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_configPath));
            File.WriteAllText(_configPath, JsonSerializer.Serialize(mapping));
        }
    }
}
