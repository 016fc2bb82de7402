/*
 * Sends a close request to the device for each file in FilesToClose. Each request is a fixed
 * 39-byte buffer carrying the media number and the ASCII file name, and it goes out through a
 * child AdrSetupObjTask that runs in line with this task's retry count, timeout, Listener and
 * Send. The child's retries are re-raised as this task's own retry events. Only when this task has
 * no parent does it mark Info done and raise OnFileClosed for each file; OnFileCloseComplete
 * follows the whole loop. FilesToClose must be set before the task is triggered, since the loop
 * reads it directly.
 */
using System.Collections.Generic;
using Tormera.Common;
using Tormera.Devices.DataCollection.Common;
using Tormera.Devices.DataCollection.Tasks;
using Tormera.Protocol;

namespace Tormera.Devices.DataCollection.ADR
{
    public class AdrCloseFileTask : AdrTaskBase, ICloseFileTask
    {
        private readonly log4net.ILog _logger = log4net.LogManager.GetLogger(typeof (AdrCloseFileTask));

        /// <summary>
        /// Parameterized Constructor
        /// </summary>
        /// <param name="listener"> Reference to listener</param>
        /// <param name="sendUsing"> Send using reference delegate</param>
        public AdrCloseFileTask(IAdrListener listener, IAdrSend sendUsing)
            : base(listener, sendUsing)
        {
        }

        public IList<IDirectoryEntryEventArgs> FilesToClose { get; set; }

        protected override void InternalTrigger(object commandParameters)
        {
            foreach (var file in FilesToClose)
            {
                _logger.DebugFormat("Attempting to close file {0} on media {1}", file.FileName, file.MediaName);
                var filename = file.FileName;
                // Names longer than MAX_FILENAME_LEN are cut to that many characters. Shorter
                // names leave the remaining request bytes at their default zero.
                var length = filename.Length < Constants.MAX_FILENAME_LEN ? filename.Length : Constants.MAX_FILENAME_LEN;
                var requestBytes = new byte[39];
                requestBytes[0] = 0x0d;
                requestBytes[1] = 0x25;
                requestBytes[2] = 0x01;
                requestBytes[3] = 0x23;
                requestBytes[4] = System.Convert.ToByte(file.MediaName);

                // The name bytes start at index 5, after the four fixed leading bytes and the
                // media byte at index 4.
                System.Text.Encoding.ASCII.GetBytes(filename, 0, length, requestBytes, 5);

                var setupFileTask = new AdrSetupObjTask(SetupObjectDirection.Set, requestBytes, Info, Listener, Send);
                // The child runs in line during Execute, so subscribing first lets its retries
                // surface at once as this task's retry events.
                setupFileTask.OnMessageRetry += PropagateMessageRetry;
                setupFileTask.MessageRetries = MessageRetries;
                setupFileTask.MessageTimeout = MessageTimeout;
                setupFileTask.ParentProtocolTask = this;
                setupFileTask.Execute();
                // Under a parent task, neither Info.Done nor OnFileClosed is set here for the
                // file.
                if (ParentProtocolTask == null)
                {
                    Info.Done = true;
                    FileClosed(file);
                }
            }
            // Raised once after every entry has been sent, whether or not a parent exists.
            OnFileCloseComplete.Raise(this);
        }

        void PropagateMessageRetry(object sender, MessageRetryEventArgs e)
        {
            RaiseMessageRetryEvent(this, e.RetryNumber);
        }
        protected override log4net.ILog Logger
        {
            get { return _logger; }
        }

        public event System.EventHandler<IDirectoryEntryEventArgs> OnFileClosed;

        void FileClosed(IDirectoryEntryEventArgs e)
        {
            var handler = OnFileClosed;
            if (handler != null) handler(this, e);
        }
        public event System.EventHandler OnFileCloseComplete;
    }

}
