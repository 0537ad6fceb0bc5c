using System.Linq;
using WelleVia.DataObjects;

namespace WelleVia.Providers.Database {
	// Note the tables are created DBCASE so identifiers need to match the case used in definition 
	// which is usually upper case
	public partial class ClinicQuery {				
		private static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

		#region Clients
		public System.Collections.Generic.List<ClinicDetails> GetActiveClinics(string clinicCode = null) {
			if (!string.IsNullOrEmpty(clinicCode)) {
				// Make sure the clinic code is 3 chars wide as Renmera expects
				clinicCode = clinicCode.PadRight(3);
				// Make sure the clinic code is no longer than it can be
				clinicCode = clinicCode.TruncateToStringLengthAttr(typeof(EF6Model.Superplus.CLINIC), "CLINIC_CODE");
			}

			// Only rows flagged "Y" count as active; any other value, including lower case, is
			// excluded.
			var clients = superplus.CLINICS.Where(a => a.ISACTIVE == "Y");
			// An empty code skips the padding above but still filters here, matching no clinic;
			// only null returns every active clinic.
			if (clinicCode != null) {
				log.Debug("clinicCode is set to {0}, limiting search to that value only", clinicCode);
				// The code is upper-cased because the padded value keeps the caller's case, so
				// "ab" is sent as "AB ".
				clients = clients.Where(c => c.CLINIC_CODE == clinicCode.ToUpper());
			}

			var cdList =
				clients.Select(c => new ClinicDetails {
												 ClinicCode = c.CLINIC_CODE,
												 ClinicName = c.CLINIC_NAME,
												 Type = c.CLINIC_TYPE,
												 AddressLine1 = c.ADDRESS_LINE_1,
												 AddressLine2 = c.ADDRESS_LINE_2,
												 PostCode = c.POSTCODE,
												 Suburb = c.SUBURB_TOWN,
												 Phone1 = c.PHONE_NUMBER_1,
												 Phone2 = c.PHONE_NUMBER_2,
												 Phone3 = c.PHONE_NUMBER_3,
												 Fax = c.FAX_NUMBER,
												 OpeningTime = c.OPENING_TIME
											 });
			// The query runs against the database here, once.
			var retList = cdList.ToList();

			log.Debug("Active clinics {0}", retList.Count());
			return retList;
		}
		#endregion
	}
}
