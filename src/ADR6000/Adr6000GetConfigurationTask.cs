/*
 * Downloads the device's current configuration details over HTTP. If they parse as an
 * ADR6000ConfigurationPackage, the package is stored in the device's settings, and Settings reads
 * it back from there. The host name comes from the device's DeviceSettings. A non-OK reply is
 * reported as a firmware limitation, an unreadable package as unsupported, and a missing
 * connection as an unsupported transfer mechanism.
 */
using System;
using System.IO;
using Tormera.Common;
using Tormera.Communications;
using Tormera.Protocol;
using Tormera.Protocol.Tasks;
using Tasks = Tormera.Devices.DataCollection.Tasks;

// ReSharper disable once CheckNamespace
namespace Tormera.Devices.DataCollection.ADR6000
{
    internal class Adr6000GetConfigurationTask : TaskBase, IGetConfiguration
    {
        private readonly Adr6000Device _device;
        private readonly IHttpTransfer _connection;

        public Adr6000GetConfigurationTask(Adr6000Device device, IHttpTransfer connection)
        {
            _device = device;
            _connection = connection;
            Info = new TaskInfo();
        }

        protected override void InternalTrigger(object commandParameters)
        {
            
            // The device must be non-null here because its settings supply the host name.
            var url = $"http://{_device.DeviceSettings.DeviceName}/configuration/current/details";
            if (_connection != null)
            {
                var result = _connection.RetrieveUrlByHttp(url);
                if (result.Response == HttpProtocolResponse.OK)
                {
                    // The whole binary body (DataB) is wrapped in a stream for the package reader.
                    var stream = new MemoryStream(result.DataB);
                    var package = new ADR6000ConfigurationPackage();
                    // When the package cannot be read, nothing is stored and any package the
                    // device already held is kept.
                    if (package.ReadConfigurationPackage(stream))
                    {
                        if (_device != null)
                        {
                            _device.DeviceSettings.ConfigurationPackage = package;
                        }

                        Info.Status = TaskStatus.Completed;
                        Info.StatusText = string.Empty;
                    }
                    else
                    {
                        Info.Status = TaskStatus.Failed;
                        Info.StatusText = ADR6000Resources.NotASupportedConfigurationPackage;
                    }
                }
                else
                {
                    Info.Status = TaskStatus.Failed;
                    Info.StatusText = ADR6000Resources.OperationNotSupportedFirmwareBeforeVersionSixPointFour;
                }
            }
            else
            {
                Info.Status = TaskStatus.Failed;
                Info.StatusText = ADR6000Resources.TransferMechanismNotSupported;
            }
        }

        protected override void OnMessageTimeout()
        {
        }

        public Object Settings
        {
            // Returns whatever package the device holds now, which may predate this task if the
            // last run failed.
            get { return _device.DeviceSettings.ConfigurationPackage;  }
           
        }
		
        public event EventHandler<ProgressEventArgs> OnProgressUpdate;
    }
}
