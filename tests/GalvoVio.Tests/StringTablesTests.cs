/*
 * Checks that the translated text tables and the embedded resources cover what the sources ask
 * for. SrcFolder climbs from the test output folder to the repository's src folder. KeysInUse
 * scans every .cs and .xaml file there, outside obj and bin, with regular expressions shaped like
 * the code's lookups, and maps each key to the first file that uses it. It reads StringProvider's
 * string fields by reflection, so a field reference counts as that field's key value. One test
 * checks each language table from App.xaml.cs against those keys; the other compares the designer
 * Resources properties with the embedded resource names.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources.Extensions;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Xunit;

namespace GalvoVio.Tests
{
    /// <summary>
    /// The string tables (src/GalvoVio/Resources/Lang/&lt;language&gt;.xaml, one per language of
    /// App.Languages) and the embedded resources that the start of the program reads. App and the
    /// XAML can't load under Mono, so the tables are read as XML and the keys are gathered from the
    /// sources the way the code looks them up.
    /// </summary>
    public class StringTablesTests
    {
        /// <summary>
        /// x:Key is an attribute in the XAML namespace, so it must be read with this qualified
        /// name; a plain "Key" lookup finds nothing.
        /// </summary>
        static readonly XNamespace XamlNs = "http://schemas.microsoft.com/winfx/2006/xaml";

        static string SrcFolder()
        {
            DirectoryInfo dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            // Stops at the first ancestor that holds src/GalvoVio. Past the root, dir becomes
            // null, and the assert below fails instead of a later path error.
            while (dir != null && !Directory.Exists(Path.Combine(dir.FullName, "src", "GalvoVio"))) {
                dir = dir.Parent;
            }
            Assert.NotNull(dir);
            return Path.Combine(dir.FullName, "src");
        }

        static IEnumerable<string> Sources(string src, string pattern)
        {
            // Separators on both sides match only whole obj or bin folders, so build copies are
            // skipped while a folder such as "objects" is not.
            return Directory.GetFiles(src, pattern, SearchOption.AllDirectories)
                .Where(f => !f.Contains(Path.DirectorySeparatorChar + "obj" + Path.DirectorySeparatorChar)
                         && !f.Contains(Path.DirectorySeparatorChar + "bin" + Path.DirectorySeparatorChar));
        }

        static void Add(Dictionary<string, string> keys, string key, string file)
        {
            // The first file seen wins; the file name is only shown in failure messages.
            if (!keys.ContainsKey(key)) keys[key] = Path.GetFileName(file);
        }

        /// <summary>
        /// Every key the code looks up: literal GetString keys, the StringProvider fields it uses,
        /// parameter names (new Param), list labels (BrilatoDevice_Lists), attribute keys of the
        /// property grid, HART message ids, and the XAML DynamicResource / SetResourceReference keys.
        /// </summary>
        static Dictionary<string, string> KeysInUse(string src)
        {
            // Passing true makes GetType throw if the class cannot be found, rather than return
            // null.
            Type provider = Assembly.Load("GalvoVio").GetType("CommonNamespace.StringProvider", true);
            Dictionary<string, string> fields = provider.GetFields(BindingFlags.Public | BindingFlags.Static)
                .Where(f => f.FieldType == typeof(string))
                .ToDictionary(f => f.Name, f => (string)f.GetValue(null));

            Dictionary<string, string> keys = new Dictionary<string, string>();
            foreach (string file in Sources(src, "*.cs")) {
                // Line comments are removed first, so commented-out lookups do not count as uses.
                string text = Regex.Replace(File.ReadAllText(file), @"//[^\n]*", "");
                if (Path.GetFileName(file) != "StringProvider.cs") {
                    // Only names found among the string fields count, so a reference such as
                    // StringProvider.GetString is skipped here.
                    foreach (Match m in Regex.Matches(text, @"StringProvider\.(\w+)")) {
                        if (fields.ContainsKey(m.Groups[1].Value)) Add(keys, fields[m.Groups[1].Value], file);
                    }
                }
                // Matches GetString("key") and the conditional form GetString(flag ? "a" : "b"),
                // adding both branch keys; Groups[1] succeeds only in the conditional form.
                foreach (Match m in Regex.Matches(text, @"(?:StringProvider|App)\.GetString\(\s*(?:[\w.!]+\s*\?\s*""([^""]*)""\s*:\s*)?""([^""]*)""\s*\)")) {
                    if (m.Groups[1].Success) Add(keys, m.Groups[1].Value, file);
                    Add(keys, m.Groups[2].Value, file);
                }
                // The captured literal is the last one before the closing "));", because the tail
                // after it may hold no quotes: in new Param(1, "x", new T("Flow")); the capture is
                // Flow.
                foreach (Match m in Regex.Matches(text, @"new\s+Param\s*\([^;]*?""([^""]+)""[^""]*?\)\s*\)\s*;")) {
                    Add(keys, m.Groups[1].Value, file);
                }
                foreach (Match m in Regex.Matches(text, @"\[Custom(?:DisplayName|Description|Category)\s*\(\s*""([^""]+)""")) {
                    Add(keys, m.Groups[1].Value, file);
                }
                // Captures the literal just before the last argument, which may be a string or a
                // name.
                foreach (Match m in Regex.Matches(text, @"ControlHART(?:Crc|OrdinaryFrame)\s*\([^;]*?""([^""]+)""\s*,\s*(?:""[^""]*""|\w+)\s*\)")) {
                    Add(keys, m.Groups[1].Value, file);
                }
                foreach (Match m in Regex.Matches(text, @"SetResourceReference\([^,]+,\s*""([^""]+)""\)")) {
                    Add(keys, m.Groups[1].Value, file);
                }
                // Only in this file does .Add with a BrilatoDevice_ literal count as a list label
                // key.
                if (Path.GetFileName(file) == "BrilatoDevice_Lists.cs") {
                    foreach (Match m in Regex.Matches(text, @"\.Add\(""(BrilatoDevice_\w+)""")) {
                        Add(keys, m.Groups[1].Value, file);
                    }
                }
            }
            foreach (string file in Sources(src, "*.xaml")) {
                foreach (Match m in Regex.Matches(File.ReadAllText(file), @"\{DynamicResource\s+(\w+)\}")) {
                    Add(keys, m.Groups[1].Value, file);
                }
            }
            return keys;
        }

        [Fact]
        public void EveryKeyTheCodeLooksUpHasATextInEachLanguage()
        {
            string src = SrcFolder();
            // The languages App offers; [0] is the default.
            string app = File.ReadAllText(Path.Combine(src, "GalvoVio", "App.xaml.cs"));
            // Every new CultureInfo("...") literal in App.xaml.cs is taken as an offered language.
            List<string> languages = Regex.Matches(app, @"new CultureInfo\(\s*""([\w-]+)""\s*\)").Cast<Match>().Select(m => m.Groups[1].Value).ToList();
            Assert.Contains("en-US", languages);
            Assert.True(languages.Count >= 2);

            Dictionary<string, string> keys = KeysInUse(src);
            // The lower bound keeps the test from passing with nothing to check if the patterns
            // stop matching after a source change.
            Assert.True(keys.Count > 600, "keys found: " + keys.Count);

            foreach (string language in languages) {
                XDocument table = XDocument.Load(Path.Combine(src, "GalvoVio", "Resources", "Lang", language + ".xaml"));
                List<string> tableKeys = table.Root.Elements().Select(e => (string)e.Attribute(XamlNs + "Key")).ToList();
                // A key twice makes the ResourceDictionary throw when the language is set.
                Assert.Empty(tableKeys.GroupBy(k => k).Where(g => g.Count() > 1).Select(g => g.Key));

                // ToDictionary would throw on a repeated key, which is why duplicates are checked
                // first, giving a readable failure.
                Dictionary<string, string> texts = table.Root.Elements().ToDictionary(e => (string)e.Attribute(XamlNs + "Key"), e => e.Value.Trim());
                // A key whose text is empty after trimming counts as missing; the list is sorted
                // and names the first source file for each key.
                List<string> missing = keys.Keys.Where(k => !texts.ContainsKey(k) || texts[k].Length == 0)
                    .OrderBy(k => k).Select(k => k + " (" + keys[k] + ")").ToList();
                Assert.True(missing.Count == 0, language + " lacks: " + String.Join(", ", missing));
            }
        }

        [Fact]
        public void EveryResourceTheDesignerDeclaresIsEmbedded()
        {
            // MainWindow's constructor reads the help file through Properties.Resources with no
            // try: the resource set must be embedded under the name the designer class opens.
            Assembly program = Assembly.Load("GalvoVio");
            Type resources = program.GetType("GalvoVio.Properties.Resources", true);
            // These are the non-public static properties of the designer class; ResourceManager
            // and Culture are excluded because they are not resources.
            List<string> declared = resources.GetProperties(BindingFlags.NonPublic | BindingFlags.Static)
                .Where(p => p.Name != "ResourceManager" && p.Name != "Culture").Select(p => p.Name).ToList();
            // Pins one known entry, so an empty declared list cannot pass the final check.
            Assert.Contains("BrilaTo_Configurator_tec_ru", declared);

            List<string> embedded = new List<string>();
            using (Stream stream = program.GetManifestResourceStream("GalvoVio.Properties.Resources.resources")) {
                Assert.NotNull(stream);
                using (DeserializingResourceReader reader = new DeserializingResourceReader(stream)) {
                    IDictionaryEnumerator e = reader.GetEnumerator();
                    while (e.MoveNext()) embedded.Add((string)e.Key);
                }
            }
            // Only declared names missing from the stream fail; extra embedded entries are
            // allowed.
            Assert.Empty(declared.Except(embedded));
        }
    }
}
