using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using log4net;
using Tormera.Common;
using Tormera.Devices.DataCollection.Common;
using Tormera.Protocol;
using Tormera.Devices.DataCollection.ADR.Setup;

namespace Tormera.Devices.DataCollection.ADR {
    /// <summary>
    /// Listener for incoming data as received from or sent to an ADR device. In this case, listener processing
    /// is triggered as a result of new data being received from a device.
    /// </summary>
    public class AdrListener : ProtocolListenerBase, IAdrListener {
        #region Event declarations

        /// <summary>
        /// Indicates reception of a negative ACK
        /// </summary>
        public event EventHandler<CommunicationEventArgs> OnNegack;

        /// <summary>
        /// Indicates reception of a corrupt or invalid message from the remote device
        /// </summary>
        public event EventHandler<BadMessageEventArgs> OnBadMessage;

        /// <summary>
        /// Event handler for processing a setup object response.
        /// </summary>
        public event EventHandler<EventArgs<byte[]>> OnSetupObjectData;

        /// <summary>
        /// Indicates the result of an Set Setup Object response.
        /// </summary>
        public event EventHandler<AdrSetObjectStatusEventArgs> OnSetSetupObjectResponse;

        /// <summary>
        /// Processes incoming directory data from the device.
        /// </summary>
        public event EventHandler<DirectoryEntryEventArgsBase> OnDirectoryEntry;

        /// <summary>
        /// Indicates reception of a badly formed directory entry
        /// </summary>
        public event EventHandler OnBadDirectoryEntry;

        /// <summary>
        /// Indicates the end of transmission of directory data from the device (i.e. the last directory entry was sent)
        /// </summary>
        public event EventHandler OnEndOfDirectory;

        /// <summary>
        /// Indicates reception of an open file response
        /// </summary>
        public event EventHandler<AdrOpenFileEventArgs> OnOpenFile;

        /// <summary>
        /// Indicates reception of a file data block
        /// </summary>
        public event EventHandler<AdrFileBlockEventArgs> OnFileBlock;

        /// <summary>
        /// Indicates that the download of a file has completed.
        /// </summary>
        public event EventHandler<CommunicationEventArgs> OnFileDownloaded;

        /// <summary>
        /// Indicates reception of a file attributes message
        /// </summary>
        public event EventHandler<AdrFileAttributesEventArgs> OnFileAttributes;

        /// <summary>
        /// Indicates reception of a response to a virtual key
        /// </summary>
        public event EventHandler<CommunicationEventArgs> OnVirtualKeyResponse;

        /// <summary>
        /// Indicates reception of a UI line response
        /// </summary>
        public event EventHandler<AdrUILineEventArgs> OnUILine;

        /// <summary>
        /// Indicates reception of a UI off indication
        /// </summary>
        public event EventHandler<CommunicationEventArgs> OnUIOff;

        /// <summary>
        /// Indicates reception of a UI position indication
        /// </summary>
        public event EventHandler<AdrUICursorPositionEventArgs> OnUICursorPosition;

        /// <summary>
        /// Indicates reception of a UI cursor type indication
        /// </summary>
        public event EventHandler<AdrUICursorTypeEventArgs> OnUICursorType;

        /// <summary>
        /// Indicates the response to turning the monitor on or off
        /// </summary>
        public event EventHandler<CommunicationEventArgs> OnMonitorResponse;

        /// <summary>
        /// Indicates the acknowledgement of closing the communications port of the device
        /// </summary>
        public event EventHandler OnCommunicationsClosed;

        /// <summary>
        /// Indicates the setting of a data item during data transfer
        /// </summary>
        public event EventHandler<DataSettingEventArgs> OnDataSetting;

        /// <summary>
        /// Setup data object containing DateTime properties as received from the device
        /// </summary>
        public event EventHandler<DateTimeEventArgs> OnDateTime;

        /// <summary>
        /// Event handler for successfully setting date and time
        /// </summary>
        public event EventHandler<CommunicationEventArgs> OnDateTimeSet;

        /// <summary>
        /// Indicates acknowledgement of file being deleted
        /// </summary>
        public event EventHandler<CommunicationEventArgs> OnFileDeleted;

        /// <summary>
        /// indicates that the SABER Ui has been updated
        /// </summary>
        public event EventHandler<SabreUiEventArgs> SabreUiLineUpdate;

        /// <summary>
        /// indicates that the SABER Ui cursor has been updated
        /// </summary>
        public event EventHandler<SabreCursorEventArgs> SabreUiCursorUpdate;

        /// <summary>
        /// Event handler that requests uploading data to the event recorder
        /// </summary>
        public event EventHandler<EventArgs<UploadFileRequest>> UploadDataRequested;

        /// <summary>
        /// This event handles and rejects the recorders request for a file upload
        /// </summary>
        public event EventHandler<System.EventArgs> FileUploadRejected;

        /// <summary>
        /// Indicates acknowledgement of passing event recorder state 
        /// </summary>
        public event EventHandler<EventRecorderStateEventArgs> EventRecorderStateResponse;

        /// <summary>
        /// Indicates acknowledgement number of events stored in recorder's longterm storage
        /// </summary>
        public event EventHandler<EventArgs<int>> EventRecorderNumberOfEventsResponse;

        /// <summary>
        /// Indicates acknowledgement to stopping recording
        /// </summary>
        public event EventHandler EventRecorderRecordingStopped;

        /// <summary>
        /// Indicates acknowledgement to starting recording
        /// </summary>
        public event EventHandler EventRecorderRecordingStarted;

        /// <summary>
        /// Indicates acknowledgment of flushing waveform buffers
        /// </summary>
        public event EventHandler EventQueuesFlushed;

        /// <summary>
        /// returns the event recorder's serial number
        /// </summary>
        public event EventHandler<EventArgs<uint>> EventRecorderSerialNumberResponse;

        /// <summary>
        /// A signal indicating that the EventRecorder has started erasing all files
        /// </summary>
        public event EventHandler EventRecorderEraseAllStarted;

        /// <summary>
        /// Event launched when an event queue is actually getting a started request to be erased.
        /// </summary>
        public event EventHandler<EventArgs<EventRecorderQueue>> EventFileEraseStarted;

        /// <summary>
        /// Indicates receipt of requested events
        /// </summary>
        public event EventHandler<SensorEventArguments> EventRecorderEventsRetrieved;

