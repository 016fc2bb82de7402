using System;
using System.ComponentModel;
using System.Globalization;
using System.Resources;
using System.Xml;

namespace Tormera.Common
{
    /// <summary>
    /// Settings that are saved as XML and read back from the same shape.
    /// </summary>
    public interface IXmlConvertible
    {
        XmlElement ToXmlElement(XmlDocument document);
        void FromXmlElement(XmlElement element);
    }

    /// <summary>
    /// Settings that tell their owner when one of their values changes.
    /// </summary>
    public interface IRaisesChanged
    {
        event EventHandler<SettingChangeEventArgs> Changed;
    }

    /// <summary>
    /// Names the setting that changed by its path, such as "ADRSetupFile.SiteDetails.SiteId".
    /// </summary>
    public class SettingChangeEventArgs : EventArgs
    {
        public SettingChangeEventArgs(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        /// <summary>
        /// The same change as seen from the owner: "SiteId" with "SiteDetails" gives
        /// "SiteDetails.SiteId".
        /// </summary>
        public SettingChangeEventArgs PrependName(string ownerName)
        {
            return new SettingChangeEventArgs(string.IsNullOrEmpty(Name) ? ownerName : ownerName + "." + Name);
        }
    }

    /// <summary>
    /// A property-grid category whose text is the key's value in the "Resource" resources of the
    /// namespace of the given type, or the key itself when there is none.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class LocalizedCategoryAttribute : CategoryAttribute
    {
        private readonly Type _resourceSource;

        public LocalizedCategoryAttribute(Type resourceSource, string resourceKey) : base(resourceKey)
        {
            _resourceSource = resourceSource;
        }

        protected override string GetLocalizedString(string value)
        {
            try
            {
                var resources = new ResourceManager(_resourceSource.Namespace + ".Resource", _resourceSource.Assembly);
                return resources.GetString(value, CultureInfo.CurrentUICulture) ?? value;
            }
            catch (MissingManifestResourceException)
            {
                return value;
            }
        }
    }
}
