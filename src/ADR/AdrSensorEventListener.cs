using System;
using System.Globalization;
using System.Text.RegularExpressions;
using log4net;
using Tormera.Protocol;

namespace Tormera.Devices.DataCollection.ADR
{
    /// <summary>
    /// Turns the recorder's sensor monitor lines into sensor events. A line is "S", the sensor
    /// number in two digits, "+" for on or "-" for off, and the time, for example
    /// "S03+ 12:34:56.78" followed by a line end. Everything else is passed on as unprocessed.
    /// </summary>
    internal class AdrSensorEventListener : TextBasedListenerBase
    {
        public AdrSensorEventListener() : base(LogManager.GetLogger(typeof(AdrSensorEventListener)),
                                               new VerboseDump("AdrSensorEventListener Received Data : {0}"))
        {
            MessageRegex = new Regex(@"S(\d{2})([+-]) (\d{2}:\d{2}:\d{2}\.\d{2})\r?\n");
            // The start of a line still arriving, so that it is kept until the rest comes in.
            PartialMessageRegex = new Regex(@"S\d{0,2}[+-]?( \d{0,2}(:\d{0,2}(:\d{0,2}(\.\d{0,2}\r?)?)?)?)?");
        }

        public Action<ISensorEventInfo> OnSensorEvent { get; set; }

        protected override void ProcessMatchedMessage(Match match)
        {
            var sensor = Convert.ToInt32(match.Groups[1].Value, CultureInfo.InvariantCulture);
            var timeStamp = TimeSpan.ParseExact(match.Groups[3].Value, @"hh\:mm\:ss\.ff", CultureInfo.InvariantCulture);
            OnSensorEvent?.Invoke(new AdrSensorEventInfo(sensor, match.Groups[2].Value == "+", timeStamp) { AsReceived = match.Value });
        }
    }

    public class AdrSensorEventInfo : ISensorEventInfo
    {
        public AdrSensorEventInfo(int sensor, bool sensorOn, TimeSpan timeStamp)
        {
            Sensor = sensor;
            SensorOn = sensorOn;
            TimeStamp = timeStamp;
        }

        public int Sensor { get; private set; }
        public bool SensorOn { get; private set; }
        public TimeSpan TimeStamp { get; private set; }
        public string AsReceived { get; set; }

        public override string ToString() => $"AdrSensorEventInfo {{{AsReceived}}}";
    }
}
