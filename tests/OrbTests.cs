/*
 * Starts a loopback OrbServer.Server for each test in its own temp folder, with user "joe" and
 * password "secret", and points the static Orb.OrbBaseUrl at its port before Orb is used. xUnit
 * builds a new instance for each test, so the constructor and Dispose bracket every test. Each
 * login is checked both by its OrbLoginResult and by IsLoggedIn.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Xunit;
using ZaldaRex;

namespace ALE.Tests
{
    /// <summary>
    /// Orb as the program calls it, against the stand-in service on loopback.
    /// </summary>
    public class OrbTests : IDisposable
    {
        readonly string _Folder = Path.Combine(Path.GetTempPath(), "ALE.Tests." + Guid.NewGuid().ToString("N"));
        readonly OrbServer.Server _Server;

        public OrbTests()
        {
            Directory.CreateDirectory(_Folder);
            _Server = new OrbServer.Server(_Folder, "joe", "secret", 0);
            _Server.Start();
            // OrbBaseUrl is static, so the address set by the last test stays in place until the
            // next constructor overwrites it with the port of the server just started.
            Orb.OrbBaseUrl = "127.0.0.1:" + _Server.Port + "/orb";
            // The stand-in answers https with a self-signed certificate for localhost.
            ServicePointManager.ServerCertificateValidationCallback =
                (sender, certificate, chain, errors) => certificate.Subject == "CN=localhost";
        }

        public void Dispose()
        {
            _Server.Stop();
            Directory.Delete(_Folder, true);
        }

        [Fact]
        public void LoginThenLogout()
        {
            Orb orb = new Orb();

            Assert.Equal(OrbLoginResult.Success, orb.Login("joe", "secret", 0));
            Assert.True(orb.IsLoggedIn);

            orb.Logout();
            Assert.False(orb.IsLoggedIn);
        }

        [Fact]
        public void AWrongPasswordIsBadUsernamePassword()
        {
            Orb orb = new Orb();

            Assert.Equal(OrbLoginResult.BadUsernamePassword, orb.Login("joe", "wrong", 100));
            Assert.False(orb.IsLoggedIn);
        }

        [Fact]
        public void NoServerIsCantConnect()
        {
            // Binding to port 0 lets the system pick a free port. Stopping the listener right away
            // leaves a known port with nothing listening on it, so Login is expected to fail to
            // connect.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int closedPort = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            Orb.OrbBaseUrl = "127.0.0.1:" + closedPort + "/orb";
            Orb orb = new Orb();

            Assert.Equal(OrbLoginResult.CantConnect, orb.Login("joe", "secret", 0));
            Assert.False(orb.IsLoggedIn);
        }
    }
}
