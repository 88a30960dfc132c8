namespace LANNOTRA
{
    // Names the command that is sent to the module
    public class CmdDebug
    {
        public string name;

        /// <summary>
        /// The name is stored as given, and null is not checked.
        /// </summary>
        public CmdDebug(string name)
        {
            this.name = name;
        }
    }
}
