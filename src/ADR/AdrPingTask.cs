/*
 * Pings the device by reading the firmware version setup object through the inherited get-object
 * request.
 */
using System.Text;
using Tormera.Protocol.Tasks;

namespace Tormera.Devices.DataCollection.ADR
{
	internal class AdrPingTask : AdrGetObjectTask, IPingTask
	{
		private readonly AdrByteArray _data = new AdrByteArray();

		public AdrPingTask(IAdrListener listener, IAdrSend sendUsing) : base(listener, sendUsing)
		{
			var lowerObject = new AdrObjectId<Setup.SetupDetail>(Setup.SetupDetail.Version, _data);
            Setting = new AdrObjectId<Setup.SetupFileBaseIdentifier>(Setup.SetupFileBaseIdentifier.FirmwareVersion, lowerObject);
		}

		protected override void InternalTrigger(object commandParameters)
		{
			base.InternalTrigger(commandParameters);
			// PingResult becomes true only when the reply holds data whose first ASCII character
			// is V or T. An empty or missing reply leaves it false.
			if (_data != null && _data.Data != null && _data.Data.Length != 0)
			{
				char result = Encoding.ASCII.GetString(_data.Data)[0];
				PingResult = result == 'V' || result == 'T';
			}
		}

		public bool PingResult { get; private set; }
	}
}
