using System;
using System.IO;
using Tormera.Common;

namespace Tormera.Protocol
{
    /// <summary>
    /// A listener on a device's input. Each owner that needs replies starts it and stops it again;
    /// it reads while at least one owner has it started.
    /// </summary>
    public interface IProtocolListener
    {
        Stream InputData { get; }
        void Start(object owner);
        void Stop(object owner);
    }

    /// <summary>
    /// A listener that is handed data, for example the bytes another listener could not use, and
    /// passes on in UnprocessedData whatever it cannot use itself.
    /// </summary>
    public interface IProtocolListener2
    {
        event EventHandler<EventArgs<byte[]>> UnprocessedData;
        void ProcessData(byte[] data);
    }

    /// <summary>
    /// A stream that can write out what it holds, for diagnosis.
    /// </summary>
    public interface IEnhancedStream
    {
        void DumpCurrentData();
    }
}
