/*
 * Turns a stream of ASCII vehicle records into AdrVehicleEventInfo objects. A regular expression
 * is built from the VehicleMonitorFilter flags and rebuilt whenever the filter raises Changed. It
 * has one named group per enabled field, in a fixed order, with each group preceded by a space.
 * ProcessData buffers the incoming bytes and cuts them at each line feed. Each line that matches
 * is filled in for the enabled fields only and passed to OnVehicleEvent; each line that does not
 * match is raised whole through UnprocessedData. Integer fields that do not convert become null
 * instead of failing the record.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Text;
using Tormera.Common;
using Tormera.Devices.DataCollection.ADR.Setup;
using log4net;
using Tormera.Protocol;
using System.Text.RegularExpressions;

namespace Tormera.Devices.DataCollection.ADR
{
    public class AdrVehicleEventListener : IProtocolListener2
    {
        /// <summary>
        /// The same flags drive both the pattern and the parsing in ProcessData, so a group is read
        /// only when it was put into the pattern.
        /// </summary>
        private readonly VehicleMonitorFilter _filter;
        private readonly VerboseDump _verboseDump = new VerboseDump("AdrVehicleEventListener Received Data : {0}");
        /// <summary>
        /// Holds the bytes after the last line feed seen, so a record split across calls is joined
        /// before it is matched.
        /// </summary>
        private Byte[] _dataToProcess = Array.Empty<Byte>();
        private readonly ILog _logger = LogManager.GetLogger(typeof(AdrVehicleEventListener));
        /// <summary>
        /// Replaced as a whole on each filter change, so a line is matched against whichever
        /// pattern is current when ProcessData runs.
        /// </summary>
        private Regex _regex;

        public AdrVehicleEventListener(VehicleMonitorFilter vehicleMonitorFilter)
        {
            _filter = vehicleMonitorFilter;
            if (_filter != null)
            {
                _filter.Changed += UpdateRegularExpression;
                // Builds the first pattern before any data arrives; the handler ignores its sender
                // and arguments, so passing nulls is fine.
                UpdateRegularExpression(null, null);
            }
        }

        /// <summary>
        /// Append order must follow the field order of the device's record, because each group must
        /// start right where the previous one ended.
        /// </summary>
        private void UpdateRegularExpression(object sender, SettingChangeEventArgs e)
        {
            StringBuilder sb = new StringBuilder();
            if (_filter.ArrivalDate) sb.Append(" (?<ArrivalDate>[0-9]{2}-[0-9]{2}-[0-9]{2})"); // Arrival date mm-dd-yy
            if (_filter.ArrivalTime) sb.Append(" (?<ArrivalTime>[0-9]{2}:[0-9]{2}:[0-9]{2})"); // Arrival time hh:mm:ss
            if (_filter.FlowInformation)
            {
                // Array is two characters with a leading space or digit, for example " 3" or "12",
                // and may be followed by whitespace before the + or - direction sign.
                sb.Append(" (?<Array>[ 0-9][0-9])\\s*(?<Direction>[+-])"); // Resolved array number 0-15.
                                                                          // Reverse vehicle indicator: + = fwd, - = rev
            }
            if (_filter.VehicleStatus) sb.Append(" (?<Status>\\w{4})"); // Resolved individual vehicle status character
            if (_filter.VehicleNumber) sb.Append(" (?<VehicleNumber>[ 0-9]{4}[0-9])"); // Optional resolved vehicle number 0-9999
            if (_filter.Class) sb.Append(" (?<Class>[ 0-9][0-9])"); // Resolved vehicle class 0-15
            if (_filter.Headway) sb.Append(GetNumericFieldRegex("Headway", 5)); // Optional vehicle headway 0-99.99
            if (_filter.Gap) sb.Append(GetNumericFieldRegex("Gap", 5)); // Optional vehicle gap 0-99.99
            if (_filter.Speed) sb.Append(GetNumericFieldRegex("Speed", 3)); // Mean vehicle velocity 0-999
            if (_filter.MagneticLength) sb.Append(GetNumericFieldRegex("MagneticLength", 3)); // Magnetic length 0-999
            if (_filter.TotalWheelbase) sb.Append(GetNumericFieldRegex("TotalWheelbase", 3)); // Optional total axle spacing 0-999
            // Accepts three characters such as " 25", " -5" or "-12", where the minus sits in a
            // digit position, or a placeholder of three '?' or '-' characters that later converts
            // to null.
            if (_filter.RoadTemperature) sb.Append(" (?<Temperature>[ 0-9-]{2}[0-9]|[\\?-]{3})"); // Optional road temperature -99 to 99, its minus sign in a digit's place
            if (_filter.GrossWeight) sb.Append(GetNumericFieldRegex("GrossWeight", 6)); // Optional gross vehicle weight 0-99999
            if (_filter.Nax) sb.Append(GetNumericFieldRegex("AxleCount", 2)); // Optional axle count 0-15 (number 0-15 on all axle detector configurations)
            if (_filter.AxleGroupCount) sb.Append(GetNumericFieldRegex("AxleGroupCount", 2)); // Optional axle group count 0-12
            if (_filter.IndividualWheelbases)
            {
                // When this flag is set, all 13 groups, Wheelbase0 to Wheelbase12, are required by
                // the pattern whatever the axle count, but PopulateWheelbaseValues reads only
                // AxleCount - 1 of them.
                for (int axleOffset = 0; axleOffset < 13; axleOffset++) // Optional axle spacing values 0-999.  Up to 13 if all-axle capability.
                {
                    sb.AppendFormat(" (?<Wheelbase{0}>", axleOffset); // dynamically create the capture groups
                    sb.Append("[ 0-9]{2,3}[0-9]|[\\?-]{3,4})"); // close the capture group
                }
            }
            if (_filter.FirstAxleWeight || _filter.AllAxleWeights)
            {
                // All weights gives 14 groups, AxleWeight0 to AxleWeight13, and the first weight
                // alone gives only AxleWeight0.
                int limit = _filter.AllAxleWeights ? 14 : 1;
                for (int axleOffset = 0; axleOffset < limit; axleOffset++) // Optional axle weights (value 0-99) or spacers (value 0 or greater)
                {
                    sb.AppendFormat(" (?<AxleWeight{0}>", axleOffset); // dynamically create the capture groups
                    sb.Append("[ 0-9]{2,3}[0-9]|[\\?-]{3,4})"); // close the capture group
                }
            }
            if (_filter.ViolationCodes) sb.Append(" (?<ViolationCode>\\w{4})"); // Optional severe violation codes.  Default 0000 if none.
            // Unnamed trailing text is allowed, but the line must end in CR LF; a line ending in a
            // bare line feed never matches and goes to UnprocessedData.
            sb.Append("(.*)"); // Capture all other characters prior to line feed
            sb.Append("\r\n");
            // Trimming removes the space before the first enabled group; the pattern is not
            // anchored, so a match, and therefore AsReceived, may start after the first character
            // of the line.
            string pattern = sb.ToString().TrimStart();
            _regex = new Regex(pattern);
            _logger.DebugFormat("Vehicle monitor regular expression: {0}", pattern);
        }

        /// <summary>
        /// Example: ("Speed", 3) gives " (?&lt;Speed&gt;[ 0-9]{2}[0-9]|[\?-]{3})", which matches "
        /// 55", "123" or "???". Convert.ToInt32 accepts the leading space, and "???" throws
        /// FormatException, which ReadIntegerValue turns into null.
        /// </summary>
        private static string GetNumericFieldRegex(string name, int width)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(" (?<"); // start a capture group
            sb.Append(name); // name the group
            sb.Append(">[ 0-9]{"); // open the capture group, start matching
            sb.Append(width - 1); // first part of the match (we spilt =it to allow for ??? spacer
            sb.Append("}[0-9]|[\\?-]{"); // second part of the match...(used for ??? where we don't know a reasonable filler)
            sb.Append(width); // second part of the match...(used for ??? where we don't know a reasonable filler)
            sb.Append("})"); // close the capture group
            return sb.ToString();
        }

        /// <summary>
        /// Carries the raw bytes of a non-matching line, including its line feed.
        /// </summary>
        public event EventHandler<EventArgs<Byte[]>> UnprocessedData;

        /// <summary>
        /// While this is null, matching lines are still taken out of the buffer but are dropped
        /// without being parsed.
        /// </summary>
        public Action<IVehicleEventInfo> OnVehicleEvent { get; set; }

        public void ProcessData(Byte[] data)
        {
            _verboseDump.Dump(data);
            _dataToProcess = _dataToProcess.Concat(data).ToArray();
            // The loop below runs once per complete line in the buffer and stops when no line feed
            // is left.
            Int32 dataIndex = Array.FindIndex(_dataToProcess, delegate (Byte p) { return (p == Convert.ToByte('\n')); });
            // Each complete line is taken in turn; a partial record waits for its line feed.
            while (dataIndex >= 0)
            {
                // The decoded text includes the line feed, so the CR LF at the end of the pattern
                // can match.
                String asString = Encoding.ASCII.GetString(_dataToProcess.Take(dataIndex + 1).ToArray());
                System.Text.RegularExpressions.Match m = _regex.Match(asString);
                if (m.Success)
                {
                    if (OnVehicleEvent != null)
                    {
                        var adrVehicleEventInfo = new AdrVehicleEventInfo()
                        {
                            AsReceived = m.Value,
                        };
                        if (_filter.ArrivalDate)
                        {
                            adrVehicleEventInfo.ArrivalDate = DateTime.Parse(m.Groups["ArrivalDate"].Value, CultureInfo.InvariantCulture);
                        }

                        if (_filter.ArrivalTime)
                        { 
                            adrVehicleEventInfo.ArrivalTime = TimeSpan.Parse(m.Groups["ArrivalTime"].Value);
                        }

                        if (_filter.FlowInformation)
                        { 
                            adrVehicleEventInfo.Array = Convert.ToInt32(m.Groups["Array"].Value);
                            // Only "-" sets Reverse; "+" gives false, which the Direction property
                            // reports as "Fwd".
                            adrVehicleEventInfo.Reverse = String.Equals(m.Groups["Direction"].Value, "-", StringComparison.OrdinalIgnoreCase);
                        }

                        if (_filter.VehicleStatus)
                        {
                            adrVehicleEventInfo.Status = m.Groups["Status"].Value;
                        }

                        // When a flag is off, the setter is not called and the property keeps its
                        // default null.
                        ReadIntegerValue(_filter.VehicleNumber, m.Groups["VehicleNumber"], v => adrVehicleEventInfo.VehicleNumber = v);
                        ReadIntegerValue(_filter.Class, m.Groups["Class"], v => adrVehicleEventInfo.Class = v);
                        ReadIntegerValue(_filter.Headway, m.Groups["Headway"], v => adrVehicleEventInfo.Headway = v);
                        ReadIntegerValue(_filter.Gap, m.Groups["Gap"], v => adrVehicleEventInfo.Gap = v);
                        ReadIntegerValue(_filter.Speed, m.Groups["Speed"], v => adrVehicleEventInfo.Speed = v);
                        ReadIntegerValue(_filter.MagneticLength, m.Groups["MagneticLength"], v => adrVehicleEventInfo.MagneticLength = v);
                        ReadIntegerValue(_filter.TotalWheelbase, m.Groups["TotalWheelbase"], v => adrVehicleEventInfo.TotalWheelbase = v);
                        // The regex group is named Temperature, not RoadTemperature; both names
                        // must change together.
                        ReadIntegerValue(_filter.RoadTemperature, m.Groups["Temperature"], v => adrVehicleEventInfo.RoadTemperature = v);
                        ReadIntegerValue(_filter.GrossWeight, m.Groups["GrossWeight"], v => adrVehicleEventInfo.GrossWeight = v);
                        ReadIntegerValue(_filter.Nax, m.Groups["AxleCount"], v => adrVehicleEventInfo.AxleCount = v);
                        ReadIntegerValue(_filter.AxleGroupCount, m.Groups["AxleGroupCount"], v => adrVehicleEventInfo.AxleGroupCount = v);

                        // This must run after AxleCount is read on the Nax line above, because the
                        // wheelbase array is sized from AxleCount. With Nax off, AxleCount stays
                        // null and no wheelbases are stored.
                        if (_filter.IndividualWheelbases)
                        {
                            PopulateWheelbaseValues(m, adrVehicleEventInfo);
                        }
                        // Same dependency on AxleCount as the wheelbases; without it, AxleWeights
                        // stays the empty array from the constructor.
                        if (_filter.AllAxleWeights || _filter.FirstAxleWeight)
                        {
                            PopulateAxleWeightValues(m, adrVehicleEventInfo, _filter.AllAxleWeights);
                        }
                        if (_filter.ViolationCodes)
                        {
                            adrVehicleEventInfo.ViolationCode = m.Groups["ViolationCode"].Value;
                        }

                        if (Properties.Settings.Default.VerboseAdrVehicleListenerLogging) _logger.DebugFormat("Saw vehicle: {0}", adrVehicleEventInfo.AsReceived);
                        OnVehicleEvent.Invoke(adrVehicleEventInfo);
                    }
                    // The consumed line is removed even when no handler is attached, so it is
                    // never matched twice.
                    _dataToProcess = _dataToProcess.Skip(dataIndex + 1).ToArray();
                }
                else
                {
                    // A line that does not match is removed from the buffer first, so that an
                    // UnprocessedData handler feeding data back cannot see it again.
                    var unprocessed = _dataToProcess.Take(dataIndex + 1).ToArray();
                    _dataToProcess = _dataToProcess.Skip(dataIndex + 1).ToArray();
                    if (Properties.Settings.Default.VerboseAdrVehicleListenerLogging) _logger.DebugFormat("Unprocessed data: {0}", unprocessed.ToHexString());
                    if (UnprocessedData != null) UnprocessedData(this, GenericEventArgs.CreateFrom<Byte[]>(unprocessed));
                }
                dataIndex = Array.FindIndex(_dataToProcess, delegate (Byte p) { return (p == Convert.ToByte('\n')); });
            }
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Wheelbase is optional and unknown.")]
        private static void PopulateWheelbaseValues(System.Text.RegularExpressions.Match match, AdrVehicleEventInfo adrVehicleEventInfo)
        {
            // AxleCount n gives n - 1 spacings. For example, 5 axles reads Wheelbase0 to
            // Wheelbase3 into four entries, and 1 axle stores an empty array. A group name not in
            // the pattern has an empty value, which fails conversion and stores null.
            if (!adrVehicleEventInfo.AxleCount.HasValue || adrVehicleEventInfo.AxleCount.Value == 0) return;
            var wheelbase = new Int32?[adrVehicleEventInfo.AxleCount.Value - 1];
            for (int index = 0; index < wheelbase.Length; index++)
            {
                String name = String.Format(CultureInfo.InvariantCulture, "Wheelbase{0}", index);
                try
                {
                    wheelbase[index] = Convert.ToInt32(match.Groups[name].Value);
                }
                catch (System.FormatException)
                {
                    wheelbase[index] = null;
                }
            }
            adrVehicleEventInfo.Wheelbase = wheelbase;
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Wheelbase is optional and unknown.")]
        private static void PopulateAxleWeightValues(System.Text.RegularExpressions.Match match, AdrVehicleEventInfo adrVehicleEventInfo, bool allAxles)
        {
            if (!adrVehicleEventInfo.AxleCount.HasValue || adrVehicleEventInfo.AxleCount.Value == 0) return;
            // Example: AxleCount 3 with all weights reads AxleWeight0 to AxleWeight2; with first
            // weight only, a single entry is read from AxleWeight0.
            var axleWeights = new Int32?[allAxles ? adrVehicleEventInfo.AxleCount.Value : 1];
            for (int index = 0; index < axleWeights.Length; index++)
            {
                String name = String.Format(CultureInfo.InvariantCulture, "AxleWeight{0}", index);
                try
                {
                    axleWeights[index] = Convert.ToInt32(match.Groups[name].Value);
                }
                catch (System.FormatException)
                {
                    axleWeights[index] = null;
                }
            }
            adrVehicleEventInfo.AxleWeights = axleWeights;
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Many of these properties are optional.")]
        private static void ReadIntegerValue(Boolean filter, System.Text.RegularExpressions.Group capture, Action<Int32?> setter)
        {
            if (filter && setter != null)
            {
                try
                {
                    setter.Invoke(Convert.ToInt32(capture.Value));
                }
                catch (System.FormatException)
                {
                    setter.Invoke(null);
                }
            }
        }
    }
}
