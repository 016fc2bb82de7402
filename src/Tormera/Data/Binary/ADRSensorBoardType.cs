namespace Tormera.Data.Binary
{
    /// <summary>
    /// The kind of sensor board fitted in an ADR slot.
    /// </summary>
    public enum ADRSensorBoardType
    {
        None = 0,
        Loop = 1,
        Axle = 2,
        LoopAxle = 3,
    }
}
