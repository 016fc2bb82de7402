using System;
using System.Collections.Generic;

namespace Tormera.Devices.DataCollection.ADR
{
    /// <summary>
    /// The recorder's answer to a set-object request.
    /// </summary>
    public class AdrSetObjectStatusEventArgs : AdrBaseEventArgs
    {
        public AdrSetObjectStatusEventArgs(long comId, bool success)
        {
            ComId = comId;
            Success = success;
        }

        public bool Success { get; private set; }
    }

    /// <summary>
    /// One block of a file being downloaded; Index is the block's offset in the file.
    /// </summary>
    public class AdrFileBlockEventArgs : AdrBaseEventArgs
    {
        public AdrFileBlockEventArgs(long comId, uint index, byte[] data)
        {
            ComId = comId;
            Index = index;
            Data = data;
        }

        public uint Index { get; private set; }
        public byte[] Data { get; private set; }
    }

    /// <summary>
    /// The recorder asks for Length bytes of the file being uploaded, from Offset. An Offset of
    /// uint.MaxValue means it has the whole file.
    /// </summary>
    public class UploadFileRequest
    {
        public UploadFileRequest(uint offset, ushort length)
        {
            Offset = offset;
            Length = length;
        }

        public uint Offset { get; private set; }
        public ushort Length { get; private set; }
    }

    /// <summary>
    /// A block of recorded events of an event recorder queue, Offset being the number of events
    /// before the first one in the queue.
    /// </summary>
    public class SensorEventArguments : EventArgs
    {
        private readonly List<RawEvent> _events = new List<RawEvent>();

        public SensorEventArguments(int offset)
        {
            Offset = offset;
        }

        public int Offset { get; private set; }

        public int Count => _events.Count;

        public IList<RawEvent> Events => _events.AsReadOnly();

        public void Add(RawEvent rawEvent)
        {
            _events.Add(rawEvent);
        }
    }

    /// <summary>
    /// A line of the Sabre's screen: Text written from StartColumn of line LineNumber.
    /// </summary>
    public class SabreUiEventArgs : AdrBaseEventArgs
    {
        public SabreUiEventArgs(long comId, int lineNumber, int startColumn, string lineText)
        {
            ComId = comId;
            LineNumber = lineNumber;
            StartColumn = startColumn;
            LineText = lineText;
        }

        public int LineNumber { get; private set; }
        public int StartColumn { get; private set; }
        public string LineText { get; private set; }
    }

    /// <summary>
    /// Where the Sabre's cursor is and how it looks; the waveform and signal select which trace of
    /// the Sabre's waveform screen it is on.
    /// </summary>
    public class SabreCursorEventArgs : AdrBaseEventArgs
    {
        public SabreCursorEventArgs(long comId, int xPosition, int waveformSelect, int signalSelect, SabreCursorType cursorType)
        {
            ComId = comId;
            XPosition = xPosition;
            WaveformSelect = waveformSelect;
            SignalSelect = signalSelect;
            CursorType = cursorType;
        }

        public int XPosition { get; private set; }
        public int WaveformSelect { get; private set; }
        public int SignalSelect { get; private set; }
        public SabreCursorType CursorType { get; private set; }
    }

    /// <summary>
    /// Marks a task type as a vehicle monitor, made for a device with its listener, sender and the
    /// vehicle filters of its study configuration.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    internal sealed class VehicleMonitorTaskFactoryAttribute : Attribute
    {
    }
}
