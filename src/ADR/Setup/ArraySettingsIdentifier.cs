namespace Tormera.Devices.DataCollection.ADR.Setup
{
    /// <summary>
    /// The objects under the array settings, walked in this order; the sensor mapping is last and
    /// is kept per array.
    /// </summary>
    public enum ArraySettingsIdentifier
    {
        /// <summary>Starts with the number of active arrays.</summary>
        ArrayInformation = 1,
        /// <summary>The type and primary direction of each array.</summary>
        Arrays = 2,
        SensorsPerArray = 3,
        ArraySensorIdMapping = 4,
    }
}
