/*
 * Shared base for tasks that make a single GET request. Subclasses supply the URL and a status
 * description and can tighten ResponseStringValid. The trigger marks Completed only when the reply
 * is OK and validation accepts the body. Otherwise it marks Failed with one fixed no-response
 * text, so a rejected body and a missing reply look the same to callers.
 */
using System;
using Tormera.Common;
using Tormera.Communications;
using Tormera.Protocol;

// ReSharper disable once CheckNamespace
namespace Tormera.Devices.DataCollection.ADR6000
{
    internal abstract class Adr6000HttpGetTask : TaskBase
    {
        protected IHttpTransfer Connection;

        /// <summary>
        /// Leaves Connection null, so the trigger fails as an unsupported connection unless a
        /// subclass assigns it.
        /// </summary>
        protected Adr6000HttpGetTask()
        {
            Info = new TaskInfo();
        }

        protected Adr6000HttpGetTask(IHttpTransfer connection)
        {
            Connection = connection;
            Info = new TaskInfo();
        }
        protected abstract string GetRequestDescription();

        protected abstract string GetUrl();

        protected override void InternalTrigger(object commandParameters)
        {
            // GetUrl is called even when there is no connection.
            var fullUrl = GetUrl();
            if (Connection != null)
            {
                Info.StatusText = GetRequestDescription();

                var result = Connection.RetrieveUrlByHttp(fullUrl);
                var responseString = result.Data;

                // The && short-circuits, so ResponseStringValid, and any state a subclass sets in
                // it, runs only for OK replies.
                if (result.Response == HttpProtocolResponse.OK && ResponseStringValid(responseString))
                {
                    Info.Status = TaskStatus.Completed;
                }
                else
                {
                    Info.Status = TaskStatus.Failed;
                    Info.StatusText = "No response received from device.";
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

        /// <summary>
        /// By default any non-empty body is accepted.
        /// </summary>
        protected virtual bool ResponseStringValid(string responseString)
        {
            return !String.IsNullOrEmpty(responseString);
        }
    }
}
