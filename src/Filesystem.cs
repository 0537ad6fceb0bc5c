using System.IO;
using System.IO.Compression;
using System.Linq;
using static WelleVia.DataObjects.BlobFile;

namespace WelleVia
{
    class Filesystem : IFileSystem
    {
        private static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

        public Stream ReadFile(string path)
        {
            return File.OpenRead(path);
        }

        /// <summary>
        /// Returns null on any failure, including a missing entry, which makes Find return null and
        /// Open throw.
        /// </summary>
        public Stream ReadFileFromBlobZip(string path, string internalPath, BlobFileType type)
        {
            try
            {
                log.Debug($"Reading file from: {path}");

                // The file stream and archives are not disposed here; they must stay open while
                // the caller reads the returned stream.
                Stream fs = ReadFile(path);

                ZipArchive archive = new ZipArchive(fs, ZipArchiveMode.Read);

                log.Debug($"Opening File {internalPath} in archive");

                Stream internalStream = archive.Entries.ToList().Find(x => x.FullName == internalPath).Open();

                if (type == BlobFileType.ImageDoc)
                {
                    log.Debug($"File is an image, so is Zipped twice");

                    // Image documents hold a second zip, and only its first entry is returned.
                    ZipArchive archive2 = new ZipArchive(internalStream);

                    internalStream = archive2.Entries.First().Open();
                }

                return internalStream;
            }
            catch (System.Exception e)
            {
                log.Error(e, "Error reading file");
                return null;
            }
        }
    }
}
