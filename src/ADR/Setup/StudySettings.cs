/*
 * Holds one study's headings table and flow mapping, and encodes them as a length-prefixed
 * headings block followed by the mapping bytes, which run to the end of the value. Changes to
 * headings are raised again under the name Headings, and replacing the mapping raises FlowMapping.
 */
using System;
using System.IO;

namespace Tormera.Devices.DataCollection.ADR.Setup
{
    /// <summary>
    /// One binned study: its headings, numbered from 1, and its flow mapping. Encoded as the
    /// length of the headings, the headings, then the flow mapping.
    /// </summary>
    public class StudySettings : SetupObjectBlock
    {
        private FlowMappingDetails _flowMapping = new FlowMappingDetails();

        public StudySettings()
        {
            // Forwarding the table's events lets listeners of the study see edits made inside any
            // heading.
            Headings.Changed += (sender, e) => RaiseChanged(e.PrependName(nameof(Headings)));
        }

        public SetupObjectTable<HeadingSettings> Headings { get; } = new SetupObjectTable<HeadingSettings>();

        public FlowMappingDetails FlowMapping
        {
            get => _flowMapping;
            // Null becomes an empty mapping, so Write always has a mapping to write.
            set => SetValue(ref _flowMapping, value ?? new FlowMappingDetails());
        }

        public override void Read(byte[] data, int length)
        {
            var lengthHandler = new SetupObjectLengthHandler();
            var headingsLength = lengthHandler.ReadLength(data, 0);
            var offset = lengthHandler.EncodedLength(headingsLength);
            var headings = new byte[headingsLength];
            Array.Copy(data, offset, headings, 0, headingsLength);
            Headings.Read(headings, headingsLength);
            offset += headingsLength;
            // The mapping has no length field of its own and takes everything after the headings.
            // For example, a length of 20 with a one-byte headings length of 5 leaves 20 - 6 = 14
            // bytes.
            var mapping = new byte[length - offset];
            Array.Copy(data, offset, mapping, 0, mapping.Length);
            FlowMapping = new FlowMappingDetails(mapping);
        }

        public override void Write(Stream stream)
        {
            var headings = GetBytes(Headings);
            var lengthBytes = new SetupObjectLengthHandler().Length(headings.Length);
            stream.Write(lengthBytes, 0, lengthBytes.Length);
            stream.Write(headings, 0, headings.Length);
            _flowMapping.Write(stream);
        }
    }
}
