/*
 * Reads and writes patient rows in a Firebird database through an Entity Framework context,
 * translating between the PATIENT entity and the RenmeraPatient data object. Lookups by ID and
 * criteria searches start from one shared projection, and the criteria search builds its filters
 * at runtime from properties marked with DbField, using LinqKit predicates and expression trees. A
 * second search assembles paged Firebird SQL text and passes it to the raw SQL runner, which maps
 * rows by column alias. Updates and inserts copy each non-null DbField-marked property onto the
 * PATIENT property of the same name, then call SaveChanges; inserts also take a new ID from the
 * generator and set fixed defaults.
 */
using EF6Model.Superplus;
using FirebirdSql.Data.FirebirdClient;
using LinqKit;
using LinqKit.Core;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;
using WelleVia.DataObjects;

namespace WelleVia.Providers.Database
{

    /// <summary>
    /// Implements methods to interact with patient data for use by any other component of the API.
    /// </summary>
    public partial class PatientQuery : IPatientQuery
    {
        /// <summary>
        /// Context shared by every query and write here, so entities loaded by UpdatePatientWithID
        /// or added by InsertPatient stay tracked until its SaveChanges runs.
        /// </summary>
        private readonly SuperplusDB superplus;
        /// <summary>
        /// Used only by InsertPatient to get the new row's key from the database sequence.
        /// </summary>
        private readonly IPatientIDGenerator patientIDGenerator;
        private readonly ILogger<PatientQuery> log;
        /// <summary>
        /// Used only by GetPatientSearchResults, whose SQL text is run through it rather than
        /// through LINQ.
        /// </summary>
        private readonly IRawSqlRunner<SuperplusDB> rawSql;

        /// <summary>
        /// Stores the dependencies as given; nothing is checked for null here, so a null argument
        /// fails only when the method that uses it runs.
        /// </summary>
        public PatientQuery(SuperplusDB superplus, IPatientIDGenerator patientIDGenerator, ILogger<PatientQuery> log, IRawSqlRunner<SuperplusDB> rawSql)
        {
            this.superplus = superplus;
            this.patientIDGenerator = patientIDGenerator;
            this.log = log;
            this.rawSql = rawSql;
        }

        /// <summary>
        /// Shared projection from PATIENTS to RenmeraPatient. Callers add Where clauses on
        /// RenmeraPatient properties, which EF translates back to PATIENT columns, so every
        /// property filtered on must be mapped here.
        /// </summary>
        private IQueryable<RenmeraPatient> CreatePatientQuery()
        {
            // The result stays an IQueryable, so this Select and any later Where calls become one
            // SQL statement; PreferredContact goes through the LUCONTACTMETHOD navigation, so EF
            // adds the join to the contact method table.
            return superplus.PATIENTS.Select(p => new RenmeraPatient
            {
                Id = p.PATIENT_ID,
                Ihi = p.EHEALTHID,
                IhiRecordStatus = p.EHEALTHID_RECORD_STATUS,
                IhiNumberStatus = p.EHEALTHID_NUMBER_STATUS,
                MedicareNumber = p.MEDICARE_NUMBER,
                MedicareNumberExpiry = p.MEDICARE_NUMBER_EXPIRY,
                HealthCareCard = p.PATIENT_HEALTH_CARE_CARD,
                HealthCareCardExpiry = p.PATIENT_HLTH_CARE_CARD_EX_DATE,
                DvaNumber = p.VETERAN_AFFAIRS_NUMBER,
                DvaNumberExpiry = p.VETERAN_FILE_NUMBER_EXPIRY_DATE,
                Gender = p.GENDER,
                GivenName = p.GIVEN_NAME,
                FamilyName = p.FAMILY_NAME,
                Title = p.TITLE,
                Initial = p.INITIAL,
                PopularName = p.POPULAR_NAME,
                BirthDate = p.DATE_OF_BIRTH,
                Age = p.AGE,
                AtsiStatus = p.ATSI,
                Email = p.EMAIL_ADDRESS,
                HomePhone = p.HOME_PHONE,
                WorkPhone = p.WORK_PHONE,
                MobilePhone = p.MOBILE_PHONE,
                PreferredContact = p.LUCONTACTMETHOD.DESCRIPTION,
                HomeAddressLine1 = p.HOME_ADDRESS_LINE_1,
                HomeAddressLine2 = p.HOME_ADDRESS_LINE_2,
                HomePostcode = p.HOME_POSTCODE,
                HomeSuburb = p.HOME_SUBURB_TOWN,
                MailingAddressLine1 = p.MAILING_ADDRESS_LINE_1,
                MailingAddressLine2 = p.MAILING_ADDRESS_LINE_2,
                MailingPostcode = p.MAILING_POSTCODE,
                MailingSuburb = p.MAILING_SUBURB_TOWN,
                StatusCode = p.STATUS_CODE,
                EmergencyContactName = p.EMERG_CONTACT_NAME,
                EmergencyContactHomePhone = p.EMERG_CONTACT_HOME_PHONE,
                EmergencyContactMobilePhone = p.EMERG_CONTACT_MOBILE_PHONE,
                EmergencyContactWorkPhone = p.EMERG_CONTACT_WORK_PHONE,
                NextOfKin = p.NOK_NAME,
                NextOfKinRelationship = p.NOK_RELATIONSHIP,
                NextOfKinHomePhone = p.NOK_HOME_PHONE,
                NextOfKinMobilePhone = p.NOK_MOBILE_PHONE,
                NextOfKinWorkPhone = p.NOK_WORK_PHONE

            });
        }

