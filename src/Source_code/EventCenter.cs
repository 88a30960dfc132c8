using System.Diagnostics;

namespace LANNOTRA
{
    // Reports events to whatever trace listener the host adds
    public static class EventCenter
    {
        public static void Raise(string message, string category)
        {
            // Reaches only Trace.Listeners: the demo adds the console and the tests add a text
            // writer.
            Trace.WriteLine(message, category);
        }
    }
}
