/*
 * Looks words up across local dictionary files under a data folder. For a query's language,
 * DictionaryCoordinator creates each provider that AppSettings enables. It orders them by the
 * comma-separated ProviderOrder setting and queries them one after another. It keeps results only
 * from providers whose files exist and which return at least one entry. Both FreeDict providers
 * share one layout: an index file yields offsets into a tab-separated UTF-8 data file, each offset
 * paired with a rank, and both are read through IndexedUtf8Data. Each provider expands the query
 * into candidate forms, reads the matched lines and returns at most ten entries ranked by index
 * order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace LexiBridge
{
    public sealed class DictionaryCoordinator
    {
        readonly string dataDirectory;
        readonly AppSettings settings;

        public DictionaryCoordinator(string dataDirectory, AppSettings settings)
        {
            this.dataDirectory = dataDirectory;
            this.settings = settings;
        }

        /// <summary>
        /// Providers are created fresh on every call, and none are cached. Awaiting them in
        /// sequence keeps the results in provider order.
        /// </summary>
        public async Task<IList<ProviderResult>> LookupAsync(string query, LookupLanguage language)
        {
            var providers = new List<IDictionaryProvider>();
            if (language == LookupLanguage.English && settings.WordNetEnabled)
                providers.Add(new WordNetProvider(Path.Combine(dataDirectory, "wordnet")));
            if (language == LookupLanguage.English && settings.FreeDictEnabled)
                providers.Add(new FreeDictProvider(Path.Combine(dataDirectory, "freedict"), Path.Combine(dataDirectory, "wordnet")));
            if (language == LookupLanguage.Arabic && settings.FreeDictArabicEnabled)
                providers.Add(new FreeDictArabicProvider(Path.Combine(dataDirectory, "freedict-ara-eng")));
            if (language == LookupLanguage.Arabic && settings.ArabicWordNetEnabled)
                providers.Add(new ArabicWordNetProvider(Path.Combine(dataDirectory, "awn")));
            if (language == LookupLanguage.Arabic && settings.LaneEnabled)
                providers.Add(new LaneProvider(Path.Combine(dataDirectory, "lane")));
            if (language == LookupLanguage.Arabic && settings.ArramoozEnabled)
                providers.Add(new ArramoozProvider(Path.Combine(dataDirectory, "arramooz")));
            if (language == LookupLanguage.Arabic && settings.ArabicEnglishEnabled)
                providers.Add(new TsvArabicProvider(Path.Combine(dataDirectory, "arabic.tsv"), "ar-en", "Arabic-English", "en"));
            if (language == LookupLanguage.Arabic && settings.ArabicArabicEnabled)
                providers.Add(new TsvArabicProvider(Path.Combine(dataDirectory, "arabic.tsv"), "ar-ar", "Arabic-Arabic", "ar"));
            // A null setting becomes {""}, so no provider id matches and every provider ranks
            // int.MaxValue. Because OrderBy is stable, unlisted providers keep their construction
            // order. For example, "lane,awn" puts lane first and awn second, and the rest follow
            // in the order they were added.
            var order = (settings.ProviderOrder ?? "").Split(',');
            providers = providers.OrderBy(p => { int i = Array.IndexOf(order, p.Id); return i < 0 ? int.MaxValue : i; }).ToList();

            var results = new List<ProviderResult>();
            foreach (var provider in providers)
            {
                // Availability is checked at lookup time, so a provider with missing data files is
                // skipped without a message.
                if (!provider.IsAvailable) continue;
                var entries = await provider.LookupAsync(query, language);
                if (entries != null && entries.Count > 0) results.Add(new ProviderResult { ProviderName = provider.DisplayName, Entries = entries });
            }
            return results;
        }
    }

    public sealed class FreeDictProvider : IDictionaryProvider
    {
        readonly string directory;
        readonly string wordNetDirectory;
        /// <summary>
        /// The WordNet directory is used only to generate morphological candidates for the query.
        /// </summary>
        public FreeDictProvider(string directory, string wordNetDirectory) { this.directory = directory; this.wordNetDirectory = wordNetDirectory; }
        public string Id { get { return "freedict"; } }
        public string DisplayName { get { return "FreeDict English–Arabic"; } }
        public bool IsAvailable { get { return File.Exists(Path.Combine(directory, "freedict.idx")) && File.Exists(Path.Combine(directory, "freedict.dat")); } }
        public bool Supports(LookupLanguage language) { return language == LookupLanguage.English; }
        public Task<IList<DictionaryEntry>> LookupAsync(string query, LookupLanguage language) { return Task.Run(() => Lookup(query)); }

        IList<DictionaryEntry> Lookup(string query)
        {
            // A null query becomes an empty string. Lowercasing makes the lookup case-insensitive.
            string q = (query ?? "").Trim().ToLowerInvariant();
            var candidates = new List<string>();
            // Candidates from all four parts of speech are merged, with duplicates removed and
            // first-seen order kept.
            foreach (var pos in new[] { "noun", "verb", "adj", "adv" })
                foreach (var candidate in EnglishMorphology.Candidates(q, pos, wordNetDirectory))
                    if (!candidates.Contains(candidate)) candidates.Add(candidate);
            // In each returned pair, Key is the byte offset read from freedict.dat and Value is
            // the rank used for sorting.
            var offsets = IndexedUtf8Data.MatchOffsets(Path.Combine(directory, "freedict.idx"), candidates);
            var rows = new List<KeyValuePair<int, DictionaryEntry>>();
            // One read-only stream serves every offset and allows other readers to share the file.
            using (var stream = new FileStream(Path.Combine(directory, "freedict.dat"), FileMode.Open, FileAccess.Read, FileShare.Read))
            foreach (var offset in offsets)
            {
                string line = IndexedUtf8Data.ReadLine(stream, offset.Key);
                var fields = line.Split('\t');
                // Lines with fewer than three tab fields are skipped, and any extra fields are
                // ignored.
                if (fields.Length >= 3) rows.Add(new KeyValuePair<int, DictionaryEntry>(offset.Value, new DictionaryEntry { Headword = fields[0], Language = "English to Arabic", Pronunciation = fields[1], Definition = fields[2], Lemma = fields[0], Source = "FreeDict eng–ara 0.6.3 / Arabeyes Arabic Wordlist", License = "GNU GPL version 2" }));
            }
            // Entries are ordered by index rank, with ties going to the shorter headword, and the
            // list is capped at ten.
            return rows.OrderBy(x => x.Key).ThenBy(x => x.Value.Headword.Length).Select(x => x.Value).Take(10).ToList();
        }
    }

    /// <summary>Arabic lookup in the FreeDict ara-eng file. It returns English glosses.</summary>
    public sealed class FreeDictArabicProvider : IDictionaryProvider
    {
        readonly string directory;
        public FreeDictArabicProvider(string directory) { this.directory = directory; }
        public string Id { get { return "freedict-ar-en"; } }
        public string DisplayName { get { return "FreeDict Arabic–English"; } }
        public bool IsAvailable { get { return File.Exists(Path.Combine(directory, "freedict.idx")) && File.Exists(Path.Combine(directory, "freedict.dat")); } }
        public bool Supports(LookupLanguage language) { return language == LookupLanguage.Arabic; }
        public Task<IList<DictionaryEntry>> LookupAsync(string query, LookupLanguage language) { return Task.Run(() => Lookup(query)); }
        IList<DictionaryEntry> Lookup(string query)
        {
            // Unlike the English provider, the query goes straight to ArabicNormalizer without
            // trimming or null handling here.
            var offsets = IndexedUtf8Data.MatchOffsets(Path.Combine(directory, "freedict.idx"), ArabicNormalizer.Candidates(query));
            var rows = new List<KeyValuePair<int, DictionaryEntry>>();
            using (var stream = new FileStream(Path.Combine(directory, "freedict.dat"), FileMode.Open, FileAccess.Read, FileShare.Read))
            foreach (var offset in offsets)
            {
                var fields = IndexedUtf8Data.ReadLine(stream, offset.Key).Split('\t');
                if (fields.Length >= 3) rows.Add(new KeyValuePair<int, DictionaryEntry>(offset.Value, new DictionaryEntry { Headword = fields[0], Language = "Arabic to English", Pronunciation = fields[1], Definition = fields[2], Lemma = fields[0], Source = "FreeDict ara–eng 0.6.3 / Arabeyes Arabic Wordlist", License = "GNU GPL version 2" }));
            }
            // Uses the same ranking and ten-entry cap as the English provider.
            return rows.OrderBy(x => x.Key).ThenBy(x => x.Value.Headword.Length).Select(x => x.Value).Take(10).ToList();
        }
    }
}
