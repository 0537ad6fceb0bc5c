/*
 * Exception that carries only a message, with no inner exception.
 */
using System;

namespace WelleVia.Configuration
{
    public class AppConfigurationException : Exception
    {
        public AppConfigurationException(string message) : base(message)
        {
        }
    }
}
