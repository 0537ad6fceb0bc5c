/*
 * Maps a RenmeraPatient onto an Hl7.Fhir Patient resource. RenmeraToFhir is the single entry
 * point: it adds an Identifier for each nonblank identity number through the private builders,
 * sets active status, gender, names, birth date and a home address, then attaches a generated
 * XHTML narrative. The URI and FhirSystem classes supply the namespace strings those builders put
 * in Identifier.System, extension URLs and coding systems. Each call builds a fresh resource and
 * keeps no state beyond the injected logger.
 */
using System;
using System.Net;
using Hl7.Fhir.Model;
using Microsoft.Extensions.Logging;
using WelleVia.DataObjects;

namespace WelleVia.FHIR
{

    public class FhirPatient : IFhirPatient
    {

        /// <summary>
        /// Injected through the constructor and used only for debug tracing of each mapping step.
        /// </summary>
        private readonly ILogger<FhirPatient> log;

        /// <summary>
        /// Shared by the birth date and the Medicare expiry, so both come out as a four-digit year,
        /// month and day joined by hyphens, with the time dropped.
        /// </summary>
        private const string DateFormat = "yyyy-MM-dd";

        public FhirPatient(ILogger<FhirPatient> log)
        {
            this.log = log;
        }

        /// <summary>
        /// Expects a non-null patient. Identifiers are added in a fixed order (IHI, Medicare,
        /// health care card, then DVA), each only when its number is nonblank, so a patient with
        /// none of them gets an empty identifier list.
        /// </summary>
        public Hl7.Fhir.Model.Patient RenmeraToFhir(RenmeraPatient Pat)
        {
            var fPat = new Hl7.Fhir.Model.Patient();

            log.LogDebug("Patient ID is {0}", Pat.Id);
            fPat.Id = Pat.Id.ToString();

#region conformance to https://developers.digitalhealth.gov.au/sites/default/files/pdf/Person_Demographics_CareRecord_V1.pdf
            if (!string.IsNullOrWhiteSpace(Pat.Ihi))
            {
                log.LogDebug("Adding IHI: {0}", Pat.Ihi);
                fPat.Identifier.Add(IHINumber(Pat.Ihi, Pat.IhiNumberStatus, Pat.IhiRecordStatus));
            }
            if (!string.IsNullOrWhiteSpace(Pat.MedicareNumber))
            {
                log.LogDebug("Adding Medicare Number: {0}", Pat.MedicareNumber);
                fPat.Identifier.Add(MedicareNumber(Pat.MedicareNumber, Pat.MedicareNumberExpiry));
            }
            if (!string.IsNullOrWhiteSpace(Pat.HealthCareCard))
            {
                log.LogDebug("Adding HCC Number: {0}", Pat.HealthCareCard);
                fPat.Identifier.Add(HealthCareCard(Pat.HealthCareCard));
            }
            if (!string.IsNullOrWhiteSpace(Pat.DvaNumber))
            {
                log.LogDebug("Adding DVA Number: {0}", Pat.DvaNumber);
                fPat.Identifier.Add(DVACard(Pat.DvaNumber));
            }
            // Only the exact, case-sensitive codes "ARC" and "DEC" mark the patient inactive; any
            // other value, including null or lower case, counts as active.
            if (Pat.StatusCode != "ARC" && Pat.StatusCode != "DEC")
            {
                log.LogDebug("Setting patient as active");
                fPat.Active = true;
            }
            else
            {
                log.LogDebug("Setting patient as inactive");
                fPat.Active = false;
            }
            fPat.Gender = FHIRGender(Pat.Gender);
            log.LogDebug("Setting patient names");
            fPat.Name = PatientNames(Pat);
            // Only the date part is kept, so any time of day on BirthDate is dropped.
            if (Pat.BirthDate != null)
            {
                log.LogDebug("Setting Birthdate: {0}", Pat.BirthDate.Value.Date.ToString(DateFormat));
                fPat.BirthDate = Pat.BirthDate.Value.Date.ToString(DateFormat);
            }
            // The address is added only when a postcode is present; suburb and postcode go into
            // City and PostalCode, and the country is fixed.
            if (!string.IsNullOrWhiteSpace(Pat.HomePostcode))
            {
                log.LogDebug("Setting Address");
                var address = new Address
                {
                    Type = Address.AddressType.Both,
                    Use = Address.AddressUse.Home,
                    City = Pat.HomeSuburb,
                    PostalCode = Pat.HomePostcode,
                    Country = "Australia"
                };

                if (!string.IsNullOrWhiteSpace(Pat.HomeAddressLine1))
                {
                    if(string.IsNullOrWhiteSpace(Pat.HomeAddressLine2))
                    {
                        log.LogDebug("Address has 1 line");
                        address.Line = new[] { Pat.HomeAddressLine1 };
                    }
                    else
                    {
                        log.LogDebug("Address has 2 lines");
                        address.Line = new[] { Pat.HomeAddressLine1, Pat.HomeAddressLine2 };
                    }

                }

                fPat.Address.Add(address);
            }
#endregion
            // The narrative lists the same fields whether or not they were mapped above. Every
            // patient value except the id is HTML-encoded before insertion, and null values end up
            // as empty text, so missing fields leave gaps rather than failing.
            log.LogDebug("Creating HTML summary of patient data");
            var compiledHTML = string.Format("<div xmlns='http://www.w3.org/1999/xhtml'><p><b>Generated Narrative with Details</b></p><p><b>ID</b>: {0}</p>", Pat.Id.ToString());
            compiledHTML += string.Format("<p><b>Identifiers</b>: IHI = {0}, Medicare Number = {1}</p>", WebUtility.HtmlEncode(Pat.Ihi), WebUtility.HtmlEncode(Pat.MedicareNumber));
            compiledHTML += string.Format("<p><b>Name</b>: {0} {1} </p><p><b>Email</b>: {2}</p>", WebUtility.HtmlEncode(Pat.GivenName), WebUtility.HtmlEncode(Pat.FamilyName), WebUtility.HtmlEncode(Pat.Email));
            // The birth date here uses the nullable value's default ToString, so its format
            // differs from the hyphenated date set on BirthDate above.
            compiledHTML += string.Format("<p><b>Gender</b>: {0}</p><p><b>Birth Date</b>: {1}</p>", WebUtility.HtmlEncode(Pat.Gender), WebUtility.HtmlEncode(Pat.BirthDate.ToString()));
            compiledHTML += string.Format("<p><b>Address</b>: {0} {1} {2} {3} Australia (HOME)</p></div>", WebUtility.HtmlEncode(Pat.HomeAddressLine1), WebUtility.HtmlEncode(Pat.HomeAddressLine2), WebUtility.HtmlEncode(Pat.HomeSuburb), WebUtility.HtmlEncode(Pat.HomePostcode));
            // Marks the narrative as generated from the structured data rather than written by
            // hand.
            fPat.Text = new Narrative { Status = Narrative.NarrativeStatus.Generated, Div = compiledHTML };

            return fPat;
        }

