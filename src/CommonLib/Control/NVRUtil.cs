using System.Diagnostics;

namespace CommonLib.Control {
    public static class DebugLvType {
        public const int Info = 0;
        public const int Alert = 1;
    }

    public static class NVRUtil {
        // one line to the trace listeners that the calling program adds
        public static void OutputDebugString(int level, object sender, string message) {
            // A null sender drops the prefix. Otherwise the line is the level, the sender's type
            // name and the message, e.g. "[1] OLEDBAdapter text".
            string strSender = (sender == null) ? "" : sender.GetType().Name + " ";
            Trace.WriteLine(string.Format("[{0}] {1}{2}", level, strSender, message));
        }
    }
}
