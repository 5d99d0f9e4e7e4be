/*
 * Tests OLEDBAdapter on a database built fresh for each test. xUnit creates a new instance per
 * test, so the constructor builds LocalStorage.mdb in a new temporary folder with
 * Program.CreateDatabase and points the adapter at it, and Dispose deletes the folder. Each test
 * reads the seeded values, writes through an update method, then reads again, so one test's writes
 * never reach another.
 */
using System;
using System.IO;
using Xunit;

using CommonLib;
using CommonLib.Units;
using CommonUtil;

public class OLEDBAdapterTests : IDisposable {
    /// <summary>
    /// CreateTempSubdirectory gives each instance its own empty folder.
    /// </summary>
    readonly string m_strFolder = Directory.CreateTempSubdirectory().FullName;
    readonly OLEDBAdapter m_Adapter = new OLEDBAdapter();

    public OLEDBAdapterTests() {
        string strDBFullPath = Path.Combine(m_strFolder, "LocalStorage.mdb");
        Program.CreateDatabase(strDBFullPath);
        m_Adapter.CreateDBWithFullPath(strDBFullPath);
    }

    public void Dispose() {
        Directory.Delete(m_strFolder, true);
    }

    [Fact]
    public void StorageNetworkInfoIsReadAndUpdated() {
        NetworkInfo netInfo = new NetworkInfo();
        Assert.Equal(RET_TYPE.RET_SUCCESS, m_Adapter.SelectStorageNetworkInfo(ref netInfo));
        // These are the values seeded by LocalStorage.sql.
        Assert.Equal((9100, 9102, 9103, 9101), (netInfo.m_nStorageRemotePort, netInfo.m_nStorageControlPort, netInfo.m_nStorageMediaPort, netInfo.m_nReservedPort));

        // The update leaves m_nReservedPort at 0, yet the read-back expects 7001, one more than
        // the new remote port 7000, just as the seed pairs 9100 with 9101.
        NetworkInfo update = new NetworkInfo { m_nStorageRemotePort = 7000, m_nStorageControlPort = 7002, m_nStorageMediaPort = 7003 };
        Assert.Equal(RET_TYPE.RET_SUCCESS, m_Adapter.UpdateStorageNetworkInfo(update));
        m_Adapter.SelectStorageNetworkInfo(ref netInfo);
        Assert.Equal((7000, 7002, 7003, 7001), (netInfo.m_nStorageRemotePort, netInfo.m_nStorageControlPort, netInfo.m_nStorageMediaPort, netInfo.m_nReservedPort));
    }

    [Fact]
    public void MasterNetworkInfoIsRead() {
        NetworkInfo netInfo = new NetworkInfo();
        Assert.Equal(RET_TYPE.RET_SUCCESS, m_Adapter.SelectMasterNetworkInfo(ref netInfo));
        Assert.Equal(9000, netInfo.m_nMasterControlPort);
    }

    [Fact]
    public void DefaultAdminUserIsReadAndUpdated() {
        User user = new User();
        Assert.Equal(RET_TYPE.RET_SUCCESS, m_Adapter.SelectDefaultAdminUser(ref user));
        // The seeded admin has password "admin" and an empty email.
        Assert.Equal((DEF_NETWORK.DEFAULT_ADMIN_UID, "admin", ""), (user.m_nUID, user.m_strPassword, user.m_strEmail));

        user.m_strPassword = "secret";
        user.m_strPhone = "555-0100";
        user.m_strEmail = "admin@example.com";
        user.m_nFuncPermission = (USER_CAP)7;
        Assert.Equal(RET_TYPE.RET_SUCCESS, m_Adapter.UpdateUser(user));
        User read = new User();
        m_Adapter.SelectDefaultAdminUser(ref read);
        Assert.Equal(("secret", "555-0100", "admin@example.com", (USER_CAP)7), (read.m_strPassword, read.m_strPhone, read.m_strEmail, read.m_nFuncPermission));
    }

    [Fact]
    public void WindowsLogonInfoIsReadAndUpdated() {
        // The password starts as "x", so the assertion proves the select overwrites it with the
        // stored empty string.
        string strUserName = "", strPassword = "x";
        Assert.Equal(RET_TYPE.RET_SUCCESS, m_Adapter.SelectWindowsLogonInfo(ref strUserName, ref strPassword));
        Assert.Equal(("Administrator", ""), (strUserName, strPassword));

        Assert.Equal(RET_TYPE.RET_SUCCESS, m_Adapter.UpdateWindowsLogonInfo("nvr", "pass"));
        m_Adapter.SelectWindowsLogonInfo(ref strUserName, ref strPassword);
        Assert.Equal(("nvr", "pass"), (strUserName, strPassword));
    }

    [Fact]
    public void MissingFolderFailsAndMissingTablesThrow() {
        NetworkInfo netInfo = new NetworkInfo();
        // A path inside a folder that does not exist makes the select return RET_FAIL.
        m_Adapter.CreateDBWithFullPath(Path.Combine(m_strFolder, "missing", "LocalStorage.mdb"));
        Assert.Equal(RET_TYPE.RET_FAIL, m_Adapter.SelectStorageNetworkInfo(ref netInfo));

        string strEmpty = Path.Combine(m_strFolder, "Empty.mdb");
        // An empty file opens but has no tables, so the select throws inside the adapter, which
        // returns RET_EXCEPTION.
        File.WriteAllBytes(strEmpty, new byte[0]);
        m_Adapter.CreateDBWithFullPath(strEmpty);
        Assert.Equal(RET_TYPE.RET_EXCEPTION, m_Adapter.SelectStorageNetworkInfo(ref netInfo));
    }
}
