using EF6Model.Superplus;
using System.Linq;

namespace WelleVia.Providers.Database
{
    /// <summary>
    /// Provides an instance of the patient ID generator to avoid dependency loops when creating the DB context itself.
    /// </summary>
    public class PatientIDGenerator : IPatientIDGenerator
    {
        private readonly SuperplusDB superplus;

        /// <summary>
        /// Constructor for Patient ID Generator
        /// </summary>
        /// <param name="superplus">DB Context</param>
        public PatientIDGenerator(SuperplusDB superplus)
        {
            this.superplus = superplus;
        }

        /// <summary>
        /// Fetches the next Patient ID from the Database generator
        /// </summary>
        /// <returns>Next Patient ID</returns>
        public int GetNextPatientIDFromGenerator()
        {
            // Takes the next value from the PATIENTS sequence. Each call uses up one number even
            // if the insert that asked for it later fails.
            var patientID = superplus.Database.SqlQuery<int>("SELECT NEXT VALUE FOR PATIENTS FROM RDB$DATABASE;");
            return patientID.Single();
        }
    }
}
