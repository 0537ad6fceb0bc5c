/*
 * Converts a FHIR Patient into a RenmeraPatient, which comes from an injectable factory.
 * ConvertFromFhir works through fixed sections in order: numeric id, the IHI, Medicare, health
 * care card and DVA identifiers, the official name, gender and birth date, home address, and
 * active status. A value that fails validation goes through ParseError, which logs it and builds a
 * fatal CodeInvalid outcome. Any exception thrown along the way is caught and becomes a fatal
 * Exception outcome. The private helpers map FHIR status codes and gender to Renmera's integers
 * and letters.
 */
using Hl7.Fhir.Model;
using Microsoft.Extensions.Logging;
using System;
using System.Linq;
using WelleVia.DataObjects;
using WelleVia.FHIR;

namespace WelleVia.Providers.DataObjects
{
    public class RenmeraPatientFactory : IRenmeraPatientFactory
    {
        /// <summary>
        /// Returns a new blank patient on each call; it is virtual, so a subclass can supply a
        /// different starting instance.
        /// </summary>
        public virtual RenmeraPatient CreatePatient()
        {
            return new RenmeraPatient();
        }
    }

    /// <summary>
    /// Turns a FHIR Patient into a Renmera patient. The first failed check stops the conversion,
    /// returns null and reports the reason through Outcome; on success Outcome is null.
    /// </summary>
    public class RenmeraPatientConverter : IRenmeraPatientConverter
    {
        private readonly IRenmeraPatientFactory patientFactory;
        private readonly ILogger<RenmeraPatientConverter> log;

        public RenmeraPatientConverter(IRenmeraPatientFactory patientFactory, ILogger<RenmeraPatientConverter> log)
        {
            this.patientFactory = patientFactory;
            this.log = log;
        }

