namespace RalveTra.UseCase
{
    /// <summary>
    /// 서버 생성시 발생하는 예외
    /// </summary>
    public class ServerCreateException : System.Exception
    {
        public ServerCreateException(string message) : base(message) { }

        /// <summary>
        /// Keeps the underlying failure as InnerException so its stack trace survives.
        /// </summary>
        public ServerCreateException(string message, System.Exception ex) : base(message, ex) { }
    }
}
