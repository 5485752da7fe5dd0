/*
 * Starts the StandIn server from Server once, on two loopback ports picked before Start, and stops
 * it on Dispose; WebApp is the web base address, ending in a slash.
 */
using System;
using System.Net;
using System.Net.Sockets;
using Server;

namespace Tests
{
    /// <summary>
    /// The stand-in service and web app, started on free ports of 127.0.0.1.
    /// </summary>
    public sealed class StandInFixture : IDisposable
    {
        private readonly StandIn _standIn;

        public StandInFixture()
        {
            Port = FreePort();
            WebPort = FreePort();
            _standIn = StandIn.Start(Port, WebPort);
        }

        public int Port { get; }

        public int WebPort { get; }

        public string WebApp => $"http://127.0.0.1:{WebPort}/";

        public static int FreePort()
        {
            // Port 0 makes the OS choose an unused port; the listener is stopped so the caller can
            // bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose() => _standIn.Dispose();
    }
}
