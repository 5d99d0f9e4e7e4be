using System;

namespace MSLib.MSInfo {
    public static class MSInfoManager {
        // the install folder: the running program's, ending in a directory separator
        public static string Path {
            // Matches AppContext.BaseDirectory, where the example and the tests look for their
            // files.
            get { return AppDomain.CurrentDomain.BaseDirectory; }
        }
    }
}
