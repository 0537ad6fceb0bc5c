/*
 * Serves schema descriptions for the same two databases as HTML: one route lists table names and
 * the other describes one table. Both actions build an HttpResponseMessage by hand and set an HTML
 * content type on success. A RawTableException from the provider becomes its message with a
 * NotFound status, and any other exception is not caught here.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using WelleVia.Providers.RawTables;

namespace WelleVia.Controllers.RawTables
{
    [Authorize]
    [Route("api/v1/direct/schema")]
    public class RawSchemaController : ControllerBase
    {
        private readonly IRawSchemaProvider rawSchemaProvider;

        public RawSchemaController(IRawSchemaProvider rawSchemaProvider)
        {
            this.rawSchemaProvider = rawSchemaProvider;
        }

        [Route("{database:regex(superplus|clinplus)}")]
        public HttpResponseMessage Get(UseDB database)
        {
            // The response is created before the try so the catch block can fill the same object
            // with the error text and status instead of the HTML.
            HttpResponseMessage response = new HttpResponseMessage();
            try
            {
                response.Content = new StringContent(rawSchemaProvider.GetTableNamesHtml(database));
                response.Content.Headers.ContentType = new MediaTypeHeaderValue("text/html");
                return response;
            }
            catch (RawTableException e)
            {
                response.Content = new StringContent(e.Message);
                response.Content.Headers.ContentType = new MediaTypeHeaderValue("text/*");
                response.StatusCode = HttpStatusCode.NotFound;
                return response;
            }
        }


        [Route("{database:regex(superplus|clinplus)}/{table}")]
        public HttpResponseMessage Get(UseDB database, string table)
        {
            HttpResponseMessage response = new HttpResponseMessage();
            try
            {
                // The table name is passed as given, unlike the row lookup controller, which
                // upper-cases it.
                response.Content = new StringContent(rawSchemaProvider.GetTableSchemaHtml(database, table));
                response.Content.Headers.ContentType = new MediaTypeHeaderValue("text/html");
                return response;
            }
            catch (RawTableException e)
            {
                response.Content = new StringContent(e.Message);
                response.Content.Headers.ContentType = new MediaTypeHeaderValue("text/*");
                response.StatusCode = HttpStatusCode.NotFound;
                return response;
            }
        }
    }
}
