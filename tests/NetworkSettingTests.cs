/*
 * Tests NetworkSetting against this machine's first IPv4 card that is not loopback, and against
 * ipconfig-style text written to nicInfo.bat. The lookups are checked against values from
 * System.Net.NetworkInformation. The SetNetworkInfo tests read netsh.log to see which netsh
 * commands ran, and whether any ran at all.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Xunit;

using CommonUtil.Network;

public class NetworkSettingTests {
    // this machine's first card, loopback aside, that has an IPv4 address, and its description as stubs/nicInfo.bat gives it
    static readonly NetworkInterface s_Nic = NetworkInterface.GetAllNetworkInterfaces().First(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback
        && n.GetIPProperties().UnicastAddresses.Any(a => a.Address.AddressFamily == AddressFamily.InterNetwork));
    /// <summary>
    /// The card's first IPv4 address is the one whose address and mask the lookup must return.
    /// </summary>
    static readonly UnicastIPAddressInformation s_IPv4 = s_Nic.GetIPProperties().UnicastAddresses.First(a => a.Address.AddressFamily == AddressFamily.InterNetwork);
    static readonly string s_strDriver = "/sys/class/net/" + s_Nic.Name + "/device/driver";
    /// <summary>
    /// If the card has a driver link, its description is the link target's last segment: a target
    /// of ../../../bus/pci/drivers/e1000 gives "e1000". A card without a driver folder, such as a
    /// virtual one, uses its interface name.
    /// </summary>
    static readonly string s_strDescription = Directory.Exists(s_strDriver) ? Path.GetFileName(new DirectoryInfo(s_strDriver).LinkTarget) : s_Nic.Name;
    static readonly string s_strNetshLog = Path.Combine(AppContext.BaseDirectory, "netsh.log");

    [Fact]
    public void GetNetworkInfoByNICDescReadsTheCard() {
        string strMac = "", strAddress = "", strMask = "", strGateway = "", strDns1 = "", strDns2 = "";
        Assert.True(NetworkSetting.GetNetworkInfoByNICDesc(s_strDescription, ref strMac, ref strAddress, ref strMask, ref strGateway, ref strDns1, ref strDns2));
        // PhysicalAddress.ToString gives bare hex digits, so the dashes in the returned MAC are
        // removed before comparing.
        Assert.Equal(s_Nic.GetPhysicalAddress().ToString(), strMac.Replace("-", ""));
        Assert.Equal(s_IPv4.Address.ToString(), strAddress);
        Assert.Equal(s_IPv4.IPv4Mask.ToString(), strMask);
    }

    [Fact]
    public void GetNetworkInfoByNICDescReadsTheFirstOfTwoMatchingCards() {
        // ipconfig /all of a dual NIC, whose second description holds the first's
        string strNicInfo = Path.Combine(AppContext.BaseDirectory, @"Bin\Service\nicInfo.bat");
        // The file's text is saved and written back in finally, so later tests see the original
        // script even if an assertion fails.
        string strStandIn = File.ReadAllText(strNicInfo);
        // The quoted 'EOF' heredoc makes the script print the text verbatim. The raw string
        // literal strips the indentation up to its closing quotes, leaving ipconfig's own layout.
        File.WriteAllText(strNicInfo, "#!/bin/sh\ncat <<'EOF'\n" + """
            Windows IP Configuration

            Ethernet adapter LAN1:
               Description . . . . . . . . . . . : Intel(R) 82574L Gigabit Network Connection
               Physical Address. . . . . . . . . : 00-11-22-33-44-01
               IPv4 Address. . . . . . . . . . . : 10.0.0.5(Preferred)
               Subnet Mask . . . . . . . . . . . : 255.255.255.0
               Default Gateway . . . . . . . . . : 10.0.0.1
               DNS Servers . . . . . . . . . . . : 10.0.0.53

            Ethernet adapter LAN2:
               Description . . . . . . . . . . . : Intel(R) 82574L Gigabit Network Connection #2
               Physical Address. . . . . . . . . : 00-11-22-33-44-02
               IPv4 Address. . . . . . . . . . . : 192.168.1.5(Preferred)
               Subnet Mask . . . . . . . . . . . : 255.255.0.0
               Default Gateway . . . . . . . . . : 192.168.1.1
               DNS Servers . . . . . . . . . . . : 192.168.1.53

            EOF
            """);
        try {
            string strMac = "", strAddress = "", strMask = "", strGateway = "", strDns1 = "", strDns2 = "";
            // This description matches LAN1 exactly and is also the start of LAN2's, so the
            // expected values show that the first card listed is the one read.
            Assert.True(NetworkSetting.GetNetworkInfoByNICDesc("Intel(R) 82574L Gigabit Network Connection", ref strMac, ref strAddress, ref strMask, ref strGateway, ref strDns1, ref strDns2));
            // Only the MAC, address, gateway and first DNS are compared; the mask is not.
            Assert.Equal(("00-11-22-33-44-01", "10.0.0.5", "10.0.0.1", "10.0.0.53"), (strMac, strAddress, strGateway, strDns1));
        } finally {
            File.WriteAllText(strNicInfo, strStandIn);
        }
    }

    [Fact]
    public void GetInterfaceNameFindsTheCard() {
        Assert.Equal(s_Nic.Name, NetworkSetting.GetInterfaceName(s_strDescription));
    }

    [Fact]
    public void SetNetworkInfoRunsNetsh() {
        // Removing the log first means only this call's commands are checked; File.Delete does not
        // throw when the file is absent.
        File.Delete(s_strNetshLog);
        // The comma-separated DNS list becomes one set command for the first server and one add
        // command for the second.
        Assert.True(NetworkSetting.SetNetworkInfo(s_strDescription, "198.51.100.10", "255.255.255.0", "198.51.100.1", "203.0.113.1, 203.0.113.2"));
        // each netsh has run, in order, when the call returns: the add dns after the set dns that replaces the list
        Assert.Equal(new[] { "interface ip set address " + s_Nic.Name + " static 198.51.100.10 255.255.255.0 198.51.100.1",
                             "interface ip set dns " + s_Nic.Name + " static 203.0.113.1",
                             "interface ip add dns " + s_Nic.Name + " 203.0.113.2" }, File.ReadAllLines(s_strNetshLog));
    }

    [Fact]
    public void SetNetworkInfoRefusesEmptyAndUnsafeFields() {
        // An empty gateway, an address containing a quote and an unknown card must each return
        // false. An absent log proves that no netsh ran for any of them.
        File.Delete(s_strNetshLog);
        Assert.False(NetworkSetting.SetNetworkInfo(s_strDescription, "198.51.100.10", "255.255.255.0", "", "203.0.113.1"));
        Assert.False(NetworkSetting.SetNetworkInfo(s_strDescription, "198.51.100.10\"", "255.255.255.0", "198.51.100.1", "203.0.113.1"));
        Assert.False(NetworkSetting.SetNetworkInfo("no such card", "198.51.100.10", "255.255.255.0", "198.51.100.1", "203.0.113.1"));
        Assert.False(File.Exists(s_strNetshLog));
    }
}