        /// <summary>
        /// Gets patient data from the database for the given ID
        /// </summary>
        /// <param name="id">ID of the patient to get</param>
        /// <returns>null if patient not found, or the patient data for specified id</returns>
        public RenmeraPatient GetPatientFromID(int id)
        {
            // linq
            var pat = CreatePatientQuery()
                    .Where(p => p.Id == id)
                    .SingleOrDefault();
            // SingleOrDefault gives null when no row has this ID (and throws if more than one
            // does); SetPreferredContact returns at once for null, so a missing patient comes back
            // as null.
            SetPreferredContact(pat);
            return pat;
        }

        /// <summary>
        /// Retrieves the necessary data from the Database for calculating patient history for the given ID
        /// </summary>
        /// <returns>PatientHistory</returns>
        public PatientHistory GetPatientHistoryFromID(int id)
        {
            // linq
            return superplus.PATIENTS.Where(p => p.PATIENT_ID == id)
                .Select(p => new PatientHistory
                {
                    PatientID = p.PATIENT_ID,
                    FamilyName = p.FAMILY_NAME,
                    GivenName = p.GIVEN_NAME,
                    Gender = p.GENDER,
                    BirthDate = p.DATE_OF_BIRTH,
                    Age = p.AGE,
                    HomeAddressLine1 = p.HOME_ADDRESS_LINE_1,
                    HomeAddressLine2 = p.HOME_ADDRESS_LINE_2,
                    HomePostcode = p.HOME_POSTCODE,
                    HomeSuburb = p.HOME_SUBURB_TOWN,
                    HomePhone = p.HOME_PHONE,
                    MobilePhone = p.MOBILE_PHONE
                })
                .SingleOrDefault();
        }

        /// <summary>
        /// Check if ID is a valid ID.
        /// </summary>
        public bool IsValidPatientID(int id)
        {
            // The filter and the Count both run in the database, so no patient row is loaded into
            // memory.
            var patient = superplus.PATIENTS.Where(v => v.PATIENT_ID == id);
            // Exactly one row must match: no row gives false, and so would duplicate IDs.
            return patient.Count() == 1;
        }

