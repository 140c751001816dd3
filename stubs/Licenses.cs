// Stand-in for the display engine's library (namespace Hi.Licenses): it plays a licence server
// that always refuses. It holds no key and reaches no server; nothing lets the log-in pass.
using System;

namespace Hi.Licenses
{
    /// <summary>
    /// Licence log-in of the engine's library; this stand-in refuses every log-in.
    /// </summary>
    public static class License
    {
        /// <summary>
        /// Receives the message that tells why the program stops.
        /// </summary>
        public static Action<string>? AbortMessageAction { get; set; }

        /// <summary>
        /// Refuses: hands the refusal to AbortMessageAction and ends the process with exit code 1.
        /// </summary>
        public static void LogInAll()
        {
            AbortMessageAction?.Invoke("License log-in refused: no license server grants this program a license.");
            Environment.Exit(1);
        }

        /// <summary>
        /// Nothing was logged in, so there is nothing to undo.
        /// </summary>
        public static void LogOutAll()
        {
        }
    }
}
