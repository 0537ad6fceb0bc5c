/*
 * Sets an API user by name and key, reports whether access and an OTP are needed, and creates and
 * checks OTP codes.
 */
namespace WelleVia.Authentication
{
    public interface IApiUserAuthentication
    {
        bool ApiAccess { get; }
        bool OtpRequired { get; }
        string UserMobilePhone { get; }
        void SetUser(string userName, string apiKey);
        string GenerateOtpCode();
        bool ValidateOtpCode(string otpCode);
    }
}
