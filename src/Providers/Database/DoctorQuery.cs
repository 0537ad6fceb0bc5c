/*
 * Answers doctor lookups against the injected Superplus context: dashboard and detail records,
 * staff roles and usernames, schedules for a day, clinical history group IDs, existence checks and
 * doctors with provider numbers. Each method that takes a doctor code first passes it through
 * CleanDoctorCode so it matches the stored code. It then builds a LINQ query over the context's
 * tables, which runs only when ToList, Single, SingleOrDefault, Count or Any is reached. The
 * context is the only instance state, and the class neither opens nor disposes it.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using WelleVia.DataObjects;

using System.Diagnostics;
using EF6Model.Superplus;
using WelleVia;
using Hl7.Fhir.Model;
using System.Linq.Expressions;

namespace WelleVia.Providers.Database
{
    public class DoctorQuery : IDoctorQuery
    {
        private static readonly Logger log = NLog.LogManager.GetCurrentClassLogger();

        private readonly SuperplusDB superplus;

        public DoctorQuery(SuperplusDB superplus)
        {
            // A null context is rejected here, so no later query can fail on a missing context.
            this.superplus = superplus ?? throw new ArgumentNullException(nameof(superplus));
        }


        /// <summary>
        /// Get the dashboard for the logged in doctor. 
        /// </summary>
        public DoctorDashboard GetDashboard(string doctorCode)
        {
            // For example, "ab" becomes "AB " after padding and upper-casing, which is the form
            // the equality test below compares against.
            doctorCode = CleanDoctorCode(doctorCode);

            // SingleOrDefault gives null when no doctor has this code and throws if several do.
            // PracticeName is the first PRACTICE_NAME in the whole PRACTICE table, with no filter
            // by doctor and no ordering.
            return (from d in superplus.TREATING_DOCTORS
                          where d.DOCTOR_CODE == doctorCode
                          select new DoctorDashboard()
                          {
                              DoctorCode = d.DOCTOR_CODE,
                              DoctorName = d.NAME,
                              PracticeName = (from p in superplus.PRACTICE select p.PRACTICE_NAME).FirstOrDefault()
                          }).SingleOrDefault();
        }


        /// <summary>
        /// Gets the roles and username for the specified doctor.
        /// </summary>
        public List<string> GetDoctorRoles(string doctorCode, out string userName)
        {
            doctorCode = CleanDoctorCode(doctorCode);

            // Single throws when no staff row, or more than one, has this code. In that case the
            // out parameter is never assigned before the exception leaves the method.
            var doctorStaff = (from s in superplus.STAFF
                               where s.DOCTOR_CODE == doctorCode
                               select s).Single();

            userName = doctorStaff.USER_NAME;

            // Role names come from the staff row's ROLES navigation collection, read after the
            // staff row has been fetched.
            return (from r in doctorStaff.ROLES
                    select r.ROLE_NAME).ToList();
        }


        /// <summary>
        /// gets the doctor code corresponding to the given username from the database.
        /// </summary>
        public string GetDoctorCodeFromUsername(string userName)
        {
            // The username is cut to the USER_NAME column length but, unlike doctor codes, is not
            // padded. It is upper-cased only inside the comparison, so a match needs the stored
            // name to equal the upper-case form.
            userName = userName.TruncateToStringLengthAttr(typeof(EF6Model.Superplus.STAFF), nameof(EF6Model.Superplus.STAFF.USER_NAME));

            // Only active staff (IS_ACTIVE "Y") match. SingleOrDefault below returns null for no
            // match and throws if two active rows share the name.
            var doctorCode = (from u in superplus.STAFF
                              where u.USER_NAME == userName.ToUpper() && u.IS_ACTIVE == "Y"
                              select u.DOCTOR_CODE);

            return doctorCode.SingleOrDefault();
        }

        public List<TreatingDoctor> GetDoctorDetails(string doctorCode)
        {
            doctorCode = CleanDoctorCode(doctorCode);

            // Only active doctors are returned, so the list is empty for an inactive or unknown
            // code. Each doctor's locations are limited to clinics flagged active, with the clinic
            // code trimmed of surrounding whitespace while the doctor code is left as stored.
            var doctorResult = from d in superplus.TREATING_DOCTORS
                               where d.DOCTOR_CODE == doctorCode
                               where d.IS_ACTIVE == "Y"
                               select new TreatingDoctor
                               {
                                   DoctorCode = d.DOCTOR_CODE,
                                   Title = d.TITLE,
                                   GivenName = d.GIVEN_NAME,
                                   FamilyName = d.FAMILY_NAME,
                                   HomeAddressLine1 = d.HOME_ADDRESS_LINE_1,
                                   HomeAddressLine2 = d.HOME_ADDRESS_LINE_2,
                                   HomeSuburbTown = d.HOME_SUBURB_TOWN,
                                   HomePostcode = d.HOME_POSTCODE,
                                   HomePhoneNumber = d.HOME_PHONE_NUMBER,
                                   HomeFaxNumber = d.HOME_FAX_NUMBER,
                                   MobilePhoneNumber = d.MOBILE_PHONE_NUMBER,
                                   DoctorTypeDescription = d.DOCTOR_TYPE_DESCRIPTION,
                                   CompanyName = d.COMPANY_NAME,
                                   Name = d.NAME,
                                   Quals = d.QUALS,

                                   PrescriberNo = d.PRESCRIBER_NO,
                                   Email = d.EMAIL,

                                   TreatingDoctorLocations = (from l in superplus.TREATING_DOCTOR_LOCATIONS
                                                              where l.DOCTOR_CODE == d.DOCTOR_CODE
                                                              join c in superplus.CLINICS on l.CLINIC_CODE equals c.CLINIC_CODE
                                                              where c.ISACTIVE == "Y"
                                                              select new TreatingDoctorLocation
                                                              {
                                                                  DoctorCode = l.DOCTOR_CODE,
                                                                  ClinicCode = l.CLINIC_CODE.Trim(),
                                                                  ProviderNumber = l.PROVIDER_NUMBER
                                                              }).ToList()
                               };

            return doctorResult.ToList();
        }


        /// <summary>
        /// Truncates the string to the correct length. Sometimes legacy DBs don't use correct lengths so to be backwards compatible we need to do this, otherwise
        /// records that weren't truncated let through before would be blocked, which is a BC breakage.
        /// 
        /// Makes upper case as well.
        /// </summary>
        private string CleanDoctorCode(string doctorCode)
        {
            // Codes shorter than three characters are right-padded with spaces, for example "a"
            // becomes "a  ". Longer codes pass through unchanged. A null code throws
            // NullReferenceException here.
            doctorCode = doctorCode.PadRight(3);

            // The code is then cut to the length declared on TREATING_DOCTORS.DOCTOR_CODE and
            // upper-cased. If that column allowed three characters, "abcd" would become "ABC".
            return doctorCode.TruncateToStringLengthAttr(typeof(EF6Model.Superplus.TREATING_DOCTORS), nameof(EF6Model.Superplus.TREATING_DOCTORS.DOCTOR_CODE)).ToUpper();
        }


        /// <summary>
        /// Gets the schedule for this doctor for the given day.
        /// </summary>
        /// <param name="day">Day to find a schedule for</param>
        public List<SCHEDULE> GetDoctorSchedulesAtClinic(string doctorCode, DateTime day)
        {
            doctorCode = CleanDoctorCode(doctorCode);

            // Only the date part of day is compared, so its time of day has no effect. A schedule
            // matches when it has started by that date and either ends on or after it or has no
            // END_DATE. Its clinic must be active, and no clinic exclusion or doctor-at-clinic
            // exclusion may cover the date. Both exclusion ranges include their start and end
            // dates.
            var schedule = from sch in superplus.SCHEDULES
                           where sch.DOCTOR_CODE == doctorCode
                           where sch.BEGIN_DATE <= day.Date
                           where sch.END_DATE >= day.Date || sch.END_DATE == null
                           where (from cl in superplus.CLINICS
                                  where cl.ISACTIVE == "Y"
                                  where cl.CLINIC_CODE == sch.CLINIC_CODE
                                  select cl).Any()
                           where !(from e in superplus.CLINIC_SCHEDULE_EXCLUSIONS
                                   where e.CLINIC_CODE == sch.CLINIC_CODE
                                   where e.START_DATE <= day.Date
                                   where e.END_DATE >= day.Date
                                   select e).Any()
                           where !(from de in superplus.DOCTOR_SCHEDULE_EXCLUSIONS
                                   where de.DOCTOR_CODE == sch.DOCTOR_CODE
                                   where de.CLINIC_CODE == sch.CLINIC_CODE
                                   where de.START_DATE <= day.Date
                                   where de.END_DATE >= day.Date
                                   select de).Any()
                           select sch;

            // Count runs its own database query before ToList runs the query again, so the logged
            // number reflects a separate read.
            log.Debug("{0} matching schedules found", schedule.Count());

            return schedule.ToList();
        }

        /// <summary>
        /// Gets all of the ClinicalHistookGroupIDs assoiciated with and inheritted by the provided doctor code
        /// </summary>
        public List<int> GetDoctorGroupID(string doctorCode)
        {
            doctorCode = CleanDoctorCode(doctorCode);

            List<int> groupIDs = new List<int>();

            // This yields null when no staff row exists or its group ID is null, which leaves the
            // returned list empty. SingleOrDefault throws if several staff rows share the code.
            int? doctorGroupID = (from st in superplus.STAFF
                                  where st.DOCTOR_CODE == doctorCode
                                  select st.CLINICAL_HIST_GROUP_ID).SingleOrDefault();

            if (doctorGroupID != null)
            {
                // The doctor's own group always comes first in the list.
                groupIDs.Add((int)doctorGroupID);
                // The query then adds every group whose CLINICAL_HIST_GROUP_ITEMS row shares into
                // the doctor's group. For example, own group 5 with items (GROUP_ID 7, SHARED 5)
                // and (GROUP_ID 9, SHARED 5) gives [5, 7, 9]. Duplicates are not removed.
                groupIDs.AddRange((from st in superplus.STAFF
                                   where st.DOCTOR_CODE == doctorCode
                                   join ch in superplus.CLINICAL_HIST_GROUP_ITEMS on st.CLINICAL_HIST_GROUP_ID equals ch.SHARED_GROUP_ID
                                   select ch.GROUP_ID).ToList());
            }


            return groupIDs;
        }

        /// <summary>
        /// Check if the provided doctorCode is valid. A valid doctor code is one that exists in the database.
        /// </summary>
        public bool IsValidDoctorID(string doctorCode)
        {
            doctorCode = CleanDoctorCode(doctorCode);

            // This is true only for exactly one STAFF row, so both zero rows and duplicate rows
            // give false. TREATING_DOCTORS is not consulted.
            return (from s in superplus.STAFF
                    where s.DOCTOR_CODE == doctorCode
                    select s).Count() == 1;
        }

        /// <summary>
        /// Get all unique doctors codes that have matching list of TREATING_DOCTOR_LOCATIONS.PROVIDER_NUMBER
        /// </summary>
        /// <returns>A list of all the unique treating doctors that have matching list of providers.</returns>
        public List<string> GetUniqueDoctorCodesHavingProviderNumbers()
        {
            // Doctors are joined to their locations, and locations with a null or whitespace-only
            // provider number are dropped. Grouping by DOCTOR_CODE lists a doctor with several
            // numbered locations once, and each key is trimmed after grouping.
            var uniqueDoctorCodes = (from doctor in superplus.TREATING_DOCTORS
                                     join
                                       doctorLocation in superplus.TREATING_DOCTOR_LOCATIONS
                                       on doctor.DOCTOR_CODE equals doctorLocation.DOCTOR_CODE
                                     where doctorLocation.PROVIDER_NUMBER != null && doctorLocation.PROVIDER_NUMBER.Trim() != ""
                                     group new { doctor, doctorLocation } by doctor.DOCTOR_CODE
                                     into groupedDoctorAndLocation
                                     select groupedDoctorAndLocation.Key.Trim());

            return uniqueDoctorCodes.ToList();
        }
    }
}
