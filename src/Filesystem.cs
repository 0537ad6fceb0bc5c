/*
 * Reads files from disk and pulls one entry out of a zip blob into memory, implementing
 * IFileSystem. ReadFileFromBlobZip opens the blob through ReadFile and finds the entry whose full
 * path matches. For ImageDoc blobs it opens that entry as a second archive and takes the first
 * entry inside it. The result is a MemoryStream rewound to the start, or null after any failure,
 * which is logged.
 */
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

        public Stream ReadFileFromBlobZip(string path, string internalPath, BlobFileType type)
        {
            try
            {
                log.Debug($"Reading file from: {path}");

                // The entry is copied out, so the file stream and archives are disposed here, on
                // success and failure alike, and the blob file is not left open.
                using (Stream fs = ReadFile(path))
                using (ZipArchive archive = new ZipArchive(fs, ZipArchiveMode.Read))
                {
                    log.Debug($"Opening File {internalPath} in archive");

                    // Find yields null when no entry has that exact full name. Open then throws,
                    // and the method returns null through the catch.
                    Stream internalStream = archive.Entries.ToList().Find(x => x.FullName == internalPath).Open();

                    if (type == BlobFileType.ImageDoc)
                    {
                        log.Debug($"File is an image, so is Zipped twice");

                        ZipArchive archive2 = new ZipArchive(internalStream);

                        internalStream = archive2.Entries.First().Open();
                    }

                    MemoryStream copy = new MemoryStream();
                    internalStream.CopyTo(copy);
                    copy.Position = 0;
                    return copy;
                }
            }
            catch (System.Exception e)
            {
                log.Error(e, "Error reading file");
                return null;
            }
        }
    }
}
