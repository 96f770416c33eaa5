using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DvrDrivers.Tests
{
    /// <summary>004 as a user runs it: the example host DvrHost builds the tree from a tree file, the wrapper's
    /// stand-in lies beside it, and the video server on 127.0.0.1:900 is a TcpListener speaking the stand-in's lines.</summary>
    public class DrarerexTests : IDisposable
    {
#if DEBUG
        private const string Configuration = "Debug";
#else
        private const string Configuration = "Release";
#endif
        private readonly string program = Path.Combine(Path.GetTempPath(), "dvr4_" + Guid.NewGuid().ToString("N"));

        public DrarerexTests()
        {
            string repo = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(repo, "main.sln")))
                repo = Path.GetDirectoryName(repo.TrimEnd(Path.DirectorySeparatorChar));
            Directory.CreateDirectory(program);
            foreach (string project in new[] { "examples/DvrHost", "stubs/DvrDrarerexWrp" })
                foreach (string file in Directory.GetFiles(Path.Combine(repo, project, "bin", Configuration, "net48")))
                    File.Copy(file, Path.Combine(program, Path.GetFileName(file)), true);
            File.WriteAllText(Path.Combine(program, "tree.txt"),
                "list AutoStartClientEnabled=False\n  recorder Name=rec1 HostName=127.0.0.1 IidkId=7\n    camera Name=cam1 Input=3 PtzControlId=1\n");
        }

        public void Dispose()
        {
            Directory.Delete(program, true);
        }

        private string Run(params string[] Commands)
        {
            var start = new ProcessStartInfo(Path.Combine(program, "DvrHost.exe"),
                "004 tree.txt " + string.Join(" ", Commands.Select(c => "\"" + c + "\"")))
            {
                WorkingDirectory = program, UseShellExecute = false, RedirectStandardOutput = true, StandardOutputEncoding = Encoding.UTF8
            };
            using (Process process = Process.Start(start))
            {
                Task<string> output = process.StandardOutput.ReadToEndAsync();
                Assert.True(process.WaitForExit(60000));
                return output.Result;
            }
        }

        [Fact]
        public void ConnectsNamesItsCamerasTakesTheirStatesAndOpensAndClosesLiveVideo()
        {
            var server = new TcpListener(IPAddress.Loopback, 900);
            server.Start();
            try
            {
                Task<string> host = Task.Run(() => Run("connect rec1", "wait rec1 Connected 10", "sleep 1000", "cameras rec1", "live cam1", "close cam1"));
                Task<TcpClient> accepted = server.AcceptTcpClientAsync();
                Assert.True(accepted.Wait(30000), "the recorder never connected");
                using (TcpClient client = accepted.Result)
                {
                    client.ReceiveTimeout = 60000;
                    byte[] line = Encoding.UTF8.GetBytes("CAM|3|MD_START\n");
                    client.GetStream().Write(line, 0, line.Length);
                    string received = new StreamReader(client.GetStream()).ReadToEnd();
                    string output = host.Result;
                    Assert.Contains("wait rec1 Connected 10 -> ok", output);
                    Assert.Contains("state cam1: ", output.Substring(0, output.IndexOf("cameras rec1")));
                    Assert.Contains("Alarm", output.Substring(output.IndexOf("state cam1: ")).Split('\n')[0]);
                    Assert.Contains("cameras rec1 -> 1: 3 ", output);
                    Assert.Equal(new[] { "MONITOR|1|DEACTIVATE", "MONITOR|1|ACTIVATE", "MONITOR|1|DEACTIVATE", "MONITOR|1|ACTIVATE",
                        "MONITOR|1|SETUP|x<0>,y<0>,w<640>,h<480>,overlay<2>,enabled<1>,topmost<1>", "MONITOR|1|ADD_SHOW|cam<3>",
                        "MONITOR|1|DEACTIVATE", "MONITOR|1|REMOVE|cam<3>" }, received.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries));
                }
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public void LoadedCameraSendsPtzCommandsAndPresetsUnderItsControlId()
        {
            var server = new TcpListener(IPAddress.Loopback, 900);
            server.Start();
            try
            {
                Task<string> host = Task.Run(() => Run("connect rec1", "wait rec1 Connected 10", "ptz cam1 left", "preset cam1 2"));
                Task<TcpClient> accepted = server.AcceptTcpClientAsync();
                Assert.True(accepted.Wait(30000), "the recorder never connected");
                using (TcpClient client = accepted.Result)
                {
                    client.ReceiveTimeout = 60000;
                    Assert.Equal(new[] { "TELEMETRY|1|LEFT|speed<5>,tel_prior<2>", "TELEMETRY|1|GO_PRESET|preset<2>,tel_prior<2>" },
                        new StreamReader(client.GetStream()).ReadToEnd().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries));
                    Assert.Contains("preset cam1 2 -> ok", host.Result);
                }
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public void UnreachableServerLeavesTheRecorderFailed()
        {
            string output = Run("connect rec1", "wait rec1 Failed 10", "cameras rec1");
            Assert.Contains("wait rec1 Failed 10 -> ok", output);
            Assert.Contains("cameras rec1 -> 0", output);
        }
    }
}
