using System.Collections.Generic;
using Tormera.Devices.DataCollection.ADR.CommonHeader;

namespace Tormera.Devices.DataCollection.ADR.Binned
{
    /// <summary>
    /// A binned data file: its header, the main bin interval and the studies binned.
    /// </summary>
    public class AdrBinnedDataFile : BaseFileHeader
    {
        /// <summary>The main bin interval in minutes.</summary>
        public int MainInterval { get; set; }

        public IList<BinStudyInfo> Studies { get; set; } = new List<BinStudyInfo>();
    }
}
