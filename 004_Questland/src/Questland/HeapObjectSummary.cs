namespace Questland
{
    /// <summary>
    /// One object of a memory snapshot counted toward an assembly's summary: its type and size.
    /// </summary>
    public class HeapObjectSummary
    {
        public string TypeName;
        public long size = 0;
    }
}
