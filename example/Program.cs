using System;
using System.Diagnostics;

using PortCheckLib;

public static class Program {
    public static int Main(string[] args) {
        int port;
        if (args.Length < 1 || !int.TryParse(args[0], out port)) {
            Console.WriteLine("usage: dotnet run --project example -- PORT");
            return 1;
        }

        Trace.Listeners.Add(new ConsoleTraceListener());
        PortCheck.ShowPortCheck();
        Console.WriteLine("TCP port {0} in use: {1}", port, PortCheck.CheckTcp(port));
        Console.WriteLine("UDP port {0} in use: {1}", port, PortCheck.CheckUdp(port));
        return 0;
    }
}
