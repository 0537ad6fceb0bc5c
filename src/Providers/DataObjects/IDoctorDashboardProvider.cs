/*
 * Declares building a DoctorDashboard for one doctor code.
 */
using WelleVia.DataObjects;

namespace WelleVia.Providers.DataObjects
{
    public interface IDoctorDashboardProvider
    {
        DoctorDashboard GetDashboardForDoctor(string doctorCode);
    }
}
