// Stand-in for the commercial SautinSoft.Document library: RTF is turned into HTML by RtfPipe and
// the text of each PDF page by PdfPig. No serial is checked and none unlocks it: like the
// unlicensed trial, every HTML page it writes carries an evaluation notice.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using UglyToad.PdfPig;
using UglyToad.PdfPig.DocumentLayoutAnalysis.TextExtractor;

namespace SautinSoft.Document
{
    public class DocumentCore
    {
        public const string CEvaluationNotice = "<p>Created by the unlicensed evaluation version of SautinSoft.Document.</p>";

        private readonly string html;

        private DocumentCore(string html)
        {
            this.html = html;
        }

        /// <summary>
        /// Kept for the callers; no value licenses this stand-in.
        /// </summary>
        public static string Serial { get; set; }

        public static DocumentCore Load(Stream stream, LoadOptions options)
        {
            if (options.Format == LoadOptions.DocumentFormat.Rtf)
            {
                return new DocumentCore(RtfPipe.Rtf.ToHtml(stream));
            }

            var body = new StringBuilder("<html><body>");
            using (var pdf = PdfDocument.Open(stream))
            {
                foreach (var page in pdf.GetPages())
                {
                    body.Append($"<div class=\"page\" id=\"page{page.Number}\">");
                    foreach (var line in ContentOrderTextExtractor.GetText(page).Split('\n').Where(l => l.Trim().Length > 0))
                    {
                        body.Append("<p>").Append(WebUtility.HtmlEncode(line.TrimEnd('\r'))).Append("</p>");
                    }
                    body.Append("</div>");
                }
            }
            return new DocumentCore(body.Append("</body></html>").ToString());
        }

        public void Save(Stream stream, SaveOptions options)
        {
            int bodyStart = html.IndexOf("<body", StringComparison.OrdinalIgnoreCase);
            int insertAt = bodyStart < 0 ? 0 : html.IndexOf('>', bodyStart) + 1;
            var bytes = Encoding.UTF8.GetBytes(html.Insert(insertAt, CEvaluationNotice));
            stream.Write(bytes, 0, bytes.Length);
        }
    }

    public class LoadOptions
    {
        public enum DocumentFormat { Rtf, Pdf }

        private LoadOptions(DocumentFormat format)
        {
            Format = format;
        }

        public DocumentFormat Format { get; }

        public static LoadOptions RtfDefault => new LoadOptions(DocumentFormat.Rtf);
        public static LoadOptions PdfDefault => new LoadOptions(DocumentFormat.Pdf);
    }

    public class SaveOptions
    {
        /// <summary>
        /// The HTML carries no images apart from those RtfPipe writes inline, so this changes
        /// nothing.
        /// </summary>
        public bool EmbedImages { get; set; }

        public static SaveOptions HtmlFixedDefault => new SaveOptions();
    }
}
