namespace RalveTra.UseCase
{
    /// <summary>
    /// 서버 시작시 발생하는 예외
    /// </summary>
    public class ServerStartException : System.Exception
    {
        public ServerStartException(string message) : base(message) { }
        /// <summary>
        /// Pass the caught exception here so the startup cause stays visible.
        /// </summary>
        public ServerStartException(string message, System.Exception ex) : base(message, ex) { }
    }
}
