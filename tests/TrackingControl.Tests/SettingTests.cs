/*
 * Drives the camera-setting commands through TestService. A CameraSetting request may carry any
 * subset of fields; it is checked field by field, saved to camera.json and broadcast to every
 * socket in CommonValue.SocketList. Out-of-range values, a camera whose IsInitialized is 2, or a
 * request with no fields get a nack and leave the file untouched. A changed ip_addr replaces the
 * Camera object and reconnects it. Scene files are first registered and then selected by name. A
 * detect mode changed inside the tracking library flows back as a saved setting and a
 * notification.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;
using static TrackingControl.Tests.TestService;

namespace TrackingControl.Tests
{
    /// <summary>J7 CameraSetting, J8 GetCameraSetting, J9 RegisterSceneFile, J19 detection sync.</summary>
    public class SettingTests
    {
        [Fact]
        public void PartialUpdateIsSavedAndNotifiedToEveryClient()
        {
            using (var service = new TestService())
            {
                var other = new FakeSocket();
                // A second socket added to SocketList must get the CameraSetting notification too,
                // not only the requesting client.
                CommonValue.SocketList.Add(other);
                Assert.Equal("ack", Value(service.Ask(Request("CameraSetting", ",\"name\":\"Stage\",\"zoom\":30"))));
                // A new CameraSetting for camera 1 shows the update; sensitivity, absent from the
                // request, keeps 5.
                var saved = new CameraSetting(1);
                Assert.Equal("Stage", saved.Name);
                Assert.Equal(30, saved.MaxZoom);
                Assert.Equal(5, saved.Sensitivity);
                Assert.Equal("Stage", other.Texts.Last(m => (string)m["command"] == "CameraSetting")["name"]);
                Assert.Equal("Stage", service.Client.Texts.Last(m => (string)m["command"] == "CameraSetting")["name"]);
            }
        }

        [Fact]
        public void OutOfRangeValuesAreNackedAndNothingIsSaved()
        {
            using (var service = new TestService())
            {
                // The snapshot is taken before any request, so the final comparison proves that
                // none of the nacked requests wrote the file.
                string before = File.ReadAllText(CommonValue.CameraJsonFilePath);
                string[] fields =
                {
                    ",\"zoom\":101", ",\"angle\":91", ",\"angle_mode\":[1,1]", ",\"detection\":\"x\"", ",\"lost\":\"x\"",
                    ",\"lost_action_wait_sec\":0", ",\"auto_start\":2", ",\"sensitivity\":11", ",\"template_matching_level\":0",
                    ",\"disable_area\":[0,0,0,4097]", ",\"detect_area\":[0,0,0]", ",\"scene_file_name\":\"missing.scn\"", "",
                };
                // The empty field string yields a request carrying only the id, which is nacked
                // too.
                foreach (string field in fields)
                    Assert.Equal("nack", Value(service.Ask(Request("CameraSetting", field))));
                // With IsInitialized at 2 even a valid name is refused; it is set back to 0 before
                // the file check.
                CommonValue.CameraArray[0].IsInitialized = 2;
                Assert.Equal("nack", Value(service.Ask(Request("CameraSetting", ",\"name\":\"Stage\""))));
                CommonValue.CameraArray[0].IsInitialized = 0;
                Assert.Equal(before, File.ReadAllText(CommonValue.CameraJsonFilePath));
            }
        }

        [Fact]
        public void NewAddressReconnectsTheCamera()
        {
            using (var service = new TestService())
            {
                CommonValue.CameraArray[0].Setting.IpAddress = "localhost";
                Camera old = service.Connect(1);
                int states = service.Client.Texts.Count(m => (string)m["command"] == "CameraState");
                Assert.Equal("ack", Value(service.Ask(Request("CameraSetting", ",\"ip_addr\":\"127.0.0.1\""))));
                Camera camera = CommonValue.CameraArray[0];
                Assert.NotSame(old, camera);
                Assert.Equal(1, camera.IsInitialized);
                Assert.Equal("127.0.0.1", Device(camera).Address);
                // The reconnect adds at least two CameraState notifications beyond those counted
                // before the request.
                Assert.True(service.Client.Texts.Count(m => (string)m["command"] == "CameraState") >= states + 2);
            }
        }

        [Fact]
        public void GetCameraSettingAnswersTheSettings()
        {
            using (var service = new TestService())
            {
                var response = service.Ask(Request("GetCameraSetting"));
                Assert.Equal("ack", Value(response));
                Assert.Equal("Camera01", response["name"]);
                Assert.Equal(10, response["total"]);
                // Camera id 11 is past the total of 10 reported above.
                Assert.Equal("nack", Value(service.Ask("{\"type\":\"request\",\"command\":\"GetCameraSetting\",\"id\":11}")));
            }
        }

        [Fact]
        public void RegisteredSceneFileCanBeSelected()
        {
            using (var service = new TestService(true, 1))
            {
                Camera camera = service.Connect(1);
                Assert.Equal("ack", Value(service.Ask("{\"type\":\"request\",\"command\":\"RegisterSceneFile\",\"name\":\"hall.scn\",\"content\":\"scene\"}")));
                Assert.Equal("scene", File.ReadAllText(Path.Combine(Folder, "sceneFiles", "hall.scn")));
                Assert.Equal("ack", Value(service.Ask(Request("CameraSetting", ",\"scene_file_name\":\"hall.scn\""))));
                // The device receives the full path under ApplicationData, not the bare name.
                string path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + CommonValue.SCENE_FILE_FOLDER_PATH + "hall.scn";
                Assert.Equal(path, Device(camera).SceneFile);
                // Without content the registration is refused.
                Assert.Equal("nack", Value(service.Ask("{\"type\":\"request\",\"command\":\"RegisterSceneFile\",\"name\":\"hall.scn\"}")));
                // each of these characters is two non-zero bytes in UTF-16, both handed on
                string wide = new string('\u4142', 80) + ".scn";
                Assert.Equal("ack", Value(service.Ask("{\"type\":\"request\",\"command\":\"RegisterSceneFile\",\"name\":\"" + wide + "\",\"content\":\"scene\"}")));
                Assert.Equal("ack", Value(service.Ask(Request("CameraSetting", ",\"scene_file_name\":\"" + wide + "\""))));
                // U+4142 reaches the device as its little-endian UTF-16 bytes 0x42, 0x41, so each
                // character turns into "BA" in the path.
                Assert.Equal(path.Replace("hall.scn", wide.Replace("\u4142", "BA")), Device(camera).SceneFile);
            }
        }

        [Fact]
        public void DetectModeChangedByTheLibraryIsSavedAndNotified()
        {
            using (var service = new TestService(true, 1))
            {
                Camera camera = service.Connect(1);
                // The wait ensures the camera reports connection 1 before the library is made to
                // change mode.
                Assert.NotNull(service.WaitNotify("CameraState", 1, m => (int)m["connection"] == 1));
                camera.TrackingLib.SetDetectMode(1);
                Assert.NotNull(service.WaitNotify("CameraSetting", 1, m => (string)m["detection"] == "auto"));
                Assert.Equal("auto", new CameraSetting(1).Detection);
            }
        }
    }
}