        /// <summary>
        /// indicates acknowledgment of event recorder's instantaneous battery voltage
        /// </summary>
        public event EventHandler<EventArgs<float>> EventRecorderBatteryVoltageResponse;

        /// <summary>
        /// indicates acknowledgment of event recorder's remaining free space in non-volatile storage
        /// </summary>
        public event EventHandler<EventArgs<float>> EventRecorderFreeMemoryResponse;

        /// <summary>
        /// indicates acknowledgment of flash hardware manufacturer and device ids
        /// </summary>
        public event EventHandler<EventArgs<byte[]>> EventRecorderFlashInformationResponse;

        /// <summary>
        /// returns the ratio of radio freqncy to system clock
        /// </summary>
        public event EventHandler<EventArgs<int>> EventRecorderFrequencyInformationResponse;

        /// <summary>
        /// returns the voltage associated with the ground to input range
        /// </summary>
        public event EventHandler<EventArgs<float>> EventRecorderMCUVoltageResponse;

        #endregion

        private readonly ILog _logger = LogManager.GetLogger(typeof(AdrListener));
        private Dictionary<string, DecodeCommand> _validCommands;

        private delegate void DecodeCommand(byte[] commandData, int dataLength, long comId);

        public AdrListener() {
            Initialize();
        }

        public AdrListener(Stream input) {
            InputData = input;
            Initialize();
        }

        private void Initialize() {
            _validCommands = new Dictionary<string, DecodeCommand> {
                {"?", DecodeNegack},
                {"A", DecodeFileAttributes},
                {"C", DecodeCommunicationsOff},
                {"D", DecodeDataSetting},
                {"E", DecodeEventRecorderResponse},
                {"F", DecodeOpenFile},
                {"G", DecodeFileBlock},
                {"I", DecodeSetupObjects},
                {"K", DecodeKillFile},
                {"L", DecodeUiLineUpdate},
                {"l", DecodeSabreUiUpdate},
                {"M", DecodeMonitorResponse},
                {"N", DecodeDirectoryEntry},
                {"O", DecodeUiOff},
                {"P", DecodeUiPosition},
                {"p", DecodeSabreCursorTypeAndPosition},   //SABRE CURSOR
                {"S", DecodeSendFileDataRequest},
                {"T", DecodeUiCursorType},
                {"U", DecodeUploadResponse},
                {"V", DecodeVirtualKey},
                {"X", DecodeDirectoryEntry},
            };
        }

        #region Data handlers

        /// <summary>
        /// Processes all received data, finds and decodes valid messages from the device. Raises all related events.
        /// </summary>
        /// <param name="rawData">A buffer containing all data read from the device.</param>
        /// <returns>null if all input data was processed successfully. Returns a subset of the input data if this listener
        /// can't process some of the input data. For example, if the input contains data that we don't know how to process, it 
        /// is returned. Similarly, when we process input data that contains a message fragment, the message fragment
        /// is returned.</returns>
        protected internal override byte[] ProcessRawData(byte[] rawData) {
            int i = 0;
            int length;
            byte[] data;
            // Both maps are keyed 1, 2, 3... in insertion order so the pieces can be joined back
            // in the order the bytes arrived. Key 0 of toBeReturned is kept for whatever the base
            // handler hands back.
            IDictionary<int, byte[]> toBeProcessed = new Dictionary<int, byte[]>();
            IDictionary<int, byte[]> toBeReturned = new Dictionary<int, byte[]>();

            while (i < rawData.Length) {
                AdrCommandWrapper command = AdrCommandWrapperDecoder.Decode(rawData, i);

                #region Process incomplete message

                // A fragment ends the scan: everything from its start-of-message byte to the end
                // of the buffer is handed back to the caller so it can be joined with the next
                // read. Any bytes before it still go to the base handler.
                if (command.ResultCode == AdrCommandWrapper.ResultCodes.Incomplete) { //partial command -- we'll look at it next time
                    // This repeats the outer condition, so it is always true here.
                    if (command.ResultCode == AdrCommandWrapper.ResultCodes.Incomplete) {
                        if (i < command.FirstIndex) { //if there was data before the start-of-message character, then it should be returned w/ status unknown command
                            length = command.FirstIndex - i;
                            data = rawData.Skip(i).Take(length).ToArray();
                            toBeProcessed.Add(toBeProcessed.Count + 1, data);
                        }
                        //copy the remainder to the return list
                        length = rawData.Length - command.FirstIndex;
                        data = rawData.Skip(command.FirstIndex).Take(length).ToArray();
                        toBeReturned.Add(toBeReturned.Count + 1, data);
                        // Setting i to the buffer length ends the while loop after this pass.
                        i = rawData.Length;
                        continue; //end the loop
                    }
                }

                #endregion

                #region Pass valid, or invalid-crc command wrappers to command processing

                // Bytes between the scan position and a message start are not part of any message;
                // they are gathered for the base handler in the order they were seen.
                if ((command.ResultCode == AdrCommandWrapper.ResultCodes.Valid) ||
                    (command.ResultCode == AdrCommandWrapper.ResultCodes.InvalidCrc)) {
                    if (i < command.FirstIndex) { //if there was data before the start-of-message character, then it should be returned w/ status unknown command
                        length = command.FirstIndex - i;
                        data = rawData.Skip(i).Take(length).ToArray();
                        toBeProcessed.Add(toBeProcessed.Count + 1, data);
                    }
                }

                if (command.ResultCode == AdrCommandWrapper.ResultCodes.Valid) {
                    // The command key is the message's command character, so "x" and "X" are
                    // different keys. "N" and "X" share the directory entry decoder.
                    if (_validCommands.ContainsKey(command.Command)) {
                        _validCommands[command.Command](command.Data, command.DataLength, command.UnitCommId);
                    } else { //A CRC of 0000 bypasses check.  Probably should return bytes back via msg-type: unknown
                        _logger.WarnFormat("An apparently valid message was observed with unknown command character {0}", command.Command);
                        // A message with an unknown command character is passed on whole, from its
                        // first to its last byte, to the base handler.
                        data = rawData.Skip(command.FirstIndex).Take(command.LastIndex - command.FirstIndex + 1).ToArray();
                        toBeProcessed.Add(toBeProcessed.Count + 1, data);
                    }
                    // Scanning resumes on the byte after the message, so each decoded message is
                    // dispatched once.
                    i = command.LastIndex + 1;
                } else if (command.ResultCode == AdrCommandWrapper.ResultCodes.InvalidCrc) {
                    // A message with a bad CRC is reported and its bytes are also given to the
                    // base handler.
                    OnBadMessage.Raise(this, new BadMessageEventArgs(command.UnitCommId, command.Command), true);
                    data = rawData.Skip(command.FirstIndex).Take(command.LastIndex - command.FirstIndex + 1).ToArray();
                    toBeProcessed.Add(toBeProcessed.Count + 1, data);
                    i = command.LastIndex + 1;
                }

                #endregion

                #region Deal with non-command data

                else if (command.ResultCode == AdrCommandWrapper.ResultCodes.StartOfMessageWasNotFound) {
                    // No start-of-message byte remains, so the rest of the buffer goes to the base
                    // handler and the scan ends.
                    length = rawData.Length - i;
                    data = rawData.Skip(i).Take(length).ToArray();
                    toBeProcessed.Add(toBeProcessed.Count + 1, data);
                    i = rawData.Length;
                } else {
                    length = command.FirstIndex - i;
                    // The non-message byte at FirstIndex is taken as well (length + 1), and
                    // scanning resumes one byte past it, so the decoder is retried from the next
                    // position and the loop always advances.
                    data = rawData.Skip(i).Take(length + 1).ToArray();
                    toBeProcessed.Add(toBeProcessed.Count + 1, data);
                    i = command.FirstIndex + 1;
                }

                #endregion
            }

            // All pieces this listener could not decode are joined into one buffer and given to
            // the base handler in a single call. For example, pieces of 3 and 5 bytes give an
            // 8-byte buffer with the 3-byte piece first.
            if (toBeProcessed.Count > 0) {
                length = toBeProcessed.Sum(pair => pair.Value.Length);
                data = new byte[length];
                // j is the write offset in the joined buffer and k walks the keys 1..Count in
                // order.
                for (int j = 0, k = 1; k <= toBeProcessed.Count; k += 1) {
                    Array.Copy(toBeProcessed[k], 0, data, j, toBeProcessed[k].Length);
                    j += toBeProcessed[k].Length;
                }
                data = base.ProcessRawData(data);
                if (data != null) {
                    // Key 0 is used so the base handler's leftover is placed ahead of the trailing
                    // fragment stored under key 1.
                    toBeReturned.Add(0, data);
                }
            }
            // the processed remainder and a trailing message fragment are returned together, so that
            // no trailing chunk of bytes is lost
            if (toBeReturned.Count == 0) {
                return null;
            } else if (toBeReturned.Count == 1) {
                // With one entry there is nothing to join, so it is returned as it is.
                return toBeReturned.First().Value;
            }
            // Reaching here means both key 0 (base leftover) and key 1 (trailing fragment) exist;
            // only one fragment can be added, because a fragment ends the scan. Example: a 4-byte
            // leftover and a 10-byte fragment give 14 bytes, leftover first.
            length = toBeReturned.Sum(pair => pair.Value.Length);
            data = new byte[length];
            Array.Copy(toBeReturned[0], data, toBeReturned[0].Length);
            Array.Copy(toBeReturned[1], 0, data, toBeReturned[0].Length, toBeReturned[1].Length);

            return data;
        }

