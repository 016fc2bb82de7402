/*
 * Models one array's entry in the array settings as two wire bytes. The setters go through
 * SetValue, so changes are reported.
 */
using System;
using System.IO;
using Tormera.Data.Binary;

namespace Tormera.Devices.DataCollection.ADR.Setup
{
    /// <summary>
    /// One array's type and primary direction, encoded as two bytes in that order.
    /// </summary>
    public class ArrayDetails : SetupObjectBlock
    {
        private ADRSensorArrayType _arrayType;
        private int _primaryDirection;

        public ADRSensorArrayType ArrayType
        {
            get => _arrayType;
            set => SetValue(ref _arrayType, value);
        }

        public int PrimaryDirection
        {
            get => _primaryDirection;
            set => SetValue(ref _primaryDirection, value);
        }

        public override void Read(byte[] data, int length)
        {
            // Any other length is rejected rather than partly read.
            if (length != 2)
            {
                throw new InvalidOperationException("Array details must be 2 bytes.");
            }

            ArrayType = (ADRSensorArrayType) data[0];
            PrimaryDirection = data[1];
        }

        public override void Write(Stream stream)
        {
            stream.WriteByte((byte) _arrayType);
            // Convert.ToByte throws OverflowException when the direction is outside 0 to 255, so
            // such a value is never written truncated.
            stream.WriteByte(Convert.ToByte(_primaryDirection));
        }
    }
}
