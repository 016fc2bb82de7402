/*
 * Supplies the Sabre device's tasks and the device class that creates them. SabreDevice registers
 * a factory for each task interface, and each factory takes its listener and sender from
 * GetListener and GetSend. Those methods cache both on the device and rebuild them only when the
 * channel's input or output stream changes, so tasks on one channel share them. The
 * screen-and-keyboard task forwards listener UI events, the ping task judges a read-back value by
 * its first character, and the sensor listener turns matched text lines into sensor records. The
 * device answers lookups for "Channel", "ComId" and "Info" itself and passes other names to an
 * inner resolver.
 */
using System;
using System.Collections.Generic;
using log4net;
using Tormera.Common;
using Tormera.Communications;
using Tormera.Devices.DataCollection.ADR;
using Tormera.Devices.DataCollection.ADR.Setup;
using Tormera.Devices.DataCollection.Common;
using Tormera.Devices.DataCollection.Tasks;
using Tormera.Protocol;
using Tormera.Protocol.Tasks;
using TaskStatus = Tormera.Common.TaskStatus;

namespace Tormera.Devices.DataCollection.Sabre
{
    /// <summary>
    /// Each listener UI event is re-raised with this task as the sender, so subscribers see the
    /// task rather than the listener. StartInterface starts the listener before sending the StartUi
    /// key, so the listener is already running when the key goes out.
    /// </summary>
    public class SabreScreenAndKeyboardTask : AdrTaskBase, ISabreScreenAndKeyboardTask
    {
        public event EventHandler<SabreUiEventArgs> SabreUiLineUpdate;
        public event EventHandler<SabreCursorEventArgs> SabreUiCursorUpdate;
        
        public event EventHandler<CommunicationEventArgs> OnUiOff;

        private readonly ILog _logger = LogManager.GetLogger(typeof(SabreScreenAndKeyboardTask));
        private readonly object _listenerLockObject = new object();
        
        public SabreScreenAndKeyboardTask(IAdrListener listener, IAdrSend sendUsing) : 
            base(listener, sendUsing)
        {
            // These handlers are not removed anywhere in this class, so the listener keeps a
            // reference to this task for as long as the listener lives.
            listener.SabreUiLineUpdate += (s,e) => SabreUiLineUpdate.Raise(this, e, true);
            listener.SabreUiCursorUpdate += (s,e) => SabreUiCursorUpdate.Raise(this, e, true);
            listener.OnUIOff += (s,e) => OnUiOff.Raise(this, e, true);
        }

        protected override ILog Logger => _logger;
        
        public void StartInterface()
        {
            if (Listener != null)
            {
                Listener.Start(_listenerLockObject);
            }
            Send.SendVirtualKey(VirtualKey.StartUi,ShiftState.None);
        }

        public void StopInterface()
        {
            if (Listener != null)
            {
                Listener.Stop(_listenerLockObject);
            }
        }

        public void SendKey(char expectedCharacter, ShiftState shift = ShiftState.None)
        {
            // Convert.ToByte maps the character to its code: 'A' sends 65, while any character
            // above 255 throws OverflowException instead of being sent.
            Send.SendVirtualKey(Convert.ToByte(expectedCharacter),shift);
        }
    }

    /// <summary>
    /// The ping reads a setup value: the object id nests SetupDetail.Value inside the base file
    /// identifier, and _data is the buffer that InternalTrigger inspects after the base request.
    /// </summary>
    internal class SabrePingTask : AdrGetObjectTask, IPingTask
    {
        public bool PingResult { get; private set; }
        
        private readonly AdrByteArray _data = new AdrByteArray();
       
        public SabrePingTask(IAdrListener listener, IAdrSend sendUsing) : 
            base(listener, sendUsing)
        {
            var objectId = new AdrObjectId<SetupDetail>(SetupDetail.Value, _data);
            Setting = new AdrObjectId<SetupFileBaseIdentifier>(SetupFileBaseIdentifier.BaseFileIdentifier,objectId);
        }

