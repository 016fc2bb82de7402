using System.IO;
using System.IO.Compression;
using log4net;
using Tormera.Common;

// ReSharper disable once CheckNamespace
namespace Tormera.Devices.DataCollection.ADR6000
{
    /// <summary>
    /// The ADR 6000's configuration as the device hands it out and takes it back: one zip archive,
    /// kept whole.
    /// </summary>
    public class ADR6000ConfigurationPackage
    {
        private readonly ILog _logger = LogManager.GetLogger(typeof(ADR6000ConfigurationPackage));
        private byte[] _package;

        /// <summary>
        /// The name the package is uploaded under.
        /// </summary>
        public string Filename => "configuration.zip";

        /// <summary>
        /// Reads the package from stream. False, and nothing kept, when it is not a zip archive.
        /// </summary>
        public bool ReadConfigurationPackage(Stream stream)
        {
            var data = new MemoryStream();
            stream.CopyTo(data);

            using (var temporaryDirectory = new TemporaryDirectory())
            {
                var archivePath = Path.Combine(temporaryDirectory.Path, Filename);
                File.WriteAllBytes(archivePath, data.ToArray());
                try
                {
                    // Extracting proves the archive whole, entries and all.
                    ZipFile.ExtractToDirectory(archivePath, Path.Combine(temporaryDirectory.Path, "content"));
                }
                catch (InvalidDataException exception)
                {
                    _logger.Debug("The data read is not a configuration package.", exception);
                    return false;
                }
            }

            _package = data.ToArray();
            return true;
        }

        /// <summary>
        /// Writes the package to path as it was read.
        /// </summary>
        public void GenerateConfigurationPackage(string path)
        {
            File.WriteAllBytes(path, _package);
        }
    }
}
