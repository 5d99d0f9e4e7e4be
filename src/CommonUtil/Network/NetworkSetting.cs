/*
 * Reads and changes the IPv4 settings of a network adapter chosen by a piece of its description
 * text. GetNetworkInfoByNICDesc and GetInterfaceName each run the nicInfo.bat script under the
 * install path. Both normalise its output in the same way and scan it line by line. SetNetworkInfo
 * resolves the connection name through GetInterfaceName and screens every argument with
 * IsSafeArgument. It then runs netsh to set the static address and the DNS servers. No state is
 * kept between calls, so every lookup runs the script again.
 */
using System;
using System.Net.NetworkInformation;
using System.Diagnostics;
using System.IO;

namespace CommonUtil.Network {
    public static class NetworkSetting {

        /// <summary>
        /// Fills the ref arguments from the first block of lines after a line containing nic_desc,
        /// stopping at the next line containing "Ethernet adapter". Fields that are not found keep
        /// the caller's values. True is returned even when no line matches; false only means an
        /// exception, such as a missing header or a script that fails to start.
        /// </summary>
        public static bool GetNetworkInfoByNICDesc(string nic_desc, ref string source_mac, ref string ip_address, ref string subnet_mask, ref string gateway, ref string dns1, ref string dns2) {
            try {
                // The path is joined to the script name with no separator, so it must end in a
                // backslash.
                string install_path = MSLib.MSInfo.MSInfoManager.Path;
                // Only the first IPv4 Address line in the block is taken, together with the Subnet
                // Mask line directly after it.
                bool ip_address_read = false;

                ProcessStartInfo start_info = new ProcessStartInfo();
                start_info.FileName = install_path + @"Bin\Service\nicInfo.bat";
                start_info.UseShellExecute = false;
                start_info.RedirectStandardOutput = true;
                start_info.CreateNoWindow = true;

                // ReadToEnd returns only when the script closes its output, so the whole text is
                // in hand before parsing starts.
                using (Process process = Process.Start(start_info)) {
                    using (StreamReader reader = process.StandardOutput) {
                        // stdout 풀버퍼로 읽어 들임
                        string nicinfo = reader.ReadToEnd();
                        // IndexOf gives -1 when the header is absent, and Substring(-1) then
                        // throws, which the outer catch turns into false.
                        int nicinfo_pos = nicinfo.IndexOf("Windows IP Configuration");
                        nicinfo = nicinfo.Substring(nicinfo_pos);

                        // Converting CRLF first keeps a stray \r off the end of each line once the
                        // text is split on \n.
                        nicinfo = nicinfo.Replace("\r\n", "\n");
                        nicinfo = nicinfo.Replace(". :", " ");
                        nicinfo = nicinfo.Replace(". ", "");
                        string[] lines = nicinfo.Split('\n');

                        for (int i = 0; i < lines.Length; i++) {
                            if (lines[i].Contains(nic_desc) == true) {
                                // 여러 Dual NIC 중 첫번째만 세팅
                                i++;
                                // Scanning resumes on the line after the match and ends at the
                                // next adapter header or at the end of the text.
                                for (; i < lines.Length; i++) {
                                    if (lines[i].Contains("Ethernet adapter") == true) {
                                        break;
                                    } else if (lines[i].Contains("Description") == true) {
                                        continue;
                                    } else if (lines[i].Contains("Physical Address") == true) {
                                        // The label is removed before the spaces are stripped, so
                                        // "Physical Address  00-11-22-33-44-55" yields
                                        // "00-11-22-33-44-55".
                                        source_mac = lines[i].Replace("Physical Address", "").Replace(" ", "");
                                    } else if (lines[i].Contains("IPv4 Address") == true) {
                                        if (ip_address_read == false) {
                                            ip_address_read = true;

                                            ip_address = lines[i].Replace("IPv4 Address", "").Replace("(Preferred)", "").Replace(" ", "");
                                            // The mask is read only from the very next line; if
                                            // that index runs past the end, it throws and the
                                            // method returns false.
                                            i++;
                                            if (lines[i].Contains("Subnet Mask") == true) {
                                                subnet_mask = lines[i].Replace("Subnet Mask", "").Replace(" ", "");
                                            }
                                        }
                                    }
                                    else if (lines[i].Contains("Default Gateway") == true) {
                                        gateway = lines[i].Replace("Default Gateway", "").Replace(" ", "");
                                    } else if (lines[i].Contains("DNS Servers") == true) {
                                        // Only the first server sits on the labelled line; a
                                        // second one, if present, is on the following line with no
                                        // label.
                                        dns1 = lines[i].Replace("DNS Servers", "").Replace(" ", "");

                                        // for DNS2
                                        try {
                                            // The next line counts as dns2 only if it parses as a
                                            // whole number once its dots are removed. A label
                                            // line, an address containing colons, or an index past
                                            // the end throws, and dns2 is left empty. Either way,
                                            // that line is consumed and is not tested against the
                                            // labels above.
                                            i++;
                                            dns2 = lines[i].Replace(" ", "");
                                            string dns2_digits = dns2.Replace(".", "");
                                            Convert.ToInt64(dns2_digits);
                                        } catch {
                                            dns2 = "";
                                        }
                                    }
                                }
                                break;
                            }
                        }
                    }
                }

                return true;
            } catch {
                return false;
            }
        }

