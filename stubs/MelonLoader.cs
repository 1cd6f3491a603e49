// Stand-in for the MelonLoader mod loader: the members that src/ calls, plus the settable UserData
// folder. Coroutines run on the engine stand-in's frame loop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace MelonLoader
{
    [AttributeUsage(AttributeTargets.Assembly)]
    public class MelonInfoAttribute : Attribute
    {
        public MelonInfoAttribute(Type type, string name, string version, string author, string downloadLink = null)
        {
            Name = name;
            Version = version;
            Author = author;
        }

        public string Name { get; }
        public string Version { get; }
        public string Author { get; }
    }

    public static class MelonUtils
    {
        /// <summary>
        /// Resolved once against the current working directory, while MelonLoader's UserData folder
        /// sits in the game's directory.
        /// </summary>
        public static string UserDataDirectory = Path.GetFullPath("UserData");
    }

    public static class MelonCoroutines
    {
        public static object Start(IEnumerator routine) => UnityEngine.Engine.StartCoroutine(routine);
        public static void Stop(object coroutineToken) => UnityEngine.Engine.StopCoroutine(coroutineToken);
    }

    public static class MelonLogger
    {
        /// <summary>
        /// Prints only the text in the colour; MelonLoader's logger also stamps the time and the
        /// mod's name and writes the line to its log file.
        /// </summary>
        public static void Msg(ConsoleColor txtcolor, string txt)
        {
            Console.ForegroundColor = txtcolor;
            Console.WriteLine(txt);
            Console.ResetColor();
        }
    }

    /// <summary>A category's entries, kept in a file of [Category] and Key = value lines.</summary>
    public class MelonPreferences_Category
    {
        internal readonly string identifier;
        internal readonly Dictionary<string, string> fileValues = new Dictionary<string, string>();
        internal readonly Dictionary<string, object> entries = new Dictionary<string, object>();
        private string filePath;

        internal MelonPreferences_Category(string identifier) { this.identifier = identifier; }

        public void SetFilePath(string filepath)
        {
            filePath = filepath;
            if (!File.Exists(filepath))
                return;
            foreach (var pair in File.ReadAllLines(filepath).Select(l => l.Split('=')).Where(p => p.Length == 2))
                fileValues[pair[0].Trim()] = pair[1].Trim();
        }

        public void SaveToFile(bool printmsg = true) =>
            File.WriteAllLines(filePath, new[] { $"[{identifier}]" }.Concat(entries.Select(e => $"{e.Key} = {e.Value}")));
    }

    public static class MelonPreferences
    {
        private static readonly Dictionary<string, MelonPreferences_Category> categories = new Dictionary<string, MelonPreferences_Category>();

        public static MelonPreferences_Category CreateCategory(string identifier, string display_name = null) =>
            categories[identifier] = new MelonPreferences_Category(identifier);

        /// <summary>The value in the category's file wins over the default.</summary>
        public static void CreateEntry<T>(string category_identifier, string entry_identifier, T default_value, string display_name = null)
        {
            var category = categories[category_identifier];
            category.entries[entry_identifier] = category.fileValues.TryGetValue(entry_identifier, out var text)
                ? Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture)
                : default_value;
        }

        public static T GetEntryValue<T>(string category_identifier, string entry_identifier) =>
            (T)categories[category_identifier].entries[entry_identifier];
    }
}
