using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using ValriRen.NVR;
using ValriRen.NVR.Networking;
using ValriRen.NVR.UserAccess;
using ValriRen.WCF.Utilities;
using Xunit;

namespace ValriRen.Tests
{
    public class EchoService : IBasicServiceContract
    {
        public static int Pings;

        public void Ping() { Pings++; }

        public byte[] Command(string command, byte[] data)
        {
            var reply = new byte[data.Length + 1];
            data.CopyTo(reply, 0);
            reply[data.Length] = (byte)command.Length;
            return reply;
        }
    }

    public class NetworkingTests
    {
        static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        // L17: a service hosted by WCFServerHelper, called through WCFClientHelper on 127.0.0.1 over net.tcp.
        [Fact]
        public void L17_ServiceHostedAndCalledOverNetTcp()
        {
            var server = new WCFServerHelper<EchoService> { Port = FreePort(), ServiceName = "echo", ServiceType = WCFServiceType.NetTcp };
            Assert.True(server.Start(typeof(IBasicServiceContract)), server.ErrorMessage);
            try
            {
                var client = new WCFClientHelper<IBasicServiceContract> { IPAddress = "127.0.0.1", Port = server.Port, ServiceName = "echo", ServiceType = WCFServiceType.NetTcp };
                Assert.True(client.Connect(), client.ErrorMessage);
                var r = client.CallProcedure(s => s.Command("abc", new byte[] { 7, 8 }));
                Assert.True(r.IsSuccess, r.ExtendedMessage);
                Assert.Equal(new byte[] { 7, 8, 3 }, r.ResultData);
                client.Close();
            }
            finally { server.Stop(); }
        }

        // L17 over REST (Mono's REST client cannot carry byte[] parameters, so the base contract's Ping is called).
        [Fact]
        public void L17_ServiceHostedAndCalledOverRest()
        {
            var server = new WCFServerHelper<EchoService> { Port = FreePort(), ServiceName = "echo", ServiceType = WCFServiceType.REST };
            Assert.True(server.Start(typeof(ValriRen.WCF.IServiceContractBase)), server.ErrorMessage);
            try
            {
                EchoService.Pings = 0;
                var client = new WCFClientHelper<ValriRen.WCF.IServiceContractBase> { IPAddress = "127.0.0.1", Port = server.Port, ServiceName = "echo" };
                Assert.True(client.Connect(), client.ErrorMessage);
                Assert.True(client.CallProcedure(s => s.Ping()).IsSuccess);
                Assert.Equal(2, EchoService.Pings);
            }
            finally { server.Stop(); }
        }

        // Addressing: an alternate endpoint address replaces the one built from IPAddress, Port and ServiceName.
        [Fact]
        public void AlternateEndpointAddressWins()
        {
            var server = new WCFServerHelper<EchoService> { Port = FreePort(), ServiceName = "echo", ServiceType = WCFServiceType.NetTcp };
            Assert.True(server.Start(typeof(IBasicServiceContract)), server.ErrorMessage);
            try
            {
                var client = new WCFClientHelper<IBasicServiceContract> { IPAddress = "127.0.0.2", Port = 1, ServiceName = "none", ServiceType = WCFServiceType.NetTcp,
                    AlternateEndpointAddress = new System.ServiceModel.EndpointAddress("net.tcp://127.0.0.1:" + server.Port + "/echo") };
                Assert.True(client.CallProcedure(s => s.Command("", new byte[0])).IsSuccess);
            }
            finally { server.Stop(); }
        }

        // L19: Monitor's registration posted to a local listener its domain setting points at.
        [Fact]
        public void L19_MonitorRegistersWithLocalListener()
        {
            int port = FreePort();
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            var field = typeof(Monitor).GetField("_domain", BindingFlags.NonPublic | BindingFlags.Static);
            var domain = field.GetValue(null);
            field.SetValue(null, "127.0.0.1:" + port);
            try
            {
                string path = null, body = null;
                var served = Task.Run(() =>
                {
                    var ctx = listener.GetContext();
                    path = ctx.Request.Url.AbsolutePath;
                    body = new StreamReader(ctx.Request.InputStream).ReadToEnd();
                    var reply = Encoding.UTF8.GetBytes(new JavaScriptSerializer().Serialize(new Monitor.DeviceInformation { Success = true, SerialNumber = "SN1", ExternalIP = "127.0.0.9" }));
                    ctx.Response.ContentType = "application/json";
                    ctx.Response.OutputStream.Write(reply, 0, reply.Length);
                    ctx.Response.Close();
                });
                var result = Monitor.UpdateDeviceInformation(new Monitor.DeviceInformation { SerialNumber = "SN1", InternalIP = "127.0.0.1" });
                Assert.True(served.Wait(5000));
                Assert.Equal("/api/devices/postdevice", path);
                Assert.Contains("\"SerialNumber\":\"SN1\"", body);
                Assert.True(result.Success);
                Assert.Equal("127.0.0.9", result.ExternalIP);
            }
            finally
            {
                field.SetValue(null, domain);
                listener.Close();
            }
        }

        [Theory]
        [InlineData("bob", true)]
        [InlineData("", false)]
        [InlineData("bob smith", false)]
        [InlineData("abcdefghijklmnopqrstu", false)]
        public void UsernameValidation(string name, bool valid)
        {
            Assert.Equal(valid, new UserInformation { Username = name }.ValidateUsername());
        }

        // Camera permissions: a standard user only sees permitted cameras in the map; an administrator sees all.
        [Fact]
        public void CameraPermissions()
        {
            var user = new UserInformation();
            user.SetCameraAccess(3, false);
            Assert.False(user.GetCameraAccess(3));
            Assert.True(user.GetCameraAccess(4));
            Assert.False(user.GetCameraAccess(64));
            user.AuthorityLevel = UserLevel.Administrator;
            Assert.True(user.GetCameraAccess(3));
            Assert.True(user.GetCameraAccess(64));
            user.AuthorityLevel = UserLevel.Disabled;
            Assert.False(user.GetCameraAccess(4));
        }

        // Connection addressing: keys by site, host and port; the default port is dropped; a gateway host yields its serial number.
        [Fact]
        public void ConnectionKeys()
        {
            var c = new ConnectionInformation { SiteName = "site", Host = "127.0.0.1", Port = new Constants().APPLICATION.WCFSERVICE.DEFAULT_NETWORK_PORT };
            Assert.Equal("site:127.0.0.1:8100", c.GetKey());
            Assert.Equal("site:127.0.0.1", c.GetKeyNoPortIfDefault());
            string serial;
            Assert.False(c.GetSerialNumber(out serial));
            c.Host = "SN42@gateway";
            Assert.True(c.IsGateWay());
            Assert.True(c.GetSerialNumber(out serial));
            Assert.Equal("SN42", serial);
        }
    }
}
