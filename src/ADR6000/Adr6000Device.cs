using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using log4net;
using Tormera.Common;
using Tormera.Communications;
using Tormera.Core;
using Tormera.Devices.DataCollection.ADR.Setup;
using Tormera.Devices.DataCollection.Common;
using Tormera.Devices.DataCollection.Tasks;
using Tormera.Protocol.Tasks;

// ReSharper disable once CheckNamespace
namespace Tormera.Devices.DataCollection.ADR6000
{
    /// <summary>
    /// <para>
    /// These devices are reached over HTTP at the address held in DeviceName, such as
    /// "192.168.0.10" or "host:8080".
    /// </para>
    /// <para>
    /// Context parameters: "HttpTransfer", "DeviceName" and "CollectFilesSince"; other values set
    /// by the tasks, such as "DirectoryRetrievedAt", are kept and read back by name.
    /// </para>
    /// </summary>
    public class Adr6000Device : DataDeviceBase, IContext
    {
        private readonly ILog _logger = LogManager.GetLogger(typeof(Adr6000Device));
        private readonly IHttpTransfer _transfer = new WebHttpTransfer();
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        /// <summary>
        /// Each registration is a factory, so every request gets a new task.
        /// </summary>
        public Adr6000Device() : base(new Adr6000DeviceSettings(), new NullTasks())
        {
            Add<IPingTask>(() => new Adr6000PingTask(_transfer, DeviceSettings.DeviceName));
            Add<IGetTimeTask>(() => new ADR6000GetTimeTask(_transfer, DeviceSettings.DeviceName));
            Add<ISynchronizeTimeTask>(() => new Adr6000SynchronizeTimeTask(new SystemTime(), _transfer, DeviceSettings.DeviceName));
            Add<IDirectoryListTask>(() => new Adr6000DirectoryListTask(this));
            Add<IMultipleFileDownloadTask>(() => new Adr6000MultipleFileDownloadTask(this));
            Add<IGetConfiguration>(() => new Adr6000GetConfigurationTask(this, _transfer));
            Add<ISendConfiguration>(() => new ADR6000SendConfigurationTask(this));
        }

        public new Adr6000DeviceSettings DeviceSettings
        {
            get { return base.DeviceSettings as Adr6000DeviceSettings; }
            set { base.DeviceSettings = value; }
        }

        /// <summary>
        /// Null for a name the device does not know.
        /// </summary>
        public object GetValue(string parameterName)
        {
            object result;
            switch (parameterName)
            {
                case "HttpTransfer":
                    result = _transfer;
                    break;
                case "DeviceName":
                    result = DeviceSettings.DeviceName;
                    break;
                case "CollectFilesSince":
                    result = DeviceSettings.CollectFilesSince;
                    break;
                default:
                    _values.TryGetValue(parameterName, out result);
                    break;
            }

            _logger.DebugFormat("Context processing. Requested {0}, returning {1}", parameterName, result ?? "null");
            return result;
        }

        /// <summary>
        /// The default for TType when the value is missing or of another type.
        /// </summary>
        public TType GetValue<TType>(string parameterName)
        {
            return GetValue(parameterName) is TType value ? value : default(TType);
        }

        /// <summary>
        /// "CollectFilesSince" goes to the settings; any other value is kept under its name.
        /// </summary>
        public override void SetValue(string parameterName, object theValue)
        {
            _logger.DebugFormat("Context processing. Setting {0} to {1}", parameterName, theValue ?? "null");
            if (parameterName == "CollectFilesSince")
            {
                DeviceSettings.CollectFilesSince = Convert.ToDateTime(theValue, CultureInfo.InvariantCulture);
            }
            else
            {
                _values[parameterName] = theValue;
            }
        }

        /// <summary>
        /// The ADR 6000 keeps its setup in its configuration package, not in an ADR setup file.
        /// </summary>
        public override IAdrSetupFile StudyConfiguration => null;

        protected internal override IEnumerable<KeyValuePair<int, ArrayDetails>> ArrayDetails()
        {
            return Enumerable.Empty<KeyValuePair<int, ArrayDetails>>();
        }

        protected internal override ArrayDetails DetailsForArray(int index)
        {
            return null;
        }
    }
}
