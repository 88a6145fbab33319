namespace DocumentCapture
{
    /// <summary>
    /// The button event ids of one scanner model.
    /// </summary>
    internal abstract class EventIdTable
    {
        public abstract int[] CreateTable();

        public abstract int DefaultJobEventId { get; }
    }
}
