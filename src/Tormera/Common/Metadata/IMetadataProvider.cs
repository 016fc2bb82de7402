using Newtonsoft.Json.Linq;

namespace Tormera.Common.Metadata
{
    /// <summary>
    /// Adds to the metadata of a recorded file.
    /// </summary>
    public interface IMetadataProvider
    {
        JObject GetUpdatedMetadata(JObject metadata);
    }
}