        /// <summary>
        /// Command decoder of a negative acknowledgement for communications failure
        /// </summary>
        /// <param name="commandData">Data of command (excluding CRC and command marker)</param>
        /// <param name="dataLength">Length of command data</param>
        /// <param name="comId">ID of the virtual device                                              //Apollo+</param>
        private void DecodeNegack(byte[] commandData, int dataLength, long comId) {
            OnNegack.Raise(this, new CommunicationEventArgs(comId), true);
        }

        /// <summary>
        /// Command decoder for a virtual key response
        /// </summary>
        /// <param name="commandData">Data of command (excluding CRC and command marker)</param>
        /// <param name="dataLength">Length of command data</param>
        /// <param name="comId">ID of the virtual device                                              //Apollo+</param>
        private void DecodeVirtualKey(byte[] commandData, int dataLength, long comId) {
            OnVirtualKeyResponse.Raise(this, new CommunicationEventArgs(comId), true);
        }

        /// <summary>
        /// Command decoder for a UI Update message
        /// </summary>
        /// <param name="commandData">Data of command (excluding CRC and command marker)</param>
        /// <param name="dataLength">Length of command data</param>
        /// <param name="comId">ID of the virtual device                                              //Apollo+</param>
        private void DecodeUiLineUpdate(byte[] commandData, int dataLength, long comId) {
            if (OnUILine == null) {
                return;
            }
            // A line update needs at least its line number byte; the text after it may be short
            // or empty.
            if (dataLength < 1) {
                return;
            }
            // Line number = 1st byte of data.
            int lineNumber = commandData[0];

            // Line text = Remaining bytes as string
            string lineText = Encoding.ASCII.GetString(commandData, 1, dataLength - 1);
            OnUILine.Raise(this, new AdrUILineEventArgs(comId, lineNumber, lineText), true);
        }

        /// <summary>
        /// Command decoder for a monitor off message
        /// </summary>
        /// <param name="commandData">Data of command (excluding CRC and command marker)</param>
        /// <param name="dataLength">Length of command data</param>
        /// <param name="comId">ID of the virtual device                                              //Apollo+</param>
        private void DecodeUiOff(byte[] commandData, int dataLength, long comId) {
            _logger.Debug("Received UI Off");
            OnUIOff.Raise(this, new CommunicationEventArgs(comId), true);
        }

        /// <summary>
        /// Command decoder for a ui position message
        /// </summary>
        /// <param name="commandData">Data of command (excluding CRC and command marker)</param>
        /// <param name="dataLength">Length of command data</param>
        /// <param name="comId">ID of the virtual device                                              //Apollo+</param>
        private void DecodeUiPosition(byte[] commandData, int dataLength, long comId) {
            if (OnUICursorPosition == null) {
                return;
            }
            // Only a 2-byte payload, row then column, is taken; any other length is ignored
            // without a log entry.
            if (dataLength == 2) {
                int row = commandData[0];
                int column = commandData[1];
                OnUICursorPosition.Raise(this, new AdrUICursorPositionEventArgs(comId, row, column), true);
            }
        }

