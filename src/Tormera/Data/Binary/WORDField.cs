namespace Tormera.Data.Binary
{
    /// <summary>
    /// A 16-bit unsigned value of a binary record.
    /// </summary>
    public class WORDField
    {
        public ushort Value { get; set; }
    }
}
