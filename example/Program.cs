/*
 * Runs ping, clock read, directory listing and a one-file download against an ADR device whose
 * channel comes from a StandInRecorder, and prints each result. Each command is obtained through
 * GetCommand, run with Execute(null), and then read from its own properties and its Info.
 * Directory entries are collected by an event handler during the listing and later feed the
 * download, which receives at most the first entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tormera.Devices.DataCollection.ADR;
using Tormera.Devices.DataCollection.Common;
using Tormera.Devices.DataCollection.Stubs;
using Tormera.Devices.DataCollection.Tasks;
using Tormera.Protocol.Tasks;

namespace Tormera.Devices.DataCollection.Example
{
    /// <summary>
    /// Connects an ADR device to the stand-in recorder and runs ping, get time, directory list and
    /// the download of one file, printing each result.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            var recorder = new StandInRecorder();
            var device = new AdrDevice { Channel = recorder.Channel };
            // The channel is opened once, before the first command is obtained and run.
            device.Channel.Open();

            var ping = device.GetCommand<IPingTask>();
            ping.Execute(null);
            Console.WriteLine($"Ping: {ping.PingResult} ({ping.Info.Status})");

            var time = device.GetCommand<IGetTimeTask>();
            time.Execute(null);
            Console.WriteLine($"Recorder time: {time.Time:yyyy-MM-dd HH:mm:ss} ({time.Info.Status})");

            var files = new List<IDirectoryEntryEventArgs>();
            var directory = device.GetCommand<IDirectoryListTask>();
            // Entries are gathered through the event while the listing runs; the same list is used
            // for the printout and for the download below.
            directory.OnDirectoryEntry += (sender, entry) => files.Add(entry);
            directory.Execute(null);
            Console.WriteLine($"Directory: {directory.Info.StatusText}");
            foreach (var file in files)
            {
                // Name is left-aligned in 20 columns, type in 5, and size right-aligned in 6;
                // "new" is appended only to entries flagged IsNew.
                Console.WriteLine($"  {file.FileName,-20} {file.FileType,-5} {file.FileSize,6} bytes  {file.FileTimeStamp:yyyy-MM-dd HH:mm:ss}{(file.IsNew ? "  new" : "")}");
            }

            var download = device.GetCommand<IMultipleFileDownloadTask>();
            // Only the first listed entry is downloaded; an empty directory gives an empty list.
            download.Files = files.Take(1).ToList();
            download.OnFileDownloaded += (sender, file) => Console.WriteLine($"Downloaded {file.FileName}: {file.TheFile.Length} bytes");
            download.Execute(null);
            Console.WriteLine($"Download: {download.Info.StatusText} ({download.Info.Status})");
        }
    }
}