        /// <summary>
        /// Updates the details of the patient with ID
        /// </summary>
        /// <param name="id">Id of the patient to update</param>
        /// <param name="patient">Updated patient data</param>
        public void UpdatePatientWithID(int id, RenmeraPatient patient)
        {
            // The entity is loaded through the context, so it is tracked and the property changes
            // below are seen by SaveChanges.
            PATIENT p = superplus.PATIENTS.Where(v => v.PATIENT_ID == id).SingleOrDefault();
            if (p == null)
            {
                // An unknown ID returns quietly, with nothing saved and no exception, so callers
                // can't tell it apart from a successful update.
                return;
            }
            log.LogDebug("Copying data from RenmeraPatient class to PATIENT model in Entity framework");
            // Properties are matched by name, not position: each RenmeraPatient property's DbField
            // FieldName must equal a PATIENT property name, or Find returns null and SetValue
            // throws.
            var updatePatientProps = patient.GetType().GetProperties();
            var dbPatientProps = p.GetType().GetProperties().ToList();
            foreach (var updatePat in updatePatientProps)
            {
                DbField attrib = (DbField)Attribute.GetCustomAttribute(updatePat, typeof(DbField));
                // Properties without DbField are skipped, PATIENT_ID is never overwritten, and
                // null values are skipped, so null means "leave unchanged" and this method can't
                // clear a column to null.
                if (attrib != null && attrib.FieldName != "PATIENT_ID" && updatePat.GetValue(patient) != null)
                {
                    log.LogDebug("Copying data for field: {0} in RenmeraPatient to field {1} in PATIENT", updatePat.Name, attrib.FieldName);
                    dbPatientProps.Find(x => x.Name == attrib.FieldName).SetValue(p, updatePat.GetValue(patient));
                }
            }
            // Writes every pending change on the shared context, including any other tracked
            // entities changed before this call.
            superplus.SaveChanges();
        }

        /// <summary>
        /// Inserts a new Patient into the database with patient data.
        /// </summary>
        /// <param name="patient">RenmeraPatient object containing data to insert into the database</param>
        /// <returns>Returns the ID of the new patient.</returns>
        public int InsertPatient(RenmeraPatient patient)
        {
            // The new entity is added to the context before the name check, so if that check
            // throws it stays in the context as an Added entity.
            var dbPat = new PATIENT();
            superplus.PATIENTS.Add(dbPat);
            log.LogDebug("Check for family name and given name");
            // Only the two names are checked; every other column comes from the copy below or from
            // the defaults set afterwards.
            if (string.IsNullOrEmpty(patient.GivenName) || string.IsNullOrEmpty(patient.FamilyName))
            {
                throw new ArgumentException("Patient Given and Family Names required, cannot be empty");
            }
            log.LogDebug("Copying data from RenmeraPatient class to PATIENT model in Entity Framework");
            // Uses the same copy rules as UpdatePatientWithID: DbField properties only, PATIENT_ID
            // excluded, null values skipped.
            var zedPatientProps = patient.GetType().GetProperties().ToList();
            var dbPatientProps = dbPat.GetType().GetProperties().ToList();
            foreach (var zedPat in zedPatientProps)
            {
                DbField attrib = (DbField)Attribute.GetCustomAttribute(zedPat, typeof(DbField));
                if (attrib != null && attrib.FieldName != "PATIENT_ID" && zedPat.GetValue(patient) != null)
                {
                    log.LogDebug("Copying data for field: {0} in RenmeraPatient to field {1} in PATIENT", zedPat.Name, attrib.FieldName);
                    dbPatientProps.Find(x => x.Name == attrib.FieldName).SetValue(dbPat, zedPat.GetValue(patient));
                }
            }
            log.LogDebug("Setting required fields for DB, not supplied by client as not relevant");
            // The ID is taken from the database sequence only after validation and copying, so a
            // request rejected by the name check never uses a sequence number.
            dbPat.PATIENT_ID = patientIDGenerator.GetNextPatientIDFromGenerator();
            dbPat.PATIENT_CODE = "P";
            // The patient is made the head of its own family by reusing the new patient ID as the
            // family ID.
            dbPat.FAMILY_ID = dbPat.PATIENT_ID;
            // These flags are set after the copy, so they overwrite any value the client sent for
            // the same columns.
            dbPat.SUPPRESS_ACCT_REMINDER = "N";
            dbPat.PULL_FILE = "Y";
            dbPat.ALLOW_SMS = "N";
            dbPat.SEND_RECALL = "Y";
            dbPat.PBS_CO_PAYMENT_RELIEF = "N";
            dbPat.DO_NOT_SEND_SMS = "N";
            // Runs after the copy, so the empty string is used only when the client sent no IHI.
            if (dbPat.EHEALTHID == null)
            {
                log.LogDebug("eHealth ID was null, db requires empty string");
                dbPat.EHEALTHID = "";
            }

            superplus.SaveChanges();
            // PATIENT_ID was set before saving, so the returned value is the generator's number
            // rather than one assigned by the database during the save.
            return dbPat.PATIENT_ID;
        }

