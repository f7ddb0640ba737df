/*
 * Turns an NLog event into display strings for a log list: a one-line message, the text between
 * the first exception marker and the last sentence end, an invariant-culture time stamp, and a
 * Visibility that collapses entries whose level does not match the selected one.
 */
using System;
using System.Text;
using System.Windows;
using DalneTec.Common.Enumerations;
using NLog;

namespace DalneTec.Common
{
    public class ErrorLogEventModel
    {
        private readonly LogEventInfo _logEventInfo;
        public ErrorLogEventModel(LogEventInfo logEventInfo, Enumerations.LogLevel selectedLogLevel)
        {
            // Any exception while parsing is swallowed, leaving properties not yet assigned at
            // their defaults.
            try
            {
                _logEventInfo = logEventInfo;

                CurrentLogLevel = logEventInfo.Level.ToString();

                var formattedMessage = new StringBuilder(logEventInfo.FormattedMessage);

                var message = formattedMessage.ToString();
                var exceptionMessages = formattedMessage.ToString();

                // Keeps only the first line; a carriage return at position 0, or none at all,
                // leaves the whole text.
                var firstCarriageReturnIndex = message.IndexOf("\r");
                if (firstCarriageReturnIndex > 0)
                {
                    message = message.Substring(0, firstCarriageReturnIndex);
                }

                var exceptionStartIndex = exceptionMessages.IndexOf("Exception:") + "Exception:".Length;
                var exceptionEndIndex = exceptionMessages.LastIndexOf(".\r");

                // IndexOf gives -1 for a missing marker, which plus the marker's 10 characters is
                // 9, so values above 9 mean both markers were found; otherwise the full message
                // stays as the exception text.
                if (exceptionStartIndex > 9 && exceptionEndIndex > 9)
                {
                    exceptionMessages = exceptionMessages.Substring(exceptionStartIndex, exceptionEndIndex - exceptionStartIndex);
                }

                Level = logEventInfo.Level.ToString();
                FormattedMessage = message;
                ExceptionMessage = exceptionMessages;
                Time = logEventInfo.TimeStamp.ToString(System.Globalization.CultureInfo.InvariantCulture);

                // All shows every level. Any other selection shows only entries whose level
                // name matches it exactly.
                Visibility = selectedLogLevel == Enumerations.LogLevel.All ||
                    Level == selectedLogLevel.ToString() ? Visibility.Visible : Visibility.Collapsed;
            }
            catch (Exception)
            {

            }
        }

        public string Time { get; private set; }
        public string Level { get; private set; }
        public string FormattedMessage { get; private set; }
        public string ExceptionMessage { get; private set; }

        public Visibility Visibility { get; set; }

        public string CurrentLogLevel { get; set; }
    }
}