        protected override void InternalTrigger(object commandParameters)
        {
            // Both are reset before each request so that a previous ping's result or reply cannot
            // decide this one; an empty array marks the case where no reply arrived.
            PingResult = false;
            _data.Data = new byte[0];
            base.InternalTrigger(commandParameters);

            // PingResult stays false when no data came back.
            if (_data != null && _data.Data != null && _data.Data.Length>0)
            {
                // Only the first byte decides the result: a reply starting with 'V' or 'T' gives
                // false, and anything else, for example "1", gives true.
                var firstCharacter = System.Text.Encoding.ASCII.GetString(_data.Data)[0];
                if (firstCharacter == 'V' || firstCharacter == 'T')
                {
                    PingResult = false;
                }
                else
                {
                    PingResult = true;
                }
            }
        }
    }

    /// <summary>
    /// Describes one sensor transition. Every value except AsReceived is fixed at construction, and
    /// AsReceived keeps the raw matched text for ToString.
    /// </summary>
    public class SabreSensorEventInfo : ISensorEventInfo
    {
        public int Sensor { get; private set; }
        public bool SensorOn { get; private set; }
        public TimeSpan TimeStamp { get; private set; }
        public SabreSensorEventInfo(int sensor, bool sensorOn, TimeSpan timeStamp)
        {
            Sensor = sensor;
            SensorOn = sensorOn;
            TimeStamp = timeStamp;
        }

        public string AsReceived { get; set; }

        public override string ToString() => $"SabreSensorEventInfo {{{AsReceived}}}";
    }

    internal class SabreSensorEventListener : TextBasedListenerBase
    {
        public SabreSensorEventListener() : base(LogManager.GetLogger(typeof(SabreSensorEventListener)),
                                              new VerboseDump("SabreSensorEventListener Received Data : {0}")
                                              {
                                                  Enabled = Properties.Settings.Default.VerboseSabreSensorListenerLogging
                                              })
        {
            // A message is a space, a two-digit sensor number (group 1), one state character
            // (group 2), an underscore, an hh:mm:ss.ffffff time (group 3), an underscore and eight
            // hex digits (group 4), ending in LF or CRLF, as in "
            // 03^_12:34:56.123456_0000ABCD\r\n". ProcessMatchedMessage does not read group 4.
            MessageRegex = new System.Text.RegularExpressions.Regex(@" (\d{2})(.)_(\d{2}:\d{2}:\d{2}.\d{6})_([0-9a-fA-F]{8})(?:\n|\r\n)");
            // Every element here is optional, so any leading fragment of a message, down to the
            // single space, still matches.
            PartialMessageRegex = new System.Text.RegularExpressions.Regex(@" (\d{0,2}).{0,1}_{0,1}\d{0,2}:{0,1}\d{0,2}:{0,1}\d{0,2}.{0,1}\d{0,6}_{0,1}[0-9a-fA-F]{0,8}");
        }
        
        public Action<ISensorEventInfo> OnSensorEvent { get; set; }

        protected override void ProcessMatchedMessage(System.Text.RegularExpressions.Match match)
        {
            int sensor = Convert.ToInt32(match.Groups[1].Value);
            // The "g" format reads "12:34:56.123456" as 12 hours, 34 minutes and 56.123456
            // seconds.
            TimeSpan sensorTimeStamp = TimeSpan.ParseExact(match.Groups[3].Value, "g", System.Globalization.CultureInfo.InvariantCulture);

            if(Properties.Settings.Default.VerboseSabreSensorListenerLogging) Logger.DebugFormat("Saw sensor event: {0}",match.Groups[0].Value);

            // Only "^" means the sensor turned on, and every other state character is reported as
            // off. When no OnSensorEvent handler is set, the event is dropped.
            OnSensorEvent?.Invoke(new SabreSensorEventInfo(sensor, match.Groups[2].Value == "^", sensorTimeStamp)
            {
                AsReceived = match.Value
            });
        }
    }

