/*
 * Receiving side of the ADR protocol: a listener raises one event for each kind of device reply.
 * Callers subscribe to the events that match the requests they send. The events cover screen lines
 * and cursor state, setup objects, directory listings, file open, block and attribute replies,
 * monitors, and date and time. Further events carry event recorder answers and file upload
 * requests.
 */
using System;
using Tormera.Common;
using Tormera.Devices.DataCollection.Common;
using Tormera.Protocol;

namespace Tormera.Devices.DataCollection.ADR
{
    public interface IAdrListener : IProtocolListener, IProtocolListener2
    {
        event EventHandler<AdrUILineEventArgs> OnUILine;
        event EventHandler<CommunicationEventArgs> OnUIOff;
        event EventHandler<AdrUICursorPositionEventArgs> OnUICursorPosition;
        event EventHandler<AdrUICursorTypeEventArgs> OnUICursorType;
        /// <summary>
        /// Carries the setup object as raw bytes; IAdrObject.DecodeValue is the matching way to
        /// turn such bytes into a value.
        /// </summary>
        event EventHandler<EventArgs<byte[]>> OnSetupObjectData;
        event EventHandler<CommunicationEventArgs> OnNegack;
        event EventHandler<BadMessageEventArgs> OnBadMessage;
        event EventHandler<AdrSetObjectStatusEventArgs> OnSetSetupObjectResponse;
        /// <summary>
        /// A directory listing is reported one entry at a time, and OnEndOfDirectory marks the end
        /// of the listing.
        /// </summary>
        event EventHandler<DirectoryEntryEventArgsBase> OnDirectoryEntry;
        event EventHandler OnBadDirectoryEntry;
        event EventHandler OnEndOfDirectory;
        /// <summary>
        /// These events reply to a file open request and to each file block request.
        /// </summary>
        event EventHandler<AdrOpenFileEventArgs> OnOpenFile;
        event EventHandler<AdrFileBlockEventArgs> OnFileBlock;
        event EventHandler<CommunicationEventArgs> OnFileDownloaded;
        event EventHandler<AdrFileAttributesEventArgs> OnFileAttributes;
        event EventHandler<CommunicationEventArgs> OnVirtualKeyResponse;
        event EventHandler<CommunicationEventArgs> OnMonitorResponse;
        event EventHandler OnCommunicationsClosed;
        event EventHandler<DataSettingEventArgs> OnDataSetting;
        event EventHandler<DateTimeEventArgs> OnDateTime;
        event EventHandler<CommunicationEventArgs> OnDateTimeSet;
        event EventHandler<CommunicationEventArgs> OnFileDeleted;

        /// <summary>
        /// DumpCurrentData is the only method on this interface; every other member is an event.
        /// </summary>
        void DumpCurrentData();
        /// <summary>
        /// From here on, the events cover the Sabre screen and the event recorder replies, and each
        /// is typed with the payload it returns.
        /// </summary>
        event EventHandler<SabreUiEventArgs> SabreUiLineUpdate;
        event EventHandler<SabreCursorEventArgs> SabreUiCursorUpdate;
        event EventHandler<EventRecorderStateEventArgs> EventRecorderStateResponse;
        /// <summary>
        /// The event count arrives as an int; battery, free memory and MCU voltage arrive as
        /// floats; the serial number is a uint; and flash information is raw bytes.
        /// </summary>
        event EventHandler<EventArgs<int>> EventRecorderNumberOfEventsResponse;
        event EventHandler EventRecorderRecordingStopped;
        event EventHandler EventRecorderRecordingStarted;
        event EventHandler<SensorEventArguments> EventRecorderEventsRetrieved;
        event EventHandler<EventArgs<float>> EventRecorderBatteryVoltageResponse;
        event EventHandler EventRecorderEraseAllStarted;
        /// <summary>
        /// Erasing a single queue reports which queue the erase started on.
        /// </summary>
        event EventHandler<EventArgs<EventRecorderQueue>> EventFileEraseStarted;
        event EventHandler EventQueuesFlushed;
        event EventHandler<EventArgs<uint>> EventRecorderSerialNumberResponse;
        event EventHandler<EventArgs<float>> EventRecorderFreeMemoryResponse;
        event EventHandler<EventArgs<byte[]>> EventRecorderFlashInformationResponse;
        event EventHandler<EventArgs<int>> EventRecorderFrequencyInformationResponse;
        event EventHandler<EventArgs<float>> EventRecorderMCUVoltageResponse;
        /// <summary>
        /// Upload requests and rejections belong to the file upload exchange that
        /// SendStartUploadFile begins.
        /// </summary>
        event EventHandler<EventArgs<UploadFileRequest>> UploadDataRequested;
        event EventHandler<EventArgs> FileUploadRejected;
    }
}