        /// <summary>
        /// Command decoder for a SABER ui position and type message
        /// </summary>
        /// <param name="commandData">Data of command (excluding CRC and command marker)</param>
        /// <param name="dataLength">Length of command data</param>
        /// <param name="comId">ID of the virtual device                                     ///Apollo+</param>
        private void DecodeSabreCursorTypeAndPosition(byte[] commandData, int dataLength, long comId) {
            if (SabreUiCursorUpdate == null) {
                return;
            }
            // Only a 4-byte payload is taken: x position, waveform select, signal select and
            // cursor type, in that order.
            if (dataLength == 4) {
                int xPosition = commandData[0];
                int waveformSelect = commandData[1];
                int signalSelect = commandData[2];
                // The byte is cast without a range check, so a value outside the enum's named
                // members is passed on as it is.
                var type = (SabreCursorType) commandData[3];
                SabreUiCursorUpdate.Raise(this, new SabreCursorEventArgs(comId, xPosition, waveformSelect, signalSelect, type), true);
            }
        }

        /// <summary>
        /// Command decoder for a ui cursor type message
        /// </summary>
        /// <param name="commandData">Data of command (excluding CRC and command marker)</param>
        /// <param name="dataLength">Length of command data</param>
        /// <param name="comId">ID of the virtual device                                              //Apollo+</param>
        private void DecodeUiCursorType(byte[] commandData, int dataLength, long comId) {
            if (OnUICursorType == null) {
                return;
            }
            if (dataLength == 1) {
                var type = (UICursorType) commandData[0];
                OnUICursorType.Raise(this, new AdrUICursorTypeEventArgs(comId, type), true);
            }
        }

        /// <summary>
        /// Command decoder for a file attributes message
        /// </summary>
        /// <param name="commandData">Data of command (excluding CRC and command marker)</param>
        /// <param name="dataLength">Length of command data</param>
        /// <param name="comId">ID of the virtual device                                              //Apollo+</param>
        private void DecodeFileAttributes(byte[] commandData, int dataLength, long comId) {
            if (OnFileAttributes == null) {
                return;
            }
            // Only the first two bytes are read; any further bytes are ignored.
            if (dataLength >= 2) {
                var attrs = (FileAttribute) commandData.ToUInt16(0, 2);
                OnFileAttributes.Raise(this, new AdrFileAttributesEventArgs(comId, attrs), true);
            }
        }

        /// <summary>
        /// Decode incoming setup object data from buffer.
        /// </summary>
        /// <param name="data">Raw data as received from the device</param>
        /// <param name="dataLength">Length of the raw data.</param>
        /// <param name="comId">ID of the virtual device                                              //Apollo+</param>
        private void DecodeSetupObjects(byte[] data, int dataLength, long comId) {
            const int EXPECTED_SUCCESS_LENGTH = 1;

            // A 1-byte payload is the status reply to a set request; any other length is taken as
            // setup object data.
            if (dataLength == EXPECTED_SUCCESS_LENGTH) { // Response to a Set Object command
                var result = (AdrSetObjectResponse) data[0];
                if (result != AdrSetObjectResponse.NoErrors) {
                    _logger.DebugFormat("Reponse to set request indicated the following error: {0}", result);
                }
                bool wasSuccessful = result == AdrSetObjectResponse.NoErrors;
                OnSetSetupObjectResponse.Raise(this, new AdrSetObjectStatusEventArgs(comId, wasSuccessful), true);
            } else { // a message with setup object data
                SetupObjectLengthHandler parser = new SetupObjectLengthHandler();
                // The encoded data size is read starting at offset 2.
                int dataSize = parser.ReadLength(data, 2);
                // time to validate that the message length matches the expected length of the data contained in the message
                const int DATASIZE_LENGTH = 2;
                // The payload must be exactly two leading bytes, plus the bytes used to encode the
                // size, plus the data itself. A mismatch is reported as a negative ACK rather than
                // as bad setup data.
                int expectedSize = DATASIZE_LENGTH + parser.EncodedLength(dataSize) + dataSize;
                if (dataLength != expectedSize) {
                    _logger.ErrorFormat(AdrDeviceText.MalformedSetupObjectResponse, dataLength, expectedSize);
                    OnNegack.Raise(this, new CommunicationEventArgs(comId), true);
                    return;
                }
                // Only the first byte is dropped from what is passed on, so the size field and the
                // data are both kept in the event payload.
                byte[] setupData = new byte[dataLength - 1];
                Array.Copy(data, 1, setupData, 0, dataLength - 1);
                OnSetupObjectData.Raise(this, GenericEventArgs.CreateFrom(setupData), true);
            }


        }

        /// <summary>
        /// Decode incoming directory entry from buffer.
        /// </summary>
        /// <param name="commandData">Raw data as received from the device</param>
        /// <param name="dataLength">Length of the raw data.</param>
        /// <param name="comId">ID of the virtual device                                              //Apollo+</param>
        private void DecodeDirectoryEntry(byte[] commandData, int dataLength, long comId) {
            const int DIRECTORY_ENTRY_LENGTH = 75;

            // Only the first 75 bytes form the entry; anything beyond that is ignored. Lengths
            // from 1 to 74 are dropped without an event.
            if (dataLength >= DIRECTORY_ENTRY_LENGTH) {
                if (OnDirectoryEntry != null) {
                    var entryData = new byte[DIRECTORY_ENTRY_LENGTH];
                    Array.Copy(commandData, 0, entryData, 0, DIRECTORY_ENTRY_LENGTH);
                    try {
                        // The event args constructor parses the entry and throws
                        // InvalidDirectoryEntryException on bad content; that is caught here and
                        // turned into OnBadDirectoryEntry.
                        var eventArgs = new AdrDirectoryEntryEventArgs(comId, entryData);
                        // This is called directly, not through Raise, so an exception other than
                        // InvalidDirectoryEntryException that a subscriber throws reaches the
                        // caller.
                        OnDirectoryEntry(this, eventArgs);
                    } catch (InvalidDirectoryEntryException exception) {
                        var hexBinary = new System.Runtime.Remoting.Metadata.W3cXsd2001.SoapHexBinary(entryData);
                        _logger.Debug("Invalid directory entry returned.", exception);
                        _logger.DebugFormat("Directory data returned does not represent a valid directory entry. (Data : {0})", hexBinary);
                        OnBadDirectoryEntry.Raise(this, System.EventArgs.Empty, true);
                    }
                }
            } else if (dataLength == 0) {
                OnEndOfDirectory.Raise(this, System.EventArgs.Empty, true);
            }
        }

