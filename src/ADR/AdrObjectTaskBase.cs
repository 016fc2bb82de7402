using System;
using Tormera.Common;
using Tormera.Devices.DataCollection.Common;

namespace Tormera.Devices.DataCollection.ADR
{
    /// <summary>
    /// Sends one get or set request about Setting and waits, with retries, for the recorder's
    /// answer: the object's data, the status of a set, or a refusal of the object.
    /// </summary>
    public abstract class AdrObjectTaskBase : AdrTaskBase
    {
        protected AdrObjectTaskBase(IAdrListener listener, IAdrSend sendUsing) : base(listener, sendUsing)
        {
        }

        /// <summary>
        /// The object, wrapped in the ids that lead to it. A get decodes the reply into it.
        /// </summary>
        public IAdrObject Setting { get; set; }

        /// <summary>
        /// True when the recorder refused the object rather than failing to answer.
        /// </summary>
        public bool OperationNotSupported { get; private set; }

        protected abstract SetupObjectDirection Direction { get; }

        protected override void InternalTrigger(object commandParameters)
        {
            VerifyRequiredProperties();
            OperationNotSupported = false;
            Listener.OnSetupObjectData += HandleObjectData;
            Listener.OnSetSetupObjectResponse += HandleStatus;
            Listener.OnNegack += HandleNegack;
            RetryBadMessagesOfType("I");
            try
            {
                SendMessageWithRetries();
            }
            finally
            {
                Listener.OnSetupObjectData -= HandleObjectData;
                Listener.OnSetSetupObjectResponse -= HandleStatus;
                Listener.OnNegack -= HandleNegack;
                RemoveMessageHandling();
            }
        }

        protected override void PerformSend()
        {
            if (Direction == SetupObjectDirection.Get)
            {
                Send.GetSetupObject(Setting.GetEncodedId());
            }
            else
            {
                Send.SendSetupObject(Setting.GetEncodedValue(), SetupObjectDirection.Set);
            }
        }

        /// <summary>
        /// Data for another object, such as a late reply to an earlier request, fails the id check
        /// of DecodeValue and is not taken as the answer.
        /// </summary>
        private void HandleObjectData(object sender, EventArgs<byte[]> e)
        {
            if (InternalTaskState != ADRTaskState.WaitingForResponse || Direction != SetupObjectDirection.Get) return;
            try
            {
                Setting.DecodeValue(e.Value);
            }
            catch (InvalidOperationException exception)
            {
                Logger.Debug("Setup object data for another object was ignored.", exception);
                return;
            }

            Info.Status = TaskStatus.Completed;
            InternalTaskState = ADRTaskState.ResponseReceived;
        }

        /// <summary>
        /// Answers a set with its outcome. To a get it is the recorder's refusal of the object.
        /// </summary>
        private void HandleStatus(object sender, AdrSetObjectStatusEventArgs e)
        {
            if (InternalTaskState != ADRTaskState.WaitingForResponse) return;
            if (Direction == SetupObjectDirection.Set)
            {
                OperationNotSupported = !e.Success;
                Info.Status = e.Success ? TaskStatus.Completed : TaskStatus.Failed;
                InternalTaskState = ADRTaskState.ResponseReceived;
            }
            else
            {
                Refuse();
            }
        }

        private void HandleNegack(object sender, CommunicationEventArgs e)
        {
            if (InternalTaskState != ADRTaskState.WaitingForResponse) return;
            Refuse();
        }

        private void Refuse()
        {
            OperationNotSupported = true;
            Info.Status = TaskStatus.Failed;
            InternalTaskState = ADRTaskState.NegackReceived;
        }
    }
}
