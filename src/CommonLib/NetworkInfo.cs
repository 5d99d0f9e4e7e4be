/*
 * Holds port numbers for the master and storage servers.
 */
namespace CommonLib {
    public class NetworkInfo {
        public int m_nMasterControlPort;
        public int m_nStorageRemotePort;
        public int m_nStorageControlPort;
        public int m_nStorageMediaPort;
        public int m_nReservedPort;
    }
}
