// Replacement for the LocalizationManager library: Load() reads the calling plug-in's translation
// files ("<plug-in>.<language>.yml" with "key: text" lines, beside it or in its "translations"
// folder) into the game's Localization.
using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace LocalizationManager
{
    public static class Localizer
    {
        public static void Load()
        {
            Assembly plugin = Assembly.GetCallingAssembly();
            string name = plugin.GetName().Name!;
            string language = Localization.instance.GetSelectedLanguage();
            string dir = Path.GetDirectoryName(plugin.Location) ?? ".";
            foreach (string file in new[] { "English", language }.Distinct().SelectMany(lang => new[]
                     {
                         Path.Combine(dir, $"{name}.{lang}.yml"),
                         Path.Combine(dir, "translations", $"{name}.{lang}.yml")
                     }).Where(File.Exists))
            {
                foreach (string line in File.ReadAllLines(file))
                {
                    int colon = line.IndexOf(':');
                    if (colon <= 0 || line.TrimStart().StartsWith("#")) continue;
                    Localization.instance.AddWord(line.Substring(0, colon).Trim(), line.Substring(colon + 1).Trim().Trim('"'));
                }
            }
        }
    }
}