        /// <summary>
        /// Returns the official name first, and the usual name only when PopularName is nonblank;
        /// both share the family name, initial and title. FamilyName and GivenName are trimmed
        /// unconditionally, so both must be non-null. Example: GivenName " G ", Initial "I" and
        /// PopularName "P" give official given names [G, I] and usual given names [P, I].
        /// </summary>
        private System.Collections.Generic.List<HumanName> PatientNames(RenmeraPatient Pat)
        {
            var names = new System.Collections.Generic.List<HumanName>();
            log.LogDebug("Setting legal name of patient (official use)");
            HumanName patLegalName = HumanName.ForFamily(Pat.FamilyName.Trim()).WithGiven(Pat.GivenName.Trim());
            patLegalName.Use = HumanName.NameUse.Official;
            if (!string.IsNullOrWhiteSpace(Pat.Initial))
            {
                log.LogDebug("Patient has an initial");
                // WithGiven appends to the name's Given list, so the initial follows the given
                // name as a second entry.
                patLegalName.WithGiven(Pat.Initial.Trim());
            }
            if (!string.IsNullOrWhiteSpace(Pat.Title))
            {
                log.LogDebug("Patient has a title");
                // Prefix is replaced with a one-element array holding the trimmed title.
                patLegalName.Prefix = new string[] { Pat.Title.Trim() };
            }

            names.Add(patLegalName);

            log.LogDebug("Setting preferred name of patient (usual use)");
            if(!string.IsNullOrWhiteSpace(Pat.PopularName))
            {
                HumanName patPopName = HumanName.ForFamily(Pat.FamilyName.Trim()).WithGiven(Pat.PopularName.Trim());
                patPopName.Use = HumanName.NameUse.Usual;
                if (!string.IsNullOrWhiteSpace(Pat.Initial))
                {
                    log.LogDebug("Patient has an initial");
                    patPopName.WithGiven(Pat.Initial.Trim());
                }
                if (!string.IsNullOrWhiteSpace(Pat.Title))
                {
                    log.LogDebug("Patient has a title");
                    patPopName.Prefix = new string[] { Pat.Title.Trim() };
                }

                names.Add(patPopName);
            }
            
            return names;
        }

