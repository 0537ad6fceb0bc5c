/*
 * Exception raised when a column search cannot be built, with the usual three constructors for a
 * message and an inner cause.
 */
using System;

namespace WelleVia.Providers.RawTables
{
    internal class ColumnSearchException : Exception
    {
        public ColumnSearchException()
        {
        }

        public ColumnSearchException(string message) : base(message)
        {
        }

        public ColumnSearchException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