        /// <summary>
        /// Decode incoming open file message from buffer.
        /// </summary>
        /// <param name="commandData">Raw data as received from the device</param>
        /// <param name="dataLength">Length of the raw data.</param>
        /// <param name="comId">ID of the virtual device                                              //Apollo+</param>
        private void DecodeOpenFile(byte[] commandData, int dataLength, long comId) {
            if (OnOpenFile != null) {
                if (dataLength == 4) {
                    long length = commandData.ToUInt32(0, 4);
                    OnOpenFile.Raise(this, new AdrOpenFileEventArgs(comId, length), true);
                }
            }
        }

        /// <summary>
        /// Decode incoming file block from buffer.
        /// </summary>
        /// <param name="commandData">Raw data as received from the device</param>
        /// <param name="dataLength">Length of the raw data.</param>
        /// <param name="comId">ID of the virtual device                                              //Apollo+</param>
        private void DecodeFileBlock(byte[] commandData, int dataLength, long comId) {
            // An empty payload and a block with only its 4-byte index both signal the end of the
            // download.
            if (dataLength == 0) {
                OnFileDownloaded.Raise(this, new CommunicationEventArgs(comId), true);
                return;
            }
            if (dataLength >= 4) {
                // The first four bytes are the block index and the rest is file data. For example,
                // a 20-byte payload gives 16 bytes of data.
                uint index = commandData.ToUInt32(0, 4);
                if (OnFileBlock != null) {
                    var blockData = new byte[dataLength - 4];
                    Array.Copy(commandData, 4, blockData, 0, dataLength - 4);
                    OnFileBlock.Raise(this, new AdrFileBlockEventArgs(comId, index, blockData), true);
                }
                // a block without data indicates the last block, so send OnFileDownloaded!
                if (dataLength == 4) {
                    OnFileDownloaded.Raise(this, new CommunicationEventArgs(comId), true);
                }
            }
        }

        /// <summary>
        /// Command decoder for a monitor response message
        /// </summary>
        /// <param name="commandData">Data of command (excluding CRC and command marker)</param>
        /// <param name="dataLength">Length of command data</param>
        /// <param name="comId">ID of the virtual device                                              //Apollo+</param>
        private void DecodeMonitorResponse(byte[] commandData, int dataLength, long comId) {
            OnMonitorResponse.Raise(this, new CommunicationEventArgs(comId), true);
        }

        /// <summary>
        /// Command decoder of a data setting message
        /// </summary>
        /// <param name="commandData">Data of command (excluding CRC and command marker)</param>
        /// <param name="dataLength">Length of command data</param>
        /// <param name="comId">ID of the virtual device                                              //Apollo+</param>
        private void DecodeDataSetting(byte[] commandData, int dataLength, long comId) {
            if (dataLength < 2) {
                _logger.DebugFormat("Data setting message should have had at least 2 data bytes (was {0}). Ignoring.", dataLength);
                return;
            }
            var id = (ReadDataSetting) commandData.ToUInt16(0, 2);
            // The value is a 16-bit word at offset 2. With only 2 or 3 bytes there is no value,
            // and 0 stands in until a case checks hasValue.
            bool hasValue = dataLength >= 4;
            ushort rawValue = hasValue ? commandData.ToUInt16(2, 2) : (ushort) 0;

            switch (id) {

                case ReadDataSetting.DateTime:
                    // An 8-byte reply carries the clock and is raised as OnDateTime; a bare 2-byte
                    // id is the acknowledgement of a set; other lengths are dropped.
                    switch (dataLength) {
                        case 8:
                            // Clock fields are taken from bytes 7, 6, 5 and then 2, 3, 4, in the
                            // order the DateTimeEventArgs constructor expects.
                            OnDateTime.Raise(this,
                                         new DateTimeEventArgs(
                                             commandData[7],
                                             commandData[6],
                                             commandData[5],
                                             commandData[2],
                                             commandData[3],
                                             commandData[4]), true);
                            break;
                        case 2:
                            OnDateTimeSet.Raise(this, new CommunicationEventArgs(comId), true);
                            break;
                    }
                    break;
                case ReadDataSetting.SystemCurrent:
                case ReadDataSetting.SolarCurrent:
                case ReadDataSetting.ChargerCurrent:
                    if (!hasValue) {
                        _logger.DebugFormat("Data setting {0} was received without a value. Ignoring.", id);
                        break;
                    }
                    // Current values are passed on without scaling.
                    var realVal = (double) rawValue;
                    RaiseDataSettingEvent(realVal, id);
                    break;
                case ReadDataSetting.BatteryVoltage:
                case ReadDataSetting.ADCInput1:
                case ReadDataSetting.ADCInput2:
                case ReadDataSetting.ADCInput3:
                    if (!hasValue) {
                        _logger.DebugFormat("Data setting {0} was received without a value. Ignoring.", id);
                        break;
                    }
                    // Voltage and ADC values are in hundredths. For example, a raw value of 1250
                    // becomes 12.50.
                    realVal = rawValue / 100.0;
                    RaiseDataSettingEvent(realVal, id);
                    break;
                case ReadDataSetting.Temperature:
                    if (!hasValue) {
                        _logger.DebugFormat("Data setting {0} was received without a value. Ignoring.", id);
                        break;
                    }
                    // Temperature is in tenths. For example, a raw value of 235 becomes 23.5.
                    realVal = rawValue / 10.0;
                    RaiseDataSettingEvent(realVal, id);
                    break;
                default:
                    _logger.DebugFormat("Unknown data setting {0}.", id);
                    break;
            }
        }

        /// <summary>
        /// Command decoder of a communications off message
        /// </summary>
        /// <param name="commandData">Data of command (excluding CRC and command marker)</param>
        /// <param name="dataLength">Length of command data</param>
        /// <param name="comId">ID of the virtual device                                              //Apollo+</param>
        private void DecodeCommunicationsOff(byte[] commandData, int dataLength, long comId) {
            OnCommunicationsClosed.Raise(this, System.EventArgs.Empty, true);
        }