        /// <summary>
        /// Convert a patient from FHIR format to Renmera format
        /// </summary>
        /// <param name="InputPat">The patient to convert</param>
        /// <param name="Outcome">Any errors that may have been raised</param>
        /// <returns>The Renmera format patient</returns>
        public RenmeraPatient ConvertFromFhir(Patient InputPat, out OperationOutcome Outcome)
        {
            // The patient is created before the try block; on any failure it is dropped and the
            // caller receives null.
            RenmeraPatient Result = patientFactory.CreatePatient();

            try
            {
                #region Basic errors
                // int.Parse throws on a null or non-numeric id such as "abc". That exception lands
                // in the catch block and yields an Exception outcome, not a CodeInvalid one.
                Result.Id = int.Parse(InputPat.Id);
                log.LogDebug("Patient id: {0}", Result.Id);
                #endregion

                #region Identifiers
                // Find returns the first identifier whose system matches, so later identifiers
                // with the same system are ignored. If none matches, it returns null and the
                // section is skipped.
                var Identifier = InputPat.Identifier.Find(x => x.System == URI.IHI);

                if (Identifier != null)
                {
                    if (DataValidators.IsValidIHI(Identifier.Value))
                    {
                        log.LogDebug("IHI found: {0}", Identifier.Value);
                        Result.Ihi = Identifier.Value;
                        // If a status extension's value is not a Coding, the as-cast gives null
                        // and reading Code throws, which ends in the catch block. Codes that are
                        // not recognised map to 0.
                        Result.IhiNumberStatus = ConvertIHIStatus((Identifier.GetExtension(URI.IHIStatus).Value as Coding).Code);
                        Result.IhiRecordStatus = ConvertIHIRecordStatus((Identifier.GetExtension(URI.IHIRecordStatus).Value as Coding).Code);
                    }
                    else
                    {
                        Outcome = ParseError("Invalid IHI:", Identifier.Value);
                        return null;
                    }
                }

                Identifier = InputPat.Identifier.Find(x => x.System == URI.Medicare);
                if (Identifier != null)
                {
                    if (DataValidators.IsValidMedicareNum(Identifier.Value))
                    {
                        log.LogDebug("Medicare number found: {0}", Identifier.Value);
                        Result.MedicareNumber = Identifier.Value;
                    }
                    else
                    {
                        Outcome = ParseError("Invalid Medicare Number:", Identifier.Value);
                        return null;
                    }

                    // A Medicare identifier without a Period throws when End is read and ends in
                    // the catch block. A parsed expiry keeps only its date part.
                    if (DateTime.TryParse(Identifier.Period.End, out DateTime MedicareExpDate))
                    {
                        log.LogDebug("Medicare expiry date found: {0}", MedicareExpDate.Date);
                        Result.MedicareNumberExpiry = MedicareExpDate.Date;
                    }
                    else
                    {
                        Outcome = ParseError("Invalid Medicare Expiry Date:", Identifier.Period.End);
                        return null;
                    }
                }

                Identifier = InputPat.Identifier.Find(x => x.System == URI.HealthCareCard);
                if (Identifier != null)
                {
                    // The limit 12 is passed to the validator; the error message describes it as a
                    // maximum length.
                    if (DataValidators.CheckLength(Identifier.Value, 12))
                    {
                        log.LogDebug("HCC number found: {0}", Identifier.Value);
                        Result.HealthCareCard = Identifier.Value;
                    }
                    else
                    {
                        Outcome = ParseError("Health Care card number is too long, max 12 chars:", Identifier.Value);
                        return null;
                    }
                }

                Identifier = InputPat.Identifier.Find(x => x.System == URI.DVACard);
                if (Identifier != null)
                {
                    if (DataValidators.CheckLength(Identifier.Value, 12))
                    {
                        log.LogDebug("DVA number found: {0}", Identifier.Value);
                        Result.DvaNumber = Identifier.Value;
                    }
                    else
                    {
                        Outcome = ParseError("DVA card number is too long, max 12 chars:", Identifier.Value);
                        return null;
                    }
                }
                #endregion
                #region Names

                // Only the name marked Official is used. If there is none, the name, title and
                // initial fields keep their factory values.
                HumanName Name = InputPat.Name.Find(x => x.Use == HumanName.NameUse.Official);
                if (Name != null)
                {
                    if (DataValidators.CheckLength(Name.Family, 30))
                    {
                        log.LogDebug("Family name detected");
                        Result.FamilyName = Name.Family;
                    }
                    else
                    {
                        Outcome = ParseError("Family Name is too long, max 30 chars:", Name.Family);
                        return null;
                    }
                
                    // First throws when Given is empty, which ends in the catch block. For
                    // example, Given ["John","A"] sets GivenName "John" and Initial "A". With
                    // three given names, only the first is kept and Initial stays unset.
                    Result.GivenName = Name.Given.First();

                    if (Name.Given.Count() == 2)
                    {
                        log.LogDebug("Patient has initial");
                        Result.Initial = Name.Given.Last();
                    }

                    // Only the first prefix is copied into Title; any further prefixes are
                    // ignored.
                    if (Name.Prefix.Count() >= 1)
                    {
                        if (DataValidators.CheckLength(Name.Prefix.First(), 30))
                        {
                            log.LogDebug("Patient has title");
                            Result.Title = Name.Prefix.First();
                        }
                        else
                        {
                            Outcome = ParseError("Prefix is too long, max 4 chars:", Name.Prefix.First());
                            return null;
                        }
                    }
                }
                #endregion
                #region Demographic Details
                if (InputPat.Gender != null)
                {
                    log.LogDebug("Patient has gender");
                    // Values other than male and female map to an empty string through
                    // ConvertGender.
                    Result.Gender = ConvertGender(InputPat.Gender.Value);
                }
                
                // A blank birth date is skipped, but a non-blank value that cannot be parsed stops
                // the conversion. The parsed value keeps only its date.
                if (!string.IsNullOrWhiteSpace(InputPat.BirthDate))
                {
                    if (DateTime.TryParse(InputPat.BirthDate, out DateTime Bday))
                    {
                        log.LogDebug("Patient has birth date");
                        Result.BirthDate = Bday.Date;
                    }
                    else
                    {
                        Outcome = ParseError("Birth Date invalid:", InputPat.BirthDate);
                        return null;
                    }
                }
                #endregion
                #region Address
                log.LogDebug("Loading addresses");
                var Addr = InputPat.Address.Find(x => x.Use == Address.AddressUse.Home);
                if (Addr != null)
                {
                    if (Addr.Line.Count() == 1)
                    {
                        // Blank address lines are skipped rather than treated as errors.
                        if (!string.IsNullOrWhiteSpace(Addr.Line.First()))
                        {
                            if (DataValidators.CheckLength(Addr.Line.First(), 30))
                            {
                                log.LogDebug("Adding 1 line address");
                                Result.HomeAddressLine1 = Addr.Line.First();
                            }
                            else
                            {
                                Outcome = ParseError("Address Line 1 is too long, max 30 chars:", Addr.Line.First());
                                return null;
                            }
                        }
                    }
                    else if (Addr.Line.Count() == 2)
                    {
                        log.LogDebug("Adding 2 line address");
                        if (!string.IsNullOrWhiteSpace(Addr.Line.First()))
                        {
                            if (DataValidators.CheckLength(Addr.Line.First(), 30))
                            {
                                Result.HomeAddressLine1 = Addr.Line.First();
                            }
                            else
                            {
                                Outcome = ParseError("Address Line 1 is too long, max 30 chars:", Addr.Line.First());
                                return null;
                            }
                        }

                        if (!string.IsNullOrWhiteSpace(Addr.Line.Last()))
                        {
                            if (DataValidators.CheckLength(Addr.Line.Last(), 30))
                            {
                                Result.HomeAddressLine2 = Addr.Line.Last();
                            }
                            else
                            {
                                Outcome = ParseError("Address Line 2 is too long, max 30 chars:", Addr.Line.Last());
                                return null;
                            }
                        }
                    }

                    // The postcode is checked against 4, while the other address parts use 30.
                    if (!string.IsNullOrWhiteSpace(Addr.PostalCode))
                    {
                        if (DataValidators.CheckLength(Addr.PostalCode, 4))
                        {
                            log.LogDebug("Adding post code");
                            Result.HomePostcode = Addr.PostalCode;
                        }
                        else
                        {
                            Outcome = ParseError("Postal Code is too long, max 4 chars:", Addr.PostalCode);
                            return null;
                        }
                    }

                    if (!string.IsNullOrWhiteSpace(Addr.City))
                    {
                        if (DataValidators.CheckLength(Addr.City, 30))
                        {
                            log.LogDebug("Adding Suburb");
                            Result.HomeSuburb = Addr.City;
                        }
                        else
                        {
                            Outcome = ParseError("Suburb is too long, max 30 chars:", Addr.City);
                            return null;
                        }
                    }
                }
                #endregion
                #region Status
                // When Active is null, StatusCode keeps the factory's value. True gives "CUR" and
                // false gives "ARC".
                if (InputPat.Active != null)
                {
                    if ((bool)InputPat.Active)
                    {
                        log.LogDebug("Patient is current");
                        Result.StatusCode = "CUR";
                    }
                    else
                    {
                        log.LogDebug("Patient is inactive, set status to archived");
                        Result.StatusCode = "ARC";
                    }
                }
                #endregion

                // An out parameter must be assigned on every return path, which is why each early
                // return sets Outcome. Null here signals success.
                Outcome = null;
                return Result;
            }
            catch (Exception ex)
            {
                // Every exception, including null dereferences on missing nested data, becomes a
                // fatal Exception outcome with a null patient.
                Outcome = OperationOutcome.ForException(ex, OperationOutcome.IssueType.Exception, OperationOutcome.IssueSeverity.Fatal);
                return null;
            }
        }

