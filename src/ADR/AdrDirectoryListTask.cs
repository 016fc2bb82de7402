/*
 * Runs a directory listing on an ADR device as a task. It sends a new-directory request, then asks
 * for entries one at a time until the device reports end of directory, stops answering or rejects
 * a request, the task is aborted, or too many bad entries arrive. Listener handlers for entries,
 * bad entries, end of directory and negative acknowledgements set a private state, which the
 * send-and-wait loops in DoNewDirectory and DoNextEntry read after each attempt. PerformSend
 * invokes whichever request function those loops stored last. Good entries are counted and passed
 * on through OnDirectoryEntry, and the final state decides the task's status and text.
 */
using System;
using System.Globalization;
using System.Windows.Forms;
using log4net;
using Tormera.Common;
using Tormera.Devices.DataCollection.Common;
using Tormera.Devices.DataCollection.Tasks;

namespace Tormera.Devices.DataCollection.ADR
{
    public class AdrDirectoryListTask : AdrTaskBase, IDirectoryListTask
    {
        private readonly ILog _logger = LogManager.GetLogger(typeof(AdrDirectoryListTask));

        /// <summary>
        /// Sent with the new-directory request: attributes that must be set on a listed file.
        /// </summary>
        private FileAttribute _attributesSet;
        /// <summary>
        /// Attributes that must be cleared on a listed file.
        /// </summary>
        private FileAttribute _attributesCleared;
        private DirectoryTaskState _state;
        private long _entryNumber;
        /// <summary>
        /// The bad-entry count at which DoNextEntry stops asking for more entries.
        /// </summary>
        private const int MaxBadFiles = 250;
        private int _badFileCount;
        /// <summary>
        /// Stored before each send so PerformSend issues the matching request.
        /// </summary>
        private Func<bool> _sendFunction;

        public event EventHandler OnEndOfDirectory;
        public event EventHandler<DirectoryEntryEventArgsBase> OnDirectoryEntry;

        /// <summary>
        /// InitInfo throws if Info is null. Listener handlers are hooked up only when a listener
        /// exists.
        /// </summary>
        public AdrDirectoryListTask(IAdrListener listener, IAdrSend sendUsing, FileTypeFlag typesOfFiles = FileTypeFlag.AllFiles, FileAttribute attributesSet = FileAttribute.AllAttributes, FileAttribute attributesCleared = FileAttribute.AllAttributes) : base(listener, sendUsing)
        {
            SelectedFileTypes = typesOfFiles;
            _attributesSet = attributesSet;
            _attributesCleared = attributesCleared;

            _state = DirectoryTaskState.Initializing;

            // override display properties:
            InitInfo();

            // register delegates:
            if (Listener != null)
            {
                Listener.OnDirectoryEntry += ListenerOnDirectoryEntry;
                Listener.OnBadDirectoryEntry += ListenerOnBadDirectoryEntry;
                Listener.OnEndOfDirectory += ListenerOnEndOfDirectory;
                Listener.OnNegack += ListenerOnNegack;
                RetryBadMessagesOfType(new[] { "N", "X" });
            }
        }

        /// <summary>
        /// Counts the bad entry. DoNextEntry then decides whether to keep going or stop at
        /// MaxBadFiles.
        /// </summary>
        private void ListenerOnBadDirectoryEntry(object sender, EventArgs e)
        {
            _badFileCount++;
            _state = DirectoryTaskState.BadEntryReceived;
            InternalTaskState = ADRTaskState.ResponseReceived;
        }

        protected override ILog Logger => _logger;

        private void InitInfo()
        {
            if (Info == null)
            {
                throw new ArgumentNullException(nameof(TaskInfo), "Info property not set.");
            }

            Info.UseDefaultStatusText = false;
            Info.Name = Common.Resource.DIR_NAME;
            Info.Description = Common.Resource.DIR_DESCRIPTION;
            Info.ProgressPercent = 0;
            Info.Status = TaskStatus.Pending;
        }

        public FileTypeFlag SelectedFileTypes { get; set; }

