/*
 * Captures log messages into a list the caller supplies. The object is both the provider and the
 * one logger it hands out, so every matching logger appends to the same list, at every level,
 * under a lock on that list.
 */
using System;
using System.Collections.Generic;
using Microsoft.Extensions.Logging;

namespace WelleVia.Tests
{
    /// <summary>
    /// Collects the messages of the loggers whose category ends with the given name.
    /// </summary>
    public class ListLoggerProvider : ILoggerProvider, ILogger
    {
        private readonly List<string> logs;
        private readonly string category;

        public ListLoggerProvider(List<string> logs, string category = "")
        {
            this.logs = logs;
            this.category = category;
        }

        /// <summary>
        /// EndsWith is case-sensitive, and the default empty category matches every name; any other
        /// category gets a logger that drops everything.
        /// </summary>
        public ILogger CreateLogger(string categoryName) => categoryName.EndsWith(category) ? this : Microsoft.Extensions.Logging.Abstractions.NullLogger.Instance;

        public void Log<TState>(Microsoft.Extensions.Logging.LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
        {
            lock (logs)
            {
                logs.Add(formatter(state, exception));
            }
        }

        public bool IsEnabled(Microsoft.Extensions.Logging.LogLevel logLevel) => true;

        public IDisposable BeginScope<TState>(TState state) => null;

        public void Dispose()
        {
        }
    }
}
