using System;
using System.Net;
using System.Net.Sockets;

namespace belreren.Tests;

/// <summary>Starts the portal stand-in on a free loopback port for the tests that log in to it.</summary>
public sealed class PortalFixture : IDisposable
{
    private readonly portal.Server _server;

    public PortalFixture()
    {
        TcpListener probe = new(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        _server = portal.Server.Start(port);
        Address = $"http://127.0.0.1:{port}";
    }

    public string Address { get; }

    public void Dispose()
    {
        _server.Dispose();
    }
}
