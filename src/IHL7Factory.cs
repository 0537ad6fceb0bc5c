/*
 * Declares a factory that parses HL7 text into an HL7.Dotnetcore Message.
 */
using HL7.Dotnetcore;

namespace WelleVia
{
    public interface IHL7Factory
    {
        Message CreateHL7Message(string hl7text);
    }
}