        /// <summary>
        /// Command decoder of a kill file message
        /// </summary>
        /// <param name="commandData">Data of command (excluding CRC and command marker)</param>
        /// <param name="dataLength">Length of command data</param>
        /// <param name="comId">ID of the virtual device                                              //Apollo+</param>
        private void DecodeKillFile(byte[] commandData, int dataLength, long comId) {
            OnFileDeleted.Raise(this, new CommunicationEventArgs(comId), true);
        }

        /// <summary>
        /// Command decoder of a sabre user interface update message
        /// </summary>
        /// <param name="commandData">Data of command (excluding CRC and command marker)</param>
        /// <param name="dataLength">Length of command data</param>
        /// <param name="comId">ID of the virtual device                                      ///Apollo+</param>
        private void DecodeSabreUiUpdate(byte[] commandData, int dataLength, long comId) {
            if (SabreUiLineUpdate == null) {
                return;
            }
            if (dataLength >= 4) {
                // Line number = 1st byte of data.
                int lineNumber = commandData[0];
                int startColumn = commandData[1];
                int characters = commandData[2];
                // The declared character count must fit after the three header bytes. For example,
                // a count of 5 needs at least 8 data bytes.
                if (3 + characters > dataLength) {
                    _logger.WarnFormat("SABRE UI line update declared {0} characters but only {1} data bytes were received. Ignoring.", characters, dataLength);
                    return;
                }
                // Line text 
                string lineText = Encoding.ASCII.GetString(commandData, 3, characters);
                SabreUiLineUpdate.Raise(this, new SabreUiEventArgs(comId, lineNumber, startColumn, lineText), true);
            }
        }

        /// <summary>
        /// Command decoder of a send file data request message
        /// </summary>
        /// <param name="commandData">Data of command (excluding CRC and command marker)</param>
        /// <param name="dataLength">Length of command data</param>
        /// <param name="comId">ID of the virtual device                                              //Apollo+</param>
        private void DecodeSendFileDataRequest(byte[] commandData, int dataLength, long comId) {
            if (dataLength == 6) {
                // A 6-byte request is a 4-byte value followed by a 2-byte value.
                var request = new UploadFileRequest(commandData.ToUInt32(0, 4), commandData.ToUInt16(4, 2));
                UploadDataRequested.Raise(this, GenericEventArgs.CreateFrom(request), true);
            } else if (dataLength == 0) {
                // An empty request is passed on with uint.MaxValue and 0 so subscribers can tell
                // it apart from a 6-byte request.
                var request = new UploadFileRequest(uint.MaxValue, 0);
                UploadDataRequested.Raise(this, GenericEventArgs.CreateFrom(request), true);
            } else {
                _logger.WarnFormat("An apparent SendFileData request was recieved with a length of {0} (expected 6). The message will be ignored.", dataLength);
            }
        }

