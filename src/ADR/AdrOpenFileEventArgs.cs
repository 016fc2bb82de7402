/*
 * Event data for an opened file: the file size reported by the device, plus the communication id
 * kept in ComId.
 */
namespace Tormera.Devices.DataCollection.ADR
{
	public class AdrOpenFileEventArgs : AdrBaseEventArgs
	{
		private readonly long m_lFileSize;

		public AdrOpenFileEventArgs(long comID, long size)
		{
			m_lFileSize = size;
			ComId = comID;
		}

		public long FileSize
		{
			get { return m_lFileSize; }
		}
	}
}
