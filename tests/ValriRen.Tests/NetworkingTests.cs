/*
 * Runs xUnit checks of the networking and user-access layer against real loopback endpoints. WCF
 * services are hosted with WCFServerHelper and called through WCFClientHelper over net.tcp or
 * REST. FileServer wires a DataRequest's file events to one BinaryFileTransfer rooted in a
 * temporary folder, so FileUpload, FileDownload and FileTransferManager move real bytes through
 * it. Run is the shared wait: it hooks a transfer's progress and completion events before starting
 * it and then blocks until completion. The other tests drive Monitor against a local HttpListener,
 * and UserManager, UserInformation and ConnectionInformation directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using ValriRen.NVR;
using ValriRen.NVR.Networking;
using ValriRen.NVR.Networking.FileTransfer;
using ValriRen.NVR.Utilities;
using ValriRen.NVR.UserAccess;
using ValriRen.WCF.Utilities;
using Xunit;
using Monitor = ValriRen.NVR.Networking.Monitor;

namespace ValriRen.Tests
{
    /// <summary>
    /// Minimal contract implementation whose Command reply proves both arguments crossed the wire:
    /// it returns the data with the command's length appended as one extra byte.
    /// </summary>
    public class EchoService : IBasicServiceContract
    {
        public void Ping() { }

        public byte[] Command(string command, byte[] data)
        {
            // The reply is one byte longer than the input; for "abc" and {7, 8} it becomes {7, 8,
            // 3}.
            var reply = new byte[data.Length + 1];
            data.CopyTo(reply, 0);
            reply[data.Length] = (byte)command.Length;
            return reply;
        }
    }

    public class NetworkingTests
    {
        // L17: a service hosted by WCFServerHelper, called through WCFClientHelper on 127.0.0.1 over net.tcp.
        [Fact]
        public void L17_ServiceHostedAndCalledOverNetTcp()
        {
            // Start is given the contract type to expose, and its bool result is asserted with
            // ErrorMessage as the failure text.
            var server = new WCFServerHelper<EchoService> { Port = DiscoveryTests.FreeTcpPort(), ServiceName = "echo", ServiceType = WCFServiceType.NetTcp };
            Assert.True(server.Start(typeof(IBasicServiceContract)), server.ErrorMessage);
            // The finally block stops the host even when an assertion throws, so the port and
            // listener are released for later tests.
            try
            {
                var client = new WCFClientHelper<IBasicServiceContract> { IPAddress = "127.0.0.1", Port = server.Port, ServiceName = "echo", ServiceType = WCFServiceType.NetTcp };
                Assert.True(client.Connect(), client.ErrorMessage);
                // CallProcedure returns a result carrying IsSuccess, ExtendedMessage for failures
                // and ResultData for the operation's return value.
                var r = client.CallProcedure(s => s.Command("abc", new byte[] { 7, 8 }));
                Assert.True(r.IsSuccess, r.ExtendedMessage);
                Assert.Equal(new byte[] { 7, 8, 3 }, r.ResultData);
                client.Close();
            }
            finally { server.Stop(); }
        }

        // L17 over REST: DataRequest hosted on 127.0.0.1, a two-parameter operation answered by its event
        // (Mono's REST client cannot carry byte[] parameters, so the file transfers below run over net.tcp).
        [Fact]
        public void L17_DataRequestHostedAndCalledOverRest()
        {
            var service = new DataRequest();
            // The handler is attached to the same instance passed to Start, so the remote call is
            // answered by this lambda: "bob" and "pw" give "bob/pw".
            service.IsAuthorizedRemoteViewEvent += (username, password) => username + "/" + password;
            var server = new WCFServerHelper<DataRequest> { Port = DiscoveryTests.FreeTcpPort(), ServiceName = General.WCFServiceName(), ServiceType = WCFServiceType.REST };
            Assert.True(server.Start(service, typeof(IDataRequest)), server.ErrorMessage);
            try
            {
                var client = new WCFClientHelper<IDataRequest> { IPAddress = "127.0.0.1", Port = server.Port, ServiceName = server.ServiceName };
                Assert.True(client.Connect(), client.ErrorMessage);
                var r = client.CallProcedure(s => s.IsAuthorizedRemoteView("bob", "pw"));
                Assert.True(r.IsSuccess, r.ExtendedMessage);
                Assert.Equal("bob/pw", r.ResultData);
            }
            finally { server.Stop(); }
        }

        // Addressing: an alternate endpoint address replaces the one built from IPAddress, Port and ServiceName.
        [Fact]
        public void AlternateEndpointAddressWins()
        {
            var server = new WCFServerHelper<EchoService> { Port = DiscoveryTests.FreeTcpPort(), ServiceName = "echo", ServiceType = WCFServiceType.NetTcp };
            Assert.True(server.Start(typeof(IBasicServiceContract)), server.ErrorMessage);
            try
            {
                // Every ordinary address field here points nowhere usable (another loopback
                // address, port 1, service "none"), so success can only come from
                // AlternateEndpointAddress reaching the real server.
                var client = new WCFClientHelper<IBasicServiceContract> { IPAddress = "127.0.0.2", Port = 1, ServiceName = "none", ServiceType = WCFServiceType.NetTcp,
                    AlternateEndpointAddress = new System.ServiceModel.EndpointAddress("net.tcp://127.0.0.1:" + server.Port + "/echo") };
                // An empty command and empty data still produce a one-byte reply holding 0, which
                // is enough to show the call completed.
                Assert.True(client.CallProcedure(s => s.Command("", new byte[0])).IsSuccess);
            }
            finally { server.Stop(); }
        }

        // DataRequest hosted over net.tcp on 127.0.0.1 with its file events answered from a folder.
        sealed class FileServer : IDisposable
        {
            /// <summary>
            /// Each FileServer gets its own new folder, and both the client-side local path and the
            /// server-side file names resolve inside it, so uploads and downloads land in one
            /// directory.
            /// </summary>
            public readonly string Folder = TestFolders.NewFolder();
            public readonly WCFServerHelper<DataRequest> Host = new WCFServerHelper<DataRequest> { Port = DiscoveryTests.FreeTcpPort(), ServiceName = General.WCFServiceName(), ServiceType = WCFServiceType.NetTcp };
            /// <summary>
            /// Holds the transfer state across events; every event handler below forwards the
            /// transfer id to it, so one instance serves all transfers on this host.
            /// </summary>
            readonly BinaryFileTransfer _bt = new BinaryFileTransfer();

            public FileServer()
            {
                var dr = new DataRequest();
                // The size sent by the client replaces DefaultBufferSize on the shared
                // BinaryFileTransfer, which affects every later read on this server.
                dr.SetFileTransferBufferSizeEvent += (id, size) => _bt.DefaultBufferSize = size;
                // Remote names arrive bare and are combined with Folder here, which is why Details
                // leaves RemoteFilename uncombined.
                dr.ReadFileFirstEvent += (name, id) => _bt.ReadFirst(Path.Combine(Folder, name), id);
                dr.ReadFileNextByChunkEvent += (chunk, id) => _bt.ReadNext(id);
                dr.CloseReadEvent += id => _bt.CloseRead(id);
                dr.WriteFileFirstEvent += (name, data, overwrite, id, size) => _bt.WriteFirst(Path.Combine(Folder, name), data, overwrite, id);
                dr.WriteFileNextEvent += (id, data) => _bt.WriteNext(id, data);
                dr.IsWriteCompleteEvent += (id, size) => _bt.IsWriteComplete(id, size);
                dr.CloseWriteEvent += (id, delete) => _bt.CloseWrite(id);
                Assert.True(Host.Start(dr, typeof(IDataRequest)), Host.ErrorMessage);
            }

            /// <summary>
            /// Builds a new client and connection for each transfer. LocalFilename is a full path
            /// under Folder, while RemoteFilename stays a bare name for the server's events to
            /// resolve.
            /// </summary>
            public FileTransferDetails Details(string id, string local, string remote)
            {
                var client = new WCFClientHelper<IDataRequest> { IPAddress = "127.0.0.1", Port = Host.Port, ServiceName = Host.ServiceName, ServiceType = WCFServiceType.NetTcp };
                var connection = new ConnectionInformation { Host = "127.0.0.1", Port = Host.Port, Client = client };
                return new FileTransferDetails { Connection = connection, ID = id, LocalFilename = Path.Combine(Folder, local), RemoteFilename = remote };
            }

            /// <summary>
            /// Stopping the host here is what the using blocks in the tests rely on to free the
            /// port.
            /// </summary>
            public void Dispose() { Host.Stop(); }
        }

        /// <summary>
        /// Both handlers are attached before start runs, so a transfer that completes synchronously
        /// cannot fire its completion before anyone listens. If progress is null, progress reports
        /// are ignored.
        /// </summary>
        static TransferCompleteEventArgs Run(ITransfer transfer, Action start, List<int> progress = null)
        {
            TransferCompleteEventArgs done = null;
            var finished = new ManualResetEventSlim();
            transfer.TransferProgress += (s, e) => { if (progress != null) progress.Add(e.PercentageDone); };
            transfer.TransferComplete += (s, e) => { done = e; finished.Set(); };
            start();
            // A ten-second limit; if completion never fires, the assertion fails rather than
            // returning a null result.
            Assert.True(finished.Wait(10000));
            return done;
        }

        /// <summary>
        /// Seeding Random with n makes the content deterministic: two calls with the same length
        /// return identical bytes.
        /// </summary>
        static byte[] Bytes(int n) { var b = new byte[n]; new Random(n).NextBytes(b); return b; }

        // L17: FileUpload and FileDownload move a file both ways through DataRequest, with progress.
        [Fact]
        public void L17_DataRequestUploadAndDownload()
        {
            using (var server = new FileServer())
            {
                var data = Bytes(300000);
                File.WriteAllBytes(Path.Combine(server.Folder, "local.bin"), data);
                var progress = new List<int>();
                var up = new FileUpload();
                // The transfer reads local.bin under the server folder and writes it remotely as
                // remote.bin, which the next assertion compares byte for byte.
                var done = Run(up, () => up.Start(server.Details("u1", "local.bin", "remote.bin"), true, false), progress);
                Assert.True(done.Success, done.ErrorMessage);
                Assert.Equal(data, File.ReadAllBytes(Path.Combine(server.Folder, "remote.bin")));
                // The last progress report must be exactly 100, not merely the highest value seen.
                Assert.Equal(100, progress[progress.Count - 1]);

                var down = new FileDownload();
                // The same remote.bin is read back into back.bin, so the round trip must reproduce
                // the original 300000 bytes.
                done = Run(down, () => down.Start(server.Details("d1", "back.bin", "remote.bin"), 64000, true));
                Assert.True(done.Success, done.ErrorMessage);
                Assert.Equal(data, File.ReadAllBytes(Path.Combine(server.Folder, "back.bin")));
            }
        }

        // Chunked end: a file of whole chunks ends on its last chunk; a cancelled download fails and leaves no file.
        [Fact]
        public void ChunkedDownloadEndsAndCancels()
        {
            using (var server = new FileServer())
            {
                // 3000 bytes is an exact multiple of the 1000 passed to Start, the boundary case
                // where the final read fills a whole chunk.
                File.WriteAllBytes(Path.Combine(server.Folder, "r.bin"), Bytes(3000));
                var down = new FileDownload();
                var done = Run(down, () => down.Start(server.Details("d2", "whole.bin", "r.bin"), 1000, true));
                Assert.True(done.Success, done.ErrorMessage);
                Assert.Equal(3000, new FileInfo(Path.Combine(server.Folder, "whole.bin")).Length);

                down = new FileDownload();
                // Cancelling from the first progress event stops the download mid-way. Run still
                // receives a completion, with Success false and the cancel message, and the
                // partial file must be gone.
                down.TransferProgress += (s, e) => down.Cancel();
                done = Run(down, () => down.Start(server.Details("d3", "cut.bin", "r.bin"), 1000, true));
                Assert.False(done.Success);
                Assert.Equal("User Cancelled Download", done.ErrorMessage);
                Assert.False(File.Exists(Path.Combine(server.Folder, "cut.bin")));
            }
        }

        // FileTransferManager starts a queued transfer when due and forgets it once finished.
        [Fact]
        public void TransferManagerStartsAndForgetsFinished()
        {
            using (var server = new FileServer())
            {
                File.WriteAllBytes(Path.Combine(server.Folder, "m.bin"), Bytes(5000));
                var manager = new FileTransferManager();
                var down = new FileDownload();
                // Start and Add both happen inside the start action, so the manager is given a
                // transfer already running and due now before Run begins waiting.
                var done = Run(down, () => { down.Start(server.Details("m1", "m-back.bin", "m.bin"), 0, false); manager.Add(down, DateTime.Now); });
                Assert.True(done.Success, done.ErrorMessage);
                var later = new FileDownload();
                // The later transfer reuses id m1 and is due an hour ahead, so
                // IsTransferring("m1") can only be true through this queued entry once the
                // finished one is dropped.
                later.Start(server.Details("m1", "m-later.bin", "m.bin"), 0, false);
                manager.Add(later, DateTime.Now.AddHours(1));
                // The manager's timer drops the finished transfer within a few ticks; the queued one then answers.
                Assert.True(SpinWait.SpinUntil(() => manager.IsTransferring("m1"), 10000));
                // Queued transfers are cancelled before the server is disposed at the end of the
                // using block.
                manager.CancelAll();
            }
        }

        // L19: Monitor's registration posted to a local listener; its domain (the vendor host by default) is
        // pointed at 127.0.0.1 for the test.
        [Fact]
        public void L19_MonitorRegistersWithLocalListener()
        {
            int port = DiscoveryTests.FreeTcpPort();
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            // Monitor's domain is static state, so the original is saved here and restored in
            // finally; otherwise later tests would post to this dead listener.
            string domain = Monitor.GetDomain();
            Monitor.SetDomain("127.0.0.1:" + port);
            try
            {
                string path = null, body = null;
                // A long-running task serves exactly one request: GetContext blocks until
                // UpdateDeviceInformation posts, then the task records the path and body.
                var served = Task.Factory.StartNew(() =>
                {
                    var ctx = listener.GetContext();
                    path = ctx.Request.Url.AbsolutePath;
                    body = new StreamReader(ctx.Request.InputStream).ReadToEnd();
                    // The reply uses an ExternalIP different from the request's InternalIP, so the
                    // final assertions prove the result was parsed from this response.
                    var reply = Encoding.UTF8.GetBytes(new JavaScriptSerializer().Serialize(new Monitor.DeviceInformation { Success = true, SerialNumber = "SN1", ExternalIP = "127.0.0.9" }));
                    ctx.Response.ContentType = "application/json";
                    ctx.Response.OutputStream.Write(reply, 0, reply.Length);
                    ctx.Response.Close();
                }, TaskCreationOptions.LongRunning);
                var result = Monitor.UpdateDeviceInformation(new Monitor.DeviceInformation { SerialNumber = "SN1", InternalIP = "127.0.0.1" });
                Assert.True(served.Wait(5000));
                Assert.Equal("/api/devices/postdevice", path);
                Assert.Contains("\"SerialNumber\":\"SN1\"", body);
                Assert.True(result.Success);
                Assert.Equal("127.0.0.9", result.ExternalIP);
            }
            finally
            {
                Monitor.SetDomain(domain);
                listener.Close();
            }
        }

        enum UserKeys { Users }

        /// <summary>
        /// Clears the stored user list under UserKeys.Users before building the manager, so each
        /// test starts from an empty configuration.
        /// </summary>
        static UserManager CleanUserManager()
        {
            new ApplicationConfigurationStorage<UserKeys>().Set(UserKeys.Users, new List<UserInformation>());
            return new UserManager();
        }

        // L18: users added, updated, removed and authorised through UserManager.
        [Fact]
        public void L18_UsersAddUpdateRemoveAuthorise()
        {
            var users = CleanUserManager();
            Assert.True(users.Add(new UserInformation { Username = "admin", Password = "pw1" }));
            var bob = new UserInformation { Username = "bob", Password = "pw2" };
            bob.SetAuthorization(UserAuthority.SearchView);
            Assert.True(users.Add(bob));
            // "BOB" is rejected because "bob" already exists, so usernames are unique regardless
            // of case.
            Assert.False(users.Add(new UserInformation { Username = "BOB", Password = "x" }));

            // The first user added becomes the default user and holds Administrator level.
            Assert.True(users.GetDefaultUser().Username == "admin" && users.GetDefaultUser().AuthorityLevel == UserLevel.Administrator);
            Assert.True(users.IsUserAuthorized("admin", "pw1", UserAuthority.Shutdown));
            Assert.True(users.IsUserAuthorized("bob", "pw2", UserAuthority.SearchView | UserAuthority.LiveView));
            Assert.False(users.IsUserAuthorized("bob", "pw2", UserAuthority.SetupUsers));
            Assert.False(users.IsUserAuthorized("bob", "wrong", UserAuthority.LiveView));

            // Update with AuthorityLevel Disabled keeps the credentials valid for IsUser but
            // denies every authority check.
            Assert.True(users.Update("bob", new UserInformation { Username = "bob", Password = "pw3", AuthorityLevel = UserLevel.Disabled }));
            Assert.False(users.IsUserAuthorized("bob", "pw3", UserAuthority.LiveView));
            Assert.True(users.IsUser("bob", "pw3"));

            // Both users are removed, yet "admin" is still listed afterwards, so the default
            // administrator survives Remove.
            users.Remove("admin");
            users.Remove("bob");
            Assert.Equal(new List<string> { "admin" }, users.GetUserNames());
        }

        // A username added with capitals is authorised by the same name (authorisation lowercases it).
        [Fact]
        public void MixedCaseUsernameIsAuthorised()
        {
            var users = CleanUserManager();
            users.Add(new UserInformation { Username = "Alice", Password = "pw" });
            Assert.True(users.IsUserAuthorized("Alice", "pw", UserAuthority.LiveView));
        }

        [Theory]
        [InlineData("bob", true)]
        [InlineData("", false)]
        [InlineData("bob smith", false)]
        [InlineData("abcdefghijklmnopqrstu", false)]
        public void UsernameValidation(string name, bool valid)
        {
            // The cases cover a plain name that passes, and three that fail: an empty string, a
            // name with a space, and a 21-character name.
            Assert.Equal(valid, new UserInformation { Username = name }.ValidateUsername());
        }

        // Camera permissions: a standard user only sees permitted cameras in the map; an administrator sees all.
        [Fact]
        public void CameraPermissions()
        {
            // A new user can see camera 4 by default, loses camera 3 once it is explicitly denied,
            // and cannot see 64. Administrator level grants both 3 and 64, and Disabled denies
            // even 4.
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
            // A host written as serial@gateway counts as a gateway, and the text before the @
            // ("SN42") is returned as the serial number.
            c.Host = "SN42@gateway";
            Assert.True(c.IsGateWay());
            Assert.True(c.GetSerialNumber(out serial));
            Assert.Equal("SN42", serial);
        }
    }
}