    /// <summary>
    /// The NullTasks factory goes to the base constructor, and the Add calls below register Sabre
    /// tasks by interface. Each lambda runs only when invoked, so GetListener and GetSend see the
    /// channel as it is when a task is requested, not as it was at construction.
    /// </summary>
    public class SabreDevice : DataDeviceBase
    {
        [Obsolete("We should be moving away from using the inner resolver (if we haven't already)")]
        private IParameterResolver _innerResolver;
        
        private readonly ILog _logger = LogManager.GetLogger(typeof(SabreDevice));
        
        public SabreDevice() : base(
            new AdrDeviceSettings(),
            new NullTasks())
        {
            Add<IGetTimeTask>(() => new AdrGetTimeTask(GetListener(), GetSend()) { Info = new TaskInfo() });
            Add<IPingTask>(() => new SabrePingTask(GetListener(), GetSend()));
            Add<ISynchronizeTimeTask>(() => new ADRSynchronizeTimeTask(GetListener(),
                                                                       GetSend(),
                                                                       new DefaultDateTimeProvider()));
            Add<IChangeAttributeTask>(() => new AdrSetAttributeTask(GetListener(), GetSend()));
            Add<ICurrentFilesTask>(() =>
                                      {
                                          var retVal = new AdrCurrentFilesTask(GetListener(), GetSend());
                                          try
                                          {
                                              // _innerResolver is null until SetTaskResolver
                                              // supplies one, so an early call falls into the
                                              // catch, logs a warning and returns the task with
                                              // its default file types.
                                              retVal.SelectedFileTypes = _innerResolver.GetValue<FileTypeFlag>("FileTypes");
                                          }catch(Exception e)
                                          {
                                              _logger.Warn("Unable to resolve file type.", e);
                                          }
                                          return retVal;
                                      });


            Add<IDirectoryListTask>(() => new AdrDirectoryListTask(GetListener(), GetSend(), FileTypeFlag.AllFiles, FileAttribute.AllAttributes, FileAttribute.AllAttributes));
            Add<IDeleteFileTask>(() => new AdrDeleteFileTask(GetListener(), GetSend()));
            Add<IDataSettingsTask>(() => new AdrDataSettingsTask(GetListener(), GetSend()));
            Add<IMultipleFileDownloadTask>(() => new AdrMultipleFileDownloadTask(GetListener(), GetSend()));
            Add<IGetConfiguration>(() => new AdrGetConfigurationTask(this, GetListener(), GetSend()));
            Add<IGetFirmwareVersion>(() => new GetFirmwareVersion(GetListener(), GetSend()));
            Add<IAdrGetObjectTask>(()=>new AdrGetObjectTask(GetListener(),GetSend()));
            Add<AdrSetObjectTask>(()=>new AdrSetObjectTask(GetListener(), GetSend()));
            Add<ISabreScreenAndKeyboardTask>(()=> new SabreScreenAndKeyboardTask(GetListener(),GetSend()));
            Add<IVehicleMonitor>(()=>new SabreVehicleMonitorTask(GetListener(), GetSend(), new VehicleMonitorFilter{ArrivalTime=true, Nax = true, IndividualWheelbases=true}));
            Add<IUploadFileTask>(()=>new UploadFileTask(GetListener(),GetSend()));
            DeviceSettings = new AdrDeviceSettings();
        }

        protected internal override IEnumerable<KeyValuePair<int, ArrayDetails>> ArrayDetails()
        {
            return DeviceSettings.StudyConfiguration.ArraySettings.ArrayDetails;
        }

        protected internal override ArrayDetails DetailsForArray(int index)
        {
            ArrayDetails retVal = null;
            if (DeviceSettings.StudyConfiguration.ArraySettings.ArrayDetails != null)
            {
                // Null is returned when the configuration has no array details; otherwise the
                // index goes straight to the collection's indexer.
                retVal = DeviceSettings.StudyConfiguration.ArraySettings.ArrayDetails[index];
            }
            return retVal;
        }


