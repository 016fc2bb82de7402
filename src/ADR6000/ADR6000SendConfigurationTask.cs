/*
 * Uploads a configuration package to the device and can then activate it. A caller assigns an
 * ADR6000ConfigurationPackage to Settings before triggering. InternalTrigger writes the package to
 * a temporary directory, uploads it to the pending-configuration URL, and then calls the activate
 * URL when ActivateAfterSending is set. The connection and host name come from the shared context
 * under "HttpTransfer" and "DeviceName". The task ends Completed unless a step fails, and a failed
 * upload skips activation.
 */
using System;
using Tormera.Common;
using Tormera.Communications;
using Tormera.Protocol;
using Tormera.Protocol.Tasks;

// ReSharper disable once CheckNamespace
namespace Tormera.Devices.DataCollection.ADR6000
{
    internal class ADR6000SendConfigurationTask : TaskBase, ISendConfiguration
    {
        private readonly IContext _context;
        private ADR6000ConfigurationPackage _settings;


        public event EventHandler<ProgressEventArgs> OnProgressUpdate;

        public ADR6000SendConfigurationTask(IContext context)
        {
            _context = context;
        }

        public object Settings
        {
            get { return _settings; }
            set
            {
                // Any other type, null included, is rejected with ArgumentException, so once
                // assigned _settings always holds a package.
                var configurationPackage = value as ADR6000ConfigurationPackage;

                if (configurationPackage == null)
                {
                    throw new ArgumentException(ADR6000Resources.Adr6000ConfigurationPackageRequired, nameof(value));
                }

                _settings = configurationPackage;
            }
        }

        /// <summary>
        /// Defaults to true, so the uploaded package is activated unless a caller turns this off.
        /// </summary>
        private bool _activateAfterSending = true;
        public bool ActivateAfterSending {
            get { return _activateAfterSending; }
            set { _activateAfterSending = value; }
        }

        protected override void InternalTrigger(object commandParameters)
        {
            var connection = _context.GetValue("HttpTransfer") as IHttpTransfer;
            var url = $"http://{_context.GetValue("DeviceName")}/configuration/pending";

            if (connection != null)
            {
                // The generated file exists only inside this block, and the temporary directory is
                // disposed after the upload and activation calls.
                using (var temporaryDirectory = new TemporaryDirectory())
                {
                    // Settings must be assigned before triggering; otherwise _settings is null
                    // here.
                    var path = System.IO.Path.Combine(temporaryDirectory.Path, _settings.Filename);
                    _settings.GenerateConfigurationPackage(path);
                    var result = connection.UploadFile(url, "file_name", path);
                    // A non-OK upload reply is reported as the firmware not supporting the
                    // operation.
                    if (result.Response != HttpProtocolResponse.OK)
                    {
                        Info.Status = TaskStatus.Failed;
                        Info.StatusText = ADR6000Resources.OperationNotSupportedFirmwareBeforeVersionSixPointFour;
                    }

                    // If the upload failed, activation is skipped and the upload's failure text is
                    // kept.
                    if (Info.Status != TaskStatus.Failed)
                    {
                        if (_activateAfterSending)
                        {
                            url =
                                $"http://{_context.GetValue("DeviceName")}/configuration/pending/activate";
                            var response = connection.RetrieveUrlByHttp(url);
                            if (response.Response != HttpProtocolResponse.OK)
                            {
                                Info.Status = TaskStatus.Failed;
                                Info.StatusText = ADR6000Resources.UnableToActivateConfiguration;
                            }
                        }
                    }

                    // Completion is set only when neither the upload nor the activation has marked
                    // the task Failed.
                    if (Info.Status != TaskStatus.Failed)
                    {
                        Info.Status = TaskStatus.Completed;
                        Info.StatusText = ADR6000Resources.ConfigurationActive;
                    }

                }
            }
            else
            {
                Info.Status = TaskStatus.Failed;
                Info.StatusText = ADR6000Resources.UnsupportedConnectionType;
            }
        }

        protected override void OnMessageTimeout()
        {

        }
    }
}