        /// <summary>
        /// Sets the patient's preferred contact to the description of their contact method, as the
        /// search SQL does; a null patient is left alone.
        /// </summary>
        public void SetPreferredContact(RenmeraPatient patient)
        {
            // The null-conditional check covers both a null patient and a patient with no Id, so
            // neither triggers a query.
            if (patient?.Id == null)
            {
                return;
            }
            // A second query reads just the description; SingleOrDefault gives null when no
            // PATIENT row has this ID.
            patient.PreferredContact = superplus.PATIENTS
                .Where(p => p.PATIENT_ID == patient.Id.Value)
                .Select(p => p.LUCONTACTMETHOD.DESCRIPTION)
                .SingleOrDefault();
        }

        /// <summary>
        /// Searches the database for patients matching the fields set on the criteria.
        /// Phone numbers are OR'ed together, all other set fields are AND'ed.
        /// </summary>
        /// <param name="Criteria">Patient data to match against</param>
        /// <returns>Matching patients</returns>
        public List<RenmeraPatient> SearchPatients(RenmeraPatient Criteria)
        {
            // Every filter below is added to this one query, so all criteria groups are ANDed
            // together and the whole search runs as one SQL statement.
            var query = CreatePatientQuery();
            // The phone checks are collected here and ORed with each other; for example, home
            // "0412" and mobile "0413" match a patient whose home phone starts with 0412 or whose
            // mobile phone starts with 0413.
            var phonePredicate = PredicateBuilder.New<RenmeraPatient>();
            bool hasPhone = false;
            if (!string.IsNullOrWhiteSpace(Criteria.HomePhone))
            {
                log.LogDebug("Home Phone found adding to OR predicate");
                // The lambda captures Criteria, so the phone text is sent to the database as a
                // parameter rather than placed into the SQL text.
                phonePredicate = phonePredicate.Or(x => x.HomePhone.StartsWith(Criteria.HomePhone));
                hasPhone = true;
            }
            if (!string.IsNullOrWhiteSpace(Criteria.MobilePhone))
            {
                log.LogDebug("Mobile Phone found adding to OR predicate");
                phonePredicate = phonePredicate.Or(x => x.MobilePhone.StartsWith(Criteria.MobilePhone));
                hasPhone = true;
            }
            if (!string.IsNullOrWhiteSpace(Criteria.WorkPhone))
            {
                log.LogDebug("Work Phone found adding to OR predicate");
                phonePredicate = phonePredicate.Or(x => x.WorkPhone.StartsWith(Criteria.WorkPhone));
                hasPhone = true;
            }
            // The predicate is applied only when at least one phone is set, so a search without
            // phones is not filtered on phone columns at all.
            if (hasPhone)
            {
                log.LogDebug("Predicate has data {0}, adding to query where clause", phonePredicate);
                // AsExpandable lets LinqKit expand the combined predicate into a form EF can
                // translate.
                query = query.AsExpandable().Where(phonePredicate);
            }
            if (Criteria.BirthDate.HasValue)
            {
                log.LogDebug("Birth date set to {0}, must query with no time component", Criteria.BirthDate.Value);
                // A half-open range matches the whole day even when stored birth dates include a
                // time: 1980-05-03 becomes >= 1980-05-03 00:00 and < 1980-05-04 00:00.
                var nextDay = Criteria.BirthDate.Value.AddDays(1);
                query = query.Where(x => x.BirthDate.Value >= Criteria.BirthDate.Value)
                    .Where(x => x.BirthDate.Value < nextDay);
            }
            log.LogDebug("Adding all other set fields, AND values");
            var criteriaProps = Criteria.GetType().GetProperties();
            foreach (var criteriaProp in criteriaProps)
            {
                DbField attrib = (DbField)Attribute.GetCustomAttribute(criteriaProp, typeof(DbField));
                // Any field whose name contains PHONE is skipped, which includes the emergency
                // contact and next-of-kin phones as well as the three handled above; birth date
                // was handled above, and AGE is never searched on.
                if (attrib == null || attrib.FieldName.Contains("PHONE") || attrib.FieldName == "DATE_OF_BIRTH" || attrib.FieldName == "AGE")
                {
                    continue;
                }
                var value = criteriaProp.GetValue(Criteria);
                // A PATIENT_ID of 0 is treated as "not set", the same as null, so a criteria
                // object with default values adds no ID filter.
                if (value == null || (attrib.FieldName == "PATIENT_ID" && (int)value == 0))
                {
                    continue;
                }
                // Builds item => condition by hand because the property is known only at runtime
                // through reflection.
                var item = Expression.Parameter(typeof(RenmeraPatient), "item");
                var property = Expression.Property(item, criteriaProp.Name);
                Expression<Func<RenmeraPatient, bool>> condition;
                if (criteriaProp.PropertyType == typeof(string))
                {
                    // String fields are matched as case-insensitive prefixes: the criterion "smi"
                    // becomes "SMI" and matches a stored "Smith", because the column is also
                    // upper-cased in the query.
                    var upperValue = Expression.Constant(value.ToString().ToUpper());
                    log.LogDebug("{0},{1} is a string, use Starts With on upper-case comparison with {2}", criteriaProp.Name, upperValue, attrib.FieldName);
                    var upperProperty = Expression.Call(property, typeof(string).GetMethod("ToUpper", Type.EmptyTypes));
                    var startsWith = Expression.Call(upperProperty, typeof(string).GetMethod("StartsWith", new[] { typeof(string) }), upperValue);
                    condition = Expression.Lambda<Func<RenmeraPatient, bool>>(startsWith, item);
                }
                else
                {
                    // The boxed value is converted to the property's declared type because
                    // Expression.Equal needs both sides to have the same type; for example, a
                    // boxed int Id is converted to int? when the property is nullable.
                    var typedValue = Expression.Convert(Expression.Constant(value), criteriaProp.PropertyType);
                    log.LogDebug("{0},{1} is not a string, use Equality comparison with {2}", criteriaProp.Name, typedValue, attrib.FieldName);
                    var equals = Expression.Equal(property, typedValue);
                    condition = Expression.Lambda<Func<RenmeraPatient, bool>>(equals, item);
                }
                // Each condition is a separate Where, so all non-phone criteria must hold
                // together.
                query = query.Where(condition);
            }
            // The query runs only here; no paging is applied, so every matching row is returned.
            return query.ToList();
        }

