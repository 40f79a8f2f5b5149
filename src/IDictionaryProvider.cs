/*
 * Lets each dictionary source report whether it is available and which languages it supports, and
 * be queried asynchronously for entries.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace LexiBridge
{
    public interface IDictionaryProvider
    {
        string Id { get; }
        string DisplayName { get; }
        bool IsAvailable { get; }
        bool Supports(LookupLanguage language);
        Task<IList<DictionaryEntry>> LookupAsync(string query, LookupLanguage language);
    }

    public enum LookupLanguage { English, Arabic }
}
