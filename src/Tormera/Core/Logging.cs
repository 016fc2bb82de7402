/*
 * Adapts Microsoft.Extensions.Logging's ILogger to log4net. GetLogger wraps the log4net logger of
 * a type, and Log maps each level to the matching log4net call after IsEnabled checks it with the
 * same mapping. Trace and Debug both go to Debug, while Critical and any other unnamed level go to
 * Fatal. Scopes are accepted but have no effect.
 */
using System;
using log4net;
using Microsoft.Extensions.Logging;

namespace Tormera.Core
{
    /// <summary>
    /// Loggers for code written against Microsoft.Extensions.Logging; each writes to the log4net
    /// logger of the same type.
    /// </summary>
    public static class Logging
    {
        public static ILogger GetLogger(Type type)
        {
            // Each call returns a new wrapper whose only state is the log4net logger.
            return new Log4NetLogger(LogManager.GetLogger(type));
        }

        private class Log4NetLogger : ILogger
        {
            private readonly ILog _log;

            public Log4NetLogger(ILog log)
            {
                _log = log;
            }

            public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
            {
                // This check comes first so that the formatter runs only when the message will be
                // written.
                if (!IsEnabled(logLevel)) return;
                var message = formatter(state, exception);
                switch (logLevel)
                {
                    case LogLevel.Trace:
                    case LogLevel.Debug:
                        _log.Debug(message, exception);
                        break;
                    case LogLevel.Information:
                        _log.Info(message, exception);
                        break;
                    case LogLevel.Warning:
                        _log.Warn(message, exception);
                        break;
                    case LogLevel.Error:
                        _log.Error(message, exception);
                        break;
                    default:
                        // Critical arrives here. None never does, because IsEnabled returns false
                        // for it.
                        _log.Fatal(message, exception);
                        break;
                }
            }

            public bool IsEnabled(LogLevel logLevel)
            {
                switch (logLevel)
                {
                    // None switches logging off for the call.
                    case LogLevel.None:
                        return false;
                    case LogLevel.Trace:
                    case LogLevel.Debug:
                        return _log.IsDebugEnabled;
                    case LogLevel.Information:
                        return _log.IsInfoEnabled;
                    case LogLevel.Warning:
                        return _log.IsWarnEnabled;
                    case LogLevel.Error:
                        return _log.IsErrorEnabled;
                    default:
                        return _log.IsFatalEnabled;
                }
            }

            /// <summary>
            /// log4net keeps no scopes here; the scope ends with nothing to undo.
            /// </summary>
            public IDisposable BeginScope<TState>(TState state) where TState : notnull
            {
                // One shared instance serves every scope, because disposing it does nothing.
                return NullScope.Instance;
            }
        }

        private sealed class NullScope : IDisposable
        {
            public static readonly NullScope Instance = new NullScope();

            public void Dispose()
            {
            }
        }
    }
}
