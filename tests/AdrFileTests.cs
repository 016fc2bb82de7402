/*
 * Drives the AdrDevice file tasks over the channel of a StandInRecorder, whose Files list both
 * seeds the recorder's storage and shows how it changed. Each test gets a fresh recorder and
 * device, and Connect joins the two. The test builds a task by interface with GetCommand, hooks
 * its events into local lists and runs Execute. It then checks what the events carried and how the
 * recorder's files changed. Several tests first list with the List helper and feed those entries
 * into a second task, so the listing has to come before the task that acts on its entries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Tormera.Common;
using Tormera.Common.Gui.ViewModel;
using Tormera.Devices.DataCollection.ADR;
using Tormera.Devices.DataCollection.Common;
using Tormera.Devices.DataCollection.Properties;
using Tormera.Devices.DataCollection.Stubs;
using Tormera.Devices.DataCollection.Tasks;
using Xunit;

namespace Tormera.Devices.DataCollection.Tests
{
    public class AdrFileTests
    {
        /// <summary>
        /// The assertions below rely on three seeded files in this order: S0001_261201.BIN (1300
        /// bytes, new and deletable), S0001_261201.LOG (not new) and S0001_261202.BIN (700 bytes,
        /// flagged current).
        /// </summary>
        private readonly StandInRecorder _recorder = new StandInRecorder();
        private readonly AdrDevice _device;

        public AdrFileTests()
        {
            // Connect gives a new AdrDevice the recorder's channel and opens the channel.
            _device = AdrLinkTests.Connect(_recorder);
        }

        /// <summary>
        /// Runs a full listing with the default selection and returns the entries in order. The
        /// task itself is handed back through out.
        /// </summary>
        private List<DirectoryEntryEventArgsBase> List(out IDirectoryListTask task)
        {
            var entries = new List<DirectoryEntryEventArgsBase>();
            task = _device.GetCommand<IDirectoryListTask>();
            task.OnDirectoryEntry += (s, e) => entries.Add(e);
            task.Execute(null);
            return entries;
        }

        [Fact]
        public void TheDirectoryListsEachFileThenEnds()
        {
            var ended = 0;
            var task = _device.GetCommand<IDirectoryListTask>();
            var entries = new List<DirectoryEntryEventArgsBase>();
            task.OnDirectoryEntry += (s, e) => entries.Add(e);
            task.OnEndOfDirectory += (s, e) => ended++;
            task.Execute(null);

            Assert.Equal(TaskStatus.SuccessfulCompletion, task.Info.Status);
            // OnEndOfDirectory fires exactly once for the whole listing.
            Assert.Equal(1, ended);
            // There is one entry per recorder file, in the recorder's own order.
            Assert.Equal(_recorder.Files.Select(f => f.Name), entries.Select(e => e.FileName));
            var first = (AdrDirectoryEntryEventArgs) entries[0];
            Assert.Equal(FileTypeFlag.Bin, first.FileType);
            Assert.Equal(1300, first.FileSize);
            Assert.Equal(new DateTime(2026, 12, 1, 8, 30, 10), first.FileTimeStamp);
            // The first file carries both Deletable and New, and it reports IsNew.
            Assert.Equal(FileAttribute.Deletable | FileAttribute.New, first.FileAttributes);
            Assert.True(first.IsNew);
            // The third entry, S0001_261202.BIN, is the one flagged current.
            Assert.True(entries[2].IsCurrent);
        }

        [Fact]
        public void OnlyTheSelectedNewFilesAreListed()
        {
            var task = _device.GetCommand<IDirectoryListTask>();
            // With only New selected, the LOG file, which is not new, is left out and the two BIN
            // files remain.
            task.SelectedFileAttributes = FileAttributeFlag.New;
            var entries = new List<DirectoryEntryEventArgsBase>();
            task.OnDirectoryEntry += (s, e) => entries.Add(e);
            task.Execute(null);
            Assert.DoesNotContain(entries, e => e.FileType == FileTypeFlag.Log);
            Assert.Equal(2, entries.Count);
        }

        [Fact]
        public void AMalformedEntryIsCountedAndSkipped()
        {
            // MalformedEntries sets how many bad entries the recorder includes. The listing skips
            // the bad one and still succeeds with the three good files. It raises one
            // BadDirectoryEntries status whose parameter is the count, "1".
            _recorder.MalformedEntries = 1;
            var statuses = new List<StatusEventArgs>();
            var task = _device.GetCommand<IDirectoryListTask>();
            ((AdrDirectoryListTask) task).OnStatusUpdate += (s, e) => statuses.Add(e);
            var entries = new List<DirectoryEntryEventArgsBase>();
            task.OnDirectoryEntry += (s, e) => entries.Add(e);
            task.Execute(null);

            Assert.Equal(3, entries.Count);
            Assert.Equal(TaskStatus.SuccessfulCompletion, task.Info.Status);
            Assert.Equal("BadDirectoryEntries", statuses.Single().MessageKey);
            Assert.Equal("1", statuses.Single().Parameters);
        }

        [Fact]
        public void TheListingStopsAfterTooManyMalformedEntries()
        {
            _recorder.MalformedEntries = 300;
            var statuses = new List<StatusEventArgs>();
            var task = _device.GetCommand<IDirectoryListTask>();
            ((AdrDirectoryListTask) task).OnStatusUpdate += (s, e) => statuses.Add(e);
            task.Execute(null);

            Assert.Equal(TaskStatus.Failed, task.Info.Status);
            Assert.Contains(statuses, e => e.MessageKey == "TooManyBadEntries" && e.Level == StatusLevel.Error);
            // 300 minus the 50 left gives the 250 malformed entries the recorder handed out before
            // the listing stopped with TooManyBadEntries at Error level.
            Assert.Equal(50, _recorder.MalformedEntries);
        }

        [Fact]
        public void TheCurrentFileOfEachSelectedTypeIsReported()
        {
            var task = _device.GetCommand<ICurrentFilesTask>();
            task.SelectedFileTypes = FileTypeFlag.Bin | FileTypeFlag.Log;
            var entries = new List<DirectoryEntryEventArgsBase>();
            task.OnDirectoryEntry += (s, e) => entries.Add(e);
            task.Execute(null);
            // This task ends as TaskStatus.Done, where the listing ends as SuccessfulCompletion.
            Assert.Equal(TaskStatus.Done, task.Info.Status);
            // Only one seeded file is current, so asking for two types still yields a single
            // entry.
            Assert.Equal("S0001_261202.BIN", entries.Single().FileName);
        }

        [Fact]
        public void ListedFilesAreDownloadedWholeAndBadOnesReportedInvalid()
        {
            // The added file has no Data set. It is listed like the others and is then reported as
            // ZeroLength.
            _recorder.Files.Add(new StandInFile { Name = "EMPTY.BIN" });
            var entries = List(out _);
            // The LOG file is removed after the listing but before the download, so its request is
            // refused and it is reported as NegackFromADR while the others still download.
            _recorder.Files.RemoveAll(f => f.Name == "S0001_261201.LOG");

            var task = _device.GetCommand<IMultipleFileDownloadTask>();
            task.Files = entries.Cast<IDirectoryEntryEventArgs>().ToList();
            var downloaded = new Dictionary<string, byte[]>();
            var invalid = new List<Tuple<string, InvalidFileReason>>();
            var progress = new List<ProgressEventArgs>();
            task.OnFileDownloaded += (s, e) => downloaded[e.FileName] = e.TheFile.ToArray();
            task.OnFileInvalid += (s, reason, e) => invalid.Add(Tuple.Create(e.FileName, reason));
            task.OnProgressUpdate += (s, e) => progress.Add(e);
            task.Execute(null);

            Assert.Equal(_recorder.Files[0].Data, downloaded["S0001_261201.BIN"]);
            Assert.Equal(700, downloaded["S0001_261202.BIN"].Length);
            Assert.Contains(Tuple.Create("S0001_261201.LOG", InvalidFileReason.NegackFromADR), invalid);
            Assert.Contains(Tuple.Create("EMPTY.BIN", InvalidFileReason.ZeroLength), invalid);
            // Invalid files do not stop the task, which still ends as Success.
            Assert.Equal(TaskStatus.Success, task.Info.Status);
            // The level-2 progress reaches 1300, the size of the first BIN.
            Assert.Contains(progress, p => p.Level == 2 && p.Current == 1300);
        }

        [Fact]
        public void ClosingAFileEndsItsRecording()
        {
            var current = List(out _).Single(e => e.IsCurrent);
            var task = _device.GetCommand<ICloseFileTask>();
            task.FilesToClose = new List<IDirectoryEntryEventArgs> { current };
            var closed = new List<IDirectoryEntryEventArgs>();
            task.OnFileClosed += (s, e) => closed.Add(e);
            task.Execute(null);
            // OnFileClosed hands back the very entry object that was passed in.
            Assert.Same(current, closed.Single());
            Assert.False(_recorder.Files.Single(f => f.Name == current.FileName).IsCurrent);
        }

        [Fact]
        public void DeletableFilesAreDeletedAndOthersRefused()
        {
            // Clearing the LOG file's attributes removes Deletable, so the task skips it.
            _recorder.Files[1].Attributes = FileAttribute.None;
            var task = _device.GetCommand<IDeleteFileTask>();
            task.FilesToDelete = List(out _).Cast<IDirectoryEntryEventArgs>().ToList();
            var deleted = new List<string>();
            var statusTexts = new List<string>();
            var complete = false;
            task.OnFileDeleted += (s, e) =>
            {
                deleted.Add(e.FileName);
                // StatusText is read inside the handler, so each item captures the text at the
                // moment that file was deleted.
                statusTexts.Add(task.Info.StatusText);
            };
            task.OnFilesDeleteComplete += (s, e) => complete = true;
            var progress = new DualProgressWithCancelViewModel();
            // The delete task writes its summary into the view model's Secondary description.
            task.Execute(progress);

            Assert.Equal(new[] { "S0001_261201.BIN", "S0001_261202.BIN" }, deleted);
            Assert.Equal("S0001_261201.LOG", _recorder.Files.Single().Name);
            Assert.Equal(new[] { "Deleted file S0001_261201.BIN.", "Deleted file S0001_261202.BIN." }, statusTexts);
            Assert.True(complete);
            // The two deleted files fill the completed-text template with 2.
            Assert.Equal(string.Format(Resources.AdrDeleteFileTask_DeleteOperationCompleted, 2), progress.Secondary.Description);
        }

        [Fact]
        public void CancellingADeleteStopsBeforeTheNextFile()
        {
            var task = _device.GetCommand<IDeleteFileTask>();
            task.FilesToDelete = List(out _).Cast<IDirectoryEntryEventArgs>().ToList();
            var progress = new DualProgressWithCancelViewModel();
            // Cancelling inside the first OnFileDeleted stops the task before the second file, so
            // one of the three files is gone.
            task.OnFileDeleted += (s, e) => progress.CancellationTokenSource.Cancel();
            task.Execute(progress);

            Assert.Equal(2, _recorder.Files.Count);
            // The cancelled text is filled with 1 deleted out of 3.
            Assert.Equal(string.Format(Resources.DeleteOperationCancelled, 1, 3), progress.Secondary.Description);
        }

        [Fact]
        public void AttributesAreChangedOnTheRecorderAndTheEntry()
        {
            var entry = List(out _)[0];
            var task = _device.GetCommand<IChangeAttributeTask>();
            // The entry adds Tagged and removes New, taking Deletable|New to Deletable|Tagged on
            // the recorder.
            task.FilesToChange = new List<FileAttributeEntry> { new FileAttributeEntry(entry, FileAttribute.Tagged, FileAttribute.New) };
            var changed = new List<IDirectoryEntryEventArgs>();
            task.OnFileAttributes += (s, e) => changed.Add(e);
            task.Execute(null);

            Assert.Equal(TaskStatus.Completed, task.Info.Status);
            Assert.Same(entry, changed.Single());
            // The listed entry object itself is updated, so its IsNew turns false.
            Assert.False(entry.IsNew);
            Assert.Equal(FileAttribute.Deletable | FileAttribute.Tagged, _recorder.Files[0].Attributes);
        }

        [Fact]
        public void AFileIsUploadedBlockByBlock()
        {
            // 1100 bytes whose values vary with position, so any reordered or dropped block
            // changes the uploaded data.
            var content = Enumerable.Range(0, 1100).Select(i => (byte) (i * 7)).ToArray();
            var task = _device.GetCommand<IUploadFileTask>();
            task.FileType = FileTypeFlag.Setup;
            task.RemoteFileName = "SITE.STP";
            task.LocalFileStream = new MemoryStream(content);
            task.Execute(null);

            Assert.Equal(TaskStatus.Completed, task.Info.Status);
            var uploaded = _recorder.Files.Single(f => f.Name == "SITE.STP");
            Assert.Equal(content, uploaded.Data);
            // The recorder stores the FileType given to the task along with the data.
            Assert.Equal(FileTypeFlag.Setup, uploaded.Type);
        }

        [Fact]
        public void ARefusedUploadFails()
        {
            _recorder.RefuseUploads = true;
            var task = _device.GetCommand<IUploadFileTask>();
            task.RemoteFileName = "SITE.STP";
            task.LocalFileStream = new MemoryStream(new byte[10]);
            task.Execute(null);
            Assert.Equal(TaskStatus.Failed, task.Info.Status);
            // A refused upload is not retried: exactly one 'U' request reaches the recorder.
            Assert.Equal(1, _recorder.Requests.Count(r => r == 'U'));
        }
    }
}
