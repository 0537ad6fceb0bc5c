using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using WelleVia.DataObjects;
using WelleVia.Providers.DataObjects;

namespace WelleVia.Controllers.Renmera
{
    /// <summary>
    /// Access is limited to users holding the "NotAvailable" role; users without it are refused.
    /// </summary>
    [Authorize(Roles = "NotAvailable")]
    [Route("api/v1/intramail")]
    public class IntramailController : ControllerBase
    {
        private readonly IIntramailProvider intramailProvider;

        public IntramailController(IIntramailProvider intramailProvider)
        {
            this.intramailProvider = intramailProvider;
        }


        [HttpGet]
        [Route("unread")]
        public IntramailUnread UnreadCount()
        {
            // The mail owner comes from the signed-in identity, not from the request.
            return intramailProvider.GetUnreadCount(User.Identity.RenmeraUserName());

        }

        [HttpGet]
        [Route("{id:int}")]
        public ActionResult<Intramail> GetMessage(int id)
        {
           Intramail message = intramailProvider.GetMessage(id);
            // Lookup is by message id; a message that is not the signed-in user's is not found
            // either, matched upper-cased as the unread count matches it.
            if(message == null || message.Recipient?.ToUpper() != User.Identity.RenmeraUserName().ToUpper())
            {
                return NotFound();
            }
            else
            {
                return Ok(message);
            }

        }

    }
}