        /// <summary>
        /// Only "M" and "F", matched exactly, map to Male and Female; null, blank, lower case or
        /// any other code becomes Other, never Unknown.
        /// </summary>
        private AdministrativeGender FHIRGender(string RenmeraGender)
        {
            switch (RenmeraGender)
            {
                case "M":
                    return AdministrativeGender.Male;
                case "F":
                    return AdministrativeGender.Female;
                default:
                    return AdministrativeGender.Other;
            }
        }

        /// <summary>
        /// Builds the IHI identifier with the trimmed number and the NI identifier type, then adds
        /// up to two extensions: one for IHIStatus codes 1 to 5 and one for IHIRecordStatus codes 1
        /// to 3. A null status, or a code outside its range, adds no extension. Example: IHIStatus
        /// 2 with IHIRecordStatus 9 attaches only the "Deceased" status extension.
        /// </summary>
        private Identifier IHINumber(string Number, int? IHIStatus, int? IHIRecordStatus)
        {
            string ihiStatus = null;
            string ihiRecordStatus = null;

            var ihi = new Identifier
            {
                System = URI.IHI,
                Value = Number.Trim(),
                Type = new CodeableConcept(FhirSystem.Identifier, "NI", "National unique individual identifier", "IHI")
            };

            if (IHIStatus != null)
            {
                switch (IHIStatus.Value)
                {
                    case 1:
                        ihiStatus = "Active";
                        break;
                    case 2:
                        ihiStatus = "Deceased";
                        break;
                    case 3:
                        ihiStatus = "Retired";
                        break;
                    case 4:
                        ihiStatus = "Expired";
                        break;
                    case 5:
                        ihiStatus = "Resolved";
                        break;
                    // Unknown codes map to empty text so that the nonblank check below skips the
                    // extension.
                    default:
                        ihiStatus = "";
                        break;
                }
                log.LogDebug("IHI status: {0}", ihiStatus);
                if (!string.IsNullOrWhiteSpace(ihiStatus))
                {
                    log.LogDebug("IHI status extension attached");
                    // The same text serves as both the code and the display of the Coding.
                    ihi.Extension.Add(new Extension(URI.IHIStatus, new Coding(FhirSystem.IHIStatus, ihiStatus, ihiStatus)));
                }
            }
            if (IHIRecordStatus != null)
            {

                switch (IHIRecordStatus.Value)
                {

                    case 1:
                        ihiRecordStatus = "Provisional";
                        break;
                    case 2:
                        ihiRecordStatus = "Unverified";
                        break;
                    case 3:
                        ihiRecordStatus = "Verified";
                        break;
                    default:
                        ihiRecordStatus = "";
                        break;
                }
                log.LogDebug("Record status: {0}", ihiRecordStatus);
                if (!string.IsNullOrWhiteSpace(ihiRecordStatus))
                {
                    log.LogDebug("Record status extension attached");
                    ihi.Extension.Add(new Extension(URI.IHIRecordStatus, new Coding(FhirSystem.IHIRecordStatus, ihiRecordStatus, ihiRecordStatus)));

                }
            }
            return ihi;
        }

