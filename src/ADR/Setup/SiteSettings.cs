/*
 * Presents the site id and station number as plain strings, each backed by a text object the
 * collection makes for its key on first use.
 */
namespace Tormera.Devices.DataCollection.ADR.Setup
{
    /// <summary>
    /// The site settings: the site id and station number, each held as text.
    /// </summary>
    public class SiteSettings : SetupObjectCollection<SiteSetting>
    {
        public string SiteId
        {
            get => Text(SiteSetting.SiteId).Value;
            set => Text(SiteSetting.SiteId).Value = value;
        }

        public string StationNumber
        {
            get => Text(SiteSetting.StationNumber).Value;
            set => Text(SiteSetting.StationNumber).Value = value;
        }

        private StringObjectBlock Text(SiteSetting key)
        {
            // The cast holds because CreateObject below gives every key a StringObjectBlock.
            return (StringObjectBlock) this[key];
        }

        protected override IAdrObjectBlock CreateObject(SiteSetting key)
        {
            return new StringObjectBlock();
        }
    }
}
