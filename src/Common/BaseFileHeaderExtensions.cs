/*
 * Helpers on a file header that fill in device setup and metadata. One guesses the device class
 * from the firmware version string. Another copies the header's array entries, plus any per-array
 * directions found in the metadata, into the setup file's array table, which is indexed from 1.
 * GetBasicMetadata builds the site and station fields, along with copies made safe for names.
 * GetApplicableMetadata then passes that result through a metadata provider.
 */
using System;
using Newtonsoft.Json.Linq;
using Tormera.Common;
using Tormera.Common.Metadata;
using Tormera.Core;
using Tormera.Core.Features;
using Tormera.Devices.DataCollection.ADR;
using Tormera.Devices.DataCollection.ADR.CommonHeader;
using Tormera.Devices.DataCollection.ADR.Setup;
using System.Text.RegularExpressions;
using Microsoft.Extensions.Logging;
using Tormera.Devices.DataCollection.Sabre;

namespace Tormera.Devices.DataCollection.Common
{
    public static class BaseFileHeaderExtensions
    {
        /// <summary>
        /// The class defaults to AdrDevice. The regex is greedy, so "major" takes everything up to
        /// the last dot. For example, "10.2" gives SabreDevice and "9.4" stays AdrDevice. "1.2.3"
        /// has major "1.2", which fails to parse and gives Adr6000Device, as does "10.2b". A string
        /// with no dot stays AdrDevice.
        /// </summary>
        public static Type GetDeviceTypeInferredFromFirmwareVersion(this BaseFileHeader fileHeader)
        {
            Type type = typeof(AdrDevice);
            var match = Regex.Match(fileHeader.FirmwareVersion, @"(?<major>.+)\.(?<minor>.+)");
            if (match.Success)
            {
                // This properly deals with negative numbers, but negatives really shouldn't be present
                if (int.TryParse(match.Groups[1].ToString(), out var major) && int.TryParse(match.Groups[2].ToString(), out var minor))
                {
                    if (major >= 10)
                    {
                        type = typeof(SabreDevice);
                    }
                }
                else
                {
                    type = typeof(ADR6000.Adr6000Device);
                }
            }
            return type;
        }
        public static void UpdateSetupFileArraySettings(this BaseFileHeader fileHeader, IAdrSetupFile deviceSettings,
            JObject metadata)
        {
            var arrayEntries = fileHeader.BasicArrayInfo.Entries;

            var arraySettings = deviceSettings.ArraySettings;

            // When there is no "Directions" key, an empty list is used, so every array keeps its
            // existing PrimaryDirection.
            var directionList = metadata.ContainsKey("Directions")?metadata["Directions"].ToObject<System.Collections.Generic.List<int>>():new System.Collections.Generic.List<int>();

            // Convert.ToByte throws an OverflowException when there are more than 255 entries.
            arraySettings.ActiveArrayCount = Convert.ToByte(arrayEntries.Length);
            for (int i = 0; i < arrayEntries.Length; i++)
            {
                arraySettings.ArrayDetails[i + 1].ArrayType = arrayEntries[i];
            }

            arraySettings.ActiveArrayCount = Convert.ToByte(arrayEntries.Length);
            for (int i = 0; i < arrayEntries.Length; i++)
            {
                var arrayDetails = arraySettings.ArrayDetails[i + 1];
                arrayDetails.ArrayType = arrayEntries[i];
                // Arrays beyond the end of the direction list keep their current direction. For
                // example, 3 arrays with directions [90, 180] leave array 3 unchanged.
                if (directionList.Count > i)
                {
                    arrayDetails.PrimaryDirection = directionList[i];
                }
            }
        }

        /// <summary>
        /// Only building the consolidated provider is guarded. If it throws, the error is logged
        /// and the default provider is used, so basic metadata is still returned. Errors from
        /// GetUpdatedMetadata itself are not caught.
        /// </summary>
        public static JObject GetApplicableMetadata(this BaseFileHeader fileHeader)
        {
            var metadata = fileHeader.GetBasicMetadata();

            IMetadataProvider metadataProvider;
            
            try
            {
                metadataProvider = new ConsolidatedMetadataProvider();
            }
            catch (Exception ex)
            {
                Tormera.Core.Logging.GetLogger(typeof(BaseFileHeaderExtensions)).LogError(ex, "Error creating metadata provider. Some metadata may not be available.");
                metadataProvider = new DefaultMetadataProvider();
            }

            return metadataProvider.GetUpdatedMetadata(metadata);
        }

        public static JObject GetBasicMetadata(this BaseFileHeader fileHeader)
        {
            // Each space, '*', '.', '?', '<' and '>' becomes '_'; for example, "North Site.1"
            // becomes "North_Site_1". The raw values are kept alongside.
            var sanitizedSite =
                Regex.Replace(fileHeader.SiteID, "[ \\*\\.\\?\\<\\>]", "_");
            var sanitizedStation =
                Regex.Replace(fileHeader.StationID, "[ \\*\\.\\?\\<\\>]", "_");

            return new JObject
            {
                ["SiteId"] = fileHeader.SiteID,
                ["SanitizedSiteId"] = sanitizedSite,
                ["StationNumber"] = fileHeader.StationID,
                ["SanitizedStationNumber"] = sanitizedStation,
            };
        }

    }
}
