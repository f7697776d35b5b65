using System.Collections.Generic;

namespace ReviewSheet.Utilities
{
    /// <summary>
    /// Two-way map between a short id and a name, looked up from either side.
    /// </summary>
    public class Bictionary
    {
        readonly Dictionary<short, string> _byId = new Dictionary<short, string>();
        readonly Dictionary<string, short> _byName = new Dictionary<string, short>();

        /// <summary>
        /// The names in the order they were added.
        /// </summary>
        public IEnumerable<string> Values => _byId.Values;

        /// <summary>
        /// Throws on a repeated id or name, like Dictionary.Add. A null name is kept by id only.
        /// </summary>
        public void Add(short id, string name)
        {
            _byId.Add(id, name);
            if (name != null)
            {
                _byName.Add(name, id);
            }
        }

        public bool TryGetValue(string name, out short id)
        {
            if (name == null)
            {
                id = 0;
                return false;
            }
            return _byName.TryGetValue(name, out id);
        }

        public bool TryGetValue(short id, out string name)
        {
            return _byId.TryGetValue(id, out name);
        }

        public void Clear()
        {
            _byId.Clear();
            _byName.Clear();
        }
    }
}
