namespace LANNOTRA
{
    // One module and where it is reached
    public class CIO
    {
        /// <summary>
        /// The module's address and channel count shape every command and reply.
        /// </summary>
        public CModule module;
        public string host;
        public int port;      // TCP

        public CIO(CModule module, string host, int port)
        {
            this.module = module;
            this.host = host;
            this.port = port;
        }
    }
}
