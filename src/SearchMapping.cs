/*
 * Holds a list of values for each string key: the first Add for a key creates its list, and later
 * Adds append to it. The indexer getter throws for a missing key, so ContainsKey should guard
 * reads, and the setter replaces a key's whole list.
 */
using System.Collections.Generic;

namespace WelleVia
{
    class SearchMapping
    {
        public Dictionary<string, List<string>> Mapping;

        public SearchMapping()
        {
            Mapping = new Dictionary<string, List<string>>();
        }

        public void Add(string key, string value)
        {
            if (Mapping.ContainsKey(key))
                Mapping[key].Add(value);
            else
            {
                List<string> list = new List<string>();
                list.Add(value);
                Mapping.Add(key, list);
            }
        }

        public List<string> this[string key]
        {
            get { return Mapping[key]; }
            set { Mapping[key] = value; }
        }

        public bool ContainsKey(string key)
        {
            return Mapping.ContainsKey(key);
        }

    }
}
