/*
 * Internal list of event recorder sub-commands, covering recording control, event retrieval,
 * erasing, firmware update, measurements, GPS settings and reset.
 */
namespace Tormera.Devices.DataCollection.ADR
{
    /// <summary>
    /// No values are given, so each member is numbered by its position from zero; inserting or
    /// reordering members renumbers every member after it.
    /// </summary>
    internal enum EventSubCommands
    {
        GetState,
        StopRecording,
        StartRecording,
        FlushBuffers,
        GetNumberOfEvents,
        GetFirstEvents,
        GetNextEvents,
        EraseAll,
        EraseFile,
        EraseAllFiles,
        EnterFirmwareUpdateMode,
        GetBatteryVoltage,
        GetFreeMemory,
        GetRoadTubeCounts,
        ClearRoadTubeCounts,
        SetGpsCoordinates,
        SetGpsTime,
        DeviceSerialNumber,
        GetFullScaleVoltage,
        GetFlashManufacturerId,
        GetLSEtoHSEFrequencyRatio,
        PerformReset
    };
}
