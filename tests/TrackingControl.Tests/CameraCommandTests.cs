using System.Collections;
using System.Linq;
using System.Text;
using Xunit;
using static TrackingControl.Tests.TestService;

namespace TrackingControl.Tests
{
    /// <summary>J8 (state), J10 to J17: commands on a connected camera.</summary>
    public class CameraCommandTests
    {
        [Fact]
        public void DetectManualSetsTheTrackingTarget()
        {
            using (var service = new TestService(true, 1))
            {
                Camera camera = service.Connect(1);
                Assert.Equal("ack", Value(service.Ask(Request("Detect", ",\"process\":\"start\",\"mode\":\"manual\",\"position_x\":100,\"position_y\":50"))));
                Assert.Equal(100, Device(camera).TargetX);
                Assert.Equal(50, Device(camera).TargetY);
                service.Process.DoProcess(Request("GetImage"));
                // x = 640 is one past the right edge of the 640-pixel-wide frame, where valid x
                // runs from 0 to 639, so this manual start is expected to be nacked. Auto mode
                // carries no position and is accepted.
                Assert.Equal("nack", Value(service.Ask(Request("Detect", ",\"process\":\"start\",\"mode\":\"manual\",\"position_x\":640,\"position_y\":50"))));
                Assert.Equal("ack", Value(service.Ask(Request("Detect", ",\"process\":\"start\",\"mode\":\"auto\""))));
            }
        }

        [Fact]
        public void TrackingStartAndStopShowInCameraState()
        {
            using (var service = new TestService(true, 1))
            {
                service.Connect(1);
                Assert.Equal("ack", Value(service.Ask(Request("Tracking", ",\"process\":\"start\""))));
                // The notification is picked out by a predicate on its tracking field. After that,
                // a direct GetCameraState must answer the same value.
                Assert.NotNull(service.WaitNotify("CameraState", 1, m => (int)m["tracking"] == 1));
                Assert.Equal(1, service.Ask(Request("GetCameraState"))["tracking"]);
                Assert.Equal("ack", Value(service.Ask(Request("Tracking", ",\"process\":\"stop\""))));
                Assert.NotNull(service.WaitNotify("CameraState", 1, m => (int)m["tracking"] == 0));
            }
        }

        [Fact]
        public void TrackingControlSavesDetectionAndSwitchesTracking()
        {
            using (var service = new TestService(true, 1))
            {
                Camera camera = service.Connect(1);
                // Enabling is checked in three places: a freshly built CameraSetting for id 1
                // reads "auto", the CameraSetting notification carries detection "auto", and the
                // device behind the first camera slot has TrackingAction set. Disabling must bring
                // back "manual" and clear TrackingAction.
                Assert.Equal("ack", Value(service.Ask(Request("TrackingControl", ",\"enable\":\"on\""))));
                Assert.Equal("auto", new CameraSetting(1).Detection);
                Assert.Equal("auto", service.WaitNotify("CameraSetting", 1, m => true)["detection"]);
                Assert.True(Device(CommonValue.CameraArray[0]).TrackingAction);
                Assert.Equal("ack", Value(service.Ask(Request("TrackingControl", ",\"enable\":\"off\""))));
                Assert.Equal("manual", new CameraSetting(1).Detection);
                Assert.False(Device(CommonValue.CameraArray[0]).TrackingAction);
            }
        }

        [Fact]
        public void PresetLoadRestoresTheRecordedZoom()
        {
            using (var service = new TestService(true, 1))
            {
                service.Connect(1);
                // Worked through: position 30 becomes zoom 0.3, Record stores it in preset slot 1,
                // and Zoom 80 moves to 0.8. Loading slot 1 brings back 0.3, which the next frame
                // shows as the three digits "030" at bytes 34 to 36.
                Assert.Equal("ack", Value(service.Ask(Request("Zoom", ",\"position\":30"))));
                Assert.Equal("ack", Value(service.Ask(Request("Record", ",\"preset\":1"))));
                Assert.Equal("ack", Value(service.Ask(Request("Zoom", ",\"position\":80"))));
                Assert.Equal("ack", Value(service.Ask(Request("Preset", ",\"load\":1"))));
                service.Process.DoProcess(Request("GetImage"));
                Assert.Equal("030", Encoding.ASCII.GetString(service.Client.Frames.Last(), 34, 3));
                Assert.Equal("nack", Value(service.Ask(Request("Preset", ",\"load\":3"))));
            }
        }

