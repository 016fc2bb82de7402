/*
 * Represents an ADR datalogger and builds its protocol tasks on demand: the constructor registers
 * one factory per task interface, and each factory builds its task with a listener and sender
 * shared by all tasks. GetListener and GetSend create these lazily from the current stream channel
 * and rebuild them when the channel's input or output stream has changed. The device also resolves
 * context parameters by name, answering Channel, ComId and Info itself and passing other names to
 * an inner resolver. DecorateNewTask copies RS232 retry and timeout settings onto new ADR tasks,
 * and AdrDeviceMap stores the device in the Adr table.
 */
using System;
using System.Collections.Generic;
using FluentNHibernate.Mapping;
using log4net;
using Tormera.Common;
using Tormera.Communications;
using Tormera.Devices.DataCollection.ADR.Setup;
using Tormera.Devices.DataCollection.ADR.Tasks;
using Tormera.Devices.DataCollection.Common;
using Tormera.Devices.DataCollection.Tasks;
using Tormera.Protocol.Tasks;

namespace Tormera.Devices.DataCollection.ADR
{
    /// <summary>
    /// <para>
    /// These devices speak ADR 5.0 protocol with an asynchronous serial port.
    /// </para>
    /// <para>
    /// Context Parameter Support: <see cref="IParameterResolver"/>
    /// </para>
    /// </summary>
    public class AdrDevice : DataDeviceBase, IContext
    {
        #region Private Members

        /// <summary>
        /// Only set by SetTaskResolver, and never to the device itself.
        /// </summary>
        [Obsolete("We should be moving away from using the inner resolver (if we haven't already)")] private IParameterResolver _innerResolver;
        private readonly ILog _logger = LogManager.GetLogger(typeof(AdrDevice));

        #endregion

        #region Constructor(s)

        public AdrDevice() : base(new AdrDeviceSettings(), new NullTasks())
        {
            // Each factory runs when a task is requested, so GetListener and GetSend see the
            // channel current at that moment rather than at construction.
            Add<IGetTimeTask>(() => new AdrGetTimeTask(GetListener(), GetSend()));
            Add<IPingTask>(() => new AdrPingTask(GetListener(), GetSend()));
            Add<ISynchronizeTimeTask>(() => new ADRSynchronizeTimeTask(GetListener(), GetSend(), new DefaultDateTimeProvider()));
            Add<ICloseConnectionTask>(() => new AdrCloseConnectionTask(GetListener(), GetSend()));
            Add<ICloseFileTask>(() => new AdrCloseFileTask(GetListener(), GetSend()));
            Add<IChangeAttributeTask>(() => new AdrSetAttributeTask(GetListener(), GetSend()));

            Add<ICurrentFilesTask>(() =>
            {
                var task = new AdrCurrentFilesTask(GetListener(), GetSend());
                try
                {
                    // If no inner resolver is set, the resulting exception is caught and logged
                    // and the task keeps its default file type selection.
                    task.SelectedFileTypes = _innerResolver.GetValue<FileTypeFlag>("FileTypes");
                }
                catch (Exception e)
                {
                    _logger.Warn("Unable to resolve file type.", e);
                }

                return task;
            });

            // Directory listings cover every file type and every attribute.
            Add<IDirectoryListTask>(() => new AdrDirectoryListTask(GetListener(), GetSend(), FileTypeFlag.AllFiles, FileAttribute.AllAttributes, FileAttribute.AllAttributes));
            Add<IMultipleFileDownloadTask>(() => new AdrMultipleFileDownloadTask(GetListener(), GetSend()));
            Add<IDataSettingsTask>(() => new AdrDataSettingsTask(GetListener(), GetSend()));
            Add<IScreenAndKeyboardTask>(() => new AdrScreenAndKeyboardTask(GetListener(), GetSend()));
            Add<IGetConfiguration>(() => new AdrGetConfigurationTask(this, GetListener(), GetSend()));
            Add<IGetFirmwareVersion>(() => new GetFirmwareVersion(GetListener(), GetSend()));
            Add<IAdrGetObjectTask>(() => new AdrGetObjectTask(GetListener(), GetSend()));
            Add<ISendConfiguration>(() => new AdrSendConfigurationTask(this, GetListener(), GetSend()));
            Add<AdrSetObjectTask>(() => new AdrSetObjectTask(GetListener(), GetSend()));
            Add<IDeleteFileTask>(() => new AdrDeleteFileTask(GetListener(), GetSend()));
            // The filters are read when the factory runs, so DeviceSettings and its study
            // configuration must be present by then.
            Add<IVehicleMonitor>(() => new AdrVehicleMonitorTask(GetListener(), GetSend(), DeviceSettings.StudyConfiguration.RecorderData.VehicleMonitorFilters));
            Add<IUploadFileTask>(() => new UploadFileTask(GetListener(), GetSend()));

            BoardDetails = new List<SensorBoard>();
        }

        private IAdrSend GetSend()
        {
            // Without a stream-based channel there is nothing to write to, and tasks receive a
            // null sender.
            if (Channel is null) return null;
            // A cached sender is kept only while it writes to the channel's current output; after
            // the channel gets a new output stream the next call builds a fresh sender with the
            // current ComId.
            if (SendUsing != null && !Equals(Channel.Output, SendUsing.OutputTo)) SendUsing = null;
            return SendUsing ?? (SendUsing = new AdrSend(){ComId = DeviceSettings.ComId, OutputStream = Channel.Output});
        }

        private IAdrListener GetListener()
        {
            // Same rule as GetSend, applied to the input stream the listener reads from.
            if (Channel is null) return null;
            if (Listener != null && Channel.Input != Listener.InputData) Listener = null;
            return Listener ?? (Listener = new AdrListener(Channel.Input));
        }

