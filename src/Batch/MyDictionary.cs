/*
 * Maps item names to their indexes: SetValues rebuilds the lookup from a list, and TryGetValue
 * then resolves a name to its index.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.CompilerServices;

namespace ReviewSheet.Batch
{
    public class MyDictionary
    {
        public string[] Names;

        readonly Dictionary<string, MyDictItem> _dict = new Dictionary<string, MyDictItem>();

        internal void SetValues(List<MyDictItem> dictItems)
        {
            // Names is built from the whole list before duplicates are skipped, so a repeated name
            // appears here more than once.
            Names = dictItems.Select(i => i.Name).OrderBy(n => n).ToArray();

            _dict.Clear();
            foreach (var item in dictItems)
            {
                // The first item with a given name is kept; later ones are only logged.
                if (!_dict.ContainsKey(item.Name))
                {
                    _dict[item.Name] = item;
                }
                else
                {
                    Logbook.Error($"Error: Duplicate {item.Name} {item.Index}", nameof(SetValues));
                }
            }
        }

        public bool TryGetValue(string name, out int index)
        {
            if (_dict.TryGetValue(name, out var item))
            {
                index = item.Index;
                return true;
            }
            // A missing name gives -1 along with false.
            index = -1;
            return false;
        }
    }
}
