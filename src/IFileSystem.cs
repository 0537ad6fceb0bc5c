/*
 * Declares reading a file by path, or an entry at internalPath inside a blob zip, as a stream.
 */
using System.IO;
using static WelleVia.DataObjects.BlobFile;

namespace WelleVia
{
    public interface IFileSystem
    {
        Stream ReadFile(string path);
        Stream ReadFileFromBlobZip(string path, string internalPath, BlobFileType type);
    }
}
