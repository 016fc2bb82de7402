/*
 * Copies a binned data file's array and study configuration into a device setup file.
 * UpdateSetupFileStudySettings first applies the array settings and the optional array directions
 * from the metadata, then turns on binned recording and copies the main interval. It then fills
 * one study entry per study in the file, copying three headings and the flow mapping.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Tormera.Data.Binary;
using Tormera.Devices.DataCollection.ADR.Binned;
using Tormera.Devices.DataCollection.ADR.Setup;

namespace Tormera.Devices.DataCollection.Common
{
    public static class AdrBinnedDataFileExtensions
    {
        public static void UpdateSetupFileStudySettings(this AdrBinnedDataFile binnedData, IAdrSetupFile deviceSettings,
            JObject metadata)
        {
            // This runs before the study loop, so the array table is filled even if the study loop
            // later throws.
            binnedData.UpdateSetupFileArraySettings(deviceSettings, metadata);
            deviceSettings.BinnedData.RecordBinnedData = true;
            deviceSettings.BinnedData.Interval = binnedData.MainInterval;

            var studySettingTable = deviceSettings.BinnedData.StudyDetails;
            // The index goes up before it is used, so the first study lands in table entry 1. In
            // the same way, study headings 0..2 fill setting headings 1..3.
            var index = 0;
            foreach (var study in binnedData.Studies)
            {
                index++;
                var studySetting = studySettingTable[index];
                UpdateStudyHeading(studySetting.Headings[1], study.Headings[0]);
                UpdateStudyHeading(studySetting.Headings[2], study.Headings[1]);
                UpdateStudyHeading(studySetting.Headings[3], study.Headings[2]);
                studySetting.FlowMapping = new FlowMappingDetails(study.FlowMapping);
            }
        }

        private static void UpdateStudyHeading(HeadingSettings heading, BinHeadingInfo studyHeading)
        {
            heading.HeadingType = studyHeading.Type;
            // Each limit is wrapped in a new WORDField, and the array replaces any limits the
            // heading had before.
            heading.Limits = studyHeading.Limits.Select(s => new WORDField {Value = s}).ToArray();
        }
    }
}
