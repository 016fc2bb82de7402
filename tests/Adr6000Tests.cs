/*
 * Runs the Adr6000Device tasks against an in-process Adr6000Server and checks each task's Info
 * status, its results and the server's state afterwards. xUnit builds a new instance for every
 * test, so each test gets its own server and device. The constructor copies the server's
 * DeviceName into the device settings and adds two files an hour apart. It then sets
 * CollectFilesSince halfway between them, so one file counts as old and the other as new. Dispose
 * releases the server after each test. The List, Zip and Generate helpers run a listing, build a
 * configuration zip holding one setup.xml, and turn a package back into bytes for comparison.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Tormera.Common;
using Tormera.Devices.DataCollection.ADR6000;
using Tormera.Devices.DataCollection.Common;
using Tormera.Devices.DataCollection.Stubs;
using Tormera.Devices.DataCollection.Tasks;
using Tormera.Protocol.Tasks;
using Xunit;

namespace Tormera.Devices.DataCollection.Tests
{
    public class Adr6000Tests : IDisposable
    {
        /// <summary>
        /// Older and Newer are one hour apart. The constructor sets CollectFilesSince to Older plus
        /// 30 minutes, so old.bin falls before that point and new.log after it.
        /// </summary>
        private static readonly DateTime Older = new DateTime(2020, 3, 1, 10, 0, 0);
        private static readonly DateTime Newer = new DateTime(2020, 3, 1, 11, 0, 0);
        private readonly Adr6000Server _server = new Adr6000Server();
        private readonly Adr6000Device _device = new Adr6000Device();

        public Adr6000Tests()
        {
            // Every task in these tests is built by GetCommand after this line, so each one sees
            // the server's name in the device settings.
            _device.DeviceSettings.DeviceName = _server.DeviceName;
            // The arguments are name, type text, timestamp and contents. The three bytes here come
            // back as FileSize 3 in the listing and as the downloaded content.
            _server.AddFile("old.bin", "Bin", Older, new byte[] { 1, 2, 3 });
            _server.AddFile("new.log", "Log", Newer, new byte[] { 4, 5 });
            // The value is set through SetValue by key, yet the download test reads it back from
            // DeviceSettings.CollectFilesSince, so both reach the same setting.
            _device.SetValue("CollectFilesSince", Older.AddMinutes(30));
        }

        public void Dispose()
        {
            _server.Dispose();
        }

        [Fact]
        public void PingIsTrueWhenTheDeviceAnswers()
        {
            var ping = _device.GetCommand<IPingTask>();
            // Execute takes null where the delete tests in AdrFileTests pass a
            // DualProgressWithCancelViewModel.
            ping.Execute(null);
            Assert.True(ping.PingResult);
        }

        [Fact]
        public void GetTimeReadsTheDeviceClock()
        {
            var set = new DateTime(2020, 3, 1, 14, 5, 9, DateTimeKind.Utc);
            _server.Clock = set;
            var task = _device.GetCommand<IGetTimeTask>();
            task.Execute(null);
            Assert.Equal(TaskStatus.Completed, task.Info.Status);
            // The range lets the reported time be up to two seconds past the value the server was
            // given.
            Assert.InRange(task.Time, set, set.AddSeconds(2));
        }

        [Fact]
        public void SynchronizeTimeSetsTheDeviceClockFromThePc()
        {
            // The server clock starts far behind the PC, so a passing check after the sync shows
            // the task really wrote the clock.
            _server.Clock = new DateTime(2001, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            var task = _device.GetCommand<ISynchronizeTimeTask>();
            task.Execute(null);
            Assert.Equal(TaskStatus.Completed, task.Info.Status);
            Assert.Equal(TimeSynchronizationResult.TimeAdjustmentAccepted, task.SynchronizationResult);
            // After the sync, the server clock must lie between 2 s behind and 1 s ahead of the
            // PC's UTC time.
            Assert.InRange((_server.Clock - DateTime.UtcNow).TotalSeconds, -2, 1);

            // Sent late in a second, which the device drops, and a PC reading 150 ms on.
            var clock = new AdrLinkTests.SteppingClock(new DateTime(2020, 3, 1, 10, 0, 0, 950, DateTimeKind.Utc), TimeSpan.FromMilliseconds(150));
            // The task is built directly so the clock can be injected. Each SteppingClock reading
            // returns the current value and then moves on 150 ms, so the first reading is
            // 10:00:00.950 and the next is 10:00:01.100.
            var late = new Adr6000SynchronizeTimeTask(clock, new Tormera.Communications.WebHttpTransfer(), _server.DeviceName);
            late.Execute(null);
            // The late send must still end as TimeAdjustmentAccepted.
            Assert.Equal(TimeSynchronizationResult.TimeAdjustmentAccepted, late.SynchronizationResult);
        }

        [Fact]
        public void DirectoryListMarksFilesAfterCollectFilesSinceAsNew()
        {
            // Asking for both Old and New lists every file, in the order the server added them.
            var entries = List(FileAttributeFlag.Old | FileAttributeFlag.New);
            Assert.Equal(new[] { "old.bin", "new.log" }, entries.Select(e => e.FileName));
            // IsNew follows CollectFilesSince: old.bin at Older is before Older plus 30 minutes,
            // and new.log at Newer is after it.
            Assert.Equal(new[] { false, true }, entries.Select(e => e.IsNew));
            Assert.Equal(FileTypeFlag.Log, entries[1].FileType);
            Assert.Equal(3, entries[0].FileSize);
            // A listing also stores DirectoryRetrievedAt on the device as a DateTime.
            Assert.IsType<DateTime>(_device.GetValue("DirectoryRetrievedAt"));
            // Without Old only the files after CollectFilesSince are listed.
            Assert.Equal(new[] { "new.log" }, List(FileAttributeFlag.New).Select(e => e.FileName));
        }

        [Fact]
        public void MultipleFileDownloadHandsOverEachFileAndMovesCollectFilesSince()
        {
            // MinValue puts both files after CollectFilesSince, so List(New) below returns both of
            // them.
            _device.SetValue("CollectFilesSince", DateTime.MinValue);
            var downloaded = new Dictionary<string, byte[]>();
            var task = _device.GetCommand<IMultipleFileDownloadTask>();
            // The entries come from a real listing and are cast to the interface that the download
            // task takes.
            task.Files = List(FileAttributeFlag.New).Cast<IDirectoryEntryEventArgs>().ToList();
            var progress = new List<ProgressEventArgs>();
            // The bytes are keyed by file name so each file's content can be checked on its own.
            task.OnFileDownloaded += (sender, e) => downloaded[e.FileName] = e.TheFile.ToArray();
            task.OnProgressUpdate += (sender, e) => progress.Add(e);
            task.Execute(null);
            Assert.Equal(TaskStatus.Completed, task.Info.Status);
            // The transfer reports the bytes read of each file on the level-2 bar.
            Assert.Contains(progress, p => p.Level == 2 && p.Total == 3 && p.Current == 3);
            Assert.Equal(new byte[] { 1, 2, 3 }, downloaded["old.bin"]);
            Assert.Equal(new byte[] { 4, 5 }, downloaded["new.log"]);
            // After the download, CollectFilesSince has moved to the newest downloaded timestamp,
            // Newer.
            Assert.Equal(Newer, _device.DeviceSettings.CollectFilesSince);
        }

        [Fact]
        public void GetConfigurationReadsThePackageFromTheDevice()
        {
            _server.CurrentConfiguration = Zip("<setup site=\"1\"/>");
            var task = _device.GetCommand<IGetConfiguration>();
            task.Execute(null);
            Assert.Equal(TaskStatus.Completed, task.Info.Status);
            // The task's Settings is the same object that is stored on
            // DeviceSettings.ConfigurationPackage.
            Assert.Same(_device.DeviceSettings.ConfigurationPackage, task.Settings);
            // Writing the read package back out must give byte for byte the zip the server held.
            Assert.Equal(_server.CurrentConfiguration, Generate((ADR6000ConfigurationPackage) task.Settings));
        }

        [Fact]
        public void SendConfigurationUploadsAndActivatesThePackage()
        {
            var zip = Zip("<setup site=\"2\"/>");
            var package = new ADR6000ConfigurationPackage();
            // ReadConfigurationPackage returns true for this zip. The last test shows the get task
            // refusing a body that is not a package.
            Assert.True(package.ReadConfigurationPackage(new MemoryStream(zip)));
            var task = _device.GetCommand<ISendConfiguration>();
            task.Settings = package;
            task.Execute(null);
            Assert.Equal(TaskStatus.Completed, task.Info.Status);
            // The uploaded zip becomes the server's current configuration, and nothing is left
            // pending.
            Assert.Equal(zip, _server.CurrentConfiguration);
            Assert.Null(_server.PendingConfiguration);
        }

        [Fact]
        public void ANonOkAnswerFailsTheTask()
        {
            // Refuse makes the server answer the given path with a non-OK reply. Refusing /data
            // turns the ping false.
            _server.Refuse("/data");
            var ping = _device.GetCommand<IPingTask>();
            ping.Execute(null);
            Assert.False(ping.PingResult);

            _server.CurrentConfiguration = Zip("<setup/>");
            // Refusing only the details path fails the get with the
            // OperationNotSupportedFirmwareBeforeVersionSixPointFour text.
            _server.Refuse("/configuration/current/details");
            var get = _device.GetCommand<IGetConfiguration>();
            get.Execute(null);
            Assert.Equal(TaskStatus.Failed, get.Info.Status);
            Assert.Equal(ADR6000Resources.OperationNotSupportedFirmwareBeforeVersionSixPointFour, get.Info.StatusText);

            var package = new ADR6000ConfigurationPackage();
            package.ReadConfigurationPackage(new MemoryStream(Zip("<setup site=\"3\"/>")));
            // Only activation is refused, so the upload still leaves the package pending on the
            // server, and the task reports UnableToActivateConfiguration.
            _server.Refuse("/configuration/pending/activate");
            var send = _device.GetCommand<ISendConfiguration>();
            send.Settings = package;
            send.Execute(null);
            Assert.Equal(ADR6000Resources.UnableToActivateConfiguration, send.Info.StatusText);
            Assert.NotNull(_server.PendingConfiguration);
        }

        [Fact]
        public void ATimeReplyThatDoesNotParseFailsTheTimeTasks()
        {
            // With a day-first, slash-separated time from the server, both time tasks fail.
            _server.TimeFormat = "dd/MM/yyyy HH:mm:ss";
            var get = _device.GetCommand<IGetTimeTask>();
            get.Execute(null);
            Assert.Equal(TaskStatus.Failed, get.Info.Status);
            // When the reply does not parse, Time stays at DateTime.MinValue.
            Assert.Equal(DateTime.MinValue, get.Time);

            var synchronize = _device.GetCommand<ISynchronizeTimeTask>();
            synchronize.Execute(null);
            Assert.Equal(TaskStatus.Failed, synchronize.Info.Status);
            // The sync reports TimeAdjustmentDenied when it cannot read the device time.
            Assert.Equal(TimeSynchronizationResult.TimeAdjustmentDenied, synchronize.SynchronizationResult);
        }

        [Fact]
        public void APackageThatIsNotAConfigurationPackageIsRefused()
        {
            _server.CurrentConfiguration = Encoding.UTF8.GetBytes("<html>no package</html>");
            var task = _device.GetCommand<IGetConfiguration>();
            task.Execute(null);
            Assert.Equal(TaskStatus.Failed, task.Info.Status);
            Assert.Equal(ADR6000Resources.NotASupportedConfigurationPackage, task.Info.StatusText);
            // A body that is not a package is not stored on the device settings.
            Assert.Null(_device.DeviceSettings.ConfigurationPackage);
        }

        /// <summary>
        /// Lists all file types with the given attribute flags and collects the entries in the
        /// order OnDirectoryEntry raises them. It asserts that the listing completed before
        /// returning.
        /// </summary>
        private List<DirectoryEntryEventArgsBase> List(FileAttributeFlag attributes)
        {
            var entries = new List<DirectoryEntryEventArgsBase>();
            var task = _device.GetCommand<IDirectoryListTask>();
            task.SelectedFileTypes = FileTypeFlag.AllFiles;
            task.SelectedFileAttributes = attributes;
            task.OnDirectoryEntry += (sender, e) => entries.Add(e);
            task.Execute(null);
            Assert.Equal(TaskStatus.Completed, task.Info.Status);
            return entries;
        }

        /// <summary>
        /// Builds a zip whose only entry is setup.xml with the given text. The temporary directory
        /// is disposed when the using block ends, after the bytes have been read.
        /// </summary>
        private static byte[] Zip(string setup)
        {
            using (var directory = new TemporaryDirectory())
            {
                // The files are zipped from a subfolder so that package.zip is not written inside
                // the folder being zipped.
                var content = Directory.CreateDirectory(Path.Combine(directory.Path, "content")).FullName;
                File.WriteAllText(Path.Combine(content, "setup.xml"), setup);
                var zip = Path.Combine(directory.Path, "package.zip");
                ZipFile.CreateFromDirectory(content, zip);
                return File.ReadAllBytes(zip);
            }
        }

        private static byte[] Generate(ADR6000ConfigurationPackage package)
        {
            using (var directory = new TemporaryDirectory())
            {
                // The package is written under its own Filename inside the temporary folder.
                var path = Path.Combine(directory.Path, package.Filename);
                package.GenerateConfigurationPackage(path);
                return File.ReadAllBytes(path);
            }
        }
    }
}
