/*
 * Holds one log4net logger and the most recently set message, and writes that message at error,
 * warn or info level on request.
 */
using log4net;
using log4net.Core;

namespace FenroBex
{
    public class LoggerPrinter
    {
        private ILog _log;
        /// <summary>
        /// Each SetLogMsg replaces this value, and the To methods write whatever was set last.
        /// </summary>
        private string _message;

        public LoggerPrinter(ILog log)
        {
            _log = log;
        }

        public void SetLogMsg(string message)
        {
            _message = message;
        }

        public void ToError()
        {
            if (_log != null)
                _log.Error(_message);
        }

        public void ToWarn()
        {
            if (_log != null)
                _log.Warn(_message);
        }

        public void ToInfo()
        {
            if (_log != null)
                _log.Info(_message);
        }
    }
}
