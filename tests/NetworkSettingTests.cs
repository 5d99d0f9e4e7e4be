using System;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using Xunit;

using CommonUtil.Network;

public class NetworkSettingTests {
    // this machine's first card, loopback aside, that has an IPv4 address, and its description as stubs/nicInfo.bat gives it
    static readonly NetworkInterface s_Nic = NetworkInterface.GetAllNetworkInterfaces().First(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback
        && n.GetIPProperties().UnicastAddresses.Any(a => a.Address.AddressFamily == AddressFamily.InterNetwork));
    static readonly UnicastIPAddressInformation s_IPv4 = s_Nic.GetIPProperties().UnicastAddresses.First(a => a.Address.AddressFamily == AddressFamily.InterNetwork);
    static readonly string s_strDriver = "/sys/class/net/" + s_Nic.Name + "/device/driver";
    static readonly string s_strDescription = Directory.Exists(s_strDriver) ? Path.GetFileName(new DirectoryInfo(s_strDriver).LinkTarget) : s_Nic.Name;
    static readonly string s_strNetshLog = Path.Combine(AppContext.BaseDirectory, "netsh.log");

    [Fact]
    public void GetNetworkInfoByNICDescReadsTheCard() {
        string strMac = "", strAddress = "", strMask = "", strGateway = "", strDns1 = "", strDns2 = "";
        Assert.True(NetworkSetting.GetNetworkInfoByNICDesc(s_strDescription, ref strMac, ref strAddress, ref strMask, ref strGateway, ref strDns1, ref strDns2));
        Assert.Equal(s_Nic.GetPhysicalAddress().ToString(), strMac.Replace("-", ""));
        Assert.Equal(s_IPv4.Address.ToString(), strAddress);
        Assert.Equal(s_IPv4.IPv4Mask.ToString(), strMask);
    }

    [Fact]
    public void GetInterfaceNameFindsTheCard() {
        Assert.Equal(s_Nic.Name, NetworkSetting.GetInterfaceName(s_strDescription));
    }

    [Fact]
    public void SetNetworkInfoRunsNetsh() {
        File.Delete(s_strNetshLog);
        Assert.True(NetworkSetting.SetNetworkInfo(s_strDescription, "198.51.100.10", "255.255.255.0", "198.51.100.1", "203.0.113.1, 203.0.113.2"));

        // the code waits for the first netsh only
        string[] lines = new string[0];
        for (int i = 0; i < 100 && lines.Length < 3; i++) {
            Thread.Sleep(100);
            lines = File.ReadAllLines(s_strNetshLog);
        }
        Assert.Equal(3, lines.Length);
        Assert.Equal("interface ip set address " + s_Nic.Name + " static 198.51.100.10 255.255.255.0 198.51.100.1", lines[0]);
        Assert.Contains("interface ip set dns " + s_Nic.Name + " static 203.0.113.1", lines);
        Assert.Contains("interface ip add dns " + s_Nic.Name + " 203.0.113.2", lines);
    }

    [Fact]
    public void SetNetworkInfoRefusesEmptyAndUnsafeFields() {
        File.Delete(s_strNetshLog);
        Assert.False(NetworkSetting.SetNetworkInfo(s_strDescription, "198.51.100.10", "255.255.255.0", "", "203.0.113.1"));
        Assert.False(NetworkSetting.SetNetworkInfo(s_strDescription, "198.51.100.10\"", "255.255.255.0", "198.51.100.1", "203.0.113.1"));
        Assert.False(File.Exists(s_strNetshLog));
    }
}
