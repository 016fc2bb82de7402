using System;

namespace Tormera.Devices.DataCollection.Common
{
    /// <summary>
    /// One reading of a recorder's data settings, already in its unit (mA, volts, degrees).
    /// </summary>
    public class DataSettingEventArgs : EventArgs
    {
        public DataSettingEventArgs(ReadDataSetting setting, double value)
        {
            Setting = setting;
            Value = value;
        }

        public ReadDataSetting Setting { get; private set; }
        public double Value { get; private set; }
    }

    /// <summary>
    /// The recorder's clock. The year is sent as its last two digits.
    /// </summary>
    public class DateTimeEventArgs : EventArgs
    {
        public DateTimeEventArgs(int year, int month, int day, int hour, int minute, int second)
        {
            Year = 2000 + year;
            Month = month;
            Day = day;
            Hour = hour;
            Minute = minute;
            Second = second;
        }

        public int Year { get; private set; }
        public int Month { get; private set; }
        public int Day { get; private set; }
        public int Hour { get; private set; }
        public int Minute { get; private set; }
        public int Second { get; private set; }

        /// <summary>
        /// DateTime.MinValue when the fields do not make a date.
        /// </summary>
        public DateTime DateTime
        {
            get
            {
                try
                {
                    return new DateTime(Year, Month, Day, Hour, Minute, Second);
                }
                catch (ArgumentOutOfRangeException)
                {
                    return DateTime.MinValue;
                }
            }
        }
    }
}
