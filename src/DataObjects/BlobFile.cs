/*
 * Pairs a file stream with its media type; the nested enum, whose default is EDoc (0), marks a
 * result as EDoc or ImageDoc.
 */
using System.IO;
using System.Net.Http.Headers;

namespace WelleVia.DataObjects
{
    public class BlobFile
    {

        public System.IO.Stream File { get; set; }
        public MediaTypeHeaderValue FileType { get; set; }

        public enum BlobFileType
        {
            EDoc = 0,
            ImageDoc = 1
        }

    }

}