        public FileAttributeFlag SelectedFileAttributes
        {
            get
            {
                // Maps the request masks to flags. For example, New in the set mask gives
                // New|Current, and New in the cleared mask gives Old.
                var fileAttributes = FileAttributeFlag.None;

                if ((_attributesSet & FileAttribute.New) != 0)
                {
                    fileAttributes |= FileAttributeFlag.New | FileAttributeFlag.Current;
                }

                if ((_attributesCleared & FileAttribute.New) != 0)
                {
                    fileAttributes |= FileAttributeFlag.Old;
                }

                return fileAttributes;
            }

            set
            {
                // Rebuilds both masks from New alone, discarding any other attribute bits passed
                // to the constructor.
                _attributesSet = FileAttribute.None;
                _attributesCleared = FileAttribute.None;

                if ((value & (FileAttributeFlag.New | FileAttributeFlag.Current)) != 0)
                {
                    _attributesSet |= FileAttribute.New;
                }

                if ((value & FileAttributeFlag.Old) != 0)
                {
                    _attributesCleared |= FileAttribute.New;
                }

                // ReSharper disable BitwiseOperatorOnEnumWihtoutFlags
                var common = _attributesSet & _attributesCleared;

                // A bit required both set and cleared is dropped from both. For example, New|Old
                // gives New in both masks, and then neither mask, so newness is not filtered.
                _attributesSet &= ~common;
                _attributesCleared &= ~common;
            }
        }

        public event EventHandler<StatusEventArgs> OnStatusUpdate;

        protected override void InternalTrigger(object commandParameters)
        {
            VerifyRequiredProperties();

            // Anything other than null or a CancellationTokenSource throws before any message is
            // sent.
            if (commandParameters != null && !(commandParameters is System.Threading.CancellationTokenSource))
            {
                throw new ArgumentException($"Command parameters should have been null or a CancellationTokenSource. It was actually a {commandParameters?.GetType()?.Name}", nameof(commandParameters));
            }

            CancellationTokenSource = commandParameters as System.Threading.CancellationTokenSource ?? new System.Threading.CancellationTokenSource();

            var start = Environment.TickCount;

            Info.ProgressPercent = 0;
            _entryNumber = 0;
            _badFileCount = 0;

            // send the request for a new directory:
            Info.ProgressPercent = 33;
            if (DoNewDirectory())
            {
                Info.ProgressPercent = 66;
                // Ends once DoNextEntry returns false. DoEvents keeps the message pump running
                // between entries.
                while (DoNextEntry())
                {
                    Application.DoEvents();
                }
            }

            // finalize the task:
            Info.ProgressPercent = 100;
            // Only EndOfDirectory succeeds, with the no-files text when no good entry arrived.
            // Rejected and BadEntryReceived fall to the default failure text.
            switch (_state)
            {
                case DirectoryTaskState.EndOfDirectory:
                    Info.Status = TaskStatus.SuccessfulCompletion;
                    Info.StatusText = _entryNumber == 0 ? Common.Resource.DIR_NO_FILES : Common.Resource.DIR_SUCCESS;
                    break;
                case DirectoryTaskState.NoResponse:
                    Info.StatusText = Common.Resource.NO_RESPONSE;
                    Info.Status = TaskStatus.Failed;
                    break;
                case DirectoryTaskState.Canceled:
                    Info.StatusText = Common.Resource.TASK_ABORTED;
                    Info.Status = TaskStatus.Failed;
                    break;
                default:
                    Info.StatusText = Common.Resource.DIR_FAIL;
                    Info.Status = TaskStatus.Failed;
                    break;
            }

            // One warning reports the total bad-entry count, and only if there is a subscriber.
            if (_badFileCount > 0 && OnStatusUpdate != null)
            {
                var statusEventArgs = new StatusEventArgs("AdrProtocol", "BadDirectoryEntries", DateTime.Now, StatusLevel.Warning)
                {
                    Parameters = _badFileCount.ToString(CultureInfo.CurrentCulture),
                };
                OnStatusUpdate.Invoke(this, statusEventArgs);
            }

            // Done is set here only when there is no parent protocol task.
            if (ParentProtocolTask == null)
            {
                Info.Done = true;
            }

            var end = Environment.TickCount;
            var total = end - start;
            _logger.DebugFormat("AdrDirectoryListTask.InternalTrigger took {0} milliseconds.", total);
        }

        protected override bool WaitingForResponse()
        {
            // An abort forces Canceled, which ends both send loops at their next check.
            if (AbortRequested)
            {
                _state = DirectoryTaskState.Canceled;
            }

            // Only the two requested states keep a loop waiting; any state set by a listener
            // handler ends it.
            switch (_state)
            {
                case DirectoryTaskState.EntryRequested:
                case DirectoryTaskState.OpenRequested:
                    return true;
            }

            return false;
        }

        private enum DirectoryTaskState
        {
            Initializing,
            OpenRequested,
            EntryRequested,
            BadEntryReceived,
            EntryReceived,
            EndOfDirectory,
            Canceled,
            NoResponse,
            Rejected
        }

