/*
 * Finds one enabled API-access record for a user name and API key, then issues and checks a
 * six-digit one-time code stored on that record. SetUser must run first and find a record, because
 * GenerateOtpCode and ValidateOtpCode read the record it leaves in staffApi. Code changes are
 * written back through the shared database context.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using EF6Model.Superplus;
using WelleVia.Configuration;

namespace WelleVia.Authentication
{
    public class ApiUserAuthentication : IApiUserAuthentication
    {
        private readonly SuperplusDB _db;
        private STAFF_API_ACCESS staffApi;

        public bool ApiAccess => staffApi != null;
        public bool OtpRequired => (staffApi != null) && (staffApi.OTP_REQUIRED == "Y");
        public string UserMobilePhone => GetUserMobilePhone();

        public ApiUserAuthentication(SuperplusDB db)
        {
            _db = db ?? throw new ArgumentNullException(nameof(db));
        }

        public void SetUser(string userName, string apiKey)
        {
            if (staffApi != null)  _db.Entry(staffApi).Reload();
            // User names are matched upper-cased. No match leaves staffApi null, so ApiAccess
            // becomes false. More than one enabled match makes SingleOrDefault throw.
            staffApi = _db.STAFF_API_ACCESS
                .Where(a => a.STAFF.USER_NAME == userName.ToUpper())
                .Where(a => a.API_KEY == apiKey)
                .Where(a => a.DATE_DISABLED == null)
                .SingleOrDefault();
        }

        public string GenerateOtpCode()
        {
            var bytes = new byte[4];
            using (var csprng = new RNGCryptoServiceProvider())
            {
                csprng.GetNonZeroBytes(bytes);
            }

            // For example, num = 1234567890 becomes "1234567890", and the last six characters
            // "567890" are kept.
            var num = BitConverter.ToInt32(bytes, 0);
            var code = num.ToString().PadLeft(6, '0');
            staffApi.OTP_CODE = code.Substring(Math.Max(0, code.Length - 6));

            staffApi.OTP_REQUIRED = "Y";
            // Uses local time, the same clock ValidateOtpCode compares against.
            staffApi.OTP_EXPIRY = DateTime.Now + TimeSpan.FromMinutes(10);
            Save();
            return staffApi.OTP_CODE;
        }

        private void Save()
        {
            _db.SaveChanges();
        }

        /// <summary>
        /// A wrong or expired code returns false and leaves the record unchanged. A match clears
        /// the code, so it works only once.
        /// </summary>
        public bool ValidateOtpCode(string otpCode)
        {
            if (staffApi.OTP_CODE == otpCode)
            {
                if (staffApi.OTP_EXPIRY > DateTime.Now)
                {
                    staffApi.OTP_CODE = null;
                    staffApi.OTP_EXPIRY = null;
                    staffApi.OTP_REQUIRED = "N";
                    staffApi.DATE_LINKED = DateTime.Now;
                    Save();
                    return true;
                }
            }
            return false;
        }

        private string GetUserMobilePhone()
        {
            if (staffApi == null) return null;
            var mobile = _db.STAFF
                .Where(s => s.STAFF_ID == staffApi.STAFF_ID)
                .Select(s => s.MOBILE_PHONE)
                .SingleOrDefault();

            if (string.IsNullOrEmpty(mobile)) return null;
            // Leading zeros are dropped before the prefix, so "0412345678" becomes "61412345678".
            return $"61{mobile.TrimStart('0')}"; 
        }

    }
}