        /// <summary>
        /// Convert a FHIR IHI status code to the format used in Renmera
        /// </summary>
        /// <param name="Code">The IHI status code from the FHIR patient</param>
        /// <returns>The Renmera IHI code</returns>
        private int ConvertIHIStatus(string Code)
        {
            // A null or unrecognised code falls to the default and returns 0.
            switch (Code)
            {
                case "Active": return 1;
                case "Deceased": return 2;
                case "Retired": return 3;
                case "Expired": return 4;
                case "Resolved": return 5;
                default: return 0;
            }
        }

        /// <summary>
        /// As with the number status, a null or unrecognised record status returns 0.
        /// </summary>
        private int ConvertIHIRecordStatus(string Code)
        {
            switch (Code)
            {
                case "Provisional": return 1;
                case "Unverified": return 2;
                case "Verified": return 3;
                default: return 0;
            }
        }

        private string ConvertGender(AdministrativeGender Gender)
        {
            switch (Gender)
            {
                case AdministrativeGender.Male: return "M";
                case AdministrativeGender.Female: return "F";
                default: return "";
            }
        }

        private OperationOutcome ParseError(string message, string value)
        {
            // The outcome text joins message and value with a space, so "Invalid IHI:" with value
            // "123" reads "Invalid IHI: 123".
            log.LogError("Failed to convert data to FHIR Format, Message: {0}{1}", message, value);
            return OperationOutcome.ForMessage(message + " " + value, OperationOutcome.IssueType.CodeInvalid, OperationOutcome.IssueSeverity.Fatal);
        }
    }
}
