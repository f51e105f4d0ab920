using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using StickStandIn;
using Valnelix.IO.Communication;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Network;
using Valnelix.IO.Remote;
using Valnelix.IO.Results;
using Xunit;

namespace Valnelix.Tests.IORemote
{
    /// <summary>
    /// A gateway on this machine: Debian's sshd on 127.0.0.1:22 (ShellConnection always uses port
    /// 22) with a login account made for the test, whose session is a shell with the stick client
    /// pwstick2cli (tests/Valnelix.IO.Remote/pwstick2cli) on its path; the client runs the stick
    /// stand-in. Needs root and openssh-server.
    /// </summary>
    public sealed class SshGatewayFixture : IDisposable
    {
        public const string User = "valnelixgw";
        public readonly string Password = Guid.NewGuid().ToString("N");
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "sshgw_" + Guid.NewGuid().ToString("N"));
        private readonly bool _madeUser;
        private Process _sshd;

        public SshGatewayFixture()
        {
            Directory.CreateDirectory(_dir);
            string script = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "tests", "Valnelix.IO.Remote", "pwstick2cli");
            File.Copy(script, Path.Combine(_dir, "pwstick2cli"));
            File.Copy(typeof(StickSimulator).Assembly.Location, Path.Combine(_dir, "StickStandIn.exe"));
            Run("chmod", "755 " + _dir + " " + Path.Combine(_dir, "pwstick2cli"));
            Run("ssh-keygen", "-q -t ed25519 -N \"\" -f " + Path.Combine(_dir, "host_key"));

            _madeUser = Run("id", User) != 0;
            if (_madeUser) Assert.Equal(0, Run("useradd", "-M -N -d /nonexistent -s /bin/sh " + User));
            Assert.Equal(0, Run("chpasswd", "", User + ":" + Password + "\n"));

            File.WriteAllText(Path.Combine(_dir, "sshd_config"), string.Join("\n",
                "ListenAddress 127.0.0.1:22",
                "HostKey " + Path.Combine(_dir, "host_key"),
                "PidFile none",
                "UsePAM no",
                "PasswordAuthentication yes",
                "KbdInteractiveAuthentication no",
                "PubkeyAuthentication no",
                "PermitRootLogin no",
                "AllowUsers " + User,
                "PrintMotd no",
                "PrintLastLog no",
                "UseDNS no",
                "ForceCommand env PATH=" + _dir + ":/usr/bin:/bin STICKSTANDIN=" + Path.Combine(_dir, "StickStandIn.exe") + " /bin/sh -i",
                ""));
            Directory.CreateDirectory("/run/sshd");
            _sshd = Process.Start(new ProcessStartInfo("/usr/sbin/sshd", "-D -e -f " + Path.Combine(_dir, "sshd_config"))
            {
                UseShellExecute = false,
                RedirectStandardError = true
            });
            _sshd.ErrorDataReceived += (s, e) => { if (e.Data != null) Trace.WriteLine("sshd: " + e.Data); };
            _sshd.BeginErrorReadLine();
            DateTime end = DateTime.Now.AddSeconds(10);
            while (!Listening() && DateTime.Now < end) Thread.Sleep(100);
            Assert.True(Listening(), "sshd did not start");
        }

        private static bool Listening()
        {
            try
            {
                using (TcpClient client = new TcpClient("127.0.0.1", 22)) return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }

        private static int Run(string command, string args, string input = null)
        {
            ProcessStartInfo info = new ProcessStartInfo(command, args) { UseShellExecute = false, RedirectStandardInput = input != null };
            using (Process p = Process.Start(info))
            {
                if (input != null)
                {
                    p.StandardInput.Write(input);
                    p.StandardInput.Close();
                }
                p.WaitForExit();
                return p.ExitCode;
            }
        }

        public void Dispose()
        {
            if (_sshd != null && !_sshd.HasExited) _sshd.Kill();
            if (_madeUser) Run("userdel", User);
            Directory.Delete(_dir, true);
        }
    }

    [CollectionDefinition("SSH gateway", DisableParallelization = true)]
    public class SshGatewayCollection : ICollectionFixture<SshGatewayFixture>
    {
    }

    [Collection("SSH gateway")]
    public class SshStickTests
    {
        private const ulong Stick = 0x00A1B2C300000001;
        private const ulong Plug = 0x00A1B2C300000011;

        private readonly SshGatewayFixture _gateway;

        public SshStickTests(SshGatewayFixture gateway)
        {
            _gateway = gateway;
        }

        /// <summary>
        /// As Valnelix.Core does: ShellConnection logs in and runs commands (TestStretchLogin); the "ssh://"
        /// port type that PWIO registers opens the stick's network through the gateway, and a plug
        /// answers through it.
        /// </summary>
        [Fact]
        public void SshGateway_ShellLogsIn_NetworkOpens_PlugAnswers()
        {
            ShellConnection shell = new ShellConnection("127.0.0.1", SshGatewayFixture.User, _gateway.Password);
            Assert.True(shell.Open(), shell.LastException != null ? shell.LastException.Message : "");
            Assert.False(shell.IsClientRunning);
            shell.SendCommandAndWait("stty -echo", 5);
            Assert.StartsWith("127.0.0.1 ", shell.SendCommandAndWait("echo $SSH_CONNECTION", 5));
            shell.SendCommandAndWait("exit", 2);
            shell.Close();

            PWSerialPortFactory.Register("ssh://", typeof(PWSerialSSHInterface));
            string port = string.Format("ssh://{0}:{1}@127.0.0.1:22|ttyUSB0", SshGatewayFixture.User, _gateway.Password);
            PWNetworkInterface network = PWNetworks.Instance.OpenPWNetworkInterface(port, PWSendingMode.Serial);
            try
            {
                Assert.NotNull(network);
                Assert.True(network.IsPortOpen);
                Assert.Equal(Stick, network.MacId);

                PWModuleInterface plug = network.AddModuleByMacId(Plug);
                PWCommandResultEventArgs result = null;
                ManualResetEvent done = new ManualResetEvent(false);
                plug.SendModuleInfoRequest(null, (sender, handle, e) =>
                {
                    if (e.CommandState >= PWCommandState.Success || e.CommandState == PWCommandState.ErrorQueuing)
                    {
                        result = e;
                        done.Set();
                    }
                }, PWRequestPriority.Normal);
                Assert.True(done.WaitOne(20000), "no answer from the plug");
                Assert.Equal(PWCommandState.Success, result.CommandState);
                Assert.NotNull(plug.ModuleInfo);
            }
            finally
            {
                if (network != null)
                {
                    network.CloseSerialPort();
                    PWNetworks.Instance.RemovePWNetworkInterface(network);
                }
            }
        }
    }
}
