/*
 * Encodes the binned data settings block as a recording flag, a 16-bit interval and a trailing
 * study table, read and written in the same byte order. Changes inside a study are raised again by
 * this block with StudyDetails prefixed to the name, so listeners of the settings see them.
 */
using System;
using System.IO;

namespace Tormera.Devices.DataCollection.ADR.Setup
{
    /// <summary>
    /// Whether binned data is recorded, its interval and the studies, numbered from 1. Encoded as
    /// the flag byte, the interval as 2 bytes little-endian, then the studies.
    /// </summary>
    public class BinnedDataSettings : SetupObjectBlock
    {
        private bool _recordBinnedData;
        private int _interval;

        public BinnedDataSettings()
        {
            StudyDetails.Changed += (sender, e) => RaiseChanged(e.PrependName(nameof(StudyDetails)));
        }

        public bool RecordBinnedData
        {
            get => _recordBinnedData;
            set => SetValue(ref _recordBinnedData, value);
        }

        /// <summary>The bin interval in minutes.</summary>
        public int Interval
        {
            get => _interval;
            set => SetValue(ref _interval, value);
        }

        public SetupObjectTable<StudySettings> StudyDetails { get; } = new SetupObjectTable<StudySettings>();

        public override void Read(byte[] data, int length)
        {
            if (length < 3)
            {
                throw new InvalidOperationException("Binned data settings must be at least 3 bytes.");
            }

            // Any nonzero flag byte reads as true; it is written back as 1.
            RecordBinnedData = data[0] != 0;
            // For example, bytes 0x3C, 0x00 give 60 minutes, and 0x68, 0x01 give 360.
            Interval = data[1] | (data[2] << 8);
            // Everything after the first three bytes is the study table, which is empty when
            // length is exactly 3.
            var studies = new byte[length - 3];
            Array.Copy(data, 3, studies, 0, studies.Length);
            StudyDetails.Read(studies, studies.Length);
        }

        public override void Write(Stream stream)
        {
            stream.WriteByte((byte) (_recordBinnedData ? 1 : 0));
            stream.WriteByte((byte) (_interval & 0xFF));
            // Convert.ToByte throws OverflowException for an interval above 65535 or below 0,
            // because the shifted value then falls outside 0 to 255.
            stream.WriteByte(Convert.ToByte(_interval >> 8));
            StudyDetails.Write(stream);
        }
    }
}
