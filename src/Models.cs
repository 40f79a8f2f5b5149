/*
 * Holds the application's per-user settings, the Arabic text handling used before dictionary
 * lookups, and the entry model that lookups return. AppSettings.Load reads a key=value file into a
 * defaulted object, and Save writes every field back and then syncs the Windows startup
 * registration. ArabicNormalizer.Normalize folds input to one canonical spelling. Candidates then
 * grows that spelling into a deduplicated list of possible stems by stripping prefixes and
 * suffixes and mapping plural shapes. DictionaryEntry carries one result and formats it with
 * Arabic or English labels, and ProviderResult pairs a provider name with its entries.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Forms;

namespace LexiBridge
{
    public sealed class AppSettings
    {
        /// <summary>
        /// Bit flags that HotkeyText and TryParseHotkey decode as 1 = Alt, 2 = Ctrl, 4 = Shift, 8 =
        /// Win, so the default 3 means Ctrl+Alt.
        /// </summary>
        public uint HotkeyModifiers = 3; // Ctrl+Alt
        public Keys HotkeyKey = Keys.L;
        public bool StartWithWindows;
        public bool WordNetEnabled = true;
        public bool FreeDictEnabled = true;
        public bool FreeDictArabicEnabled = true;
        public bool ArabicEnglishEnabled = true;
        public bool ArabicArabicEnabled = true;
        public bool LaneEnabled = true;
        public bool ArabicWordNetEnabled = true;
        public bool ArramoozEnabled = true;
        public bool OnlineLinksEnabled = true;
        public string ProviderOrder = "wordnet,freedict,awn,freedict-ar-en,lane,arramooz,ar-en,ar-ar";
        public string Theme = "System";
        public float FontSize = 12;
        public string ArabicFont = "Segoe UI";
        public string Bookmarks = "";
        public int WindowWidth = 1000;
        public int WindowHeight = 720;
        /// <summary>
        /// Window size as fractions of some reference size; Load clamps both ratios to 0.45–0.98.
        /// </summary>
        public float WindowWidthRatio = 0.78f;
        public float WindowHeightRatio = 0.80f;
        public bool WindowMaximized;
        /// <summary>
        /// Set only by Load when the matching keys parse, so they tell defaults apart from stored
        /// values; since Save always writes these keys, both are true on every load after the first
        /// save.
        /// </summary>
        public bool HasSavedWindowSize;
        public bool HasSavedWindowRatio;
        /// <summary>
        /// Per-user folder under the local application data path; Save creates it on demand, while
        /// Load just returns defaults when the file is absent.
        /// </summary>
        public static string SettingsDirectory { get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "LexiBridge"); } }

        /// <summary>
        /// Starts from the field defaults and overwrites only keys that are present and parse, so
        /// unknown keys and bad values keep their defaults. When a key repeats, the last line wins.
        /// </summary>
        public static AppSettings Load()
        {
            var settings = new AppSettings();
            var path = Path.Combine(SettingsDirectory, "settings.ini");
            if (!File.Exists(path)) return settings;
            try
            {
                foreach (var line in File.ReadAllLines(path, Encoding.UTF8))
                {
                    // Lines with no '=' or with '=' in the first column (empty key) are skipped.
                    var equals = line.IndexOf('=');
                    if (equals < 1) continue;
                    var key = line.Substring(0, equals).Trim();
                    var value = line.Substring(equals + 1).Trim();
                    uint unsignedValue;
                    float floatValue;
                    bool boolValue;
                    // Numeric values are clamped as they are read; for example FontSize=25 becomes
                    // 20, WindowWidth=3000 becomes 2400, and WindowHeight=300 becomes 500.
                    if (key == "HotkeyModifiers" && uint.TryParse(value, out unsignedValue)) settings.HotkeyModifiers = unsignedValue;
                    else if (key == "HotkeyKey" && uint.TryParse(value, out unsignedValue)) settings.HotkeyKey = (Keys)unsignedValue;
                    else if (key == "StartWithWindows" && bool.TryParse(value, out boolValue)) settings.StartWithWindows = boolValue;
                    else if (key == "WordNetEnabled" && bool.TryParse(value, out boolValue)) settings.WordNetEnabled = boolValue;
                    else if (key == "FreeDictEnabled" && bool.TryParse(value, out boolValue)) settings.FreeDictEnabled = boolValue;
                    else if (key == "FreeDictArabicEnabled" && bool.TryParse(value, out boolValue)) settings.FreeDictArabicEnabled = boolValue;
                    else if (key == "ArabicEnglishEnabled" && bool.TryParse(value, out boolValue)) settings.ArabicEnglishEnabled = boolValue;
                    else if (key == "ArabicArabicEnabled" && bool.TryParse(value, out boolValue)) settings.ArabicArabicEnabled = boolValue;
                    else if (key == "LaneEnabled" && bool.TryParse(value, out boolValue)) settings.LaneEnabled = boolValue;
                    else if (key == "ArabicWordNetEnabled" && bool.TryParse(value, out boolValue)) settings.ArabicWordNetEnabled = boolValue;
                    else if (key == "ArramoozEnabled" && bool.TryParse(value, out boolValue)) settings.ArramoozEnabled = boolValue;
                    else if (key == "OnlineLinksEnabled" && bool.TryParse(value, out boolValue)) settings.OnlineLinksEnabled = boolValue;
                    else if (key == "ProviderOrder") settings.ProviderOrder = value;
                    else if (key == "Theme") settings.Theme = value;
                    else if (key == "FontSize" && float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out floatValue)) settings.FontSize = Math.Max(8, Math.Min(20, floatValue));
                    else if (key == "ArabicFont" && value.Length > 0) settings.ArabicFont = value;
                    else if (key == "Bookmarks") settings.Bookmarks = value;
                    else if (key == "WindowWidth" && uint.TryParse(value, out unsignedValue)) { settings.WindowWidth = Math.Max(700, Math.Min(2400, (int)unsignedValue)); settings.HasSavedWindowSize = true; }
                    else if (key == "WindowHeight" && uint.TryParse(value, out unsignedValue)) { settings.WindowHeight = Math.Max(500, Math.Min(1600, (int)unsignedValue)); settings.HasSavedWindowSize = true; }
                    else if (key == "WindowWidthRatio" && float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out floatValue)) { settings.WindowWidthRatio = Math.Max(.45f, Math.Min(.98f, floatValue)); settings.HasSavedWindowRatio = true; }
                    else if (key == "WindowHeightRatio" && float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out floatValue)) { settings.WindowHeightRatio = Math.Max(.45f, Math.Min(.98f, floatValue)); settings.HasSavedWindowRatio = true; }
                    else if (key == "WindowMaximized" && bool.TryParse(value, out boolValue)) settings.WindowMaximized = boolValue;
                }
            }
            catch { }
            // If the stored order lacks any of these four provider ids, the whole order falls back
            // to the default. Entries must match exactly, because the split does not trim, so "
            // freedict" with a space counts as missing. The exception handler above keeps whatever
            // was parsed before a read error, and this check still runs on that partial result.
            if (Array.IndexOf((settings.ProviderOrder ?? "").Split(','), "freedict") < 0 || Array.IndexOf((settings.ProviderOrder ?? "").Split(','), "freedict-ar-en") < 0 || Array.IndexOf((settings.ProviderOrder ?? "").Split(','), "awn") < 0 || Array.IndexOf((settings.ProviderOrder ?? "").Split(','), "arramooz") < 0)
                settings.ProviderOrder = "wordnet,freedict,awn,freedict-ar-en,lane,arramooz,ar-en,ar-ar";
            return settings;
        }

        /// <summary>
        /// Writes every field on each call, so a saved file always contains the full key set. File
        /// or registry errors are not caught here and reach the caller.
        /// </summary>
        public void Save()
        {
            Directory.CreateDirectory(SettingsDirectory);
            // Booleans are written as True/False, which bool.TryParse in Load accepts; floats use
            // the invariant culture so that Load's invariant parse reads them back on any locale.
            var lines = new[] { "HotkeyModifiers=" + HotkeyModifiers, "HotkeyKey=" + (uint)HotkeyKey, "StartWithWindows=" + StartWithWindows, "WordNetEnabled=" + WordNetEnabled, "FreeDictEnabled=" + FreeDictEnabled, "FreeDictArabicEnabled=" + FreeDictArabicEnabled, "ArabicEnglishEnabled=" + ArabicEnglishEnabled, "ArabicArabicEnabled=" + ArabicArabicEnabled, "LaneEnabled=" + LaneEnabled, "ArabicWordNetEnabled=" + ArabicWordNetEnabled, "ArramoozEnabled=" + ArramoozEnabled, "OnlineLinksEnabled=" + OnlineLinksEnabled, "ProviderOrder=" + ProviderOrder, "Theme=" + Theme, "FontSize=" + FontSize.ToString(CultureInfo.InvariantCulture), "ArabicFont=" + ArabicFont, "Bookmarks=" + (Bookmarks ?? ""), "WindowWidth=" + WindowWidth, "WindowHeight=" + WindowHeight, "WindowWidthRatio=" + WindowWidthRatio.ToString(CultureInfo.InvariantCulture), "WindowHeightRatio=" + WindowHeightRatio.ToString(CultureInfo.InvariantCulture), "WindowMaximized=" + WindowMaximized };
            File.WriteAllLines(Path.Combine(SettingsDirectory, "settings.ini"), lines, new UTF8Encoding(false));
            // Runs on every save, so the registry always follows the StartWithWindows value that
            // was just written.
            ApplyStartup();
        }

        /// <summary>
        /// Adds or removes the per-user Run entry: it stores the quoted executable path plus a
        /// --startup argument. Passing false to DeleteValue makes removal a no-op when the value
        /// does not exist.
        /// </summary>
        public void ApplyStartup()
        {
            using (var key = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run"))
            {
                if (StartWithWindows) key.SetValue("LexiBridge", "\"" + Assembly.GetExecutingAssembly().Location + "\" --startup", RegistryValueKind.String);
                else key.DeleteValue("LexiBridge", false);
            }
        }

        /// <summary>
        /// Lists the modifiers in the fixed order Ctrl, Alt, Shift, Win and then the key's enum
        /// name; the defaults give "Ctrl+Alt+L".
        /// </summary>
        public string HotkeyText
        {
            get
            {
                var parts = new List<string>();
                if ((HotkeyModifiers & 2) != 0) parts.Add("Ctrl");
                if ((HotkeyModifiers & 1) != 0) parts.Add("Alt");
                if ((HotkeyModifiers & 4) != 0) parts.Add("Shift");
                if ((HotkeyModifiers & 8) != 0) parts.Add("Win");
                parts.Add(HotkeyKey.ToString());
                return string.Join("+", parts.ToArray());
            }
        }

        /// <summary>
        /// Splits on '+' and ORs in a flag for each modifier name, ignoring case. Any other part is
        /// converted with KeysConverter, and the last such part wins.
        /// </summary>
        public static bool TryParseHotkey(string text, out uint modifiers, out Keys key)
        {
            modifiers = 0;
            key = Keys.None;
            foreach (var part in (text ?? "").Split('+'))
            {
                var item = part.Trim();
                if (item.Equals("Ctrl", StringComparison.OrdinalIgnoreCase) || item.Equals("Control", StringComparison.OrdinalIgnoreCase)) modifiers |= 2;
                else if (item.Equals("Alt", StringComparison.OrdinalIgnoreCase)) modifiers |= 1;
                else if (item.Equals("Shift", StringComparison.OrdinalIgnoreCase)) modifiers |= 4;
                else if (item.Equals("Win", StringComparison.OrdinalIgnoreCase) || item.Equals("Windows", StringComparison.OrdinalIgnoreCase)) modifiers |= 8;
                else
                {
                    // A part that does not convert fails the whole parse immediately, leaving the
                    // out values partly filled.
                    try { key = (Keys)new KeysConverter().ConvertFromString(item); }
                    catch { return false; }
                }
            }
            // Needs at least one modifier and a real key; "Ctrl+Alt+L" gives 3 and Keys.L, while
            // "Ctrl+Alt" or plain "L" return false.
            return modifiers != 0 && key != Keys.None && key != Keys.ControlKey && key != Keys.Menu && key != Keys.ShiftKey;
        }
    }

    public static class ArabicNormalizer
    {
        /// <summary>
        /// True when any character falls in the Unicode Arabic, Arabic Supplement, or Arabic
        /// Presentation Forms A or B blocks.
        /// </summary>
        public static bool ContainsArabic(string value)
        {
            if (string.IsNullOrEmpty(value)) return false;
            foreach (var c in value)
                if ((c >= 0x0600 && c <= 0x06FF) || (c >= 0x0750 && c <= 0x077F) || (c >= 0xFB50 && c <= 0xFDFF) || (c >= 0xFE70 && c <= 0xFEFF)) return true;
            return false;
        }

        /// <summary>
        /// Null, empty or whitespace-only input gives "". NFKC runs first, so presentation-form
        /// letters become base letters and combining sequences are composed before any folding.
        /// </summary>
        public static string Normalize(string value)
        {
            if (string.IsNullOrWhiteSpace(value)) return "";
            var text = value.Trim().Normalize(NormalizationForm.FormKC);
            var builder = new StringBuilder(text.Length);
            foreach (var ch in text)
            {
                var category = CharUnicodeInfo.GetUnicodeCategory(ch);
                // Drops diacritic marks, the tatweel and the superscript alef, so vowelled and
                // unvowelled spellings compare equal.
                if (category == UnicodeCategory.NonSpacingMark || category == UnicodeCategory.SpacingCombiningMark || ch == 'ـ' || ch == 'ٰ') continue;
                var c = ch;
                // Folds letter variants (hamza and madda alefs, final and Persian forms) into one
                // base letter each, so both lookup keys and user input use a single spelling.
                if (c == 'آ' || c == 'أ' || c == 'إ' || c == 'ٱ') c = 'ا';
                else if (c == 'ى' || c == 'ی' || c == 'ے') c = 'ي';
                else if (c == 'ک') c = 'ك';
                else if (c == 'ۀ' || c == 'ہ') c = 'ه';
                else if (c == 'ؤ') c = 'و';
                else if (c == 'ئ') c = 'ي';
                // Whitespace and direction marks are removed rather than kept, so a multi-word
                // selection collapses into one unbroken string.
                if (char.IsWhiteSpace(c) || c == '\u200f' || c == '\u200e') continue;
                builder.Append(c);
            }
            return builder.ToString();
        }
        /// <summary>
        /// Starts with the normalized input, then runs three passes. Each pass iterates over a
        /// snapshot, so items added during a pass are only expanded in the next one, which allows
        /// up to three layers of stripping. For example, "وبالكتاب" yields "بالكتاب", then
        /// "الكتاب", then "كتاب". Empty input returns an empty list.
        /// </summary>
        public static IList<string> Candidates(string value)
        {
            var result = new List<string>();
            Add(result, Normalize(value));
            AddIrregularCandidates(result);
            for (var pass = 0; pass < 3; ++pass)
            {
                foreach (var item in result.ToArray())
                {
                    // The length guards on prefixes keep every stripped result at three letters or
                    // more.
                    if (item.Length > 3 && (item[0] == 'و' || item[0] == 'ف')) Add(result, item.Substring(1));
                    if (item.Length > 3 && (item[0] == 'ب' || item[0] == 'ك' || item[0] == 'ل')) Add(result, item.Substring(1));
                    if (item.Length > 4 && item.StartsWith("ال", StringComparison.Ordinal)) Add(result, item.Substring(2));
                    // Besides the bare stem, this also adds the stem with ه appended, so both
                    // shapes are tried.
                    if (item.Length > 3 && (item[0] == 'ا' || item[0] == 'ي' || item[0] == 'ت' || item[0] == 'ن'))
                    {
                        var withoutPrefix = item.Substring(1);
                        Add(result, withoutPrefix);
                        Add(result, withoutPrefix + 'ه');
                    }
                    // Every matching ending is tried, not only the longest, and each cut must
                    // leave at least three letters.
                    var endings = new[] { "هما", "كما", "هم", "كم", "هن", "كن", "ها", "نا", "ون", "ين", "ات", "ان", "ه", "ك", "ي" };
                    foreach (var ending in endings)
                        if (item.Length - ending.Length >= 3 && item.EndsWith(ending, StringComparison.Ordinal)) Add(result, item.Substring(0, item.Length - ending.Length));
                    AddBrokenPluralCandidates(result, item);
                }
            }
            return result;
        }

        /// <summary>
        /// Looks up every current item in a fixed plural-to-singular table whose keys are already
        /// in normalized spelling; for example "اسماء" adds "اسم". The table is rebuilt on each
        /// call.
        /// </summary>
        private static void AddIrregularCandidates(List<string> result)
        {
            var irregular = new Dictionary<string, string>(StringComparer.Ordinal)
            {
                {"اسماء","اسم"}, {"اشياء","شيء"}, {"نساء","امراة"}, {"رجال","رجل"}, {"اطفال","طفل"},
                {"اولاد","ولد"}, {"ابناء","ابن"}, {"اباء","اب"}, {"امهات","ام"}, {"علماء","عالم"},
                {"طلاب","طالب"}, {"اساتذة","استاذ"}, {"كتب","كتاب"}, {"بيوت","بيت"}, {"قلوب","قلب"},
                {"مدارس","مدرسة"}, {"مساجد","مسجد"}, {"مفاتيح","مفتاح"}, {"مصابيح","مصباح"}, {"اشجار","شجرة"},
                {"اخلاق","خلق"}, {"اوقات","وقت"}, {"اوراق","ورقة"}, {"اموال","مال"}, {"اقلام","قلم"}
            };
            foreach (var item in result.ToArray())
            {
                string root;
                if (irregular.TryGetValue(item, out root)) Add(result, root);
            }
        }

        /// <summary>
        /// Undoes common broken-plural shapes by letter position. A four-letter word with alef
        /// third loses it ("كتاب" gives "كتب"). A five-letter word of the shape alef-x-y-alef-z
        /// gives xyz and xyz plus ة ("اقلام" gives "قلم" and "قلمة"). A five-letter word starting
        /// with م and with alef third drops that alef, with and without a trailing ة. A trailing ات
        /// becomes ة.
        /// </summary>
        private static void AddBrokenPluralCandidates(List<string> result, string item)
        {
            if (item.Length == 4 && item[2] == 'ا') Add(result, item.Remove(2, 1));
            if (item.Length == 4 && item[2] == 'و') Add(result, item.Remove(2, 1));
            if (item.Length == 5 && item[0] == 'ا' && item[3] == 'ا') { Add(result, item.Substring(1,2)+item.Substring(4,1)); Add(result, item.Substring(1,2)+item.Substring(4,1)+'ة'); }
            if (item.Length == 5 && item[1] == 'و' && item[2] == 'ا') Add(result, item.Remove(1, 1));
            if (item.Length == 5 && item[0] == 'م' && item[2] == 'ا') { var value=item.Remove(2,1); Add(result, value); Add(result, value+'ة'); }
            if (item.Length > 3 && item.EndsWith("ات", StringComparison.Ordinal)) Add(result, item.Substring(0, item.Length - 2) + 'ة');
            // Runs the irregular table again over the whole list so that forms produced by
            // stripping can also match it.
            AddIrregularCandidates(result);
        }

        /// <summary>
        /// Ordinal duplicate check keeps the list unique and preserves insertion order, with the
        /// normalized input first.
        /// </summary>
        private static void Add(List<string> values, string value)
        {
            if (!string.IsNullOrWhiteSpace(value) && !values.Contains(value)) values.Add(value);
        }
    }

    public sealed class DictionaryEntry
    {
        public string Headword = "";
        public string Language = "";
        public string Pronunciation = "";
        public string PartOfSpeech = "";
        public string Definition = "";
        public string AdditionalMeanings = "";
        public string Example = "";
        public string Root = "";
        public string Lemma = "";
        public string Source = "";
        public string License = "";

        /// <summary>
        /// Uses Arabic labels when Language begins with "Arabic", ignoring case. Empty optional
        /// fields are left out, and the paragraphs are separated by a blank line.
        /// </summary>
        public string ToDisplayText(bool includeAttribution = true)
        {
            var arabic = Language.StartsWith("Arabic", StringComparison.OrdinalIgnoreCase);
            var headwordLabel = arabic ? "المدخل: " : "Headword: ";
            var pronunciationLabel = arabic ? "النطق / النقل الصوتي: " : "Pronunciation / transliteration: ";
            var partLabel = arabic ? "نوع الكلمة: " : "Part of speech: ";
            var rootLabel = arabic ? "الجذر: " : "Root: ";
            var lemmaLabel = arabic ? "الأصل: " : "Lemma: ";
            var lines = new List<string>();
            if (!string.IsNullOrWhiteSpace(Headword)) lines.Add(headwordLabel + Headword);
            if (!string.IsNullOrWhiteSpace(Pronunciation)) lines.Add(pronunciationLabel + Pronunciation);
            var morphology = new List<string>();
            if (!string.IsNullOrWhiteSpace(PartOfSpeech)) morphology.Add(partLabel + PartOfSpeech);
            if (!string.IsNullOrWhiteSpace(Root)) morphology.Add(rootLabel + Root);
            if (!string.IsNullOrWhiteSpace(Lemma)) morphology.Add(lemmaLabel + Lemma);
            // Part of speech, root and lemma share a single line joined with " | ".
            if (morphology.Count > 0) lines.Add(string.Join(" | ", morphology.ToArray()));
            // The definition is always added, even when it is empty, unlike the optional fields
            // around it.
            lines.Add(Definition);
            if (!string.IsNullOrWhiteSpace(AdditionalMeanings)) lines.Add((arabic ? "معانٍ إضافية: " : "Additional meanings: ") + AdditionalMeanings);
            if (!string.IsNullOrWhiteSpace(Example)) lines.Add((arabic ? "مثال: " : "Example: ") + Example);
            // With attribution on, the source line always appears, while the licence line appears
            // only when License has text.
            if (includeAttribution) { lines.Add((arabic ? "المصدر: " : "Source: ") + Source); if (!string.IsNullOrWhiteSpace(License)) lines.Add((arabic ? "الترخيص: " : "Licence: ") + License); }
            return string.Join(Environment.NewLine + Environment.NewLine, lines.ToArray());
        }
    }

    /// <summary>
    /// Pairs the name of the provider that answered with the entries it returned.
    /// </summary>
    public sealed class ProviderResult
    {
        public string ProviderName;
        public IList<DictionaryEntry> Entries;
    }
}
