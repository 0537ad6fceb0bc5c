using Newtonsoft.Json;

namespace WelleVia.DataObjects
{
    /// <summary>
    /// Free-text description of one location where the doctor practises.
    /// </summary>
    public class TreatingDoctorLocation
    {
        public string LocationDescription { get; set; }

    }
}
