/*
 * Exception for failed certificate processing, carrying a message and optionally the exception
 * that caused it.
 */
namespace RalveTra.UseCase
{
    /// <summary>
    /// 인증서 처리시 발생하는 예외
    /// </summary>
    public class CertificateProcessingException : System.Exception
    {
        public CertificateProcessingException(string message) : base(message) { }
        /// <summary>
        /// Passes the cause to the base class as InnerException, keeping its stack trace available
        /// to handlers.
        /// </summary>
        public CertificateProcessingException(string message, System.Exception innerException)
            : base(message, innerException)
        { }
    }
}
