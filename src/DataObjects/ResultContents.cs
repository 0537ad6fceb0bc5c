/*
 * Carries a result document's pages for a patient, with the first page's data inline as a MIME
 * type and a data string.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;

namespace WelleVia.DataObjects
{
    public class ResultContents
    {
        public int PatientID { get; set; }

        /// <summary>
        /// Serialised as the enum name, "EDoc" or "ImageDoc", not as 0 or 1.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public BlobFile.BlobFileType DocumentType { get; set; }
        public List<ResultPage> Pages { get; set; }
        public ResultPageData FirstPage { get; set; }

        public ResultContents()
        {
        }        
    }

    public class ResultPageData
    {
        public string MimeType { get; set; }
        public string Data { get; set; }

    }
}
