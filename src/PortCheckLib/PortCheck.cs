/*
 * Reports which local TCP and UDP port numbers are in use, using snapshots from
 * IPGlobalProperties. CheckTcp and CheckUdp take a fresh snapshot on every call through GetTcpPort
 * and GetUdpPort. Those methods log any exception and return what they collected, which is empty
 * when the lookup itself throws. A failed lookup therefore reads as the port being free.
 * ShowPortCheck writes the same snapshots to the debug log and does not catch exceptions.
 */
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Net;

using CommonLib.Control;

namespace PortCheckLib {
    public static class PortCheck {

        /// <summary>
        /// Each call takes a new snapshot, so a port seen as free can still be taken before the
        /// caller binds it.
        /// </summary>
        public static bool CheckTcp(int port) {
            return GetTcpPort().Contains(port);
        }

        public static bool CheckUdp(int port) {
            return GetUdpPort().Contains(port);
        }

        /// <summary>
        /// Combines the local ports of active connections with the listening ports, so the list can
        /// hold duplicates. A server port, for example, appears once as a listener and again for
        /// each accepted connection; Contains is unaffected.
        /// </summary>
        public static List<int> GetTcpPort() {
            List<int> result = new List<int>();
            try {
                IPGlobalProperties properties = IPGlobalProperties.GetIPGlobalProperties();
                TcpConnectionInformation[] tcpConnInfoArray = properties.GetActiveTcpConnections();
                IPEndPoint[] tcpActiveArray = properties.GetActiveTcpListeners();

                foreach (TcpConnectionInformation t in tcpConnInfoArray) {
                    result.Add(t.LocalEndPoint.Port);
                }

                foreach (IPEndPoint i in tcpActiveArray) {
                    result.Add(i.Port);
                }
            } catch (Exception e) {
                NVRUtil.OutputDebugString(DebugLvType.Alert, null, string.Format("[EXCEPTION] GetTcpPort Fail - {0}", e.ToString()));
            }

            return result;
        }

        /// <summary>
        /// UDP has no connections, so only the listeners are gathered.
        /// </summary>
        public static List<int> GetUdpPort() {
            List<int> result = new List<int>();

            try {
                IPGlobalProperties properties = IPGlobalProperties.GetIPGlobalProperties();

                IPEndPoint[] udpActiveArray = properties.GetActiveUdpListeners();
                foreach (IPEndPoint i in udpActiveArray) {
                    result.Add(i.Port);
                }
            } catch (Exception e) {
                NVRUtil.OutputDebugString(DebugLvType.Alert, null, string.Format("[EXCEPTION] GetUdpPort Fail - {0}", e.ToString()));
            }

            return result;
        }

        /// <summary>
        /// Logs each array's length, followed by one "address : port" line per entry.
        /// </summary>
        public static void ShowPortCheck() {
            IPGlobalProperties properties = IPGlobalProperties.GetIPGlobalProperties();
            TcpConnectionInformation[] tcpConnInfoArray = properties.GetActiveTcpConnections();
            IPEndPoint[] tcpActiveArray = properties.GetActiveTcpListeners();
            IPEndPoint[] udpActiveArray = properties.GetActiveUdpListeners();

            NVRUtil.OutputDebugString(DebugLvType.Info, null, "tcpConnInfoArray " + tcpConnInfoArray.Length.ToString());
            foreach (TcpConnectionInformation t in tcpConnInfoArray) {
                string s = string.Format("{0} : {1}", t.LocalEndPoint.Address, t.LocalEndPoint.Port.ToString());
                NVRUtil.OutputDebugString(DebugLvType.Info, null, s);
            }
            NVRUtil.OutputDebugString(DebugLvType.Info, null, "tcpActiveArray " + tcpActiveArray.Length.ToString());
            foreach (IPEndPoint i in tcpActiveArray) {
                string s = string.Format("{0} : {1}", i.Address, i.Port.ToString());
                NVRUtil.OutputDebugString(DebugLvType.Info, null, s);
            }
            NVRUtil.OutputDebugString(DebugLvType.Info, null, "udpActiveArray " + udpActiveArray.Length.ToString());
            foreach (IPEndPoint i in udpActiveArray) {
                string s = string.Format("{0} : {1}", i.Address, i.Port.ToString());
                NVRUtil.OutputDebugString(DebugLvType.Info, null, s);
            }
        }
    }
}
