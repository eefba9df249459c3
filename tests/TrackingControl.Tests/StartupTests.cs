/*
 * Starts the built TrackingControl.exe under mono as a separate process, with XDG_CONFIG_HOME
 * pointed at a fresh temporary folder, and watches its standard output and its WebSocket server on
 * port 8181. start optionally seeds camera.json, waitOutput polls the captured output for a log
 * line, and receive connects a client and collects messages. The tests check that a first run
 * writes a full camera.json, and that a new client gets ApplicationState followed by ten
 * CameraSetting and ten CameraState messages. They also check that the process exits once its only
 * client leaves, and that a truncated camera.json stops the start.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using WebSocketSharp;
using Xunit;

namespace TrackingControl.Tests
{
    /// <summary>J1, J2: the built TrackingControl.exe started as a process on a config folder of its own.</summary>
    public class StartupTests
    {
        /// <summary>
        /// This is filled from the process's output thread, so every read and write takes a lock on
        /// it.
        /// </summary>
        private readonly StringBuilder output = new StringBuilder();
        /// <summary>
        /// A new GUID per test instance keeps each process's config away from other runs.
        /// </summary>
        private readonly string home = Path.Combine(Path.GetTempPath(), "tc-start-" + Guid.NewGuid().ToString("N"));
        private string folder => Path.Combine(home, "Lorvolin", "TrackingControl");

        /// <summary>Without cameraJson, a first run: no config folder yet, started from another folder than the exe's.</summary>
        private Process start(string cameraJson = null)
        {
            if (cameraJson != null)
            {
                Directory.CreateDirectory(folder);
                File.WriteAllText(Path.Combine(folder, "camera.json"), cameraJson);
            }
            var info = new ProcessStartInfo("mono", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TrackingControl.exe"))
            {
                WorkingDirectory = Path.GetTempPath(),
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            // Under Mono, ApplicationData follows XDG_CONFIG_HOME, so the process's camera.json
            // lands in folder.
            info.EnvironmentVariables["XDG_CONFIG_HOME"] = home;
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            Process process = Process.Start(info);
            // This runs on the process's output thread; e.Data is null once the stream ends.
            process.OutputDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
            process.BeginOutputReadLine();
            return process;
        }

        private bool waitOutput(string text)
        {
            // 200 tries of 50 ms give the process about 10 s to log the text.
            for (int i = 0; i < 200; i++)
            {
                lock (output)
                    if (output.ToString().Contains(text))
                        return true;
                Thread.Sleep(50);
            }
            return false;
        }

        private List<string> receive(int count)
        {
            var messages = new List<string>();
            // "camera.json is OK" is logged just before the server starts listening, so a first try may be refused.
            for (int tries = 0; tries < 20; tries++)
            {
                using (var client = new WebSocket("ws://127.0.0.1:8181/"))
                {
                    client.OnMessage += (s, e) => { lock (messages) messages.Add(e.Data); };
                    client.Connect();
                    if (client.ReadyState != WebSocketState.Open)
                    {
                        Thread.Sleep(100);
                        continue;
                    }
                    // Waits up to 100 × 50 ms = 5 s for count messages, then returns however many
                    // came.
                    for (int i = 0; i < 100 && messages.Count < count; i++)
                        Thread.Sleep(50);
                    client.Close();
                    return messages;
                }
            }
            // After 20 refused connections the list comes back empty.
            return messages;
        }

        [Fact]
        public void ServesALoopbackClientAndStopsWhenItLeaves()
        {
            Process process = start();
            try
            {
                Assert.True(waitOutput("camera.json is OK"), output.ToString());
                Assert.Contains("\"Camera10\"", File.ReadAllText(Path.Combine(folder, "camera.json")));
                Assert.Contains("\"ApplicationState\"", receive(1).First());
                // Under Mono the exit waits for the 10 s licence poll of Program.updateAppStatus to wake.
                Assert.True(process.WaitForExit(15000), output.ToString());
            }
            finally
            {
                if (!process.HasExited)
                    process.Kill();
            }
        }

        [Fact]
        public void NewClientGetsApplicationStateAndEveryCamera()
        {
            Process process = start();
            try
            {
                Assert.True(waitOutput("camera.json is OK"), output.ToString());
                var messages = receive(21).Select(TestService.Parse).ToList();
                Assert.Equal(252, messages[0]["activate"]);
                Assert.Equal(1, messages[0]["version_library_major"]);
                // Skip and Take split the 21 messages into the ten settings and the ten states;
                // the Where shortens the id sequence if any message has the wrong command, so the
                // comparison fails.
                Assert.Equal(Enumerable.Range(1, 10), messages.Skip(1).Take(10).Where(m => (string)m["command"] == "CameraSetting").Select(m => (int)m["id"]));
                Assert.Equal(Enumerable.Range(1, 10), messages.Skip(11).Take(10).Where(m => (string)m["command"] == "CameraState").Select(m => (int)m["id"]));
            }
            finally
            {
                if (!process.HasExited)
                    process.Kill();
            }
        }

        [Fact]
        public void CameraMissingFromCameraJsonStopsTheStart()
        {
            // Only the first nine lines of the bundled camera.json are kept, leaving a camera out.
            string nine = string.Join("\n", File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "camera.json")).Take(9));
            Process process = start(nine);
            Assert.True(process.WaitForExit(15000));
            Assert.True(waitOutput("camera.json is NG"), output.ToString());
        }
    }
}
