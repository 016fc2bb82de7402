using System;
using System.Collections.Generic;
using Tormera.Common;
using Tormera.Communications;
using Tormera.Devices.DataCollection.ADR.Setup;

namespace Tormera.Devices.DataCollection.Common
{
    /// <summary>
    /// Base of the data collection devices. Each device registers a factory per task interface;
    /// GetCommand builds the task from it, or from the fallback factory (the tasks that report
    /// "not supported") when the device registers none, and decorates it for the channel.
    /// </summary>
    public abstract class DataDeviceBase : IDevice
    {
        private IChannel _channel;
        private IParameterResolver _taskResolver;

        protected DataDeviceBase(DeviceSettingsBase deviceSettings, CommandFactory fallbackTaskFactory)
        {
            DeviceSettings = deviceSettings;
            FallbackTaskFactory = fallbackTaskFactory;
            TaskFactory = new CommandFactory();
        }

        public virtual int Id { get; set; }

        public DeviceSettingsBase DeviceSettings { get; set; }

        /// <summary>
        /// The channel the device is reached through. When it opens, AfterConnectionOpen runs.
        /// </summary>
        public IChannel Channel
        {
            get { return _channel; }
            set
            {
                if (_channel != null) _channel.AfterOpen -= ChannelOpened;
                _channel = value;
                if (_channel != null) _channel.AfterOpen += ChannelOpened;
            }
        }

        /// <summary>
        /// Values the device's tasks need and the device does not hold itself.
        /// </summary>
        public IParameterResolver TaskResolver
        {
            get { return _taskResolver; }
            set { SetTaskResolver(value); }
        }

        protected CommandFactory TaskFactory { get; private set; }

        protected CommandFactory FallbackTaskFactory { get; private set; }

        public abstract IAdrSetupFile StudyConfiguration { get; }

        protected void Add<TType>(CreateCommand method) where TType : ITormeraCommand
        {
            TaskFactory.Add<TType>(method);
        }

        /// <summary>
        /// A new task for TType, with its own TaskInfo; null when neither the device nor the
        /// fallback knows the type.
        /// </summary>
        public TType GetCommand<TType>() where TType : ITormeraCommand
        {
            var fullName = typeof(TType).FullName ?? string.Empty;
            var task = TaskFactory.TaskDictionary.ContainsKey(fullName)
                ? TaskFactory.GetCommand<TType>()
                : FallbackTaskFactory.GetCommand<TType>();

            if (task != null)
            {
                if (task.Info == null) task.Info = new TaskInfo();
                DecorateNewTask(task);
            }

            return task;
        }

        /// <summary>
        /// A device without windows of its own has no controllers.
        /// </summary>
        public virtual IDeviceController GetGuiController(string guiElementName)
        {
            return null;
        }

        /// <summary>
        /// Stores the value in the task resolver when that is a context; otherwise the device
        /// keeps no such value and it is dropped.
        /// </summary>
        public virtual void SetValue(string parameterName, object theValue)
        {
            (_taskResolver as IContext)?.SetValue(parameterName, theValue);
        }

        protected virtual void SetTaskResolver(IParameterResolver resolver)
        {
            _taskResolver = resolver;
        }

        /// <summary>
        /// Lets the device adjust each new task to its channel.
        /// </summary>
        protected virtual void DecorateNewTask(ITormeraCommand task)
        {
        }

        /// <summary>
        /// Runs once the channel has opened, for a device that must be woken or greeted.
        /// </summary>
        protected virtual void AfterConnectionOpen()
        {
        }

        protected internal abstract IEnumerable<KeyValuePair<int, ArrayDetails>> ArrayDetails();

        protected internal abstract ArrayDetails DetailsForArray(int index);

        private void ChannelOpened(object sender, EventArgs e)
        {
            AfterConnectionOpen();
        }
    }
}