        /// <summary>
        /// Builds the Medicare identifier with the MC type; a non-null Expiry becomes the end of
        /// the identifier's Period, formatted with the shared date format and with no start.
        /// </summary>
        private Identifier MedicareNumber(string Number, DateTime? Expiry)
        {

            var medicare = new Identifier
            {
                System = URI.Medicare,
                Value = Number.Trim(),
                Type = new CodeableConcept(FhirSystem.Identifier, "MC", "Patient's Medicare Number", "Medicare Number")
            };
            if (Expiry != null)
            {
                log.LogDebug("Medicare card expiry set to: {0}", Expiry.Value.Date.ToString(DateFormat));
                medicare.Period = new Period { End = Expiry.Value.Date.ToString(DateFormat) };
            }
            return medicare;
        }

        /// <summary>
        /// Health care card identifier with type code HC and the trimmed number; it has no period
        /// or extensions.
        /// </summary>
        private Identifier HealthCareCard(string Number)
        {

            return new Identifier
            {
                System = URI.HealthCareCard,
                Value = Number.Trim(),
                Type = new CodeableConcept(FhirSystem.Identifier, "HC", "Health Care Card", "Health Care Card Number"),
            };
        }

        /// <summary>
        /// DVA identifier with type code DV and the trimmed number; it has no period or extensions.
        /// </summary>
        private Identifier DVACard(string Number)
        {

            return new Identifier
            {
                System = URI.DVACard,
                Value = Number.Trim(),
                Type = new CodeableConcept(FhirSystem.Identifier, "DV", "DVA Card Number", "Department of Veterans' Affairs Number"),
            };
        }
    }

    /// <summary>
    /// Namespace strings that the builders above put in Identifier.System and in Extension URLs;
    /// being static readonly, they are shared by every FhirPatient.
    /// </summary>
    public static class URI
    {
        public static readonly string IHI = "http://ns.electronichealth.net.au/id/hi/ihi/1.0";
        public static readonly string Medicare = "http://ns.electronichealth.net.au/id/medicare-number";
        public static readonly string HealthCareCard = "http://ns.electronichealth.net.au/id/crn";
        public static readonly string DVACard = "http://ns.electronichealth.net.au/id/dva";
        public static readonly string IHIStatus = "http://ns.electronichealth.net.au/fhir/StructureDefinition/hi/ihi/ihi-status/1.0.0";
        public static readonly string IHIRecordStatus = "http://ns.electronichealth.net.au/fhir/StructureDefinition/hi/ihi/ihi-record-status/1.0.0";
    }
    /// <summary>
    /// Code system strings for the CodeableConcept identifier types and for the two IHI status
    /// Codings, kept apart from the URI values used as identifier systems and extension URLs.
    /// </summary>
    public static class FhirSystem
    {
        public static readonly string Identifier = "http://hl7.org/fhir/v2/0203";
        public static readonly string IHIStatus = "http://ns.electronichealth.net.au/fhir/CodeSystem/hi/ihi/ihi-status/1.0.0";
        public static readonly string IHIRecordStatus = "http://ns.electronichealth.net.au/fhir/CodeSystem/hi/ihi/ihi-record-status/1.0.0";
    }
}
