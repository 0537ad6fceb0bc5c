/*
 * Integration tests of the practice endpoints, run against the shared ApiFixture through HTTP
 * GETs, signed-in clients and, for intramail, services resolved from the test host. PracticeData
 * writes rows into the superplus and clinplus databases through api.Exec. xUnit builds
 * PracticeDataTests.Data once for the class, so those rows exist before the first test and stay
 * for the whole Api collection. Each test then checks how the endpoints filter, join, page and
 * count those rows, and which inputs answer 404, 403 or 405. Some tests add more rows, and those
 * also stay in the shared databases.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Claims;
using System.Text;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using WelleVia.Controllers.Renmera;
using WelleVia.DataObjects;
using WelleVia.Providers.DataObjects;
using Xunit;

namespace WelleVia.Tests
{
    /// <summary>
    /// Practice rows for 10 and 11 January 2030: doctor DS sees patients 100 and 101, one
    /// appointment is cancelled, and a weekly roster gives slots on both days.
    /// </summary>
    public class PracticeData
    {
        /// <summary>
        /// All rows go in through the constructor, and the object holds nothing. Patient 100 has
        /// booked appointment 1, cancelled appointment 3, encounters, a result, recalls and a
        /// linked message. Patient 101 has only appointment 2, so tests can tell the two apart by
        /// what is attached.
        /// </summary>
        public PracticeData(ApiFixture api)
        {
            api.Exec("superplus", "INSERT INTO LUCONTACTMETHOD (ID, DESCRIPTION) VALUES (1, 'Mobile')");
            api.Exec("superplus", "INSERT INTO PATIENTS (PATIENT_ID, NAME, FAMILY_NAME, GIVEN_NAME, DATE_OF_BIRTH, GENDER, STATUS_CODE, HOME_PHONE, MOBILE_PHONE, PREFERREDCONTACTMETHOD) VALUES (100, 'Jones, Mary', 'Jones', 'Mary', '1980-03-05', 'F', 'CUR', '03 9876 5432', '0400111222', 1)");
            api.Exec("superplus", "INSERT INTO PATIENTS (PATIENT_ID, NAME, FAMILY_NAME, GIVEN_NAME, DATE_OF_BIRTH, GENDER, STATUS_CODE) VALUES (101, 'Brown, Tom', 'Brown', 'Tom', '1975-07-01', 'M', 'CUR')");
            api.Exec("superplus", "INSERT INTO APPOINTMENT_TYPES (APPOINTMENT_TYPE_ID, DESCRIPTION, BACKGROUND_COLOUR) VALUES (1, 'Standard', 255)");
            // Appointment 1 is the only one with an APPOINTMENT_TYPE_ID, so it alone can take the
            // type's BACKGROUND_COLOUR; appointment 2 carries only a TYPE_DESCRIPTION.
            api.Exec("superplus", "INSERT INTO UNIFIED_APPOINTMENTS (APPOINTMENT_ID, DOCTOR_CODE, CLINIC_CODE, START_POINT, END_POINT, PATIENT_ID, TYPE_DESCRIPTION, APPOINTMENT_TYPE_ID, STATUS_CODE) VALUES (1, 'DS', 'CL1', '2030-01-10 09:00', '2030-01-10 09:15', 100, 'Standard', 1, 'BK')");
            api.Exec("superplus", "INSERT INTO UNIFIED_APPOINTMENTS (APPOINTMENT_ID, DOCTOR_CODE, CLINIC_CODE, START_POINT, END_POINT, PATIENT_ID, TYPE_DESCRIPTION, STATUS_CODE) VALUES (2, 'DS', 'CL1', '2030-01-10 10:00', '2030-01-10 10:15', 101, 'Long', 'BK')");
            // Status 'CA' makes appointment 3 the cancelled case that lists and counts are
            // expected to leave out.
            api.Exec("superplus", "INSERT INTO UNIFIED_APPOINTMENTS (APPOINTMENT_ID, DOCTOR_CODE, CLINIC_CODE, START_POINT, END_POINT, PATIENT_ID, STATUS_CODE) VALUES (3, 'DS', 'CL1', '2030-01-10 11:00', '2030-01-10 11:15', 100, 'CA')");
            api.Exec("superplus", "INSERT INTO APPOINTMENT_ACTIVITY_TYPES (ACTIVITY_TYPE_ID, DESCRIPTION) VALUES (1, 'Consult')");
            // The expected slots fit reading DAY_ID as days since BEGIN_DATE modulo
            // DAYS_TO_REPEAT. 10 January is 9 days in (9 mod 7 = 2), and 11 January is 10 days in
            // (10 mod 7 = 3).
            api.Exec("superplus", "INSERT INTO SCHEDULES (SCHEDULE_ID, DOCTOR_CODE, CLINIC_CODE, BEGIN_DATE, DAYS_TO_REPEAT) VALUES (1, 'DS', 'CL1', '2030-01-01', 7)");
            // Only the time of day of START_TIME and END_TIME matters to the tests; 09:00 to 10:40
            // at a 30-minute interval leaves a short last slot.
            api.Exec("superplus", "INSERT INTO DAILY_SCHEDULES (DAILY_SCHEDULE_ID, SCHEDULE_ID, DAY_ID, START_TIME, END_TIME, INTERVAL, ACTIVITY_TYPE_ID) VALUES (1, 1, 2, '1899-12-30 09:00', '1899-12-30 10:40', 30, 1)");
            api.Exec("superplus", "INSERT INTO DAILY_SCHEDULES (DAILY_SCHEDULE_ID, SCHEDULE_ID, DAY_ID, START_TIME, END_TIME, INTERVAL, ACTIVITY_TYPE_ID) VALUES (2, 1, 3, '1899-12-30 14:00', '1899-12-30 15:00', 30, 1)");
            // Group 8 has an item row and group 99 has none; encounter 1 uses group 8, encounter 2
            // uses group 99, and only encounter 1 is expected back.
            api.Exec("superplus", "INSERT INTO CLINICAL_HIST_GROUP_ITEMS (ITEM_ID, GROUP_ID, SHARED_GROUP_ID) VALUES (1, 8, 5)");
            api.Exec("superplus", "INSERT INTO RECALL_TYPES (RECALL_TYPE_ID, RECALL_TYPE_DESCRIPTION) VALUES (1, 'Pap smear')");
            // Recall 3 has ON_GOING 'N' and is expected to be left out; the two ongoing recalls
            // come back earliest MATURITY_DATE first.
            api.Exec("superplus", "INSERT INTO RECALLS (RECALL_ID, PATIENT_ID, CLINIC_CODE, DOCTOR_CODE, CREATION_DATE, MATURITY_DATE, RECALL_TYPE_ID, ON_GOING) VALUES (1, 100, 'CL1', 'DS', '2029-01-01', '2030-06-01', 1, 'Y')");
            api.Exec("superplus", "INSERT INTO RECALLS (RECALL_ID, PATIENT_ID, CLINIC_CODE, DOCTOR_CODE, CREATION_DATE, MATURITY_DATE, RECALL_TYPE_ID, ON_GOING) VALUES (2, 100, 'CL1', 'DS', '2029-01-01', '2030-02-01', 1, 'Y')");
            api.Exec("superplus", "INSERT INTO RECALLS (RECALL_ID, PATIENT_ID, CLINIC_CODE, DOCTOR_CODE, CREATION_DATE, MATURITY_DATE, RECALL_TYPE_ID, ON_GOING) VALUES (3, 100, 'CL1', 'DS', '2029-01-01', '2030-03-01', 1, 'N')");
            // DURATION is stored as a time of day; its 45 minutes added to the 10:00 start give
            // the expected end of 10:45.
            api.Exec("clinplus", "INSERT INTO CRS_ENCOUNTER (ENCOUNTER_ID, PATIENT_ID, DOCTOR_CODE, START_DATETIME, DURATION, GROUP_ID) VALUES (1, 100, 'DS', '2029-12-01 10:00', '1899-12-30 00:45', 8)");
            api.Exec("clinplus", "INSERT INTO CRS_ENCOUNTER (ENCOUNTER_ID, PATIENT_ID, DOCTOR_CODE, START_DATETIME, DURATION, GROUP_ID) VALUES (2, 100, 'DS', '2029-11-01 10:00', '1899-12-30 00:15', 99)");
            // Segment 1's PROBLEM_TEXT and RFE_TEXT are expected joined as 'Asthma: Cough'.
            // Segment 2, of type 'I', has no texts and is expected to be described as
            // 'Immunisation'.
            api.Exec("clinplus", "INSERT INTO CRS_ENCOUNTER_SEGMENT (ENCOUNTER_ID, SEGMENT_ID, SEGMENT_TYPE, PROBLEM_TEXT, RFE_TEXT) VALUES (1, 1, 'P', 'Asthma', 'Cough')");
            api.Exec("clinplus", "INSERT INTO CRS_ENCOUNTER_SEGMENT (ENCOUNTER_ID, SEGMENT_ID, SEGMENT_TYPE) VALUES (1, 2, 'I')");
            // Script, referral and immunisation rows attach to a segment by ENCOUNTER_ID and
            // SEGMENT_ID; the referral's RAD_TEXT comes back as its description.
            api.Exec("clinplus", "INSERT INTO CRS_ENCOUNTER_SCRIPT (SCRIPT_ID, ENCOUNTER_ID, SEGMENT_ID, DESCRIPTION, DOSAGE) VALUES (1, 1, 1, 'Ventolin', '2 puffs')");
            api.Exec("clinplus", "INSERT INTO CRS_ENCOUNTER_REFERRAL (REFERRAL_ID, ENCOUNTER_ID, SEGMENT_ID, RECIPIENT, REFERRAL_TYPE, RAD_TEXT) VALUES (1, 1, 1, 'Imaging Co', 'Radiology', 'Chest X-ray')");
            api.Exec("clinplus", "INSERT INTO CRS_ENCOUNTER_IMMUNISATION (IMMUNISATION_ID, ENCOUNTER_ID, SEGMENT_ID, DESCRIPTION, DOSE, NOTES) VALUES (1, 1, 2, 'Influenza', 1, 'Left arm')");
            api.Exec("clinplus", "INSERT INTO CRS_REF_RESULT (RESULT_ID, PATIENT_ID, RESULT_STATUS, DESCRIPTION) VALUES (1, 100, 1, 'FBC')");
            // Message 1 is unread and linked to patient 100. Message 2 goes to the same recipient
            // but is read, so the unread count is 1.
            api.Exec("superplus", "INSERT INTO INTRAMAIL (INTRAMAIL_ID, SENDER, RECIPIENT, SUBJECT, MESSAGE, IS_READ, IS_DELETED, LINKED_PATIENT_ID) VALUES (1, 'NURSE', 'DRSMITH', 'Results', 'FBC is back', 'N', 'N', 100)");
            api.Exec("superplus", "INSERT INTO INTRAMAIL (INTRAMAIL_ID, SENDER, RECIPIENT, SUBJECT, IS_READ, IS_DELETED) VALUES (2, 'NURSE', 'DRSMITH', 'Old', 'Y', 'N')");
        }
    }

    /// <summary>
    /// Belongs to the Api collection, so it shares the one ApiFixture and does not run in parallel
    /// with the collection's other classes.
    /// </summary>
    [Collection("Api")]
    public class PracticeDataTests : IClassFixture<PracticeDataTests.Data>
    {
        /// <summary>
        /// Class fixture whose only job is to seed PracticeData once for all tests of this class.
        /// </summary>
        public class Data
        {
            public Data(ApiFixture api)
            {
                new PracticeData(api);
            }
        }

        private readonly ApiFixture api;

        /// <summary>
        /// The data argument is not kept; asking for it makes xUnit build the fixture, and so seed
        /// the rows, before any test runs.
        /// </summary>
        public PracticeDataTests(ApiFixture api, Data data)
        {
            this.api = api;
        }

        [Fact]
        public void ClinicDetailsListsActiveClinicsAndFindsOneByCode()
        {
            // The list is expected to hold CL1 only. The lookup by 'cl1' shows codes match
            // regardless of case, and an unknown code answers 404.
            Assert.Equal("CL1", (string)api.Get("/api/v1/ClinicDetails").Single()["ClinicCode"]);
            var clinic = api.Get("/api/v1/ClinicDetails/cl1").Single();
            Assert.Equal("Main Clinic", (string)clinic["ClinicName"]);
            Assert.Equal("T08:30", (string)clinic["OpeningTime"]);
            Assert.Equal(HttpStatusCode.NotFound, api.SignedIn().GetAsync("/api/v1/ClinicDetails/XYZ").Result.StatusCode);
        }

        [Fact]
        public void AppointmentListOfADayLeavesOutCancelledAndFlagsHistoryAndResults()
        {
            var list = api.Get("/api/v1/AppointmentList/ds?start=2030-01-10");
            var appointments = (JArray)list["Appointments"];
            // Appointment 3 is cancelled, so only patients 100 and 101 remain, in start-time
            // order, and TotalCount counts the same two.
            Assert.Equal(new[] { 100, 101 }, appointments.Select(a => (int)a["PatientID"]));
            Assert.Equal(2, (int)list["TotalCount"]);
            // Patient 100 has a CRS_REF_RESULT row and an encounter; patient 101 has no result.
            Assert.True((bool)appointments[0]["HasResults"]);
            Assert.True((bool)appointments[0]["HasHistory"]);
            Assert.False((bool)appointments[1]["HasResults"]);
            // The stored colour 255 is expected as 'FF0000', so its lowest byte becomes the first
            // hex pair. Appointment 2 has no type id and so no colour.
            Assert.Equal("FF0000", (string)appointments[0]["BackgroundColor"]);
            Assert.Null(appointments[1]["BackgroundColor"]);
            Assert.Equal("Jones, Mary", (string)appointments[0]["PatientName"]);
            // The day's start and end come from the roster row, 09:00 to 10:40, not from the
            // appointments, which run until 11:15.
            Assert.Equal(new DateTime(2030, 1, 10, 9, 0, 0), (DateTime)list["DayStartTime"]);
            Assert.Equal(new DateTime(2030, 1, 10, 10, 40, 0), (DateTime)list["DayEndTime"]);

            // from=1 skips the first of the two appointments, and the response echoes the offset;
            // 'DS' and 'ds' name the same doctor.
            var paged = api.Get("/api/v1/AppointmentList/DS?start=2030-01-10&from=1");
            Assert.Equal(101, (int)paged["Appointments"].Single()["PatientID"]);
            Assert.Equal(1, (int)paged["From"]);
        }

        [Fact]
        public void NextAppointmentAndAppointmentCounts()
        {
            // Patient 100's next appointment is 1, because appointment 3 is cancelled; a patient
            // with no appointments answers 404.
            Assert.Equal(1, (int)api.Get("/api/v1/AppointmentList?nextappointmentfor=100")["Id"]);
            Assert.Equal(HttpStatusCode.NotFound, api.SignedIn().GetAsync("/api/v1/AppointmentList?nextappointmentfor=999").Result.StatusCode);
            // Patient 100 has one booked and one cancelled appointment, and the count is 1.
            // Between 09:30 and 12:00 only appointment 2 at 10:00 counts: appointment 1 starts
            // before the window, and appointment 3 is cancelled.
            Assert.Equal(1, (int)api.Get("/api/v1/AppointmentCount?patientid=100")["Count"]);
            Assert.Equal(2, (int)api.Get("/api/v1/AppointmentCount/DS?start=2030-01-10")["Count"]);
            Assert.Equal(1, (int)api.Get("/api/v1/AppointmentCount/DS?start=2030-01-10T09:30&end=2030-01-10T12:00")["Count"]);
        }

        [Fact]
        public void ScheduleOfTwoDaysCutsEachRosterIntoSlots()
        {
            // The two-day range takes the 10th's roster of 09:00 to 10:40 and the 11th's of 14:00
            // to 15:00, each cut into 30-minute slots.
            var slots = (JArray)api.Get("/api/v1/Schedule/DS?start=2030-01-10&end=2030-01-11");
            Assert.Equal(new[] { "09:00", "09:30", "10:00", "10:30", "14:00", "14:30" }, slots.Select(s => ((DateTime)s["Start"]).ToString("HH:mm")));
            // The fourth slot, at 10:30, is cut off at the roster end of 10:40 instead of running
            // to 11:00.
            Assert.Equal(new DateTime(2030, 1, 10, 10, 40, 0), (DateTime)slots[3]["End"]);
            // Slots take their description from the roster row's activity type and their clinic
            // from the schedule.
            Assert.Equal("Consult", (string)slots[0]["TypeDescription"]);
            Assert.Equal("CL1", (string)slots[0]["ClinicCode"]);
        }

        [Fact]
        public void DoctorDashboardAndTreatingDoctor()
        {
            // The dashboard is looked up by doctor code and the treating doctor by the login
            // 'drsmith'; unknown ones answer 404.
            var dashboard = api.Get("/api/v1/DoctorDashboard/DS");
            Assert.Equal("Dr Sam Smith", (string)dashboard["DoctorName"]);
            Assert.Equal("Welle Practice", (string)dashboard["PracticeName"]);
            Assert.Equal(HttpStatusCode.NotFound, api.SignedIn().GetAsync("/api/v1/DoctorDashboard/ZZ").Result.StatusCode);

            var doctor = api.Get("/api/v1/TreatingDoctor/drsmith");
            Assert.Equal("Sam", (string)doctor["GivenName"]);
            Assert.Equal(HttpStatusCode.NotFound, api.SignedIn().GetAsync("/api/v1/TreatingDoctor/nobody").Result.StatusCode);
        }

        [Fact]
        public void PatientIsReadCreatedFromTheSequenceAndUpdated()
        {
            // PreferredContact 'Mobile' comes from PREFERREDCONTACTMETHOD 1 looked up in
            // LUCONTACTMETHOD.
            var patient = api.Get("/api/v1/Patient/100");
            Assert.Equal("Jones", (string)patient["FamilyName"]);
            Assert.Equal("Mobile", (string)patient["PreferredContact"]);
            Assert.Equal(HttpStatusCode.NotFound, api.SignedIn().GetAsync("/api/v1/Patient/999").Result.StatusCode);

            var client = api.SignedIn();
            // The new id is read from the response because it comes from the sequence and is not
            // known in advance; the body names only three fields.
            var created = JObject.Parse(client.PostAsync("/api/v1/Patient", Json(new { FamilyName = "Green", GivenName = "Ann", Gender = "F" })).Result.Content.ReadAsStringAsync().Result);
            int id = (int)created["Id"];
            Assert.Equal("Ann", (string)created["GivenName"]);

            // The update sends only MobilePhone, and FamilyName is still 'Green' afterwards, so
            // fields missing from the body are kept, not cleared.
            var updated = JObject.Parse(client.PutAsync("/api/v1/Patient/" + id, Json(new { MobilePhone = "0411000000" })).Result.Content.ReadAsStringAsync().Result);
            Assert.Equal("0411000000", (string)updated["MobilePhone"]);
            Assert.Equal("Green", (string)updated["FamilyName"]);
            // Updating an id that does not exist is expected to answer 405, not 404.
            Assert.Equal(405, (int)client.PutAsync("/api/v1/Patient/99999", Json(new { MobilePhone = "1" })).Result.StatusCode);
        }

        [Fact]
        public void PatientSearchByCriteriaRefusesNoCriteriaAndMoreThan100Matches()
        {
            // family=jon matches 'Jones' by prefix regardless of case, and phone=03 matches the
            // home phone '03 9876 5432'. A birth date that differs leaves nothing.
            var found = (JArray)api.Get("/api/v1/Patient?family=jon&phone=03");
            Assert.Equal(100, (int)found.Single()["Id"]);
            Assert.Empty((JArray)api.Get("/api/v1/Patient?family=jon&birthdate=1999-01-01"));
            // An empty family value counts as no criteria and answers 403.
            Assert.Equal(HttpStatusCode.Forbidden, api.SignedIn().GetAsync("/api/v1/Patient?family=").Result.StatusCode);

            // 101 more patients named 'Many', ids 5000 to 5100, push one search past 100 matches.
            // These rows stay in the shared databases for later tests, so these ids must not be
            // reused.
            for (int i = 0; i < 101; i++)
            {
                api.Exec("superplus", "INSERT INTO PATIENTS (PATIENT_ID, FAMILY_NAME, GIVEN_NAME, GENDER) VALUES (@p0, 'Many', 'Same', 'M')", 5000 + i);
            }
            Assert.Equal(HttpStatusCode.Forbidden, api.SignedIn().GetAsync("/api/v1/Patient?family=Many").Result.StatusCode);
        }

        [Fact]
        public void PatientSearchStringMatchesNamesDatesAndNumbers()
        {
            // 'jones, mary' is read as family name, a comma, then given name.
            Assert.Equal(100, (int)api.Get("/api/v1/PatientSearch?query=jones, mary").Single()["Id"]);
            // A name prefix and an ISO date in one string must both match; the match still carries
            // PreferredContact.
            Assert.Equal("Mobile", (string)api.Get("/api/v1/PatientSearch?query=mar 1980-03-05").Single()["PreferredContact"]);
            // The digits 0398765 match the home phone '03 9876 5432', so the spaces in the stored
            // number do not block the match.
            Assert.Equal(100, (int)api.Get("/api/v1/PatientSearch?query=0398765").Single()["Id"]);
            // Without a query string the route is not matched, and the answer is 404.
            Assert.Equal(HttpStatusCode.NotFound, api.SignedIn().GetAsync("/api/v1/PatientSearch").Result.StatusCode);
        }

        [Fact]
        public void EncountersHistoryAndRecallsOfAPatient()
        {
            // The doctor code is matched regardless of case.
            var encounter = api.Get("/api/v1/PatientEncounters/100?doctor=ds").Single();
            Assert.Equal(1, (int)encounter["EncounterID"]);
            Assert.Equal(new DateTime(2029, 12, 1, 10, 45, 0), (DateTime)encounter["EndDate"]);
            Assert.Equal("Jones, Mary", (string)encounter["PatientName"]);
            var segments = (JArray)encounter["Segments"];
            Assert.Equal("Asthma: Cough", (string)segments[0]["Description"]);
            Assert.Equal("Ventolin", (string)segments[0]["Scripts"].Single()["Description"]);
            Assert.Equal("Chest X-ray", (string)segments[0]["Referrals"].Single()["Description"]);
            Assert.Equal("Immunisation", (string)segments[1]["Description"]);
            Assert.Equal("Influenza", (string)segments[1]["Immunisations"].Single()["Description"]);
            // An unknown doctor gives an empty list, not 404.
            Assert.Empty((JArray)api.Get("/api/v1/PatientEncounters/100?doctor=ZZ"));

            // The history bundles the patient, their next appointment, encounters and results; a
            // missing patient answers 404.
            var history = api.Get("/api/v1/PatientHistory/100?doctor=DS");
            Assert.Equal("Mary", (string)history["GivenName"]);
            Assert.Equal(1, (int)history["NextAppointment"]["Id"]);
            Assert.Single((JArray)history["Encounters"]);
            Assert.Equal("FBC", (string)history["Results"].Single()["Description"]);
            Assert.Equal(HttpStatusCode.NotFound, api.SignedIn().GetAsync("/api/v1/PatientHistory/999?doctor=DS").Result.StatusCode);

            var recalls = (JArray)api.Get("/api/v1/PatientRecalls/100");
            // Recall 2 matures on 2030-02-01 and recall 1 on 2030-06-01, so 2 comes first; from=1
            // leaves only recall 1.
            Assert.Equal(new[] { 2, 1 }, recalls.Select(r => (int)r["Id"]));
            Assert.Equal("Pap smear", (string)recalls[0]["RecallType"]);
            Assert.Equal(1, (int)api.Get("/api/v1/PatientRecalls/100?from=1").Single()["Id"]);
        }

        [Fact]
        public void IntramailProviderCountsUnreadAndReadsAMessage()
        {
            // A fresh scope of the test host gives scoped services their own instances, which are
            // disposed with the scope.
            using (var scope = api.Server.Host.Services.CreateScope())
            {
                var intramail = scope.ServiceProvider.GetRequiredService<IIntramailProvider>();
                // The lowercase login matches the stored 'DRSMITH'; of its two messages, only
                // message 1 is unread.
                Assert.Equal(1, intramail.GetUnreadCount("drsmith").Count);
                var message = intramail.GetMessage(1);
                Assert.Equal("FBC is back", message.Message);
                Assert.False(message.Read);
                Assert.Equal(100, message.LinkedPatientId);
                // An unknown message id gives null, not an exception.
                Assert.Null(intramail.GetMessage(99));
            }
        }

        [Fact]
        public void IntramailMessageIsGivenToItsRecipientOnly()
        {
            using (var scope = api.Server.Host.Services.CreateScope())
            {
                // The recipient gets the message; the sender 'nurse' is expected to get NotFound,
                // as if the message did not exist.
                Assert.Equal("FBC is back", ((Intramail)Assert.IsType<OkObjectResult>(IntramailFor(scope, "drsmith").GetMessage(1).Result).Value).Message);
                Assert.IsType<NotFoundResult>(IntramailFor(scope, "nurse").GetMessage(1).Result);
            }
        }

        /// <summary>
        /// Builds the controller straight from the scope's services and gives it a user whose 'sub'
        /// claim names the login. The non-null authentication type makes the identity count as
        /// authenticated, and no HTTP request is made.
        /// </summary>
        private static IntramailController IntramailFor(IServiceScope scope, string user)
        {
            var controller = ActivatorUtilities.CreateInstance<IntramailController>(scope.ServiceProvider);
            controller.ControllerContext.HttpContext = new DefaultHttpContext { User = new ClaimsPrincipal(new ClaimsIdentity(new[] { new Claim("sub", user) }, "ASOS")) };
            return controller;
        }

        [Fact]
        public void MissingRequiredQueryParameterIsNotRouted()
        {
            // start and doctor are required query parameters; without them the route is not
            // matched, and the answer is 404, not 400.
            Assert.Equal(HttpStatusCode.NotFound, api.SignedIn().GetAsync("/api/v1/AppointmentList/DS").Result.StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, api.SignedIn().GetAsync("/api/v1/PatientEncounters/100").Result.StatusCode);
        }

        /// <summary>
        /// Serialises the anonymous object with its property names as written and sends it as UTF-8
        /// JSON.
        /// </summary>
        private static StringContent Json(object body)
        {
            return new StringContent(JObject.FromObject(body).ToString(), Encoding.UTF8, "application/json");
        }
    }
}