        #endregion

        #region Public Properties and Events

        public AdrDeviceSettings DeviceSettings
        {
            // Yields null when the base settings are of another type.
            get { return base.DeviceSettings as AdrDeviceSettings; }
            set { base.DeviceSettings = value; }
        }

        protected IStreamBasedChannel Channel
        {
            // Yields null for a channel that is not stream based, which makes GetSend, GetListener
            // and DecorateNewTask do nothing.
            get { return base.Channel as IStreamBasedChannel; }
            set { base.Channel = value; }
        } 

        internal IAdrListener Listener { get; set; }

        internal IAdrSend SendUsing { get; set; }

        public IList<SensorBoard> BoardDetails { get; set; }
        #endregion

        #region Public Method(s)

        /// <summary>
        /// Provides the (explicit implementation) of the Tormera.Common.IParameterResolver interface method to obtain, raw (untyped) parameter instances by parameter name.
        /// </summary>
        /// <param name="parameterName">A <see cref="System.string"/> instance representing the parameter name.</param>
        /// <returns>The parameter value or null if it cannot be located.</returns>
        public object GetValue(string parameterName)
        {
            object result = null;
            _logger.DebugFormat("Context processing. Requested {0}", parameterName);
            // Names are matched exactly, including case.
            switch (parameterName)
            {
                case "Channel":
                    result = Channel;
                    break;
                case "ComId":
                    result = DeviceSettings.ComId;
                    break;
                case "Info":
                    // Each request for Info gets a new TaskInfo, so callers never share one.
                    result = new TaskInfo();
                    break;
                default:
                    // With no inner resolver, any unknown name resolves to null.
                    if (_innerResolver != null)
                    {
                        result = _innerResolver.GetValue(parameterName);
                    }
                    break;
            }

            if (result != null)
            {
                _logger.DebugFormat("Context processing. Returning {0}", result);
            }
            else
            {
                _logger.Debug("Context processing. Returning Null!");
            }

            return result;
        }


        /// <summary>
        /// Returns the value from the inner resolver of the parameter requested.  If the cast fails due to a type mismatch, then this method returns the default value for the type param.
        /// </summary>
        /// <typeparam name="TType">Specifies the type the parameter is supposed to be returned as.</typeparam>
        /// <param name="parameterName">The name of the value as an underlying type.  This is used as a key to uniquely identify the value within the parameter resolver.</param>
        /// <returns>The value of the parameter keyed by the given parameter name.</returns>
        public TType GetValue<TType>(string parameterName)
        {
#pragma warning disable
            TType result;
#pragma warning restore
            // Starts as the default for TType, which is what the caller gets when the cast fails or
            // no value is found.
            result = default(TType);
            try
            {
                var value = GetValue(parameterName);
                if (value != null) result = (TType) value;
            }
            catch (InvalidCastException)
            {
                _logger.DebugFormat("Could not cast value to the required type {0}.", typeof (TType).FullName);
            }

            return result;
        }
        #endregion

        #region Private Method(s)

        [Obsolete("We should be moving away from using the inner resolver (if we haven't already)", true)]
        protected override void SetTaskResolver(IParameterResolver resolver)
        {
            base.SetTaskResolver(resolver);
            // Storing the device itself would make GetValue's default branch call itself without
            // end.
            if (!Equals(this, resolver))
            {
                _innerResolver = resolver;
            }
        }
        #endregion

        public override IDeviceController GetGuiController(string guiElementName)
        {
            // Looks up a controller registered under the given GUI element name.
            return ObjectFactory.TryGetInstance<DeviceControllerBase<AdrDevice>>(guiElementName);
        }

        protected internal override IEnumerable<KeyValuePair<int, ArrayDetails>> ArrayDetails()
        {
            return DeviceSettings.StudyConfiguration.ArraySettings.ArrayDetails;
        }

        protected internal override ArrayDetails DetailsForArray(int index)
        {
            ArrayDetails detailsForArray = null;
            // Only a missing collection yields null; an index with no entry is not checked here.
            if (DeviceSettings.StudyConfiguration.ArraySettings.ArrayDetails != null)
            {
                detailsForArray = DeviceSettings.StudyConfiguration.ArraySettings.ArrayDetails[index];
            }
            return detailsForArray;
        }

        public override IAdrSetupFile StudyConfiguration
        {
            get
            {
                return DeviceSettings.StudyConfiguration;
            }
        }

        protected override void DecorateNewTask(ITormeraCommand task)
        {
            // Only ADR tasks on an RS232 channel are changed; any other task keeps its own retry
            // and timeout values.
            if (Channel is null) return;
            if (!(Channel.Settings is RS232ChannelSettings settings)) return;
            if (!(task is AdrTaskBase taskWithSettings)) return;
            taskWithSettings.MessageRetries = (int) settings.MessageRetries;
            taskWithSettings.MessageTimeout = (int) settings.MessageTimeout;
        }
    }
    
    #region FluentNHibernate

    /// <summary>
    /// Maps AdrDevice as a subclass of IDevice stored in the Adr table, joined to the base row by
    /// DeviceId.
    /// </summary>
    public class AdrDeviceMap : SubclassMap<AdrDevice>
    {
        public AdrDeviceMap()
        {
            Table("Adr");
            Extends(typeof(IDevice));
            Proxy(typeof(IDevice));
            KeyColumn("DeviceId");

            // Board details are loaded eagerly, rows that cannot be found are skipped, and boards
            // removed from the list are deleted with the device's cascade.
            HasMany(c => c.BoardDetails).Not.LazyLoad().NotFound.Ignore().Cascade.AllDeleteOrphan();
        }
    }
    #endregion
}
