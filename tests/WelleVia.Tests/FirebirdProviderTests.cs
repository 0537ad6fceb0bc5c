using System.Collections.Generic;
using System.Linq;
using EF6Model.Superplus;
using WelleVia.Providers.Database;
using Xunit;

namespace WelleVia.Tests
{
    /// <summary>
    /// The SQL generation rules that the jobs rest on, run against the Firebird database.
    /// </summary>
    [Collection("Api")]
    public class FirebirdProviderTests
    {
        private readonly ApiFixture api;

        public FirebirdProviderTests(ApiFixture api)
        {
            this.api = api;
            api.Once("provider", () =>
            {
                api.Exec("superplus", "INSERT INTO PATIENTS (PATIENT_ID, FAMILY_NAME, GIVEN_NAME) VALUES (400, '50%_off', 'Pct')");
                api.Exec("superplus", "INSERT INTO PATIENTS (PATIENT_ID, FAMILY_NAME, GIVEN_NAME) VALUES (401, '50xxoff', 'Pct')");
                api.Exec("superplus", "INSERT INTO PATIENTS (PATIENT_ID, FAMILY_NAME, GIVEN_NAME) VALUES (402, 'O''Hara', 'Pct')");
                api.Exec("superplus", "INSERT INTO TREATING_DOCTORS (DOCTOR_CODE, NAME, IS_ACTIVE) VALUES ('LD', 'Dr Loc', 'Y')");
                api.Exec("superplus", "INSERT INTO CLINICS (CLINIC_CODE, CLINIC_NAME, ISACTIVE) VALUES ('CL9', 'Shut', 'N')");
                api.Exec("superplus", "INSERT INTO TREATING_DOCTOR_LOCATIONS (DOCTOR_CODE, CLINIC_CODE, PROVIDER_NUMBER) VALUES ('LD', 'CL1', '333333C')");
                api.Exec("superplus", "INSERT INTO TREATING_DOCTOR_LOCATIONS (DOCTOR_CODE, CLINIC_CODE, PROVIDER_NUMBER) VALUES ('LD', 'CL9', '444444D')");
                api.Exec("superplus", "INSERT INTO UNIFIED_APPOINTMENTS (APPOINTMENT_ID, DOCTOR_CODE, START_POINT, END_POINT, PATIENT_ID, STATUS_CODE) VALUES (400, 'LD', '2031-01-01 09:00', '2031-01-01 09:10', 999, 'BK')");
            });
        }

        [Fact]
        public void LikeArgumentsAreEscapedAndQuotesKept()
        {
            using (var db = new SuperplusDB(api.Config.SuperplusConnectionString))
            {
                Assert.Equal(new[] { 400 }, db.PATIENTS.Where(p => p.FAMILY_NAME.StartsWith("50%_")).Select(p => p.PATIENT_ID).ToList());
                string prefix = "50%";
                Assert.Equal(new[] { 400 }, db.PATIENTS.Where(p => p.FAMILY_NAME.StartsWith(prefix)).Select(p => p.PATIENT_ID).ToList());
                Assert.Equal(new[] { 400 }, db.PATIENTS.Where(p => p.FAMILY_NAME.Contains("_o")).Select(p => p.PATIENT_ID).ToList());
                Assert.Equal(new[] { 402 }, db.PATIENTS.Where(p => p.FAMILY_NAME == "O'Hara").Select(p => p.PATIENT_ID).ToList());
            }
        }

        [Fact]
        public void PagingSkipsThenTakesInOrder()
        {
            using (var db = new SuperplusDB(api.Config.SuperplusConnectionString))
            {
                var ids = db.PATIENTS.Where(p => p.GIVEN_NAME == "Pct").OrderByDescending(p => p.PATIENT_ID);
                Assert.Equal(new[] { 401, 400 }, ids.Skip(1).Take(5).Select(p => p.PATIENT_ID).ToList());
                Assert.Equal(new[] { 402 }, ids.Take(1).Select(p => p.PATIENT_ID).ToList());
                Assert.Equal(401, ids.Skip(1).Select(p => p.PATIENT_ID).First());
            }
        }

        [Fact]
        public void LeftJoinsGiveNullsForMissingRows()
        {
            using (var db = new SuperplusDB(api.Config.SuperplusConnectionString))
            {
                var appointment = new AppointmentQuery(db).GetListOfAppointments("LD", new System.DateTime(2031, 1, 1)).Single();
                Assert.Null(appointment.PatientName);
                Assert.Null(appointment.BackgroundColor);
                Assert.Null(db.UNIFIED_APPOINTMENTS.Where(a => a.APPOINTMENT_ID == 400).Select(a => a.APPOINTMENT_TYPES.DESCRIPTION).Single());
            }
        }

        [Fact]
        public void ManyToManyAnyAndInFollowTheLinkTables()
        {
            using (var db = new SuperplusDB(api.Config.SuperplusConnectionString))
            {
                var auth = new AuthQuery(null, db);
                Assert.True(auth.DoesUserHaveFunction(ApiFixture.UserName, 1215));
                Assert.False(auth.DoesUserHaveFunction(ApiFixture.UserName, 1));
                Assert.Equal(new[] { 1215 }, auth.GetUserFunctions(ApiFixture.UserName));
                var codes = new List<string> { "LD", "XX" };
                Assert.Equal(new[] { "LD " }, db.UNIFIED_APPOINTMENTS.Where(a => codes.Contains(a.DOCTOR_CODE.Trim())).GroupBy(a => a.DOCTOR_CODE).Select(g => g.Key).ToList());
            }
        }

        [Fact]
        public void NestedCollectionsAndScalarSubqueriesAreProjected()
        {
            using (var db = new SuperplusDB(api.Config.SuperplusConnectionString))
            {
                var doctor = new DoctorQuery(db).GetDoctorDetails("ld").Single();
                Assert.Equal(new[] { "CL1" }, doctor.TreatingDoctorLocations.Select(l => l.ClinicCode));
                Assert.Equal("333333C", doctor.TreatingDoctorLocations.Single().ProviderNumber);
                Assert.Empty(new DoctorQuery(db).GetDoctorDetails("zz"));
                Assert.Equal("Welle Practice", new DoctorQuery(db).GetDashboard("LD").PracticeName);
                Assert.Contains("LD", new DoctorQuery(db).GetUniqueDoctorCodesHavingProviderNumbers());
            }
        }
    }
}
