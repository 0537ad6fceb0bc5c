/*
 * Holds database paths and credentials and service URLs as plain settable string properties, with
 * no logic of its own.
 */
using Microsoft.Win32;

namespace WelleVia.DataObjects
{
    public class RenmeraClientConfiguration
    {
        public string SuperplusPath { get; set; }

        public string ClinplusPath { get; set; }

        public string DatabaseUsername { get; set; }
        public string DatabasePassword { get; set; }

        public string CrsAppServerUrl { get; set; }

        public string HiServiceUrl { get; set; }
        public string ClinicalServiceUrl { get; set; }
    }
}
