/*
 * Tests PortCheck with sockets bound to loopback port 0, so the system picks a free port, which is
 * then read back from the local endpoint.
 */
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Xunit;

using PortCheckLib;

public class PortCheckTests {
    [Fact]
    public void ShowPortCheckWritesAListeningPort() {
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        StringWriter output = new StringWriter();
        TextWriterTraceListener traceListener = new TextWriterTraceListener(output);
        Trace.Listeners.Add(traceListener);
        try {
            PortCheck.ShowPortCheck();
            // The listener is flushed so the StringWriter holds all trace output before it is
            // searched.
            traceListener.Flush();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            Assert.Contains("127.0.0.1 : " + port, output.ToString());
        } finally {
            // The listener is removed so it does not collect trace output from later tests.
            Trace.Listeners.Remove(traceListener);
            listener.Stop();
        }
    }

    [Fact]
    public void CheckTcpFollowsAListener() {
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        Assert.True(PortCheck.CheckTcp(port));
        listener.Stop();
        // Once the listener stops, the same port must read as not in use.
        Assert.False(PortCheck.CheckTcp(port));
    }

    [Fact]
    public void CheckUdpSeesABoundPort() {
        using (UdpClient client = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0))) {
            Assert.True(PortCheck.CheckUdp(((IPEndPoint)client.Client.LocalEndPoint).Port));
        }
    }
}
