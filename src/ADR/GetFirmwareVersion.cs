using System;
using System.Text;
using Tormera.Common;
using Tormera.Devices.DataCollection.ADR.Setup;

namespace Tormera.Devices.DataCollection.ADR
{
    /// <summary>
    /// Will get the firmware version form a PED.
    /// </summary>
    public class GetFirmwareVersion : AdrGetObjectTask, IGetFirmwareVersion
    {
        private readonly AdrByteArray _data = new AdrByteArray();

        /// <summary>
        /// Initializes a new instance of the <see cref="GetFirmwareVersion"/> class.
        /// </summary>
        /// <param name="listener">The listener.</param>
        /// <param name="sendUsing">The send using.</param>
        public GetFirmwareVersion(IAdrListener listener, IAdrSend sendUsing) :
            base(listener, sendUsing)
        {
            // The request is nested as AdrSetup, then FirmwareVersion. _data receives the reply
            // bytes.
            Setting = new AdrObjectId<SetupFileBaseIdentifier>(SetupFileBaseIdentifier.AdrSetup, new AdrObjectId<SetupDetail>(SetupDetail.FirmwareVersion, _data));
        }

        /// <summary>
        /// Gets the firmware version string.
        /// </summary>
        /// <value>
        /// The firmware version.
        /// </value>
        public String FirmwareVersion
        {
            // Reads the reply as ASCII, so the string is complete only once the get has finished.
            get { return Encoding.ASCII.GetString(_data.Data, 0, _data.Data.Length); }
        }
    }
}
