/*
 * Declares result document lookups: an image document's nullable date and file type, a result's
 * list of image ZedDocData, and its single edoc ZedDocData.
 */
using System;
using System.Collections.Generic;
using WelleVia.DataObjects;

namespace WelleVia.Providers.Database
{
    public interface IResultDocumentQuery
    {

        DateTime? GetImageDocDate(int imageDocId);

        List<ZedDocData> GetImageDocData(int resultId);

        ZedDocData GetEDocData(int resultId);

        string GetImageDocFileType(int documentId);
    }
}
