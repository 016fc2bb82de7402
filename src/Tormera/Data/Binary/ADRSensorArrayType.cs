namespace Tormera.Data.Binary
{
    /// <summary>
    /// The sensor layout of an ADR array, as one byte in the recorder's files and setup.
    /// </summary>
    public enum ADRSensorArrayType : byte
    {
        None = 0,
        Loop = 1,
        LoopLoop = 2,
        AxleAxle = 3,
        LoopAxleLoop = 4,
        LoopAxleAxleLoop = 5,
    }
}
