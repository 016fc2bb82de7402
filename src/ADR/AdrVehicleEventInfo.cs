using System;

namespace Tormera.Devices.DataCollection.ADR
{
    /// <summary>
    /// Contains ARS vehicle event information.
    /// </summary>
    public class AdrVehicleEventInfo : IVehicleEventInfo
    {
        /// <summary>
        /// Flow array number the vehicle was detected on.
        /// </summary>
        /// <value>
        /// The array.
        /// </value>
        public Int32? Array { get; internal set; }

        /// <summary>
        /// Indicates the direction the vehicle travelled over the flow array zone.
        /// </summary>
        /// <value>
        /// The reverse.
        /// </value>
        public Boolean? Reverse { get; internal set; }

        /// <summary>
        /// The ARS FHWA class 0-15.
        /// </summary>
        /// <value>
        /// The class.
        /// </value>
        public Int32? Class { get; internal set; }

        /// <summary>
        /// The axle count from 2-15.
        /// </summary>
        /// <value>
        /// The axle count.
        /// </value>
        public Int32? AxleCount { get; internal set; }

        /// <summary>
        /// The speed (kph, mph).
        /// </summary>
        /// <value>
        /// The speed.
        /// </value>
        public Int32? Speed { get; internal set; }

        /// <summary>
        /// Spacings between consecutive axles, so a vehicle with N axles fills N-1 entries. Starts
        /// empty, never null, so the WheelbaseN accessors can index it safely.
        /// </summary>
        public Int32?[] Wheelbase { get; internal set; }

        /// <summary>
        /// The wheelbase (dm).
        /// </summary>
        /// <value>
        /// The wheelbase1.
        /// </value>
        public Int32? Wheelbase1 => GetIndividualWheelbaseOrNull(0);

        /// <summary>
        /// The wheelbase (dm).
        /// </summary>
        /// <value>
        /// The wheelbase2.
        /// </value>
        public Int32? Wheelbase2 => GetIndividualWheelbaseOrNull(1);

        /// <summary>
        /// The wheelbase (dm).
        /// </summary>
        /// <value>
        /// The wheelbase3.
        /// </value>
        public Int32? Wheelbase3 => GetIndividualWheelbaseOrNull(2);

        /// <summary>
        /// The wheelbase (dm).
        /// </summary>
        /// <value>
        /// The wheelbase4.
        /// </value>
        public Int32? Wheelbase4 => GetIndividualWheelbaseOrNull(3);

        /// <summary>
        /// The wheelbase (dm).
        /// </summary>
        /// <value>
        /// The wheelbase5.
        /// </value>
        public Int32? Wheelbase5 => GetIndividualWheelbaseOrNull(4);

        /// <summary>
        /// The wheelbase (dm).
        /// </summary>
        /// <value>
        /// The wheelbase6.
        /// </value>
        public Int32? Wheelbase6 => GetIndividualWheelbaseOrNull(5);

        /// <summary>
        /// The wheelbase (dm).
        /// </summary>
        /// <value>
        /// The wheelbase7.
        /// </value>
        public Int32? Wheelbase7 => GetIndividualWheelbaseOrNull(6);

        /// <summary>
        /// The wheelbase (dm).
        /// </summary>
        /// <value>
        /// The wheelbase8.
        /// </value>
        public Int32? Wheelbase8 => GetIndividualWheelbaseOrNull(7);

        /// <summary>
        /// Wheelbase9 to Wheelbase13 follow the same rule: null when the array holds fewer entries
        /// than the position asks for.
        /// </summary>
        public Int32? Wheelbase9 => GetIndividualWheelbaseOrNull(8);

        public Int32? Wheelbase10 => GetIndividualWheelbaseOrNull(9);

        public Int32? Wheelbase11 => GetIndividualWheelbaseOrNull(10);

        public Int32? Wheelbase12 => GetIndividualWheelbaseOrNull(11);

        public Int32? Wheelbase13 => GetIndividualWheelbaseOrNull(12);

        /// <summary>
        /// The direction.
        /// </summary>
        /// <value>
        /// The direction.
        /// </value>
        /// 
        /// <remarks>
        /// FWD (Driver-side lanes) / REV (Passenger-side lanes) / opposing direction
        /// </remarks>
        public String Direction
        {
            // Reverse decides the text: null gives null, true gives "Rev", false gives "Fwd".
            get
            {
                if (Reverse == null)
                {
                    return null;
                }
                else
                {
                    return Reverse.Value ? "Rev" : "Fwd";
                }
            }
        }

        /// <summary>
        /// A short array gives null, so callers cannot tell a missing spacing from one the recorder
        /// reported as unknown.
        /// </summary>
        private Int32? GetIndividualWheelbaseOrNull(Int32 index)
        {
            return Wheelbase.Length > index ? Wheelbase[index] : null;
        }


        /// <summary>
        /// The axle weight1 (kg, lbs).
        /// </summary>
        /// <value>
        /// The axle weight1.
        /// </value>
        public Int32? AxleWeight1 => GetAxleWeightOrNull(0);

        /// <summary>
        /// The axle weight2 (kg, lbs).
        /// </summary>
        /// <value>
        /// The axle weight2.
        /// </value>
        public Int32? AxleWeight2 => GetAxleWeightOrNull(1);

