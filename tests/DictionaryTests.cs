using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace LexiBridge.Tests
{
    public class DictionaryTests
    {
        static IList<ProviderResult> Lookup(AppSettings settings, string query, LookupLanguage language)
        {
            return new DictionaryCoordinator(Ui.DataDirectory, settings).LookupAsync(query, language).Result;
        }

        static string[] Names(IList<ProviderResult> results) { return results.Select(r => r.ProviderName).ToArray(); }

        [Fact]
        public void EnglishFormsAreReducedAndAnsweredByWordNetThenFreeDict()
        {
            var books = Lookup(new AppSettings(), "books", LookupLanguage.English);
            Assert.Equal(new[] { "Open English WordNet", "FreeDict English–Arabic" }, Names(books));
            Assert.All(books, result => Assert.Equal("book", result.Entries[0].Headword));
            var ran = Lookup(new AppSettings(), "ran", LookupLanguage.English);
            Assert.Equal("run", ran[0].Entries[0].Headword);
            Assert.Equal("verb", ran[0].Entries[0].PartOfSpeech);
        }

        [Fact]
        public void ArabicWordWithPrefixesIsAnsweredByAllSixProvidersInTheDefaultOrder()
        {
            var results = Lookup(new AppSettings(), "وبالكتاب", LookupLanguage.Arabic);
            Assert.Equal(new[] { "Arabic WordNet", "FreeDict Arabic–English", "Lane", "Arramooz morphology", "Arabic-English", "Arabic-Arabic" }, Names(results));
            Assert.All(results, result => Assert.Equal("كتاب", ArabicNormalizer.Normalize(result.Entries[0].Headword)));
        }

        [Fact]
        public void SwitchedOffProvidersAreLeftOutAndTheOthersFollowTheOrder()
        {
            var settings = new AppSettings { LaneEnabled = false, WordNetEnabled = false, ProviderOrder = "ar-ar,lane,awn,freedict-ar-en,arramooz" };
            // ar-en is missing from the order, so it comes last.
            Assert.Equal(new[] { "Arabic-Arabic", "Arabic WordNet", "FreeDict Arabic–English", "Arramooz morphology", "Arabic-English" }, Names(Lookup(settings, "أقلام", LookupLanguage.Arabic)));
            Assert.Equal(new[] { "FreeDict English–Arabic" }, Names(Lookup(settings, "children", LookupLanguage.English)));
        }

        [Fact]
        public void ArabicCandidatesFoldSpellingStripAffixesAndReduceBrokenPlurals()
        {
            Assert.Equal("اقلام", ArabicNormalizer.Normalize(" أَقْلَامٌ "));
            Assert.Contains("كتاب", ArabicNormalizer.Candidates("كتابهم"));
            Assert.Contains("ثمرة", ArabicNormalizer.Candidates("أثمار"));
            Assert.Contains("جبل", ArabicNormalizer.Candidates("الجبال"));
            Assert.Contains("سيارة", ArabicNormalizer.Candidates("سيارات"));
        }
    }
}
