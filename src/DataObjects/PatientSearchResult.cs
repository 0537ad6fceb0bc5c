/*
 * Holds the identifying fields of one patient match: id, given, family and popular names, birth
 * date and gender.
 */
using System;


namespace WelleVia.DataObjects
{
    public class PatientSearchResult
    {
        public int Id { get; set; }
        public string GivenName { get; set; }
        public string FamilyName { get; set; }
        public string PopularName { get; set; }
        public DateTime? BirthDate { get; set; }
        public string Gender { get; set; }

    }
}
