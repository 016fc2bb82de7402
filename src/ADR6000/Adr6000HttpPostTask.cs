/*
 * Sends one POST built by subclasses through PostUrl and PostData, then checks the reply. Both
 * methods are called before the connection check. A non-OK reply and a rejected body both fail
 * with the same no-response text, and a missing transfer fails as an unsupported connection.
 * GetRequestDescription is required of subclasses but this class's trigger does not call it.
 */
using System;
using Tormera.Common;
using Tormera.Communications;
using Tormera.Protocol;

// ReSharper disable once CheckNamespace
namespace Tormera.Devices.DataCollection.ADR6000
{
    /// <summary>
    /// Base class for POST requests. Like the GET base, the task completes only when the device
    /// answers OK and the subclass accepts the body.
    /// </summary>
    internal abstract class ADR6000HttpPostTask : TaskBase
    {
        private readonly IHttpTransfer transferUsing;

        protected ADR6000HttpPostTask( IHttpTransfer transferUsing)
        {
            Info = new TaskInfo();
            this.transferUsing = transferUsing;
        }

        protected override void InternalTrigger(object commandParameters)
        {
            var url = PostUrl();
            // PostData runs after PostUrl on every trigger, and subclasses may record state there
            // that ResponseStringValid later relies on.
            var arguments = PostData();

            if (transferUsing != null)
            {
                var result = transferUsing.PostToUrlByHttp(url, arguments);
                var resultString = result.Data;
                // Validation runs only for an OK reply because && short-circuits.
                if (result.Response == HttpProtocolResponse.OK && ResponseStringValid(resultString))
                {
                    Info.Status = TaskStatus.Completed;
                }
                else
                {
                    Info.Status = TaskStatus.Failed;
                    Info.StatusText = Properties.Resources.NoResponseFromDevice;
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

        protected abstract string PostUrl();

        protected abstract string PostData();

        /// <summary>
        /// By default any non-empty body is accepted.
        /// </summary>
        protected virtual bool ResponseStringValid(string responseString)
        {
            return !String.IsNullOrEmpty(responseString);
        }

        protected abstract string GetRequestDescription();
    }
}