        /// <summary>
        /// Searches the database with RAW SQL for matching Patients. 
        /// </summary>
        /// <param name="whereClause">SQL Where clause to use with query</param>
        /// <param name="parameters">Parameters for the Where clause</param>
        /// <param name="from">Record to start from</param>
        /// <param name="take">How many records to fetch</param>
        /// <returns>Copy of Renmera patient model, don't rely on update.</returns>
        public List<RenmeraPatient> GetPatientSearchResults(string whereClause, List<FbParameter> parameters, int? from, int take)
        {
            // The column aliases in this SQL must equal RenmeraPatient property names, because the
            // runner maps result columns to properties by name.
            log.LogDebug("Assembling query for patient search");
            // take and from are placed into the text with Firebird's FIRST/SKIP paging, and a null
            // from means start at row 0; for example, take 20 with from null gives "SELECT FIRST
            // 20 SKIP 0".
            string query = $"SELECT FIRST {take} SKIP {from ?? 0} " + Environment.NewLine +
               @"p.PATIENT_ID as Id,
                p.EHEALTHID as Ihi,
                p.EHEALTHID_RECORD_STATUS as IhiRecordStatus,
                p.EHEALTHID_NUMBER_STATUS as IhiNumberStatus,
                p.MEDICARE_NUMBER as MedicareNumber,
                p.MEDICARE_NUMBER_EXPIRY as MedicareNumberExpiry,
                p.PATIENT_HEALTH_CARE_CARD as HealthCareCard,
                p.PATIENT_HLTH_CARE_CARD_EX_DATE as HealthCareCardExpiry,
                p.VETERAN_AFFAIRS_NUMBER as DvaNumber,
                p.VETERAN_FILE_NUMBER_EXPIRY_DATE as DvaNumberExpiry,
                p.GENDER as Gender,
                p.GIVEN_NAME as GivenName,
                p.FAMILY_NAME as FamilyName,
                p.TITLE as Title,
                p.INITIAL as Initial,
                p.POPULAR_NAME as PopularName,
                p.DATE_OF_BIRTH as BirthDate,
                p.AGE as Age,
                p.ATSI as AtsiStatus,
                p.EMAIL_ADDRESS as Email,
                p.HOME_PHONE as HomePhone,
                p.WORK_PHONE as WorkPhone,
                p.MOBILE_PHONE as MobilePhone,
                cm.DESCRIPTION as PreferredContact,
                p.HOME_ADDRESS_LINE_1 as HomeAddressLine1,
                p.HOME_ADDRESS_LINE_2 as HomeAddressLine2,
                p.HOME_POSTCODE as HomePostcode,
                p.HOME_SUBURB_TOWN as HomeSuburb,
                p.MAILING_ADDRESS_LINE_1 as MailingAddressLine1,
                p.MAILING_ADDRESS_LINE_2 as MailingAddressLine2,
                p.MAILING_POSTCODE as MailingPostcode,
                p.MAILING_SUBURB_TOWN as MailingSuburb,
                p.STATUS_CODE as StatusCode,
                p.EMERG_CONTACT_NAME as EmergencyContactName,
                p.EMERG_CONTACT_HOME_PHONE as EmergencyContactHomePhone,
                p.EMERG_CONTACT_MOBILE_PHONE as EmergencyContactMobilePhone,
                p.EMERG_CONTACT_WORK_PHONE as EmergencyContactWorkPhone,
                p.NOK_NAME as NextOfKin,
                p.NOK_RELATIONSHIP as NextOfKinRelationship,
                p.NOK_HOME_PHONE as NextOfKinHomePhone,
                p.NOK_MOBILE_PHONE as NextOfKinMobilePhone,
                p.NOK_WORK_PHONE as NextOfKinWorkPhone" + Environment.NewLine +
               @"from patients p " + Environment.NewLine +
               @"  left outer join LUCONTACTMETHOD cm on p.PREFERREDCONTACTMETHOD = cm.id " + Environment.NewLine +
               @"WHERE (status_code NOT IN ('ARC', 'DEC') OR status_code IS null) " + Environment.NewLine;

               // The base WHERE already has a condition, so whereClause must be empty or begin
               // with a connector such as AND; its values are passed separately as parameters.
               query += whereClause + Environment.NewLine;

            // Results are sorted by family name, then given name; without this order the
            // FIRST/SKIP pages would not be consistent between calls.
            query += "ORDER BY family_name, given_name ";

            // ToDebugString turns the parameter list into text so the log shows the values next to
            // the SQL.
            log.LogDebug("Executing query: {0}" + Environment.NewLine + "With Parameters: {1}", query, parameters.ToDebugString());


            // Rows are mapped to RenmeraPatient by column alias and are not tracked by the
            // context.
            return rawSql.RunRawQueryToList<RenmeraPatient>(query, parameters.ToArray());
        }

        /// <summary>
        /// Returns all active recalls from the database that refer to a specific patient
        /// </summary>
        /// <param name="patientId">Patient to search for recalls for</param>
        /// <returns>Recalls for the given patient</returns>
        public List<Recall> GetRecallsForPatient(int patientId, int? from, int take)
        {
            // Only recalls whose ON_GOING flag is "Y" are returned, and they are sorted by
            // maturity date before LimitRecords applies take and from, so each page follows the
            // same order.
            return superplus.RECALLS.Where(r => r.ON_GOING == "Y")
                .Where(r => r.PATIENT_ID == patientId)
                .Select(r => new Recall
                {
                    Id = r.RECALL_ID,
                    PatientId = r.PATIENT_ID,
                    ClinicCode = r.CLINIC_CODE,
                    DoctorCode = r.DOCTOR_CODE,
                    CreationDate = r.CREATION_DATE,
                    MaturityDate = r.MATURITY_DATE,
                    RecallTypeId = r.RECALL_TYPE_ID,
                    RecallType = r.RECALL_TYPES.RECALL_TYPE_DESCRIPTION,
                    Notes = r.NOTES
                })
                .OrderBy(r => r.MaturityDate)
                .LimitRecords(take, from)
                .ToList();
        }
    }
}
