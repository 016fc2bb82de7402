/*
 * Fetches the device's file listing as XML from /data and turns each file element into an
 * Adr6000DirectoryEntryEventArgs. OnDirectoryEntry is raised for entries that match
 * SelectedFileTypes and fall after the date cut-off. The task reads "HttpTransfer", "DeviceName"
 * and "CollectFilesSince" from the shared context. On success it stores the time the request was
 * made under "DirectoryRetrievedAt". A parse error in the XML or in a size, type or date attribute
 * fails the whole listing, and OnEndOfDirectory is raised afterwards in every case.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Xml;
using log4net;
using Tormera.Common;
using Tormera.Communications;
using Tormera.Devices.DataCollection.Common;
using Tormera.Devices.DataCollection.Tasks;
using Tormera.Protocol;

// ReSharper disable once CheckNamespace
namespace Tormera.Devices.DataCollection.ADR6000
{
    public class Adr6000DirectoryListTask : TaskBase, IDirectoryListTask
    {
        public event EventHandler OnEndOfDirectory;


        public event EventHandler<DirectoryEntryEventArgsBase> OnDirectoryEntry;
        private readonly ILog _logger = LogManager.GetLogger(typeof (Adr6000DirectoryListTask));
        private readonly IContext _myContext;

        public Adr6000DirectoryListTask(IContext context)
        {
            _myContext = context;
        }

        protected override void InternalTrigger(object commandParameters)
        {
            // Only null or a CancellationTokenSource is accepted; the source is not used further
            // in this method.
            if (commandParameters != null && !(commandParameters is CancellationTokenSource))
            {
                throw new ArgumentException(
                    "Command parameters should have been null or a CancellationTokenSource. It was actually a " +
                    commandParameters?.GetType()?.Name, nameof(commandParameters));
            }

            var connection = _myContext.GetValue("HttpTransfer") as IHttpTransfer;
            var url = $"http://{_myContext.GetValue("DeviceName")}/data";
            // A missing "CollectFilesSince" value (null) converts to DateTime.MinValue, which
            // makes every dated file new.
            var considerAllNewIfLaterThan = Convert.ToDateTime(_myContext.GetValue("CollectFilesSince"), CultureInfo.InvariantCulture);
            // Two cut-offs are kept. considerAllNewIfLaterThan decides IsNew, while
            // collectIfLaterThan decides whether an entry is reported at all.
            var collectIfLaterThan = considerAllNewIfLaterThan;

            // With the Old flag set, files of a selected type are reported whatever their age,
            // while IsNew still uses the stored cut-off.
            if ((SelectedFileAttributes & FileAttributeFlag.Old) != 0)
            {
                collectIfLaterThan = DateTime.MinValue;
                RaiseStatusUpdate(ADR6000Resources.RequestingAll);
            }
            else
            {
                RaiseStatusUpdate(string.Format(ADR6000Resources.RequestingFilesSince, collectIfLaterThan));
            }
            
            if (connection != null)
            {
                // Taken before the request is sent, and saved to the context only if the listing
                // parses.
                var timeRetrieved = DateTime.UtcNow;
                var result = connection.RetrieveUrlByHttp(url);
                var directory = result.Data;

                try
                {
                    var xmlDocument = new XmlDocument();
                    xmlDocument.LoadXml(directory);

                    // With no subscriber the file nodes are never read, so bad attributes cannot
                    // fail the task; only the XML itself is checked.
                    if (OnDirectoryEntry != null)
                    {
                        var list = xmlDocument.SelectNodes("/directory/file");
                        if (list != null)
                        {
                            foreach (XmlNode node in list)
                            {
                                var directoryEntry = GetEntryForNode(node, considerAllNewIfLaterThan);
                                // The entry's type must share at least one bit with
                                // SelectedFileTypes; left at zero, nothing is reported.
                                if ((directoryEntry.FileType & SelectedFileTypes) != 0)
                                {
                                    // The comparison is strict: a file stamped exactly at the
                                    // cut-off is skipped and only logged.
                                    if (directoryEntry.FileTimeStamp > collectIfLaterThan)
                                    {
                                        OnDirectoryEntry(this, directoryEntry);
                                    }
                                    else
                                    {
                                        _logger.DebugFormat(ADR6000Resources.IgnoreTooOld, directoryEntry.UniqueKey,
                                            directoryEntry.FileTimeStamp);
                                    }
                                }
                            }
                        }
                    }


                    Info.Status = TaskStatus.Completed;
                    // Stored only on this success path, after every entry has been raised.
                    _myContext.SetValue("DirectoryRetrievedAt", timeRetrieved);
                }
                catch (Exception exception) when (exception is XmlException || exception is FormatException || exception is OverflowException || exception is ArgumentException)
                {
                    // A bad size, type or date attribute fails the listing the same way as bad XML.
                    _logger.Debug("Directory returned was not the correct format.", exception);
                    // The raw body is logged so a malformed listing can be inspected.
                    _logger.DebugFormat("Response to directory request was : {0}", directory);
                    Info.StatusText = ADR6000Resources.InvalidDirectory;
                    Info.Status = TaskStatus.Failed;
                }
            }
            else
            {
                Info.Status = TaskStatus.Failed;
                Info.StatusText = ADR6000Resources.UnsupportedConnectionType;
            }

            // Raised on success, on parse failure and with no connection alike, so listeners can
            // rely on it to mark the end.
            if (OnEndOfDirectory != null)
            {
                OnEndOfDirectory(this, EventArgs.Empty);
            }
        }

        protected override void OnMessageTimeout()
        {
        }

        /// <summary>
        /// Attributes are matched by name, and unknown ones are ignored. A missing attribute keeps
        /// its default: an empty name, size 0, type Other and a default DateTime. IsNew is set when
        /// the modified time is strictly after the cut-off or when the entry reports IsCurrent.
        /// </summary>
        private Adr6000DirectoryEntryEventArgs GetEntryForNode(XmlNode node,  System.DateTime considerNewIfLaterThan)
        {
            var name = string.Empty;
            long size = 0;
            var fileType = FileTypeFlag.Other;
            DateTime dateModified = default(DateTime);

            foreach (XmlAttribute attribute in node.Attributes)
            {
                switch (attribute.Name)
                {
                    case "url":
                        name = attribute.InnerText;
                        break;
                    case "size":
                        size = long.Parse(attribute.InnerText);
                        break;
                    case "type":
                        // Parsing ignores case; an unknown type name throws ArgumentException,
                        // which the trigger catches and treats as an invalid directory.
                        fileType = (FileTypeFlag) Enum.Parse(typeof (FileTypeFlag), attribute.InnerText, true);
                        break;
                    case "modified":
                        dateModified = DateTime.Parse(attribute.InnerText, CultureInfo.InvariantCulture);
                        break;
                    default:
                        // Nothing
                        break;
                }
            }

            // A missing type attribute, or one that parses to Other, falls back to the file name's
            // extension.
            if (fileType == FileTypeFlag.Other)
            {
                fileType = DetermineFileTypeFromUrl(name);
            }

            var result = new Adr6000DirectoryEntryEventArgs(name, size, fileType, dateModified);
            if (dateModified > considerNewIfLaterThan || result.IsCurrent) result.IsNew = true;
            return result;
        }

        /// <summary>
        /// For example, "/logs/run.csv" gives ".csv", dot included, for the extension lookup. A
        /// name with no dot, or whose only dot is its first character, stays Other.
        /// </summary>
        private static FileTypeFlag DetermineFileTypeFromUrl(string url)
        {
            var fileType = FileTypeFlag.Other;

            var position = url.LastIndexOf('.');
            if (position > 0)
            {
                var extension = url.Substring(position);
                fileType = extension.GetFileTypeFromExtension();
            }

            return fileType;
        }

        public event EventHandler<StatusEventArgs> OnStatusUpdate;

        private void RaiseStatusUpdate(string message)
        {
            // Stamped with local time.
            OnStatusUpdate.Raise(this, new StatusEventArgs(message, DateTime.Now), true);
        }

        public FileTypeFlag SelectedFileTypes { get; set; }

        public FileAttributeFlag SelectedFileAttributes { get; set; }
    }
}