        private bool DoNewDirectory()
        {
            var attempt = 1;
            // Allows MessageRetries + 1 sends in total. For example, with MessageRetries 2 there
            // are up to 3 sends, raising retry events 1 and 2.
            var maxAttempts = MessageRetries + 1;
            var success = false;

            _logger.DebugFormat("{0}: DoNewDirectory().", Environment.TickCount);

            _state = DirectoryTaskState.OpenRequested;
            Info.StatusText = Common.Resource.DIR_NEW_LIST;
            while (WaitingForResponse()
                && attempt <= maxAttempts)
            {
                if (attempt > 1)
                {
                    RaiseMessageRetryEvent(this, attempt - 1);
                }

                _sendFunction = RequestNewDirectory;
                // Reset before each send, so a reply handler moves the state on and ends the loop;
                // with no reply the state stays and another attempt runs.
                _state = DirectoryTaskState.OpenRequested;
                SendMessageWaitForReplyWithTimeout();
                attempt++;
            }

            // The first entry answers the open request. A bad first entry moves straight on to the
            // next one. A state still OpenRequested after every attempt becomes NoResponse. End of
            // directory, rejection and cancel return false and leave the state for
            // InternalTrigger.
            switch (_state)
            {
                case DirectoryTaskState.EntryReceived:
                    success = true;
                    break;
                case DirectoryTaskState.BadEntryReceived:
                    success = DoNextEntry();
                    break;
                case DirectoryTaskState.OpenRequested:
                    _state = DirectoryTaskState.NoResponse;
                    break;
            }

            return success;
        }

        private bool DoNextEntry()
        {
            var attempt = 1;
            var maxAttempts = MessageRetries + 1;
            var success = false;

            _logger.DebugFormat("{0}: DoNextEntry().", Environment.TickCount);

            _state = DirectoryTaskState.EntryRequested;
            // Shows the 1-based number of the entry being requested; after 3 good entries it shows
            // 4.
            Info.StatusText = string.Format(Common.Resource.DIR_ENTRY, _entryNumber + 1);
            while (WaitingForResponse()
                && attempt <= maxAttempts)
            {
                if (attempt > 1)
                {
                    RaiseMessageRetryEvent(this, attempt - 1);
                }

                _sendFunction = RequestNextDirectory;
                _state = DirectoryTaskState.EntryRequested;
                SendMessageWaitForReplyWithTimeout();
                attempt++;
            }

            switch (_state)
            {
                case DirectoryTaskState.BadEntryReceived:
                    // The 250th bad entry raises one error status. Because && short-circuits, no
                    // further request is sent, and the state stays BadEntryReceived, so the task
                    // fails.
                    if (_badFileCount >= MaxBadFiles && OnStatusUpdate != null)
                    {
                        var statusEventArgs =
                            new StatusEventArgs("AdrProtocol", "TooManyBadEntries", DateTime.Now, StatusLevel.Error);
                        OnStatusUpdate.Invoke(this, statusEventArgs);
                    }

                    // Below the limit, the next entry is requested recursively, adding one call
                    // frame per bad entry in a row.
                    success = _badFileCount < MaxBadFiles && DoNextEntry();
                    break;
                case DirectoryTaskState.EntryReceived:
                    success = true;
                    break;
                case DirectoryTaskState.EntryRequested:
                    // No handler fired on any attempt.
                    _state = DirectoryTaskState.NoResponse;
                    break;
            }

            return success;
        }

        protected override void PerformSend()
        {
            _sendFunction?.Invoke();
        }

        private bool RequestNewDirectory()
        {
            return Send.SendNewDirectoryRequest(SelectedFileTypes, _attributesSet, _attributesCleared);
        }

        private bool RequestNextDirectory()
        {
            return Send.SendNextDirectoryRequest();
        }

        private void ListenerOnDirectoryEntry(object sender, DirectoryEntryEventArgsBase e)
        {
            _state = DirectoryTaskState.EntryReceived;
            _entryNumber++;

            OnDirectoryEntry.Raise(this, e);
            InternalTaskState = ADRTaskState.ResponseReceived;
        }

        private void ListenerOnEndOfDirectory(object sender, EventArgs e)
        {
            // The outward event is raised before the state changes to EndOfDirectory.
            OnEndOfDirectory.Raise(this, e);
            _state = DirectoryTaskState.EndOfDirectory;
            InternalTaskState = ADRTaskState.ResponseReceived;
        }

        private void ListenerOnNegack(object sender, CommunicationEventArgs e)
        {
            // A rejection ends the loops; InternalTrigger reports it with the default failure
            // text.
            _state = DirectoryTaskState.Rejected;
            InternalTaskState = ADRTaskState.ResponseReceived;
        }
    }
}
