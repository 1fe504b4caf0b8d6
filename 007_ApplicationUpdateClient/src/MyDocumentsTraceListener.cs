using System;
using System.Diagnostics;
using System.IO;

namespace ApplicationUpdate.Client
{
    /// <summary>
    /// Extends DefaultTraceListener so that whatever is sent to your trace goes to the debug output as usual, but is
    /// also sent to LogFileName found in your machine's MyDocuments (or wherever this location is configured).
    /// </summary>
    public class MyDocumentsTraceListener : System.Diagnostics.DefaultTraceListener
    {
        /// <summary>
        /// New Trace listener for ApplicationUpdate client logging.
        /// </summary>
        /// <param name="fileName">Name of the file writing to - probably the exe</param>
        public MyDocumentsTraceListener(string fileName)
        {
            // The timestamp has one-second resolution, so two listeners created for the same
            // program within one second get the same file name. Path.GetFileNameWithoutExtension
            // drops any directory part, so only the bare name is used.
            LogFileName = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "dordevex\\logs"), String.Format("{0}_{1}.log", Path.GetFileNameWithoutExtension(fileName), DateTime.Now.ToString("yyyyMMdd_HHmmss")));
        }
    }
}
