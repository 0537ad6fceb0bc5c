/*
 * Lists the authorisation outcomes, separating the unauthorised cases that send an SMS from those
 * that don't.
 */
namespace WelleVia.WebSocketsClient
{
    public enum AuthStatus {
        Authorised, 
        UnauthorisedSendSMS, 
        UnauthorisedNoSMS, 
        Error
    }
}
