/*
 * Turns English words into lookup candidates and reads Arabic dictionary data from plain-text
 * files. EnglishMorphology expands a word into itself, its irregular base forms from a
 * WordNet-style .exc file and suffix-stripped guesses, keeping first-seen order. TsvArabicProvider
 * scans a whole tab-separated file for rows whose key is among the normalised Arabic candidates.
 * LaneProvider first scans lane.idx for candidate keys and turns their byte-offset references into
 * scores. It then seeks into lane.dat to read one line per offset and sorts by score. Each
 * LookupAsync runs its synchronous file scan on the thread pool through Task.Run and builds a new
 * list per call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace LexiBridge {
    public static class EnglishMorphology {
        /// <summary>
        /// Returns candidates in the order they were added, which is the order callers try them:
        /// the input, then exception forms, then suffix rules. For the noun "boxes", the "s" rule
        /// gives "boxe" and the "xes" rule gives "box", so the result is [boxes, boxe, box]. A part
        /// other than noun, verb or adj gets no suffix rules.
        /// </summary>
        public static IList<string> Candidates(string value, string part, string directory) {
            var output = new List<string>();
            Add(output, value);
            string exceptions = Path.Combine(directory, part + ".exc");
            if (File.Exists(exceptions)) {
                foreach (string line in File.ReadLines(exceptions, Encoding.UTF8)) {
                    // Only the first line that begins with the word followed by a space is used,
                    // and every later field on it is added as a base form; a line "geese goose"
                    // adds "goose".
                    if (!line.StartsWith(value + " ", StringComparison.Ordinal)) continue;
                    string[] fields = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    for (int i = 1; i < fields.Length; i++) Add(output, fields[i]);
                    break;
                }
            }
            if (part == "noun") {
                // For "churches" these rules add "churche" and then "church"; "women" matches only
                // the "men" rule and adds "woman".
                Replace(output, value, "s", ""); Replace(output, value, "ses", "s"); Replace(output, value, "xes", "x"); Replace(output, value, "zes", "z");
                Replace(output, value, "ches", "ch"); Replace(output, value, "shes", "sh"); Replace(output, value, "men", "man"); Replace(output, value, "ies", "y");
            } else if (part == "verb") {
                // Both "ed" rules fire on the same word, so "hoped" adds "hope" and then "hop",
                // and "making" adds "make" and then "mak"; the "e" form lands earlier in the list.
                Replace(output, value, "s", ""); Replace(output, value, "ies", "y"); Replace(output, value, "es", "e"); Replace(output, value, "es", "");
                Replace(output, value, "ed", "e"); Replace(output, value, "ed", ""); Replace(output, value, "ing", "e"); Replace(output, value, "ing", "");
            } else if (part == "adj") {
                // Unlike the verb rules, the bare stem comes first here: "larger" adds "larg" and
                // then "large".
                Replace(output, value, "er", ""); Replace(output, value, "est", ""); Replace(output, value, "er", "e"); Replace(output, value, "est", "e");
            }
            return output;
        }
        private static void Replace(List<string> output, string value, string suffix, string replacement) {
            // A rule applies only when at least two characters remain before the suffix, so "as"
            // gets nothing from the "s" rule (2 is not greater than 2).
            if (value.Length > suffix.Length + 1 && value.EndsWith(suffix, StringComparison.Ordinal)) Add(output, value.Substring(0, value.Length - suffix.Length) + replacement);
        }
        /// <summary>
        /// Null or whitespace forms and duplicates are skipped; List.Contains uses string equality,
        /// which is ordinal and case-sensitive.
        /// </summary>
        private static void Add(List<string> output, string value) { if (!string.IsNullOrWhiteSpace(value) && !output.Contains(value)) output.Add(value); }
    }
    /// <summary>
    /// Serves rows from one tab-separated file of at least 12 columns: column 0 is the normalised
    /// match key, 1 the headword, 2 a language code that must equal targetLanguage, and 3 to 11
    /// fill the remaining entry fields in order.
    /// </summary>
    public sealed class TsvArabicProvider : IDictionaryProvider {
        private readonly string path, id, name, targetLanguage;
        public TsvArabicProvider(string path, string id, string name, string targetLanguage) {
            this.path = path; this.id = id; this.name = name; this.targetLanguage = targetLanguage;
        }
        public string Id { get { return id; } }
        public string DisplayName { get { return name; } }
        public bool IsAvailable { get { return File.Exists(path); } }
        public bool Supports(LookupLanguage language) { return language == LookupLanguage.Arabic; }
        public Task<IList<DictionaryEntry>> LookupAsync(string query, LookupLanguage language) { return Task.Run(delegate { return Lookup(query); }); }
        private IList<DictionaryEntry> Lookup(string query) {
            var candidates = ArabicNormalizer.Candidates(query);
            var results = new List<DictionaryEntry>();
            foreach (string line in File.ReadLines(path, Encoding.UTF8)) {
                // Blank lines and lines starting with '#' are treated as comments, and the whole
                // file is read again on every lookup.
                if (line.Length == 0 || line[0] == '#') continue;
                string[] fields = line.Split('\t');
                // Rows with fewer than 12 columns are skipped; any extra columns are ignored.
                if (fields.Length < 12 || fields[2] != targetLanguage || !candidates.Contains(fields[0])) continue;
                // The Language label is "Arabic" only when targetLanguage is "ar"; every other
                // code is labelled "Arabic to English".
                results.Add(new DictionaryEntry {
                    Headword = fields[1], Language = targetLanguage == "ar" ? "Arabic" : "Arabic to English", PartOfSpeech = fields[3],
                    Pronunciation = fields[4], Definition = fields[5], AdditionalMeanings = fields[6], Example = fields[7], Root = fields[8],
                    Lemma = fields[9], Source = fields[10], License = fields[11]
                });
            }
            // Headwords whose normalised form is not a candidate sort after all matches.
            return results.OrderBy(e => { int rank = candidates.IndexOf(ArabicNormalizer.Normalize(e.Headword)); return rank < 0 ? candidates.Count : rank; }).Take(12).ToList();
        }
    }
    /// <summary>
    /// Looks up Arabic terms in a two-file pack: lane.idx maps a normalised key to comma-separated
    /// byte offsets into lane.dat, each of which may carry a ":pass" suffix.
    /// </summary>
    public sealed class LaneProvider : IDictionaryProvider {
        private readonly string directory;
        public LaneProvider(string directory) { this.directory = directory; }
        public string Id { get { return "lane"; } }
        public string DisplayName { get { return "Lane"; } }
        public bool IsAvailable { get { return File.Exists(Path.Combine(directory, "lane.idx")) && File.Exists(Path.Combine(directory, "lane.dat")); } }
        public bool Supports(LookupLanguage language) { return language == LookupLanguage.Arabic; }
        public Task<IList<DictionaryEntry>> LookupAsync(string query, LookupLanguage language) { return Task.Run(delegate { return Lookup(query); }); }
        private IList<DictionaryEntry> Lookup(string query) {
            IList<string> candidates = ArabicNormalizer.Candidates(query);
            var candidateRank = new Dictionary<string, int>(StringComparer.Ordinal);
            // Maps each distinct candidate to its first position; here it serves only as a
            // membership test while scanning the index.
            for (int i = 0; i < candidates.Count; i++) if (!candidateRank.ContainsKey(candidates[i])) candidateRank.Add(candidates[i], i);
            var index = new Dictionary<string, string>(StringComparer.Ordinal);
            foreach (string line in File.ReadLines(Path.Combine(directory, "lane.idx"), Encoding.UTF8)) {
                if (line.Length == 0 || line[0] == '#') continue;
                int tab = line.IndexOf('\t');
                if (tab < 1) continue;
                string key = line.Substring(0, tab);
                // Only candidate keys are kept, and a later index line with the same key replaces
                // an earlier one.
                if (candidateRank.ContainsKey(key)) index[key] = line.Substring(tab + 1);
            }
            var offsetScore = new Dictionary<long, int>();
            for (int rank = 0; rank < candidates.Count; rank++) {
                string key = candidates[rank];
                string list;
                if (!index.TryGetValue(key, out list)) continue;
                foreach (string reference in list.Split(',')) {
                    string[] parts = reference.Split(':');
                    // A reference without ":pass" gets pass 9; if a value follows the colon but is
                    // not a number, int.TryParse leaves pass at 0.
                    int pass = 9;
                    if (parts.Length > 1) int.TryParse(parts[1], out pass);
                    long offset;
                    if (!long.TryParse(parts[0], out offset)) continue;
                    // Lower scores are better, and each pass step counts twice as much as a rank
                    // step: rank 1 with pass 0 scores 10, rank 0 with pass 1 scores 20, and rank 0
                    // with no pass scores 180.
                    int score = rank * 10 + pass * 20;
                    int existing;
                    // An offset reached from several keys or references keeps its lowest score, so
                    // each lane.dat line is read once.
                    if (!offsetScore.TryGetValue(offset, out existing) || score < existing) offsetScore[offset] = score;
                }
            }
            var rows = new List<KeyValuePair<int, DictionaryEntry>>();
            // lane.dat is opened once for all offsets; FileStream throws if it is missing, the
            // case IsAvailable reports.
            using (var stream = new FileStream(Path.Combine(directory, "lane.dat"), FileMode.Open, FileAccess.Read, FileShare.Read)) {
                foreach (var pair in offsetScore) {
                    // Offsets are byte positions, so the stream is positioned directly and read
                    // byte by byte instead of through a buffered text reader.
                    stream.Position = pair.Key;
                    string line = ReadUtf8Line(stream);
                    string[] fields = line == null ? new string[0] : line.Split('\t');
                    if (fields.Length < 8) continue;
                    // Lines with fewer than 8 tab-separated columns are dropped, and the lemma
                    // falls back to column 5 when column 6 is blank.
                    var entry = new DictionaryEntry {
                        Headword = fields[3],
                        Language = "Arabic to English",
                        Definition = fields[7],
                        Root = fields[1],
                        Lemma = string.IsNullOrWhiteSpace(fields[6]) ? fields[5] : fields[6],
                        Source = "Lane’s Arabic-English Lexicon (Perseus/Alpheios corrected digitisation)",
                        License = "Database pack: GPLv3; digitisation attribution: CC BY-SA 3.0 US"
                    };
                    rows.Add(new KeyValuePair<int, DictionaryEntry>(pair.Value, entry));
                }
            }
            // Entries are sorted by score, with longer definitions first among equal scores, and
            // at most 6 are returned.
            return rows.OrderBy(x => x.Key).ThenByDescending(item => item.Value.Definition.Length).Select(item => item.Value).Take(6).ToList();
        }
        /// <summary>
        /// Collects raw bytes up to the next LF, drops CR, and decodes them together so multi-byte
        /// UTF-8 characters are never split; at end of file it returns what was read, possibly an
        /// empty string.
        /// </summary>
        private static string ReadUtf8Line(FileStream stream) {
            var bytes = new List<byte>(2048);
            int value;
            while ((value = stream.ReadByte()) >= 0) {
                if (value == '\n') break;
                if (value != '\r') bytes.Add((byte)value);
            }
            return Encoding.UTF8.GetString(bytes.ToArray());
        }
    }
}