        [Fact]
        public void TargetShowsInCameraState()
        {
            using (var service = new TestService(true, 1))
            {
                service.Connect(1);
                Assert.Equal("ack", Value(service.Ask(Request("Target", ",\"position_x\":200,\"position_y\":100"))));
                // target_position arrives as a list, so it is cast to ints and compared in order,
                // x first.
                Assert.NotNull(service.WaitNotify("CameraState", 1, m => ((IList)m["target_position"]).Cast<int>().SequenceEqual(new[] { 200, 100 })));
            }
        }

        [Fact]
        public void AngleShowsInCameraState()
        {
            using (var service = new TestService(true, 1))
            {
                Camera camera = service.Connect(1);
                string[] modes = { "breast", "body", "full", "off" };
                for (int type = 0; type < modes.Length; type++)
                {
                    Assert.Equal("ack", Value(service.Ask(Request("Angle", ",\"mode\":\"" + modes[type] + "\""))));
                    Assert.Equal(type, Device(camera).AngleType);
                }
                Assert.NotNull(service.WaitNotify("CameraState", 1, m => (int)m["angle_type"] == 3));
                // "wide" is not one of the four names, so the request is nacked.
                Assert.Equal("nack", Value(service.Ask(Request("Angle", ",\"mode\":\"wide\""))));
            }
        }

        [Fact]
        public void PtsHandsTheComputedSpeeds()
        {
            using (var service = new TestService(true, 1))
            {
                Camera camera = service.Connect(1);
                // Pan and tilt are percentages divided by 100: 20 gives 0.2 and 70 gives 0.7,
                // compared to six decimal places.
                Assert.Equal("ack", Value(service.Ask(Request("PTS", ",\"pan\":20,\"tilt\":70"))));
                Assert.Equal(0.2, Device(camera).PanSpeed, 6);
                Assert.Equal(0.7, Device(camera).TiltSpeed, 6);
                // 0 for pan and 100 for tilt are each expected to be refused, one edge checked on
                // each axis.
                Assert.Equal("nack", Value(service.Ask(Request("PTS", ",\"pan\":0,\"tilt\":70"))));
                Assert.Equal("nack", Value(service.Ask(Request("PTS", ",\"pan\":20,\"tilt\":100"))));
            }
        }

        [Fact]
        public void ZoomSetsSpeedOrPosition()
        {
            using (var service = new TestService(true, 1))
            {
                Camera camera = service.Connect(1);
                // "zoom" sets the speed and "position" sets the place, each as percent / 100, so
                // 70 gives 0.7 and 40 gives 0.4. A Zoom request with neither field is nacked.
                Assert.Equal("ack", Value(service.Ask(Request("Zoom", ",\"zoom\":70"))));
                Assert.Equal(0.7, Device(camera).ZoomSpeed, 6);
                Assert.Equal("ack", Value(service.Ask(Request("Zoom", ",\"position\":40"))));
                Assert.Equal(0.4, Device(camera).ZoomPos, 6);
                Assert.Equal("nack", Value(service.Ask(Request("Zoom"))));
            }
        }

        [Fact]
        public void GetCameraStateAnswersTheState()
        {
            using (var service = new TestService(true, 1))
            {
                service.Connect(1);
                // Waiting for a notification with connection 1 first means that GetCameraState is
                // asked only after the service has published the connected state. The answer
                // echoes the command name next to ack.
                Assert.NotNull(service.WaitNotify("CameraState", 1, m => (int)m["connection"] == 1));
                var response = service.Ask(Request("GetCameraState"));
                Assert.Equal("GetCameraState", response["command"]);
                Assert.Equal("ack", Value(response));
                Assert.Equal(1, response["connection"]);
            }
        }

        [Fact]
        public void CommandsOnACameraNotConnectedAreNacked()
        {
            using (var service = new TestService(true, 1))
            {
                // No Connect call is made here, so every command tested above, including both
                // forms of Zoom, must come back nacked.
                string[] requests =
                {
                    Request("Detect", ",\"process\":\"start\",\"mode\":\"manual\",\"position_x\":1,\"position_y\":1"),
                    Request("Tracking", ",\"process\":\"start\""),
                    Request("TrackingControl", ",\"enable\":\"on\""),
                    Request("Preset", ",\"load\":0"),
                    Request("Record", ",\"preset\":0"),
                    Request("Target", ",\"position_x\":1,\"position_y\":1"),
                    Request("Angle", ",\"mode\":\"body\""),
                    Request("PTS", ",\"pan\":50,\"tilt\":50"),
                    Request("Zoom", ",\"zoom\":50"),
                    Request("Zoom", ",\"position\":50"),
                };
                foreach (string request in requests)
                    Assert.Equal("nack", Value(service.Ask(request)));
            }
        }
    }
}
