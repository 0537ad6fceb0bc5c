/*
 * Holds one count of active providers for a database on a date.
 */
using System;


namespace WelleVia.DataObjects
{
    public class ActiveProvidersReport
    {
        public DateTime Date { get; set; }
        public int DatabaseId { get; set; }
        public int TotalActiveProviders { get; set; }
    }
}