        /// <summary>
        /// Returns false without running anything if any argument is empty, or if the adapter name
        /// cannot be resolved or fails screening. Exit codes from netsh are not read, so true means
        /// the commands ran, not that Windows accepted the settings.
        /// </summary>
        public static bool SetNetworkInfo(string source_des, string ip_address, string subnet_mask, string gateway, string dns) {
            if (source_des == string.Empty) {
                return false;
            }

            if (ip_address == string.Empty) {
                return false;
            }

            if (subnet_mask == string.Empty) {
                return false;
            }

            if (gateway == string.Empty) {
                return false;
            }

            if (dns == string.Empty) {
                return false;
            }

            Debug.WriteLine("SetNetworkInfo Start");

            try {
                // This runs the script again to turn the description into the connection name that
                // netsh takes, such as "Local Area Connection".
                string source_interface = GetInterfaceName(source_des);
                if (source_interface == string.Empty) {
                    return false;
                }

                // A double quote is refused everywhere because it would close the quoted name in
                // the netsh arguments. Spaces are allowed only in the name, which is quoted, and
                // in dns, whose spaces are stripped before use.
                if (!IsSafeArgument(source_interface, true) || !IsSafeArgument(ip_address, false) || !IsSafeArgument(subnet_mask, false)
                    || !IsSafeArgument(gateway, false) || !IsSafeArgument(dns, true)) {
                    return false;
                }

                ProcessStartInfo start_info = new ProcessStartInfo();
                start_info.FileName = Environment.SystemDirectory + @"\netsh.exe";
                start_info.Arguments = string.Format(@"interface ip set address ""{0}"" static {1} {2} {3}", source_interface, ip_address, subnet_mask, gateway);
                start_info.UseShellExecute = false;
                start_info.RedirectStandardOutput = true;
                start_info.CreateNoWindow = true;

                using (Process p = Process.Start(start_info)) {
                    using (StreamReader reader = p.StandardOutput) {
                        // Reading to the end waits for netsh to close its output, so the address
                        // step finishes before the DNS commands run.
                        reader.ReadToEnd();
                    }
                }

                string[] arr_dns = dns.Replace(" ", "").Split(',');

                // "set dns ... static" replaces the server list with the first entry, and "add
                // dns" then appends the second. WaitForExit keeps the two commands in that order.
                start_info.Arguments = string.Format("interface ip set dns \"{0}\" static {1}", source_interface, arr_dns[0]);
                Process.Start(start_info).WaitForExit();

                if (arr_dns.Length >= 2) {
                    start_info.Arguments = string.Format("interface ip add dns \"{0}\" {1}", source_interface, arr_dns[1]);
                    Process.Start(start_info).WaitForExit();
                }

                return true;
            } catch(Exception ex) {
                Debug.WriteLine(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Returns false if value holds a double quote, or any whitespace when allow_spaces is
        /// false; null and empty strings pass.
        /// </summary>
        private static bool IsSafeArgument(string value, bool allow_spaces) {
            if (value == null) {
                return true;
            }

            foreach (char c in value) {
                if (c == '"' || (allow_spaces == false && char.IsWhiteSpace(c))) {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns the connection name taken from the last "Ethernet adapter" header seen before
        /// the first Description line that contains nic_desc. The prefix and the final character
        /// are removed. Returns "" when nothing matches or on any exception.
        /// </summary>
        public static string GetInterfaceName(string nic_desc) {
            try {
                string install_path = MSLib.MSInfo.MSInfoManager.Path;
                string operation_nic = "";

                ProcessStartInfo start_info = new ProcessStartInfo();
                start_info.FileName = install_path + @"Bin\Service\nicInfo.bat";
                start_info.UseShellExecute = false;
                start_info.RedirectStandardOutput = true;
                start_info.CreateNoWindow = true;

                using (Process process = Process.Start(start_info)) {
                    using (StreamReader reader = process.StandardOutput) {
                        // stdout 풀버퍼로 읽어 들임
                        string nicinfo = reader.ReadToEnd();
                        int nicinfo_pos = nicinfo.IndexOf("Windows IP Configuration");
                        nicinfo = nicinfo.Substring(nicinfo_pos);

                        nicinfo = nicinfo.Replace("\r\n", "\n");
                        nicinfo = nicinfo.Replace(". :", " ");
                        nicinfo = nicinfo.Replace(". ", "");
                        string[] lines = nicinfo.Split('\n');

                        for (int i = 0; i < lines.Length; i++) {
                            // Description lines before the first adapter header are never tested,
                            // because the inner scan only starts from a header.
                            if (lines[i].Contains("Ethernet adapter") == true) {
                                operation_nic = lines[i];
                                i++;
                                for (; i < lines.Length; i++) {
                                    if (lines[i].Contains("Ethernet adapter") == true) {
                                        operation_nic = lines[i];
                                    } else if (lines[i].Contains("Description") == true) {
                                        if (lines[i].Contains(nic_desc) == true) {
                                            // For example, "Ethernet adapter Local Area
                                            // Connection:" loses its trailing colon here and its
                                            // prefix on the next line, giving "Local Area
                                            // Connection".
                                            operation_nic = operation_nic.Remove(operation_nic.Length - 1);
                                            return operation_nic.Replace("Ethernet adapter ", "");
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                return "";
            } catch {
                return "";
            }
        }
    }
}
