/*
 * Sending side of the ADR protocol: each method issues one request to the device. Replies arrive
 * separately through listener events, so a caller pairs each call with the reply event that
 * answers it. The communication id, message prefix and output stream are properties of the sender
 * rather than arguments to each request.
 */
using System.IO;
using Tormera.Devices.DataCollection.Common;

namespace Tormera.Devices.DataCollection.ADR
{
    /// <summary>
    /// Chooses whether SendSetupObject writes a value to the device or asks the device for it.
    /// </summary>
    public enum SetupObjectDirection { Set, Get }

    public interface IAdrSend
    {
        long ComId { get; set; }
        Stream OutputTo { get; }
        byte[] MessagePrefix { get; set; }

        void GetFirmwareVersion();
        bool GetSetupObject(byte[] objectId);
        bool SendSetupObject(byte[] objectData, SetupObjectDirection direction);
        
        /// <summary>
        /// Directory listing is paged: SendNewDirectoryRequest starts a listing with type and
        /// attribute filters, SendNextDirectoryRequest moves on, and SendRepeatDirectoryRequest
        /// asks again.
        /// </summary>
        bool SendNewDirectoryRequest(FileTypeFlag typesOfFiles, FileAttribute attributesSet, FileAttribute attributesCleared);
        bool SendNextDirectoryRequest();
        bool SendRepeatDirectoryRequest();

        /// <summary>
        /// A download opens a file by name and media byte, then fetches blocks by offset and size;
        /// Constants defines MAX_FILE_BLOCK_SIZE as 512.
        /// </summary>
        bool SendOpenFile(string filename, byte media);
        bool SendGetFileBlock(long offset, long blockSize);

        bool SendSetFileAttributes(string filename, byte media, FileAttribute attributesSet, FileAttribute attributesCleared);

        /// <summary>
        /// A key can be sent as a VirtualKey or as a raw byte, and either form can carry a shift
        /// state.
        /// </summary>
        bool SendVirtualKey(VirtualKey key);
        bool SendVirtualKey(VirtualKey key, ShiftState shift);
        bool SendVirtualKey(byte key);
        bool SendVirtualKey(byte key, ShiftState shift);

        /// <summary>
        /// MonitorEventType is a flag set, so Raw, Filtered and PerVehicleRecords can be combined
        /// in one request.
        /// </summary>
        bool SendMonitorsCommand(MonitorGroup type, byte whoToMonitor, MonitorEventType events, bool enable);

        bool SendReadDataSetting(ReadDataSetting dataToRequest);
        /// <summary>
        /// Each date and time part is a byte, so the year value must fit in 0 to 255.
        /// </summary>
        bool SendWriteDateTime(bool forceChange, byte year, byte month, byte day, byte hour, byte minute, byte second);
        
        bool CloseComms();
        void WakeUpUnit();
        void KillFile(AdrDirectoryEntryEventArgs file);
 
        void SendEventRecorderStateRequest();
        void SendEventRecorderStopRecordingRequest();
        void SendEventRecorderStartRecordingRequest();
        void SendEventRecorderFlushBuffersRequest();
        void SendEventRecorderRequestNumberOfEvents(EventRecorderQueue queue);
        /// <summary>
        /// By default this asks for every event from index zero, with at most 256 returned;
        /// SendEventRecorderGetNext continues on the same queue.
        /// </summary>
        void SendEventRecorderGetFirst(EventRecorderQueue queue, int first = 0, int last = int.MaxValue, int returnAtMost = 256);
        void SendEventRecorderGetNext(EventRecorderQueue queue);
        /// <summary>
        /// Both erase requests default startRecordingOnCompletion to true.
        /// </summary>
        void SendEventRecorderEraseAll(bool startRecordingOnCompletion = true);
        void SendEventRecorderEraseQueue(EventRecorderQueue queue, bool startRecordingOnCompletion = true);
        void SendEventRecorderBatteryVoltageRequest();
        void SendEventRecorderSerialRequest();
        void SendEventRecorderSetSerialRequest(uint newSerial);
        void SendEventRecorderFreeMemoryRequest();
        void SendEventRecorderFlashInformationRequest();
        void SendEventRecorderFrequencyInformationRequest();
        void SendEventRecorderMCUVoltageRequest();
        /// <summary>
        /// An upload starts with SendStartUploadFile, and the data then goes in blocks, each placed
        /// by its offset.
        /// </summary>
        void SendStartUploadFile(FileTypeFlag fileType, byte media, string filename);
        void SendFileBlock(long offset, byte[] data);
    }
}
