/*
 * Lists recalls for one patient by integer id and passes the optional from query value straight to
 * the provider, always answering 200 with its result because there is no not-found branch.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System.Collections.Generic;
using WelleVia.DataObjects;
using WelleVia.Providers.DataObjects;

namespace WelleVia.Controllers.Renmera
{
    [Authorize]
    [Route("api/v1/[controller]")]
    public class PatientRecallsController : ControllerBase
    {
        private readonly IRecallProvider recallProvider;

        public PatientRecallsController(IRecallProvider recallProvider)
        {
            this.recallProvider = recallProvider;
        }

        [HttpGet("{id:int}")]
        public ActionResult<List<Recall>> Get(int id, int? from = null)
        {
            return Ok(recallProvider.GetRecallsForPatient(id, from));
        }
    }
}
