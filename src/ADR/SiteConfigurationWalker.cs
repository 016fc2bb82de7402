/*
 * Fits the generic configuration walker to the site settings. Walking starts at SiteId, and each
 * object id nests the site key and its data inside the SiteSettings branch of the setup file.
 */
using Tormera.Devices.DataCollection.ADR.Setup;

namespace Tormera.Devices.DataCollection.ADR
{
    /// <summary>
    /// Walks the site settings starting at SiteId.
    /// </summary>
    class SiteConfigurationWalker : AdrConfigurationWalkerBase<SiteSettings, SiteSetting>
    {
        public SiteConfigurationWalker(SiteSettings details) : base(details)
        {
        }

        protected internal override SiteSetting GetFirstKey()
        {
            return SiteSetting.SiteId;
        }

        protected internal override IAdrObject GetObjectId(SiteSetting key, AdrByteArray data)
        {
            IAdrObject keyAndValue = new AdrObjectId<SiteSetting>(key, data);
            return new AdrObjectId<SetupFileBaseIdentifier>(SetupFileBaseIdentifier.SiteSettings, keyAndValue);
        }

        /// <summary>
        /// The site key is the second level of the previous step's id, below the setup file's base
        /// identifier.
        /// </summary>
        protected internal override SiteSetting GetKeyFromPreviousStep(AdrConfigurationStep previousStep)
        {
            return GetSecondLevelKeyFromPreviousStep<SetupFileBaseIdentifier>(previousStep);
        }
    }
}