        /// <summary>
        /// The axle weight3 (kg, lbs).
        /// </summary>
        /// <value>
        /// The axle weight3.
        /// </value>
        public Int32? AxleWeight3 => GetAxleWeightOrNull(2);

        /// <summary>
        /// The axle weight4 (kg, lbs).
        /// </summary>
        /// <value>
        /// The axle weight4.
        /// </value>
        public Int32? AxleWeight4 => GetAxleWeightOrNull(3);

        /// <summary>
        /// The axle weight5 (kg, lbs).
        /// </summary>
        /// <value>
        /// The axle weight5.
        /// </value>
        public Int32? AxleWeight5 => GetAxleWeightOrNull(4);

        /// <summary>
        /// The axle weight6 (kg, lbs).
        /// </summary>
        /// <value>
        /// The axle weight6.
        /// </value>
        public Int32? AxleWeight6 => GetAxleWeightOrNull(5);

        /// <summary>
        /// The axle weight7 (kg, lbs).
        /// </summary>
        /// <value>
        /// The axle weight7.
        /// </value>
        public Int32? AxleWeight7 => GetAxleWeightOrNull(6);

        /// <summary>
        /// The axle weight8 (kg, lbs).
        /// </summary>
        /// <value>
        /// The axle weight8.
        /// </value>
        public Int32? AxleWeight8 => GetAxleWeightOrNull(7);

        /// <summary>
        /// AxleWeight9 to AxleWeight14 follow the same rule. Only the first weight is present when
        /// just the first-axle weight was captured.
        /// </summary>
        public Int32? AxleWeight9 => GetAxleWeightOrNull(8);

        public Int32? AxleWeight10 => GetAxleWeightOrNull(9);

        public Int32? AxleWeight11 => GetAxleWeightOrNull(10);

        public Int32? AxleWeight12 => GetAxleWeightOrNull(11);

        public Int32? AxleWeight13 => GetAxleWeightOrNull(12);

        public Int32? AxleWeight14 => GetAxleWeightOrNull(13);

        /// <summary>
        /// With no axle count or a zero count the array stays empty, so every AxleWeightN is null.
        /// </summary>
        private Int32? GetAxleWeightOrNull(Int32 index)
        {
            return AxleWeights.Length > index ? AxleWeights[index] : null;
        }

        /// <summary>
        /// The vehicle number (4 Digits 0-9999).
        /// </summary>
        /// <value>
        /// The vehicle number.
        /// </value>
        public Int32? VehicleNumber { get; internal set; }

        /// <summary>
        /// The arrival date.
        /// </summary>
        /// <value>
        /// The arrival date.
        /// </value>
        public DateTime ArrivalDate { get; internal set; }

        /// <summary>
        /// The arrival time.m
        /// </summary>
        /// <value>
        /// The arrival time.m.
        /// </value>
        public TimeSpan ArrivalTime { get; internal set; }

        /// <summary>
        /// The vehicle status.
        /// </summary>
        /// <value>
        /// The vehicle status.
        /// </value>
        public String Status { get; internal set; }

        /// <summary>
        /// The headway (cs).
        /// </summary>
        /// <value>
        /// The headway.
        /// </value>
        public Int32? Headway { get; internal set; }

        /// <summary>
        /// The gap (cs).
        /// </summary>
        /// <value>
        /// The gap.
        /// </value>
        public Int32? Gap { get; internal set; }

        /// <summary>
        /// The magnetic length (dm).
        /// </summary>
        /// <value>
        /// The length of the magnetic.
        /// </value>
        public Int32? MagneticLength { get; internal set; }

        /// <summary>
        /// The total wheelbase (dm).
        /// </summary>
        /// <value>
        /// The total wheelbase.
        /// </value>
        public Int32? TotalWheelbase { get; internal set; }

        /// <summary>
        /// The road temperature (celsius).
        /// </summary>
        /// <value>
        /// The road temperature.
        /// </value>
        public Int32? RoadTemperature { get; internal set; }

        /// <summary>
        /// The axle group count 0-13.
        /// </summary>
        /// <value>
        /// The axle group count.
        /// </value>
        public Int32? AxleGroupCount { get; internal set; }

        /// <summary>
        /// The violation code.
        /// </summary>
        /// <value>
        /// The violation code.
        /// </value>
        public String ViolationCode { get; internal set; }

        /// <summary>
        /// The gross weight (kg, lbs).
        /// </summary>
        /// <value>
        /// The gross weight.
        /// </value>
        public Int32? GrossWeight { get; internal set; }

        /// <summary>
        /// The axle weights (kg, lbs).
        /// </summary>
        /// <value>
        /// The axle weights.
        /// </value>
        public Int32?[] AxleWeights { get; internal set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="AdrVehicleEventInfo"/> class.
        /// </summary>
        public AdrVehicleEventInfo()
        {
            // MinValue marks a date or time the filter did not ask for, since these two properties
            // are not nullable.
            ArrivalDate = DateTime.MinValue;
            ArrivalTime = TimeSpan.MinValue;
            // Empty arrays, not null, keep the OrNull accessors from throwing when no spacings or
            // weights were parsed.
            Wheelbase = new Int32?[0];
            AxleWeights = new Int32?[0];
        }

        /// <summary>
        /// The firmware reported characters of the message.
        /// </summary>
        /// <value>
        /// The firmware reported characters of the message.
        /// </value>
        public string AsReceived { get; set; }
    }
}