        /// <summary>
        /// Command decoder of an Event Recorder Response message
        /// </summary>
        /// <param name="commandData">Data of command (excluding CRC and command marker)</param>
        /// <param name="dataLength">Length of command data</param>
        /// <param name="comId">ID of the virtual device                                              //Apollo+</param>
        private void DecodeEventRecorderResponse(byte[] commandData, int dataLength, long comId) {
            //Event Recorder Response:
            //The external device sends this message in response to an “E” command received by the ADR. The format of the message is shown
            //below.
            //Byte 1 is always 0x3F (63 decimal), followed by the indicated number of bytes. For example, If the data length byte is 0x40 (64
            //decimal), then 64 data bytes follow.
            //• When recording has been stopped and there are no events to retrieve, the ADR returns the message with a data length
            //of zero. There will be no data bytes.
            //• When in the record state and there are no events to retrieve, the ADR sends the message with a data length of 0x01
            //(one) and the following data byte:

            if (dataLength < 1) {
                _logger.Debug("Event recorder response should have had at least 1 data byte. Ignoring.");
                return;
            }

            // Byte 0 of every event recorder reply selects the sub-command; the fields that follow
            // depend on it.
            var subCommand = (EventSubCommands) commandData[0];
            _logger.DebugFormat("Saw response for event recorder sub command {0}", subCommand);
            switch (subCommand) {
                case EventSubCommands.GetState:
                    // A 3-byte reply has state and active sensors only. A 5-byte reply adds
                    // progress in tenths of a percent, so a raw 457 gives 45.7.
                    if (dataLength != 3 && dataLength != 5) {
                        _logger.ErrorFormat("Response size should have been either 3 or 5 bytes. Actual response size was {0} bytes.", dataLength);
                        break;
                    }

                    var state = (EventRecorderMemoryState) commandData[1];
                    byte activeSensors = commandData[2];
                    EventRecorderStateEventArgs recorderState;
                    if (dataLength == 3) {
                        _logger.DebugFormat("Event Recorder State response: Length = {0}, State = {1}, Active Sensors = {2}", dataLength, state, activeSensors);
                        recorderState = new EventRecorderStateEventArgs(state, activeSensors, null);
                    } else {
                        double percentComplete = Convert.ToDouble(commandData.ToUInt16(3, 2)) / 10.0;
                        _logger.DebugFormat("Event Recorder State response: Length = {0}, State = {1}, Active Sensors = {2}, PercentComplete = {3}", dataLength, state, activeSensors, percentComplete);
                        recorderState = new EventRecorderStateEventArgs(state, activeSensors, percentComplete);
                    }
                    EventRecorderStateResponse.Raise(this, recorderState, true);
                    break;
                #region record control responses
                //When the ADR is characterized as an Event Recorder, it sends the message above in response to an “E” command received from the
                //external device.
                // ESubCommandType 0x10 Stop Recording Following this message, all system LEDs will be turned on.
                // ESubCommandType 0x11 Start Recording Following this message, the status LED will begin to blink every 10 seconds approximately
                //indicating that the ADR is actively recording. This message has no data bytes.x

                // ESubCommandType 0x12 Start Calibration and Test Following this message, the calibration process begins which is completed in ten seconds
                //and the ADR operation is stopped. There are no additional messages and the ADR will no longer respond to messages from
                //the external device.x
                case EventSubCommands.StopRecording:
                    _logger.DebugFormat("Event Recorder Recording Stopped");
                    EventRecorderRecordingStopped.Raise(this, System.EventArgs.Empty, true);
                    break;
                case EventSubCommands.StartRecording:
                    _logger.DebugFormat("Event Recorder Recording Started");
                    EventRecorderRecordingStarted.Raise(this, System.EventArgs.Empty, true);
                    break;
                #endregion
                #region User control responses
                // 13 - ESubCommandType Erase All Events. Data length 2 to 255 bytes. The following data bytes indicate file(s) that will be erased (and abbreviated as [span/data]):
                //byte 1 = Pre Event File
                //• byte 2 = Post Event File
                //• Bytes 3-255 reserved and always 0x00

                // It may take up to 30 seconds to complete the erase after which the ADR will return an “E” message. Allow sufficient time for response before retransmitting the message.
                case EventSubCommands.EraseAll:
                    if (dataLength < 2) {
                        _logger.ErrorFormat(CommonResources.ResponseDataTooSmall, 2, dataLength);
                        break;
                    }
                    // The event arguments are null here rather than EventArgs.Empty, so
                    // subscribers must not read from them.
                    EventRecorderEraseAllStarted.Raise(this, null, true);
                    break;

                case EventSubCommands.EraseFile:
                    // 14 - ESubCommandType Erase File. Data length 2 bytes. One data byte of 0x01 indicates pre-event span/data, 0x02 post -event span/data, 0x0. Allow sufficient time for response before retransmitting the message.
                    if (dataLength < 2) {
                        _logger.ErrorFormat(CommonResources.ResponseDataTooSmall, 2, dataLength);
                        break;
                    }
                    // Byte 1 selects the queue being erased.
                    var queue = (EventRecorderQueue) commandData[1];
                    _logger.DebugFormat("Erase requested for {0}", queue);
                    EventFileEraseStarted.Raise(this, GenericEventArgs.CreateFrom(queue), true);
                    break;

                case EventSubCommands.FlushBuffers:
                    // 15 - ESubCommandType: Flush Pre and Post Event Buffers. Response is one byte 0xbf followed by the command 0x.0f 
                    // Only the right side data block is returned and is 0x00. There are no following data bytes.
                    if (dataLength != 1) {
                        _logger.ErrorFormat(CommonResources.ResponseDataSizeNotValid, 1, dataLength);
                        break;
                    }
                    _logger.DebugFormat("Queues flushed");
                    EventQueuesFlushed.Raise(this, System.EventArgs.Empty, true);
                    break;
                #endregion
                #region get information responses
                //0x20 Number of Events (in Memory) Reply
                //byte 1 Span/Data for data above
                //bytes 2-5 Number of Events in File
                //bytes 6-7 Not used

                case EventSubCommands.GetNumberOfEvents:
                    //  Byte 1 – Span/Data for data below
                    // Bytes 2-5 – Number of events in file  (32-bit)
                    // Bytes 6-6 – RESERVED  (2 bytes when number of events is 16-bit value)
                    if (dataLength != 6) {
                        _logger.DebugFormat(CommonResources.ResponseDataSizeNotValid, 6, dataLength);
                        break;
                    }
                    // The event count is a 4-byte value at offset 2.
                    EventRecorderNumberOfEventsResponse.Raise(this, GenericEventArgs.CreateFrom(commandData.ToInt32(2, 4)), true);
                    break;
                case EventSubCommands.GetFirstEvents:
                case EventSubCommands.GetNextEvents:
                    // make sure that we don't monitor beyond the end of array by checking
                    // the list is large enough before parsing out a number of events from it.
                    if (dataLength < 8) {
                        _logger.ErrorFormat(CommonResources.ResponseDataTooSmall, 8, dataLength);
                        break;
                    }

                    {
                        var numberOfEvents = commandData.ToUInt16(6, 2);
                        // The payload is an 8-byte header followed by 5 bytes per event. For
                        // example, 3 events need 8 + 15 = 23 bytes, and any other length is
                        // rejected.
                        var validLength = 8 + RawEvent.DataLength * numberOfEvents;
                        if (dataLength != validLength) {
                            _logger.ErrorFormat(CommonResources.EventDataSizeInvalid, numberOfEvents, RawEvent.DataLength, validLength, dataLength);
                        } else {
                            // The 4-byte value at offset 2 becomes the block's Offset.
                            var eventArgs = new SensorEventArguments(commandData.ToInt32(2, 4));
                            // Each event is copied out as its own 5-byte array so it does not
                            // share the receive buffer.
                            for (int i = 8; i < dataLength; i += RawEvent.DataLength) {
                                eventArgs.Add(new RawEvent(new ArraySegment<byte>(commandData, i, RawEvent.DataLength).ToArray()));
                            }
                            if (Tormera.Protocol.Properties.Settings.Default.VerboseCommunicationsDump)
                                _logger.DebugFormat("Event recorder event block at {0} ({1} events)",
                                                    eventArgs.Offset,
                                                    eventArgs.Count);
                            EventRecorderEventsRetrieved.Raise(this, eventArgs, true);
                        }
                    }
                    break;
                case EventSubCommands.GetBatteryVoltage:
                    // ESubCommandType 0x23 Battery - Voltage Request, Reply
                    // Request data length: 0 bytes
                    // Request data bytes: None
                    // Reply data length: 3 bytes
                    // Reply data bytes:
                    // 1) data type: 0x23
                    // 2) 2 bytes unsigned 16-bit - battery voltage in millivolts resolution
                    // 2-byte data is little endian exception msb first
                    if (dataLength != 3) {
                        _logger.ErrorFormat(CommonResources.ResponseDataSizeNotValid, 3, dataLength);
                        break;
                    }
                    // The 2-byte millivolt value becomes volts. For example, 3300 gives 3.3.
                    var batteryVoltage = Convert.ToSingle(commandData.ToInt32(1, 2)) / 1000.0F;
                    EventRecorderBatteryVoltageResponse.Raise(this, GenericEventArgs.CreateFrom(batteryVoltage), true);
                    break;
                case EventSubCommands.DeviceSerialNumber:
                    //ESubCommandType 0x24 Serial Number Request, Reply
                    //      Request data length: 0 bytes
                    //      Request data bytes: None
                    //      Reply data length: 6 bytes
                    //      Reply data bytes:
                    //          1) data type: 0x24
                    //          2) 3 reserved
                    //          3) 4-byte unsigned 32-bit - device serial number
                    // 4-byte data is little endian exception msb first

                    // Device serial number length is now optionally 5.
                    if ((dataLength < 5) || (dataLength > 6)) {
                        _logger.ErrorFormat(CommonResources.ResponseDataSizeRangeInvalid, 5, 6, dataLength);
                        break;
                    }

                    // The serial number is always the last four bytes, so it is found for both the
                    // 5-byte and the 6-byte reply.
                    var serialNumber = commandData.ToUInt32(dataLength - 4, 4);
                    EventRecorderSerialNumberResponse.Raise(this, GenericEventArgs.CreateFrom(serialNumber), true);
                    break;
                case EventSubCommands.GetFreeMemory:
                    // ESubCommandType 0x25 Flash - Free Memory Request, Reply
                    // Request data length: 0 bytes
                    // Request data bytes: None
                    // Reply data length: 4 bytes
                    // Reply data bytes:
                    // 1) data type: 0x25
                    // 2) 2 bytes unsigned 16-bit - free (unused) flash memory in kilobytes resolution
                    // 2-byte data is little endian exception msb first
                    if (dataLength != 4) {
                        _logger.ErrorFormat(CommonResources.ResponseDataSizeNotValid, 4, dataLength);
                        break;
                    }
                    // The 2-byte value at offset 2 is divided by 10. For example, 1234 gives
                    // 123.4.
                    var flashMemory = Convert.ToSingle(commandData.ToInt32(2, 2)) / 10.0F;
                    EventRecorderFreeMemoryResponse.Raise(this, GenericEventArgs.CreateFrom(flashMemory), true);
                    break;
                case EventSubCommands.GetFlashManufacturerId:
                    // ESubCommandType 0x26 Flash - Device Identification Request, Reply
                    // Request data length: 0 bytes
                    // Request data bytes: None
                    // Reply data length: 4 bytes
                    // Reply data bytes:
                    // 1) data type: 0x26
                    // 2) flash mfg identification (1 byte)
                    // 3) flash device identification (2 bytes)(16-bit data is little endian exception msb first)       
                    if (dataLength != 4) {
                        _logger.ErrorFormat(CommonResources.ResponseDataSizeNotValid, 4, dataLength);
                        break;
                    }
                    // The leading sub-command byte is dropped; the three identification bytes are
                    // passed on.
                    EventRecorderFlashInformationResponse.Raise(this, GenericEventArgs.CreateFrom(commandData.Skip(1).ToArray()), true);
                    break;
                case EventSubCommands.GetLSEtoHSEFrequencyRatio:
                    //ESubCommandType 0x27 LSE to HSE Clock Frequency Ratio
                    //      Request data length: 0 bytes
                    //      Request data bytes: None
                    //      Reply data length: 5 bytes
                    //      Reply data bytes:
                    //              1) data type: 0x27
                    //              2) 4-byte signed 32-bit - HSE/LSE frequency ratio (positive = fast ; negative = slow)        // 2 & 3 data is little endian exception msb first

                    if (dataLength != 5) {
                        _logger.ErrorFormat(CommonResources.ResponseDataSizeNotValid, 5, dataLength);
                        break;
                    }
                    var frequency = commandData.ToInt32(1, 4);
                    // A negative ratio is replaced with int.MaxValue, so the event value is never
                    // negative.
                    if (frequency < 0) {
                        //make this the largest possible absolute value with ascending frequencies
                        // we're calling it "very slow"
                        frequency = int.MaxValue;
                    }
                    EventRecorderFrequencyInformationResponse.Raise(this, GenericEventArgs.CreateFrom(frequency), true);
                    break;
                case EventSubCommands.GetFullScaleVoltage:
                    //0x2B Full Scale Voltage
                    //      Request data length: 0 bytes
                    //      Request data bytes: None
                    //      Reply data length: 3 bytes
                    //      Reply data bytes:
                    //          1) data type: 0x2B
                    //          2) 2-byte unsigned 16-bit value represents full scale voltage at 1mV resolution

                    if (dataLength != 3) {
                        _logger.ErrorFormat(CommonResources.ResponseDataSizeNotValid, 3, dataLength);
                        break;
                    }
                    // read in millivolts and divide by 1000.
                    var mcuMaxVoltage = Convert.ToSingle(commandData.ToInt32(1, 2)) / 1000.0F;
                    EventRecorderMCUVoltageResponse.Raise(this, GenericEventArgs.CreateFrom(mcuMaxVoltage), true);
                    break;
                default:
                    _logger.DebugFormat("Event recorder response contained unrecognized sub-command ({0}). Ignoring.", subCommand);
                    break;

                    #endregion
            }
        }

