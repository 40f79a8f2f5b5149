/*
 * Looks up English words in WordNet database files and Arabic words in two offset-indexed packs.
 * WordNetProvider lowercases the query and expands it per part of speech through
 * EnglishMorphology. It then finds each candidate's line in the sorted index.<part> file and reads
 * each listed synset from data.<part> at its byte offset. IndexedUtf8Data holds the steps shared
 * by the Arabic packs: MatchOffsets builds a best-rank-per-offset map from an index of
 * key-to-offset lines, and ReadLine seeks to an offset and decodes one line. ArabicWordNetProvider
 * and ArramoozProvider call these two in that order, build entries from tab-separated fields and
 * sort them by rank.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace LexiBridge {
    public sealed class WordNetProvider : IDictionaryProvider {
        private readonly string directory;
        public WordNetProvider(string directory) { this.directory = directory; }
        public string Id { get { return "wordnet"; } }
        public string DisplayName { get { return "Open English WordNet"; } }
        /// <summary>
        /// Only the noun files are checked; a missing index or data file for another part gives no
        /// entries for that part.
        /// </summary>
        public bool IsAvailable { get { return File.Exists(Path.Combine(directory, "index.noun")) && File.Exists(Path.Combine(directory, "data.noun")); } }
        public bool Supports(LookupLanguage language) { return language == LookupLanguage.English; }
        public Task<IList<DictionaryEntry>> LookupAsync(string query, LookupLanguage language) {
            return Task.Run(delegate { return Lookup(query); });
        }
        private IList<DictionaryEntry> Lookup(string query) {
            List<DictionaryEntry> result = new List<DictionaryEntry>();
            HashSet<string> seen = new HashSet<string>(StringComparer.Ordinal);
            // " Ice Cream " becomes "ice_cream", matching WordNet's underscore-joined
            // collocations; a null or blank query returns an empty list.
            string value = (query ?? "").Trim().ToLowerInvariant().Replace(' ', '_');
            if (value.Length == 0) return result;
            // Parts are tried in this fixed order, so noun senses come before verb, adjective and
            // adverb senses in the result.
            string[] parts = new[] { "noun", "verb", "adj", "adv" };
            foreach (string part in parts) {
                foreach (string candidate in EnglishMorphology.Candidates(value, part, directory)) {
                    string indexLine = FindIndexLine(Path.Combine(directory, "index." + part), candidate);
                    if (indexLine == null) continue;
                    string[] fields = indexLine.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    int synsetCount, pointers;
                    if (fields.Length < 6 || !int.TryParse(fields[2], out synsetCount) || !int.TryParse(fields[3], out pointers)) continue;
                    // In a WordNet index line, synset offsets follow the pointer symbols and two
                    // count fields, so the i-th offset sits at field 6 + pointers + i; with 3
                    // pointers the first offset is field 9. The loop also stops at 12 entries or
                    // when the line runs out of fields.
                    for (int i = 0; i < synsetCount && 6 + pointers + i < fields.Length && result.Count < 12; i++) {
                        long offset;
                        // The part:offset key keeps a synset shared by two candidates from being
                        // added twice.
                        if (!long.TryParse(fields[6 + pointers + i], out offset) || !seen.Add(part + ":" + offset)) continue;
                        DictionaryEntry entry = ReadDataLine(Path.Combine(directory, "data." + part), offset, part, candidate);
                        if (entry != null) result.Add(entry);
                    }
                    // The check uses the running total across all parts. Within a part, the first
                    // candidate that yields entries ends the candidate loop. Once any part has
                    // yielded entries, each later part stops after its first candidate whose index
                    // line parses.
                    if (result.Count > 0) break;
                }
            }
            return result;
        }
        /// <summary>
        /// Scans linearly and stops as soon as a key sorts after the lemma in ordinal order, so it
        /// depends on the index being sorted that way; lines starting with a space, such as the
        /// file header, are skipped.
        /// </summary>
        private static string FindIndexLine(string path, string lemma) {
            if (!File.Exists(path)) return null;
            foreach (string line in File.ReadLines(path, Encoding.UTF8)) {
                if (line.Length == 0 || line[0] == ' ') continue;
                int space = line.IndexOf(' ');
                if (space < 1) continue;
                string key = line.Substring(0, space);
                int comparison = string.CompareOrdinal(key, lemma);
                if (comparison == 0) return line;
                if (comparison > 0) break;
            }
            return null;
        }
        /// <summary>
        /// Unlike the two other line readers in this code, this one returns null when the offset is
        /// at or past the end of the file.
        /// </summary>
        private static string ReadUtf8Line(FileStream stream) {
            if (stream.Position >= stream.Length) return null;
            var bytes = new List<byte>(256);
            int value;
            while ((value = stream.ReadByte()) >= 0) {
                if (value == '\n') break;
                if (value != '\r') bytes.Add((byte)value);
            }
            return Encoding.UTF8.GetString(bytes.ToArray());
        }
        private static DictionaryEntry ReadDataLine(string path, long offset, string part, string query) {
            if (!File.Exists(path)) return null;
            string line;
            // The data file is opened again for each synset read.
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read)) {
                stream.Position = offset;
                line = ReadUtf8Line(stream);
            }
            if (string.IsNullOrWhiteSpace(line)) return null;
            // A data line is the synset prefix, then '|', then the gloss; without '|' the whole
            // line is the prefix and the gloss is empty.
            int split = line.IndexOf('|');
            string prefix = split >= 0 ? line.Substring(0, split).Trim() : line;
            string gloss = split >= 0 ? line.Substring(split + 1).Trim() : "";
            string[] prefixFields = prefix.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (prefixFields.Length < 5) return null;
            int wordCount;
            // The word count in WordNet data lines is hexadecimal, so "0a" means 10.
            if (!int.TryParse(prefixFields[3], NumberStyles.HexNumber, CultureInfo.InvariantCulture, out wordCount)) return null;
            var lemmas = new List<string>();
            // Words sit at fields 4, 6, 8 and so on, each followed by a lexical id; for "... 02
            // dog 0 domestic_dog 0 ..." the lemmas are "dog" and "domestic dog". The loop stops
            // early if the line holds fewer pairs than the count states.
            for (int i = 4, count = 0; count < wordCount && i + 1 < prefixFields.Length; count++, i += 2) {
                lemmas.Add(prefixFields[i].Replace('_', ' '));
            }
            string definition = gloss;
            string example = "";
            // The example starts at the first semicolon-space-quote in the gloss: a gloss of a
            // domestic animal; "the dog barked" gives the definition "a domestic animal" and the
            // example "the dog barked", with outer quotes and spaces trimmed.
            int exampleIndex = gloss.IndexOf("; \"");
            if (exampleIndex >= 0) {
                definition = gloss.Substring(0, exampleIndex);
                example = gloss.Substring(exampleIndex + 2).Trim(' ', '"');
            }
            // The synset's first word becomes headword and lemma, falling back to the matched
            // candidate; when there are two or more words, all of them, the first included, are
            // listed as synonyms.
            return new DictionaryEntry {
                Headword = lemmas.Count > 0 ? lemmas[0] : query,
                Language = "English",
                PartOfSpeech = part == "adj" ? "adjective" : part == "adv" ? "adverb" : part,
                Definition = definition,
                AdditionalMeanings = lemmas.Count > 1 ? "Synonyms: " + string.Join(", ", lemmas.ToArray()) : "",
                Example = example,
                Lemma = lemmas.Count > 0 ? lemmas[0] : query,
                Source = "Open English WordNet 2025",
                License = "CC BY 4.0; derived from Princeton WordNet"
            };
        }
    }
    /// <summary>
    /// Index lines in these packs have the form key, tab, then comma-separated byte offsets into
    /// the data file.
    /// </summary>
    internal static class IndexedUtf8Data {
        /// <summary>
        /// Maps each byte offset reachable from a candidate key to the lowest candidate position
        /// among its keys: with candidates [A, B], if both keys list offset 40, offset 40 maps to
        /// 0. Lines without a tab after at least one character and offsets that fail to parse are
        /// skipped, and a missing index file gives an empty map.
        /// </summary>
        public static Dictionary<long, int> MatchOffsets(string indexPath, IList<string> candidates) {
            var candidateRank = new Dictionary<string, int>(StringComparer.Ordinal);
            for (int i = 0; i < candidates.Count; i++) if (!candidateRank.ContainsKey(candidates[i])) candidateRank.Add(candidates[i], i);
            var offsets = new Dictionary<long, int>();
            if (!File.Exists(indexPath)) return offsets;
            foreach (string line in File.ReadLines(indexPath, Encoding.UTF8)) {
                int tab = line.IndexOf('\t');
                if (tab < 1) continue;
                int rank;
                if (!candidateRank.TryGetValue(line.Substring(0, tab), out rank)) continue;
                foreach (string field in line.Substring(tab + 1).Split(',')) {
                    long offset;
                    if (!long.TryParse(field, out offset)) continue;
                    int existing;
                    if (!offsets.TryGetValue(offset, out existing) || rank < existing) offsets[offset] = rank;
                }
            }
            return offsets;
        }
        /// <summary>
        /// Seeks to a byte offset and returns the line up to LF with CR removed; at end of file it
        /// returns an empty string, never null.
        /// </summary>
        public static string ReadLine(FileStream stream, long offset) {
            stream.Position = offset;
            var bytes = new List<byte>(1024);
            int value;
            while ((value = stream.ReadByte()) >= 0) {
                if (value == '\n') break;
                if (value != '\r') bytes.Add((byte)value);
            }
            return Encoding.UTF8.GetString(bytes.ToArray());
        }
    }
    /// <summary>
    /// Reads an Arabic WordNet pack whose awn.dat lines hold the part code, definition, example and
    /// '|'-separated words in columns 0 to 3, with at least five columns required.
    /// </summary>
    public sealed class ArabicWordNetProvider : IDictionaryProvider {
        private readonly string directory;
        public ArabicWordNetProvider(string directory) { this.directory = directory; }
        public string Id { get { return "awn"; } }
        public string DisplayName { get { return "Arabic WordNet"; } }
        public bool IsAvailable { get { return File.Exists(Path.Combine(directory, "awn.idx")) && File.Exists(Path.Combine(directory, "awn.dat")); } }
        public bool Supports(LookupLanguage language) { return language == LookupLanguage.Arabic; }
        public Task<IList<DictionaryEntry>> LookupAsync(string query, LookupLanguage language) { return Task.Run(delegate { return Lookup(query); }); }
        private IList<DictionaryEntry> Lookup(string query) {
            var candidates = ArabicNormalizer.Candidates(query);
            var offsets = IndexedUtf8Data.MatchOffsets(Path.Combine(directory, "awn.idx"), candidates);
            var rows = new List<KeyValuePair<int, DictionaryEntry>>();
            using (var stream = new FileStream(Path.Combine(directory, "awn.dat"), FileMode.Open, FileAccess.Read, FileShare.Read)) {
                foreach (var pair in offsets) {
                    string[] fields = IndexedUtf8Data.ReadLine(stream, pair.Key).Split('\t');
                    if (fields.Length < 5) continue;
                    string[] words = fields[3].Split('|');
                    // The headword is the first word whose normalised form is a candidate,
                    // otherwise the row's first word.
                    string headword = words.FirstOrDefault(w => candidates.Contains(ArabicNormalizer.Normalize(w))) ?? words[0];
                    // Up to 10 other words become alternatives, and every copy equal to the
                    // headword is left out.
                    string alternatives = string.Join(", ", words.Where(w => w != headword).Take(10).ToArray());
                    rows.Add(new KeyValuePair<int, DictionaryEntry>(pair.Value, new DictionaryEntry {
                        Headword = headword,
                        Language = "Arabic",
                        PartOfSpeech = PartName(fields[0]),
                        Definition = fields[1],
                        Example = fields[2],
                        Lemma = headword,
                        AdditionalMeanings = alternatives,
                        Source = "Arabic WordNet 4.1 (AI-assisted translations)",
                        License = "CC BY 4.0; derived from Open English WordNet 2024 and Princeton WordNet"
                    }));
                }
            }
            // Entries are sorted by candidate rank, with longer definitions first among equal
            // ranks, and at most 8 are returned.
            return rows.OrderBy(x => x.Key).ThenByDescending(x => x.Value.Definition.Length).Select(x => x.Value).Take(8).ToList();
        }
        private static string PartName(string value) {
            // Maps WordNet part codes, counting both "a" and "s" (satellite) as adjectives; any
            // other code is shown unchanged.
            if (value == "n") return "noun"; if (value == "v") return "verb"; if (value == "a" || value == "s") return "adjective"; if (value == "r") return "adverb"; return value;
        }
    }
    /// <summary>
    /// Reads an Arramooz pack with the same index-then-seek steps. Each data line needs seven
    /// columns: part of speech, headword, fallback lemma, root, lemma, extra meanings and
    /// definition.
    /// </summary>
    public sealed class ArramoozProvider : IDictionaryProvider {
        private readonly string directory;
        public ArramoozProvider(string directory) { this.directory = directory; }
        public string Id { get { return "arramooz"; } }
        public string DisplayName { get { return "Arramooz morphology"; } }
        public bool IsAvailable { get { return File.Exists(Path.Combine(directory, "arramooz.idx")) && File.Exists(Path.Combine(directory, "arramooz.dat")); } }
        public bool Supports(LookupLanguage language) { return language == LookupLanguage.Arabic; }
        public Task<IList<DictionaryEntry>> LookupAsync(string query, LookupLanguage language) {
            return Task.Run(delegate { return Lookup(query); });
        }
        private IList<DictionaryEntry> Lookup(string query) {
            IList<string> candidates = ArabicNormalizer.Candidates(query);
            var offsets = IndexedUtf8Data.MatchOffsets(Path.Combine(directory, "arramooz.idx"), candidates);
            var rows = new List<KeyValuePair<int, DictionaryEntry>>();
            using (var stream = new FileStream(Path.Combine(directory, "arramooz.dat"), FileMode.Open, FileAccess.Read, FileShare.Read)) {
                foreach (var pair in offsets) {
                    string[] fields = IndexedUtf8Data.ReadLine(stream, pair.Key).Split('\t');
                    if (fields.Length < 7) continue;
                    // A blank definition column gets fixed text, so the entry still shows a
                    // definition.
                    string definition = string.IsNullOrWhiteSpace(fields[6]) ? "Morphological record for this Arabic lemma." : fields[6];
                    rows.Add(new KeyValuePair<int, DictionaryEntry>(pair.Value, new DictionaryEntry {
                        Headword = fields[1],
                        Language = "Arabic morphology",
                        PartOfSpeech = fields[0],
                        Definition = definition,
                        Root = fields[3],
                        Lemma = string.IsNullOrWhiteSpace(fields[4]) ? fields[2] : fields[4],
                        AdditionalMeanings = fields[5],
                        Source = "Arramooz Alwaseet 0.3",
                        License = "GNU GPL"
                    }));
                }
            }
            // Among equal ranks, shorter headwords come first, where the other providers prefer
            // longer definitions; at most 8 entries are returned.
            return rows.OrderBy(x => x.Key).ThenBy(x => x.Value.Headword.Length).Select(x => x.Value).Take(8).ToList();
        }
    }
}
