/*
 * Tests the file-header helpers in three areas. It checks which device class is inferred from a
 * firmware version string. It checks how array and binned-study settings are copied from a header
 * or binned file into an ADRSetupFile. It checks how the metadata JObject is built from the site
 * and station ids. The metadata tests read what SiteNameMetadataProvider adds to that object, and
 * they use its static Fail flag to see what happens when the provider cannot be built.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Tormera.Common.Metadata;
using Tormera.Data.Binary;
using Tormera.Devices.DataCollection.ADR;
using Tormera.Devices.DataCollection.ADR.Binned;
using Tormera.Devices.DataCollection.ADR.CommonHeader;
using Tormera.Devices.DataCollection.ADR.Setup;
using Tormera.Devices.DataCollection.ADR6000;
using Tormera.Devices.DataCollection.Common;
using Tormera.Devices.DataCollection.Sabre;
using Xunit;

namespace Tormera.Devices.DataCollection.Tests
{
    /// <summary>
    /// A provider the consolidated provider finds in this assembly; Fail makes its creation throw.
    /// </summary>
    public class SiteNameMetadataProvider : IMetadataProvider
    {
        /// <summary>
        /// Static, so it is shared by every test in the process. A test that sets it must reset it,
        /// as the fallback test does in its finally block.
        /// </summary>
        public static bool Fail;

        public SiteNameMetadataProvider()
        {
            if (Fail) throw new InvalidOperationException("No provider today.");
        }

        public JObject GetUpdatedMetadata(JObject metadata)
        {
            // SiteName is built from SiteId, so SiteId "A.1 B" gives "Site A.1 B", which the
            // sanitized-ids test checks. The same object passed in is changed and returned.
            metadata["SiteName"] = "Site " + metadata["SiteId"];
            return metadata;
        }
    }

    public class FileHeaderTests
    {
        [Theory]
        [InlineData("5.12", typeof(AdrDevice))]
        [InlineData("10.1", typeof(SabreDevice))]
        [InlineData("A6.2b", typeof(Adr6000Device))]
        [InlineData("V512", typeof(AdrDevice))]
        public void DeviceTypeIsInferredFromTheFirmwareVersion(string firmware, Type expected)
        {
            // "5.12" and "V512" both give AdrDevice even though only one has a dot, and the other
            // cases show a leading letter or a two-digit major number selecting another class.
            Assert.Equal(expected, new BaseFileHeader { FirmwareVersion = firmware }.GetDeviceTypeInferredFromFirmwareVersion());
        }

        [Fact]
        public void BinnedFileFillsTheStudySettingsOfASetup()
        {
            var file = new AdrBinnedDataFile
            {
                MainInterval = 15,
                BasicArrayInfo = { Entries = new[] { ADRSensorArrayType.LoopLoop, ADRSensorArrayType.AxleAxle } },
                Studies = { new BinStudyInfo { FlowMapping = new byte[] { 1, 2 } } }
            };
            // Heading index 1 of study 0 in the file is expected at StudyDetails[1].Headings[2] in
            // the setup, so file indexes count from zero and setup detail indexes from one.
            file.Studies[0].Headings[1] = new BinHeadingInfo { Type = 3, Limits = new ushort[] { 30, 500 } };
            var setup = new ADRSetupFile();

            // Directions supplies one primary direction per array, taken in the order of the
            // BasicArrayInfo entries.
            file.UpdateSetupFileStudySettings(setup, JObject.Parse("{\"Directions\":[1,5]}"));

            // ActiveArrayCount follows the number of entries, two here. The second entry (index 1)
            // appears at ArrayDetails[2], and the second Directions value, 5, becomes its
            // PrimaryDirection.
            Assert.Equal(2, (int) setup.ArraySettings.ActiveArrayCount);
            Assert.Equal(ADRSensorArrayType.AxleAxle, setup.ArraySettings.ArrayDetails[2].ArrayType);
            Assert.Equal(5, setup.ArraySettings.ArrayDetails[2].PrimaryDirection);
            Assert.True(setup.BinnedData.RecordBinnedData);
            Assert.Equal(15, setup.BinnedData.Interval);
            var heading = setup.BinnedData.StudyDetails[1].Headings[2];
            Assert.Equal(3, (int) heading.HeadingType);
            // Setup limits are wrapped values, so each is unwrapped with Value before it is
            // compared with the raw ushorts.
            Assert.Equal(new ushort[] { 30, 500 }, Array.ConvertAll(heading.Limits, l => l.Value));
            Assert.Equal(new byte[] { 1, 2 }, setup.BinnedData.StudyDetails[1].FlowMapping.Data);
        }

        [Fact]
        public void ArraysWithoutADirectionKeepTheirs()
        {
            var setup = new ADRSetupFile();
            setup.ArraySettings.ArrayDetails[1].PrimaryDirection = 7;
            var header = new BaseFileHeader { BasicArrayInfo = { Entries = new[] { ADRSensorArrayType.Loop } } };

            // An empty JObject has no Directions, so the array type is copied but the direction
            // set beforehand, 7, must survive.
            header.UpdateSetupFileArraySettings(setup, new JObject());

            Assert.Equal(ADRSensorArrayType.Loop, setup.ArraySettings.ArrayDetails[1].ArrayType);
            Assert.Equal(7, setup.ArraySettings.ArrayDetails[1].PrimaryDirection);
        }

        [Fact]
        public void MetadataHasSanitizedIdsAndWhatTheProvidersAdd()
        {
            var header = new BaseFileHeader { SiteID = "A.1 B", StationID = "7*?" };

            var metadata = header.GetApplicableMetadata();

            Assert.Equal("A.1 B", (string) metadata["SiteId"]);
            Assert.Equal("A_1_B", (string) metadata["SanitizedSiteId"]);
            // The expected ids replace '.' and ' ' in the site id and '*' and '?' in the station
            // id with underscores, while the raw SiteId keeps its original text.
            Assert.Equal("7__", (string) metadata["SanitizedStationNumber"]);
            Assert.Equal("Site A.1 B", (string) metadata["SiteName"]);
        }

        [Fact]
        public void MetadataFallsBackToTheBasicWhenAProviderCannotBeCreated()
        {
            SiteNameMetadataProvider.Fail = true;
            try
            {
                var metadata = new BaseFileHeader { SiteID = "S", StationID = "1" }.GetApplicableMetadata();

                // With the provider failing, only the four basic keys remain and there is no
                // SiteName. They are compared as JSON text, so their order matters too.
                Assert.Equal(JObject.FromObject(new Dictionary<string, string>
                {
                    ["SiteId"] = "S", ["SanitizedSiteId"] = "S", ["StationNumber"] = "1", ["SanitizedStationNumber"] = "1"
                }).ToString(), metadata.ToString());
            }
            finally
            {
                SiteNameMetadataProvider.Fail = false;
            }
        }
    }
}
