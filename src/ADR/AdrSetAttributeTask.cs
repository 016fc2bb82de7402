/*
 * Changes file attributes on the recorder by walking FilesToChange and sending one set-attributes
 * request per entry, waiting for the listener's attribute reply before moving to the next entry.
 * The entry in progress is held in _current, which PerformSend reads to build the request and
 * HandleAttributes updates from the reply. Listener handlers are attached only for the length of
 * the loop and are detached in a finally block even if a send throws. When the loop finishes, the
 * task is Completed only if every entry reached ResponseReceived, and OnFileAttributesComplete is
 * then raised.
 */
using System;
using System.Collections.Generic;
using log4net;
using Tormera.Common;
using Tormera.Devices.DataCollection.Common;
using Tormera.Devices.DataCollection.Tasks;

namespace Tormera.Devices.DataCollection.ADR
{
    /// <summary>
    /// Sets and clears the attributes of each listed file on the recorder, one file at a time.
    /// A file the recorder refuses is reported in the status and the others are still changed.
    /// </summary>
    public class AdrSetAttributeTask : AdrTaskBase, IChangeAttributeTask
    {
        private readonly ILog _logger = LogManager.GetLogger(typeof(AdrSetAttributeTask));
        /// <summary>
        /// The entry being sent or awaited; InternalTrigger sets it before each send so that
        /// PerformSend and HandleAttributes both work on the same file.
        /// </summary>
        private FileAttributeEntry _current;

        public AdrSetAttributeTask(IAdrListener listener, IAdrSend sendUsing) : base(listener, sendUsing)
        {
            FilesToChange = new List<FileAttributeEntry>();
        }

        public IList<FileAttributeEntry> FilesToChange { get; set; }

        public event FileAttributeChangeEventHandler OnFileAttributes;

        public event EventHandler OnFileAttributesComplete;

        protected override ILog Logger => _logger;

        protected override void InternalTrigger(object commandParameters)
        {
            VerifyRequiredProperties();
            Info.Name = Common.Resource.ATTRIBUTE_NAME;
            Info.Description = Common.Resource.ATTRIBUTE_DESCRIPTION;
            // Starts true, so an empty FilesToChange ends Completed; any entry that does not end
            // in ResponseReceived turns it false for good.
            var allChanged = true;
            // Attached before the first send, so replies to it reach this task.
            Listener.OnFileAttributes += HandleAttributes;
            Listener.OnNegack += ProcessNegackAsTaskFailure;
            RetryBadMessagesOfType("A");
            try
            {
                foreach (var entry in FilesToChange)
                {
                    _current = entry;
                    Info.StatusText = string.Format(Common.Resource.ATTRIBUTE_PROGRESS, entry.File.FileName);
                    SendMessageWithRetries();
                    // With three entries where the second is refused, this gives true, false,
                    // false, so the task fails, yet the third entry is still sent.
                    allChanged &= InternalTaskState == ADRTaskState.ResponseReceived;
                }
            }
            finally
            {
                // Detaching here stops the shared listener from calling into this task after it
                // ends, even when a send throws.
                Listener.OnFileAttributes -= HandleAttributes;
                Listener.OnNegack -= ProcessNegackAsTaskFailure;
                RemoveMessageHandling();
            }

            Info.Status = allChanged ? TaskStatus.Completed : TaskStatus.Failed;
            Info.StatusText = allChanged ? Common.Resource.ATTRIBUTE_SUCCESS : Common.Resource.ATTRIBUTE_FAIL;
            OnFileAttributesComplete.Raise(this);
        }

        protected override void PerformSend()
        {
            var file = _current.File;
            Send.SendSetFileAttributes(file.FileName, Convert.ToByte(file.MediaName), _current.AttributesSet, _current.AttributesCleared);
        }

        /// <summary>
        /// The recorder answers with the attributes the file has now, which the entry takes on.
        /// </summary>
        private void HandleAttributes(object sender, AdrFileAttributesEventArgs e)
        {
            // A reply that comes when no request is pending, such as one arriving late after a
            // timeout, is ignored and cannot mark an entry.
            if (InternalTaskState != ADRTaskState.WaitingForResponse) return;
            // Only the New flag is copied back to the file; the other returned attributes are not
            // stored.
            _current.File.IsNew = (e.NewFileAttributes & FileAttribute.New) != 0;
            OnFileAttributes?.Invoke(this, _current.File);
            InternalTaskState = ADRTaskState.ResponseReceived;
        }
    }
}
