namespace RalveTra.UseCase
{
    /// <summary>
    /// 인증서 처리시 발생하는 예외
    /// </summary>
    public class CerttificateProcessingException : System.Exception
    {
        public CerttificateProcessingException(string message) : base(message) { }
        /// <summary>
        /// Wraps the original error as InnerException; the message-only overload leaves it null.
        /// </summary>
        public CerttificateProcessingException(string message, System.Exception innerException)
            : base(message, innerException)
        { }
    }
}