        public override IAdrSetupFile StudyConfiguration
        {
            get { return DeviceSettings.StudyConfiguration; }
        }

        protected override void AfterConnectionOpen()
        {
            // GetSend runs first so that SendUsing matches the current channel output before
            // WakeUpUnit is called on it.
            GetSend();
            SendUsing?.WakeUpUnit();
        }

        protected new IStreamBasedChannel Channel
        {
            // A channel that is not stream-based reads as null here, which makes GetSend and
            // GetListener return null.
            get { return base.Channel as IStreamBasedChannel; }
            set { base.Channel = value; }
        }

        internal IAdrListener Listener { get; set; }

        internal IAdrSend SendUsing { get; set; }

        IAdrSend GetSend()
        {
            if (Channel == null) return null;
            // A cached sender is kept only while it writes to the same output stream. Once the
            // channel's output changes, the sender is dropped and rebuilt below.
            if (SendUsing != null && Channel.Output != SendUsing.OutputTo)
            {
                SendUsing = null;
            }
            // ComId is copied when the sender is built, so a later ComId change takes effect only
            // after the output stream changes and a new sender is created.
            return SendUsing ??
                (SendUsing = new AdrSend
                {
                    ComId = DeviceSettings.ComId,
                    OutputStream = Channel.Output,
                    MessagePrefix = new byte[3]
                });
        }

        IAdrListener GetListener()
        {
            if (Channel == null) return null;
            if (Listener != null && Channel.Input != Listener.InputData)
            {
                Listener = null;
            }
            return Listener ?? (Listener = new AdrListener(Channel.Input));
        }

        public new AdrDeviceSettings DeviceSettings
        {
            get => base.DeviceSettings as AdrDeviceSettings;
            set => base.DeviceSettings = value;
        }

        [Obsolete("We should be moving away from using the inner resolver (if we haven't already)",true)]
        protected override void SetTaskResolver(IParameterResolver resolver)
        {
            base.SetTaskResolver(resolver);
            
            // Workaround for cyclical dependency issue.
            if (!Equals(resolver))
            {
                _innerResolver = resolver;
            }
        }

        public override IDeviceController GetGuiController(string guiElementName)
        {
            return ObjectFactory.TryGetInstance<DeviceControllerBase<SabreDevice>>(guiElementName);
        }

        /// <summary>
        /// "Info" yields a new TaskInfo on every call and "ComId" reads the current settings. Any
        /// other name is answered by the inner resolver, or gets null when no resolver is set.
        /// </summary>
        public object GetValue(string parameterName)
        {
            object retVal = null;
            _logger.DebugFormat("Context processing. Requested {0}", parameterName);
            switch (parameterName)
            {
                case "Channel":
                    retVal = Channel;
                    break;
                case "ComId":
                    retVal = DeviceSettings.ComId;
                    break;
                case "Info":
                    retVal = new TaskInfo();
                    break;
                default:
                    if (_innerResolver != null)
                    {
                        retVal = _innerResolver.GetValue(parameterName);
                    }
                    break;
            }
            if (retVal != null)
            {
                _logger.DebugFormat("Context processing. Returning {0}", retVal);
            }
            else
            {
                _logger.Debug("Context processing. Returning Null!");
            }
            return retVal;
        }

        public TType GetValue<TType>(string parameterName)
        {
            var retVal = default(TType);
            try
            {
                // A value of the wrong type is caught and logged and leaves default(TType); for
                // example GetValue<string>("ComId") returns null.
                retVal = (TType)GetValue(parameterName);
            }
            catch (InvalidCastException)
            {
                _logger.DebugFormat("Could not cast value to the required type {0}.", typeof(TType).FullName);
            }
            return retVal;
        }
    }
}
