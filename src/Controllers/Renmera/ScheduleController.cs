/*
 * Collects schedule slots for a doctor code over one day or an inclusive range of days. It calls
 * the provider once per day and concatenates the slots in day order into one list returned with
 * 200.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using WelleVia.ActionConstraints;
using WelleVia.DataObjects;
using WelleVia.Providers;
using WelleVia.Providers.DataObjects;

namespace WelleVia.Controllers.Renmera
{
    [Authorize]
    [Route("api/v1/[controller]")]
    public class ScheduleController : ControllerBase
    {
        private readonly ILogger<ScheduleController> log;
        private readonly IScheduleSlotProvider scheduleSlotProvider;

        public ScheduleController(ILogger<ScheduleController> log, IScheduleSlotProvider scheduleSlotProvider)
        {
            this.log = log;
            this.scheduleSlotProvider = scheduleSlotProvider;
        }


        [HttpGet("{id}")]
        public ActionResult<List<ScheduleSlot>> Get(string id, [RequiredFromQuery] DateTime start, DateTime? end = null, int? from = null)
        {
            List<ScheduleSlot> slots = new List<ScheduleSlot>();
            log.LogDebug("Retrieving schedule slots for doctor: {0}. For range {1} to {2}", id, start, end);

            if (end != null)
            {
                // The loop compares dates only, so the end day is included whatever times are
                // given, and start keeps its time of day as it steps. A start on Monday with an
                // end on Wednesday makes three calls, while an end before the start makes none and
                // returns an empty list.
                for (; start.Date <= end.Value.Date; start = start.AddDays(1))
                {
                    log.LogDebug("Retrieving for day: {0}", start);
                    slots.AddRange(scheduleSlotProvider.GetScheduleSlots(id, start));
                }
            }
            else
            {
                // Without an end, exactly one call is made, for the start day.
                log.LogDebug("Retrieving for single day: {0}", start);
                slots.AddRange(scheduleSlotProvider.GetScheduleSlots(id, start));
            }

            return Ok(slots);
        }
    }
}
