/*
 * Exposes direct row reads from two named databases: one route fetches a single row by key,
 * another runs a search that the provider builds from a query string, and a third returns sample
 * search parameters. The route constraint only lets the segments superplus or clinplus reach the
 * UseDB parameter.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using WelleVia.Providers.RawTables;

namespace WelleVia.Controllers.RawTables
{
    [Authorize]
    [Route("api/v1/direct")]
    public class RawGeneralController : ControllerBase
    {
        private readonly IRawGeneralProvider rawGeneralProvider;

        public RawGeneralController(IRawGeneralProvider rawGeneralProvider)
        {
            this.rawGeneralProvider = rawGeneralProvider;
        }


        [Route("{database:regex(superplus|clinplus)}/{table}/{id}")]
        [Produces("application/json")]
        public ActionResult<object> Get(string id, UseDB database, string table)
        {
            // Table name and key are upper-cased before the lookup, so the provider always
            // receives upper case, while the not-found message below echoes the caller's original
            // casing.
            var result = rawGeneralProvider.GetFromTableByID(database, table.ToUpper(), id.ToUpper());
            if (result != null)
            {
                return Ok(result);
            }
            else
            {
                return NotFound(string.Format("No match searching {0}.{1} with key of: {2}", database, table, id));
            }
        }

        [Route("{database:regex(superplus|clinplus)}/{table}")]
        public ActionResult<object> Get(UseDB database, string table, string query)
        {
            // The raw query string is parsed by the provider first, and that parsed form drives
            // the table search; unlike the keyed lookup, there is no not-found branch here.
            var data = rawGeneralProvider.ParseInputString(query);
            var result = rawGeneralProvider.GetFromTableBySearch(database, table.ToUpper(), data);

            return Ok(result);
        }

        /// <summary>
        /// The leading ~/ makes this route absolute, so it is served at api/v1/samplesearch rather
        /// than under api/v1/direct.
        /// </summary>
        [Route("~/api/v1/samplesearch")]
        public ActionResult<SearchTerm> GetSampleSearch()
        {
            return Ok(Search.SampleSearchParams());
        }

    }
}
