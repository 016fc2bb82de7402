using Newtonsoft.Json.Linq;

namespace Tormera.Common.Metadata
{
    /// <summary>
    /// The provider used when no other is available: the metadata stays as it is.
    /// </summary>
    public class DefaultMetadataProvider : IMetadataProvider
    {
        public JObject GetUpdatedMetadata(JObject metadata)
        {
            return metadata;
        }
    }
}
