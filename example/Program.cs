/*
 * Command-line demo of the libraries. It reads a port from the first argument and prints whether
 * TCP and UDP report it in use, with the console added as a trace listener so PortCheck's trace
 * output appears. An optional second argument names a database file: if the file is absent, it is
 * first built from LocalStorage.sql, and then its stored ports, default admin and Windows logon
 * are read back through OLEDBAdapter. An optional third argument is a network card description,
 * whose interface name and settings are printed.
 */
using System;
using System.Data.OleDb;
using System.Diagnostics;
using System.IO;

using CommonLib;
using CommonLib.Units;
using CommonUtil;
using CommonUtil.Network;
using PortCheckLib;

public static class Program {
    public static int Main(string[] args) {
        int port;
        // A missing or non-numeric first argument, for example "abc", prints usage and exits with
        // code 1 before anything else runs.
        if (args.Length < 1 || !int.TryParse(args[0], out port)) {
            Console.WriteLine("usage: dotnet run --project example -- PORT [DATABASE [DESCRIPTION]]");
            return 1;
        }

        // Trace output goes only to the listeners the program adds, so without this line
        // ShowPortCheck would print nothing to the console.
        Trace.Listeners.Add(new ConsoleTraceListener());
        PortCheck.ShowPortCheck();
        Console.WriteLine("TCP port {0} in use: {1}", port, PortCheck.CheckTcp(port));
        Console.WriteLine("UDP port {0} in use: {1}", port, PortCheck.CheckUdp(port));

        if (args.Length >= 2) {
            // The path is made absolute from the working directory, so that the existence check,
            // the file made and the adapter's path are all the same file.
            string strDBFullPath = Path.GetFullPath(args[1]);
            // An existing file is never rebuilt; only an absent one is created from the schema.
            if (!File.Exists(strDBFullPath)) {
                CreateDatabase(strDBFullPath);
                Console.WriteLine("Made {0} from LocalStorage.sql", strDBFullPath);
            }
            ShowDatabase(strDBFullPath);
        }

        if (args.Length >= 3) {
            // ref arguments must be assigned first, so each starts empty.
            string strMac = "", strAddress = "", strMask = "", strGateway = "", strDns1 = "", strDns2 = "";
            Console.WriteLine("Interface name of '{0}': {1}", args[2], NetworkSetting.GetInterfaceName(args[2]));
            // The result is printed alongside the fields even when it is false.
            bool result = NetworkSetting.GetNetworkInfoByNICDesc(args[2], ref strMac, ref strAddress, ref strMask, ref strGateway, ref strDns1, ref strDns2);
            Console.WriteLine("Settings [{0}]: MAC {1}, address {2}, mask {3}, gateway {4}, DNS {5} {6}",
                              result, strMac, strAddress, strMask, strGateway, strDns1, strDns2);
        }
        return 0;
    }

    // as the product's installer would: runs LocalStorage.sql one statement a command
    public static void CreateDatabase(string strDBFullPath) {
        // The schema is read from the program's own folder, not the working directory.
        string strSchema = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "LocalStorage.sql"));
        using (OleDbConnection oleDbConnection = new OleDbConnection()) {
            oleDbConnection.ConnectionString = "data source=" + strDBFullPath;
            oleDbConnection.Open();
            // Trimming and dropping empty pieces means "A; ;B;" runs exactly two commands, A and
            // B.
            foreach (string strStatement in strSchema.Split(';', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries)) {
                using (OleDbCommand oleDbCommand = new OleDbCommand()) {
                    oleDbCommand.Connection = oleDbConnection;
                    oleDbCommand.CommandText = strStatement;
                    oleDbCommand.ExecuteNonQuery();
                }
            }
        }
    }

    /// <summary>
    /// Passes the path to the adapter before any select, because every select reads the file set by
    /// CreateDBWithFullPath.
    /// </summary>
    static void ShowDatabase(string strDBFullPath) {
        OLEDBAdapter adapter = new OLEDBAdapter();
        adapter.CreateDBWithFullPath(strDBFullPath);

        NetworkInfo netInfo = new NetworkInfo();
        // The same NetworkInfo object is passed to both selects; the master select is read only
        // for m_nMasterControlPort.
        RET_TYPE ret = adapter.SelectStorageNetworkInfo(ref netInfo);
        Console.WriteLine("Storage server [{0}]: remote port {1}, control port {2}, media port {3}, reserved port {4}",
                          ret, netInfo.m_nStorageRemotePort, netInfo.m_nStorageControlPort, netInfo.m_nStorageMediaPort, netInfo.m_nReservedPort);
        ret = adapter.SelectMasterNetworkInfo(ref netInfo);
        Console.WriteLine("Master server [{0}]: control port {1}", ret, netInfo.m_nMasterControlPort);

        User user = new User();
        ret = adapter.SelectDefaultAdminUser(ref user);
        Console.WriteLine("Default admin user [{0}]: UID {1}, type {2}, phone '{3}', email '{4}', permission {5}",
                          ret, user.m_nUID, user.m_nType, user.m_strPhone, user.m_strEmail, user.m_nFuncPermission);

        string strUserName = "", strPassword = "";
        ret = adapter.SelectWindowsLogonInfo(ref strUserName, ref strPassword);
        // The password is fetched because the call requires it, but it is never printed.
        Console.WriteLine("Windows logon [{0}]: {1}", ret, strUserName);
    }
}
