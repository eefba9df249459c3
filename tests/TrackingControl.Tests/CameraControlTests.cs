/*
 * Drives CameraControl start and stop requests and checks the ack or nack, the message given for
 * each refusal, the IsInitialized flag of the first camera slot and the CameraState notifications.
 * A service built with false has its start refused with the trial message, while one built with
 * true lets a start through. The last test cuts the library connection under a connected camera
 * and expects the service to notify the loss and put a new Camera object in that slot.
 */
using System.Threading;
using Xunit;

namespace TrackingControl.Tests
{
    /// <summary>J3 CameraControl start / stop, J19 a camera that loses its connection.</summary>
    public class CameraControlTests
    {
        /// <summary>
        /// The stop request always names camera id 1; start builds the same request for any id.
        /// </summary>
        private const string Stop = "{\"type\":\"request\",\"command\":\"CameraControl\",\"id\":1,\"control\":\"stop\"}";

        private static string start(int id)
        {
            return "{\"type\":\"request\",\"command\":\"CameraControl\",\"id\":" + id + ",\"control\":\"start\"}";
        }

        [Fact]
        public void StartIsRefusedByTheLicence()
        {
            using (var service = new TestService(false, 1))
            {
                var response = service.Ask(start(1));
                Assert.Equal("nack", TestService.Value(response));
                Assert.Equal("The trial has not started.", response["message"]);
                Assert.Equal(0, CommonValue.CameraArray[0].IsInitialized);
            }
        }

        [Fact]
        public void StartConnectsTheCameraAndStopDisconnectsIt()
        {
            using (var service = new TestService(true, 1))
            {
                var response = service.Ask(start(1));
                Assert.Equal("ack", TestService.Value(response));
                Assert.Equal("ok", response["message"]);
                // The ack can come before initialisation finishes, so the loop polls IsInitialized
                // every 50 ms for at most 100 tries, that is 5 s.
                for (int i = 0; i < 100 && CommonValue.CameraArray[0].IsInitialized != 1; i++)
                    Thread.Sleep(50);
                Assert.Equal(1, CommonValue.CameraArray[0].IsInitialized);
                Assert.NotNull(service.WaitNotify("CameraState", 1, m => (int)m["connection"] == 1));

                Assert.Equal("ack", TestService.Value(service.Ask(Stop)));
                Assert.Equal(0, (int)service.WaitNotify("CameraState", 1, m => true)["connection"]);
                Assert.Equal(0, CommonValue.CameraArray[0].IsInitialized);
                // A second stop on a camera already stopped is answered with the
                // already-disconnected message.
                Assert.Equal("Target is already disconnected.", service.Ask(Stop)["message"]);
            }
        }

        [Fact]
        public void StartRefusals()
        {
            using (var service = new TestService(true, 1, 2))
            {
                service.Connect(1);
                Assert.Equal("Target is already connected.", service.Ask(start(1))["message"]);
                Assert.Equal("The same IP camera is already connected.", service.Ask(start(2))["message"]);
                // With camera 1 connected, a limit of one licence refuses camera 3 with the
                // maximum-connections message. With 10 available, that limit is passed, and the
                // answer becomes that the target is not connected.
                CommonValue.LicenseCountAvailable = 1;
                Assert.Equal("Max camera connections is up to 1", service.Ask(start(3))["message"]);
                CommonValue.LicenseCountAvailable = 10;
                var response = service.Ask(start(3));
                Assert.Equal("nack", TestService.Value(response));
                Assert.Equal("Target is not connected.", response["message"]);
            }
        }

        [Fact]
        public void LostConnectionIsFinalisedAndNotified()
        {
            using (var service = new TestService(true, 1))
            {
                Camera camera = service.Connect(1);
                Assert.NotNull(service.WaitNotify("CameraState", 1, m => (int)m["connection"] == 1));
                camera.TrackingLib.Clear();
                Assert.NotNull(service.WaitNotify("CameraState", 1, m => (int)m["connection"] == 0));
                Assert.NotSame(camera, CommonValue.CameraArray[0]);
                Assert.Null(camera.TrackingLib);
            }
        }
    }
}
