// Stand-in for Prism's navigation parameters (Prism.Forms): a key/value list handed to the pages' view models.
using System.Collections;
using System.Collections.Generic;

namespace Prism.Navigation
{
    public enum NavigationMode
    {
        Back,
        New
    }

    public interface INavigationParameters : IEnumerable<KeyValuePair<string, object>>
    {
        int Count { get; }
        object this[string key] { get; set; }
        void Add(string key, object value);
        bool ContainsKey(string key);
    }

    public class NavigationParameters : INavigationParameters
    {
        private readonly List<KeyValuePair<string, object>> _entries = new List<KeyValuePair<string, object>>();

        public NavigationParameters()
        {
        }

        // Kept apart from the entries, so Count and enumeration show only what callers added.
        internal NavigationMode Mode { get; set; } = NavigationMode.New;

        public int Count => _entries.Count;

        public object this[string key]
        {
            get
            {
                int index = IndexOf(key);
                return index < 0 ? null : _entries[index].Value;
            }
            set
            {
                int index = IndexOf(key);
                if (index < 0)
                {
                    _entries.Add(new KeyValuePair<string, object>(key, value));
                }
                else
                {
                    _entries[index] = new KeyValuePair<string, object>(key, value);
                }
            }
        }

        public void Add(string key, object value) => _entries.Add(new KeyValuePair<string, object>(key, value));

        public bool ContainsKey(string key) => IndexOf(key) >= 0;

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => _entries.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        private int IndexOf(string key) => _entries.FindIndex(e => e.Key == key);
    }

    public static class NavigationParametersExtensions
    {
        public static NavigationMode GetNavigationMode(this INavigationParameters parameters)
        {
            return (parameters as NavigationParameters)?.Mode ?? NavigationMode.New;
        }
    }
}
