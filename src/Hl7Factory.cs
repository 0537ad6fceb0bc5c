/*
 * Builds an HL7 Message from raw text and parses it before returning it.
 */
using HL7.Dotnetcore;

namespace WelleVia
{
    public class HL7Factory : IHL7Factory
    {
        public Message CreateHL7Message (string hl7text)
        {
            Message message = new Message(hl7text);
            message.ParseMessage();

            return message;
        }
    }
}
