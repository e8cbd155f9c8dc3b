/*
 * Checks how TCPSocket.VerifyIP turns an IPv4 literal, a short IPv6 literal or a host name plus a
 * port into a socket description, and how IPBase maps addresses into an IPv6 prefix. The IPv4 and
 * host-name probes each open a TcpListener on a free loopback port, run VerifyIP while it listens,
 * and stop it before asserting. The last test clears the static TCPSocket.ipBase before and after
 * SetIPBase because the whole process shares that field.
 */
using System.Net;
using System.Net.Sockets;
using KBEngine;
using Xunit;

public class NetTests
{
    [Fact]
    public void VerifyIP_probes_a_listening_IPv4_address()
    {
        // Port 0 lets the system pick a free port, and the chosen port is then read back from
        // LocalEndpoint.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        var socket = TCPSocket.VerifyIP("127.0.0.1", port);
        listener.Stop();
        Assert.NotNull(socket);
        Assert.Equal("127.0.0.1", socket.Host);
        Assert.Equal(port, socket.Port);
        Assert.Equal((int)AddressFamily.InterNetwork, socket.ipifo.ai_family);
    }

    [Fact]
    public void VerifyIP_takes_a_short_IPv6_literal_and_a_host_name()
    {
        Assert.Equal(30, TCPSocket.VerifyIP("::1", 4000)?.ipifo.ai_family);
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        var socket = TCPSocket.VerifyIP("localhost", port);
        listener.Stop();
        Assert.Equal(port, socket?.Port);
    }

    [Fact]
    public void IPv6_base_maps_IPv4_addresses_into_its_prefix()
    {
        var ipBase = new IPBase("64:ff9b::c0a8:0101");
        Assert.Equal("64:ff9b::", ipBase.Base64);
        Assert.Equal("64:ff9b::0A00:0001", ipBase.RealIP("10.0.0.1"));
        Assert.Equal("::1", ipBase.RealIP("::1"));
        // RealIPFromBase adds the sub-address to the base's last two groups: c0a8:0101 + 0.0.1.2.
        Assert.Equal("64:ff9b::C0A8:0203", ipBase.RealIPFromBase("0.0.1.2"));
        Assert.Equal(30, ipBase.ai_fam);

        // A configured base given as a literal IP is its own base.
        TCPSocket.ipBase = null;
        TCPSocket.SetIPBase("64:ff9b::c0a8:0101");
        Assert.Equal("64:ff9b::", TCPSocket.ipBase.Base64);
        TCPSocket.ipBase = null;
    }
}
