using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Threading;
using System.Web.Script.Serialization;
using Fleck;
using log4net;
using Xunit;

// The service keeps its state in static fields, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TrackingControl.Tests
{
    /// <summary>A client connection that keeps what the service sends to it.</summary>
    public class FakeSocket : IWebSocketConnection, IWebSocketConnectionInfo
    {
        private readonly List<string> texts = new List<string>();
        private readonly List<byte[]> frames = new List<byte[]>();

        public Action OnOpen { get; set; }
        public Action OnClose { get; set; }
        public Action<string> OnMessage { get; set; }
        public bool IsAvailable { get { return true; } }
        public IWebSocketConnectionInfo ConnectionInfo { get { return this; } }
        public Guid Id { get; } = Guid.NewGuid();
        public string ClientIpAddress { get { return "127.0.0.1"; } }
        public int ClientPort { get { return 50000; } }

        public void Send(string message) { lock (texts) texts.Add(message); }

        public void Send(byte[] message) { lock (frames) frames.Add(message); }

        public List<Dictionary<string, object>> Texts
        {
            get { lock (texts) return texts.Select(TestService.Parse).ToList(); }
        }

        public List<byte[]> Frames
        {
            get { lock (frames) return frames.ToList(); }
        }
    }

    /// <summary>
    /// The service's shared state as Program.Main and ComWebApp lay it out, on a config folder of
    /// the test's own, with one client connected through WebSocketProcess.
    /// </summary>
    public class TestService : IDisposable
    {
        public static readonly string ConfigHome = Path.Combine(Path.GetTempPath(), "tc-tests-" + Guid.NewGuid().ToString("N"));
        public static readonly string Folder = Path.Combine(ConfigHome, "Lorvolin", "TrackingControl");
        public readonly FakeSocket Client = new FakeSocket();
        public readonly WebSocketProcess Process;

        static TestService()
        {
            // Environment.SpecialFolder.ApplicationData follows XDG_CONFIG_HOME under Mono.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", ConfigHome);
        }

        /// <param name="activated">false: the licence as the library stand-in reports it; true: as an activated library would.</param>
        /// <param name="loopback">cameras whose ip_addr in camera.json is 127.0.0.1</param>
        public TestService(bool activated = true, params int[] loopback)
        {
            if (Directory.Exists(Folder))
                Directory.Delete(Folder, true);
            Directory.CreateDirectory(Folder);
            CommonValue.CameraJsonFilePath = Path.Combine(Folder, "camera.json");
            string cameraJson = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "camera.json"));
            foreach (int id in loopback)
                cameraJson = cameraJson.Replace("\"name\":\"Camera" + id.ToString("00") + "\",\"ip_addr\":\"\"", "\"name\":\"Camera" + id.ToString("00") + "\",\"ip_addr\":\"127.0.0.1\"");
            File.WriteAllText(CommonValue.CameraJsonFilePath, cameraJson);
            CommonValue.Logger = LogManager.GetLogger(typeof(TestService));
            CommonValue.ActivateCheckLib = new CAutoTrackingLib_Wrapper();
            typeof(Program).GetMethod("getAppStatus", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            if (activated)
            {
                CommonValue.AppActivate = 1;
                CommonValue.LicenseCountAvailable = 10;
            }
            CommonValue.SocketList = new List<IWebSocketConnection>();
            CommonValue.CameraArray = new Camera[10];
            for (int i = 0; i < 10; i++)
                CommonValue.CameraArray[i] = new Camera((ushort)(i + 1));
            CommonValue.SocketList.Add(Client);
            Process = new WebSocketProcess(Client);
            Process.Initialize();
        }

        public static Dictionary<string, object> Parse(string json)
        {
            return new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(json);
        }

        /// <summary>Sends a request and returns the response to it, or null when none came.</summary>
        public Dictionary<string, object> Ask(string request)
        {
            int before = Client.Texts.Count;
            Process.DoProcess(request);
            return Client.Texts.Skip(before).LastOrDefault(m => (string)m["type"] == "response");
        }

        public static string Value(Dictionary<string, object> response)
        {
            return (string)response["value"];
        }

        /// <summary>Connects a loopback camera as CameraControl start does once the licence lets it.</summary>
        public Camera Connect(int id)
        {
            Camera camera = CommonValue.CameraArray[id - 1];
            camera.InitCamera();
            Assert.Equal(1, camera.IsInitialized);
            return camera;
        }

        /// <summary>What the native-library stand-in holds for a camera.</summary>
        internal static unsafe TrackingDevice Device(Camera camera)
        {
            // FieldInfo.GetValue crashes Mono on a pointer field, so the field is read by IL.
            var read = new DynamicMethod("pointer", typeof(IntPtr), new[] { typeof(CAutoTrackingLib_Wrapper) }, typeof(TestService), true);
            ILGenerator il = read.GetILGenerator();
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldfld, typeof(CAutoTrackingLib_Wrapper).GetField("m_pCAutoTrackingLib", BindingFlags.NonPublic | BindingFlags.Instance));
            il.Emit(OpCodes.Ret);
            return Module1.Device((CAutoTrackingLib*)(IntPtr)read.Invoke(null, new object[] { camera.TrackingLib }));
        }

        /// <summary>A request for camera 1 with the given fields.</summary>
        public static string Request(string command, string fields = "")
        {
            return "{\"type\":\"request\",\"command\":\"" + command + "\",\"id\":1" + fields + "}";
        }

        /// <summary>The latest notification of a command for camera id, waiting for it up to a few seconds.</summary>
        public Dictionary<string, object> WaitNotify(string command, int id, Func<Dictionary<string, object>, bool> match)
        {
            for (int i = 0; i < 100; i++)
            {
                var found = Client.Texts.LastOrDefault(m => (string)m["command"] == command && (int)m["id"] == id);
                if (found != null && match(found))
                    return found;
                Thread.Sleep(50);
            }
            return null;
        }

        public void Dispose()
        {
            Process.StopTimer();
            foreach (Camera camera in CommonValue.CameraArray)
                camera.DeleteCamera();
        }
    }
}
