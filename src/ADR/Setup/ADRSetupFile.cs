/*
 * Holds a recorder's top-level setup objects and converts them to and from XML. Known ids get
 * typed objects from CreateObject and property-based names from NameOf, and other ids fall back to
 * the base collection. ToXmlElement writes each object in Objects as a hex child element.
 * FromXmlElement parses each child name back to an id and feeds the bytes to that id's object
 * through the indexer.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Xml;
using Tormera.Common;

namespace Tormera.Devices.DataCollection.ADR.Setup
{
    /// <summary>
    /// The setup objects of an ADR recorder, keyed by their top-level id. As XML, each object
    /// present is a child element named after its id, holding the object's bytes in hex.
    /// </summary>
    public class ADRSetupFile : SetupObjectCollection<SetupFileBaseIdentifier>, IAdrSetupFile, IXmlConvertible
    {
        private const string TagName = "ADRSetupFile";

        /// <summary>
        /// The cast holds only if the object under this id was made by CreateObject below; any
        /// other type there would throw InvalidCastException.
        /// </summary>
        public SiteSettings SiteDetails => (SiteSettings) this[SetupFileBaseIdentifier.SiteSettings];

        public ArraySettings ArraySettings => (ArraySettings) this[SetupFileBaseIdentifier.ArraySettings];

        public RecorderSettings RecorderData => (RecorderSettings) this[SetupFileBaseIdentifier.RecorderSettings];

        public BinnedDataSettings BinnedData => (BinnedDataSettings) this[SetupFileBaseIdentifier.BinnedData];

        protected override IAdrObjectBlock CreateObject(SetupFileBaseIdentifier key)
        {
            switch (key)
            {
                case SetupFileBaseIdentifier.SiteSettings:
                    return new SiteSettings();
                case SetupFileBaseIdentifier.ArraySettings:
                    return new ArraySettings();
                case SetupFileBaseIdentifier.RecorderSettings:
                    return new RecorderSettings();
                case SetupFileBaseIdentifier.BinnedData:
                    return new BinnedDataSettings();
                default:
                    return base.CreateObject(key);
            }
        }

        /// <summary>
        /// Changes are named after the properties, e.g. "SiteDetails.SiteId".
        /// </summary>
        protected override string NameOf(SetupFileBaseIdentifier key)
        {
            switch (key)
            {
                case SetupFileBaseIdentifier.SiteSettings:
                    return nameof(SiteDetails);
                case SetupFileBaseIdentifier.ArraySettings:
                    return nameof(ArraySettings);
                case SetupFileBaseIdentifier.RecorderSettings:
                    return nameof(RecorderData);
                case SetupFileBaseIdentifier.BinnedData:
                    return nameof(BinnedData);
                default:
                    return key.ToString();
            }
        }

        public XmlElement ToXmlElement(XmlDocument document)
        {
            var element = document.CreateElement(TagName);
            foreach (var pair in Objects)
            {
                // For ids with several names, such as FirmwareVersion, AdrSetup and
                // BaseFileIdentifier, ToString may give any of them, but Enum.Parse maps each back
                // to the same value.
                var child = document.CreateElement(pair.Key.ToString());
                // FromXmlElement reads this text as hex byte values separated by spaces.
                child.InnerText = GetBytes(pair.Value).ToHexString();
                element.AppendChild(child);
            }

            return element;
        }

        /// <summary>
        /// Reads the element ToXmlElement gives; each child's bytes are read into the object of
        /// its id.
        /// </summary>
        public void FromXmlElement(XmlElement element)
        {
            // OfType skips text and comment nodes, so only elements are read.
            foreach (var child in element.ChildNodes.OfType<XmlElement>())
            {
                // Enum.Parse is case-sensitive here and throws ArgumentException for a child name
                // that is not an id.
                var key = (SetupFileBaseIdentifier) Enum.Parse(typeof(SetupFileBaseIdentifier), child.Name);
                // For example, " 04 1A  FF" gives 0x04, 0x1A, 0xFF; extra spaces are dropped, and
                // empty text gives zero bytes.
                var bytes = child.InnerText.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(h => byte.Parse(h, NumberStyles.HexNumber, CultureInfo.InvariantCulture)).ToArray();
                this[key].Read(bytes, bytes.Length);
            }
        }
    }
}
