using System;
using System.Xml;
using Tormera.Common;

namespace Tormera.Communications
{
    /// <summary>
    /// Reports one failed rule of a validation: the setting and what is wrong with it.
    /// </summary>
    public delegate void ValidationFailureHandler(string propertyName, string message);

    /// <summary>
    /// The settings every device has: its group and id, and the channel it is reached through.
    /// Each kind of device adds its own values, which can be set one at a time by name, as they are
    /// when read back from XML.
    /// </summary>
    public abstract class DeviceSettingsBase : IXmlConvertible, IRaisesChanged
    {
        public virtual string DeviceGroup { get; set; }

        public virtual string DeviceId { get; set; }

        public string ChannelId { get; set; }

        public string ConnectionParameters { get; set; }

        public event EventHandler<SettingChangeEventArgs> Changed;

        /// <summary>
        /// False when the name is unknown or the value cannot be used.
        /// </summary>
        public bool SetValue(string name, string newValue)
        {
            return SetSingleValue(name, newValue);
        }

        protected abstract bool SetSingleValue(string name, string newValue);

        public abstract bool CopySettingsFrom(object settings);

        public abstract bool CopySettingsTo(object destination);

        /// <summary>
        /// An element named after the settings type, with a child element for each value.
        /// </summary>
        public virtual XmlElement ToXmlElement(XmlDocument document)
        {
            return document.CreateElement(GetType().Name);
        }

        /// <summary>
        /// Sets each child element's inner XML as the value of the setting the child is named
        /// after, the reverse of ToXmlElement.
        /// </summary>
        public virtual void FromXmlElement(XmlElement element)
        {
            foreach (XmlNode child in element.ChildNodes)
            {
                if (child is XmlElement value)
                {
                    SetSingleValue(value.Name, value.InnerXml);
                }
            }
        }

        /// <summary>
        /// Reports each broken rule to failureHandler and returns true when there is none. A device
        /// needs the channel it is reached through.
        /// </summary>
        public virtual bool PerformValidation(ValidationFailureHandler failureHandler, IContext validationContext)
        {
            if (!string.IsNullOrEmpty(ChannelId)) return true;
            failureHandler?.Invoke(nameof(ChannelId), Resource.ChannelMustBeAssigned);
            return false;
        }

        protected void RaiseChanged(object sender, SettingChangeEventArgs e)
        {
            Changed?.Invoke(sender, e);
        }
    }
}