        /// <summary>
        /// Command decoder of a upload response message
        /// </summary>
        /// <param name="commandData">Data of command (excluding CRC and command marker)</param>
        /// <param name="dataLength">Length of command data</param>
        /// <param name="comId">ID of the virtual device                                              //Apollo+</param>
        private void DecodeUploadResponse(byte[] commandData, int dataLength, long comId) {
            FileUploadRejected.Raise(this, System.EventArgs.Empty, true);
        }

        #endregion

        /// <summary>
        /// This does nothing unless the input stream implements IEnhancedStream.
        /// </summary>
        public void DumpCurrentData() {
            var theStream = InputData as IEnhancedStream;
            if (theStream != null) {
                theStream.DumpCurrentData();
            }
        }

        /// <summary>
        /// Raises One of the DataItemOutputs(Current, Battery, Temperature etc) depending on the content of the args ... unit conversions occur here.
        /// </summary>
        /// <param name="val">The int value of the data.</param>
        /// <param name="dataId">The id of the data setting - I.E current, battery but not (+1, -1, or adc[x])</param>
        private void RaiseDataSettingEvent(double val, ReadDataSetting dataId) {
            // The value reaching this point has already been scaled by the caller; no conversion
            // happens here.
            OnDataSetting.Raise(this, new DataSettingEventArgs(dataId, val), true);
        }

        /// <summary>
        /// Internal wrapper function for WaitForAsynchronousOperations.
        /// </summary>
        internal void WaitForAsynchronousOperations() {
            base.WaitForAsynchronousOperations();
        }

        private enum AdrSetObjectResponse {
            NoErrors = 0,
            OutOfRange = 1,
            NoSuchId = 2,
            BadValue = 3,
            ObjectIsReadOnly = 4,
            GenericError = 5,
        }
    }
}
