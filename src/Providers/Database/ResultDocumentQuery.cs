/*
 * Reads document details for lab results through the ClinplusDB context. It gets the electronic
 * document and patient ids for a result, the image pages of a result by joining CRS_IMAGE2 and
 * IMAGE, and the date or file extension of a single image document.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EF6Model.Clinplus;
using WelleVia.DataObjects;

namespace WelleVia.Providers.Database
{
    public class ResultDocumentQuery : IResultDocumentQuery
    {
        private readonly ClinplusDB clinplus;

        public ResultDocumentQuery(ClinplusDB clinplus)
        {
            this.clinplus = clinplus;
        }

        /// <summary>
        /// Returns null when no CRS_REF_RESULT row has this id. If there are several, the first row
        /// the database returns is used.
        /// </summary>
        public ZedDocData GetEDocData(int resultId)
        {
            return clinplus.CRS_REF_RESULT.Where(rr => rr.RESULT_ID == resultId)
                .Select(rr =>
                    new ZedDocData
                    {
                        Id = rr.EDOC_ID,
                        PatientId = rr.PATIENT_ID
                    }).FirstOrDefault();
        }

        /// <summary>
        /// The inner joins drop results that have no matching CRS_IMAGE2 or IMAGE row, so the list
        /// can be empty. Otherwise there is one entry for each matching CRS_IMAGE2 row, carrying
        /// its page number.
        /// </summary>
        public List<ZedDocData> GetImageDocData(int resultId)
        {
            return clinplus.CRS_REF_RESULT.Where(rr => rr.RESULT_ID == resultId)
                .Join(clinplus.CRS_IMAGE2, rr => rr.IMAGE_DOC_ID, i2 => i2.IMAGE_DOC_ID,
                    (rr, i2) => new {rr, i2}).Join(clinplus.IMAGE, i2 => i2.i2.IMAGE_ID, i => i.IMAGE_ID,
                    (i2, i) => new ZedDocData
                    {
                        ImageDocID = i2.i2.IMAGE_DOC_ID,
                        Id = i2.i2.IMAGE_ID,
                        PageNo = i2.i2.PAGE_NO,
                        FileExtension = i.FILE_EXTENSION,
                        PatientId = i.PATIENT_ID
                    }).ToList();
        }

        public DateTime? GetImageDocDate(int imageDocId)
        {
            return clinplus.CRS_IMAGE2.Where(id => id.IMAGE_DOC_ID == imageDocId).Select(id => id.DOCUMENT_DATETIME)
                .FirstOrDefault();
        }

        /// <summary>
        /// Matches documentId against IMAGE_ID, and returns null when no image has that id.
        /// </summary>
        public string GetImageDocFileType(int documentId)
        {
            return clinplus.IMAGE.Where(i => i.IMAGE_ID == documentId).Select(i => i.FILE_EXTENSION).FirstOrDefault();
        }
    }
}
