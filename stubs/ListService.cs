// Stand-in for the maker's list service, the remote server behind Obsalin.Server.ObsalinServer and
// AxBrowser's data calls, which can't be had here. It keeps in memory, for this process, what it is
// given: entries of named lists, as JSON under an id. It answers "not premium" unless a test's own
// call sets it, so the program's premium branches stay behind it.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Obsalin.ListService
{
    public static class ListServer
    {
        private static readonly Dictionary<string, SortedDictionary<long, string>> Lists = new Dictionary<string, SortedDictionary<long, string>>();
        private static bool premium;

        /// <summary>Whether the page shows the data button; kept as given.</summary>
        public static bool DataButton { get; private set; }

        /// <summary>Only tests call this: the service itself never makes an account premium.</summary>
        public static void SetPremiumForTest(bool value)
        {
            premium = value;
        }

        public static Task<bool> IsPremiumAsync()
        {
            return Task.FromResult(premium);
        }

        public static Task SetDataButtonAsync(bool shown)
        {
            DataButton = shown;
            return Task.CompletedTask;
        }

        public static Task SaveAsync(string list, long id, string json)
        {
            lock (Lists)
            {
                if (!Lists.TryGetValue(list, out var entries)) Lists[list] = entries = new SortedDictionary<long, string>();
                entries[id] = json;
            }
            return Task.CompletedTask;
        }

        public static Task<string> GetAsync(string list, long id)
        {
            lock (Lists)
            {
                return Task.FromResult(Lists.TryGetValue(list, out var entries) && entries.TryGetValue(id, out var json) ? json : null);
            }
        }

        public static Task<List<string>> AllAsync(string list)
        {
            lock (Lists)
            {
                return Task.FromResult(Lists.TryGetValue(list, out var entries) ? entries.Values.ToList() : new List<string>());
            }
        }

        public static Task<long> NextIdAsync(string list)
        {
            lock (Lists)
            {
                return Task.FromResult(Lists.TryGetValue(list, out var entries) && entries.Count > 0 ? entries.Keys.Last() + 1 : 1L);
            }
        }

        public static Task<bool> DeleteAsync(string list, long id)
        {
            lock (Lists)
            {
                return Task.FromResult(Lists.TryGetValue(list, out var entries) && entries.Remove(id));
            }
        }

        public static Task<int> CountAsync(string list)
        {
            lock (Lists)
            {
                return Task.FromResult(Lists.TryGetValue(list, out var entries) ? entries.Count : 0);
            }
        }
    }
}
