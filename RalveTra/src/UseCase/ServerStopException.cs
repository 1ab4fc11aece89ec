namespace RalveTra.UseCase
{
    /// <summary>
    /// 서버 종료시 발생하는 예외
    /// </summary>
    public class ServerStopException : System.Exception
    {
        /// <summary>
        /// Message-only form: InnerException is null, so no underlying cause is reported.
        /// </summary>
        public ServerStopException(string message) : base(message) { }

        public ServerStopException(string message, System.Exception ex) : base(message, ex) { }
    }
}
