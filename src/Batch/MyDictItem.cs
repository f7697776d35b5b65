/*
 * Pairs a name with an index, which starts at -1 until set.
 */
namespace ReviewSheet.Batch
{
    public class MyDictItem
    {
        public string Name;
        public int Index = -1;
    }
}
