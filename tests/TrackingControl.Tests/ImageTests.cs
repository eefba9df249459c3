/*
 * Checks the binary image frames the service sends to its client: streamed by CameraOperate,
 * streamed for a camera named CameraDebug, and sent once in answer to GetImage or GetThumbnail.
 * Every frame is parsed with one fixed layout of NUL-padded ASCII fields followed by a JPEG.
 * Streamed frames are awaited by polling the client's frame list. The last test expects
 * header-only frames for an unknown id or a camera that is not connected, and no stream at all in
 * that case.
 */
using System.Linq;
using System.Text;
using System.Threading;
using Xunit;
using static TrackingControl.Tests.TestService;

namespace TrackingControl.Tests
{
    /// <summary>J4 CameraOperate, J5 GetImage, J6 GetThumbnail.</summary>
    public class ImageTests
    {
        private static string text(byte[] frame, int offset, int length)
        {
            // Fields are fixed-width and padded with NUL bytes, so trimming them lets a field be
            // compared with its plain text.
            return Encoding.ASCII.GetString(frame, offset, length).TrimEnd('\0');
        }

        /// <summary>Checks the layout: header, id, zoom, rectangles, then the JPEG.</summary>
        private static void assertFrame(byte[] frame, string header, string zoom, int rectangles)
        {
            // Layout: bytes 0 to 31 hold the header, 32 to 33 the id "01", and 34 to 36 the zoom
            // as three digits. Then come 32 bytes per rectangle as "x,y,w,h", where only x and y
            // may be negative, and then the JPEG, found by its FF D8 start marker. With 2
            // rectangles, the JPEG starts at 37 + 2 × 32 = 101.
            Assert.Equal(header, text(frame, 0, 32));
            Assert.Equal("01", text(frame, 32, 2));
            Assert.Equal(zoom, text(frame, 34, 3));
            for (int i = 0; i < rectangles; i++)
                Assert.Matches(@"^-?\d+,-?\d+,\d+,\d+$", text(frame, 37 + 32 * i, 32));
            int jpeg = 37 + 32 * rectangles;
            Assert.Equal(new byte[] { 0xFF, 0xD8 }, frame.Skip(jpeg).Take(2));
        }

        private static byte[] waitFrame(TestService service, int count)
        {
            // Polls every 50 ms for at most 5 s until count frames have arrived. It returns the
            // latest frame even on timeout, so a missing frame shows up as a failed layout check.
            for (int i = 0; i < 100 && service.Client.Frames.Count < count; i++)
                Thread.Sleep(50);
            return service.Client.Frames.Last();
        }

        [Fact]
        public void CameraOperateStreamsFramesUntilStop()
        {
            using (var service = new TestService(true, 1))
            {
                service.Connect(1);
                service.Ask(Request("Zoom", ",\"position\":40"));
                service.Ask(Request("Detect", ",\"process\":\"start\",\"mode\":\"manual\",\"position_x\":120,\"position_y\":60"));
                Assert.Equal("ack", Value(service.Ask(Request("CameraOperate", ",\"operate\":\"start\""))));
                // Waiting for two frames shows that frames keep coming, not just one.
                byte[] frame = waitFrame(service, 2);
                assertFrame(frame, "notify,Image", "040", 2);
                Assert.Equal("120,60,0,0", text(frame, 69, 32));
                Assert.Equal("ack", Value(service.Ask(Request("CameraOperate", ",\"operate\":\"stop\""))));
                // The first 200 ms let frames sent before the stop arrive; after that, the count
                // must not move for 400 ms.
                Thread.Sleep(200);
                int count = service.Client.Frames.Count;
                Thread.Sleep(400);
                Assert.Equal(count, service.Client.Frames.Count);
            }
        }

        [Fact]
        public void DebugCameraStreamsDebugFrames()
        {
            using (var service = new TestService(true, 1))
            {
                service.Connect(1).Setting.Name = "CameraDebug";
                service.Ask(Request("CameraOperate", ",\"operate\":\"start\""));
                // The CameraDebug name switches to the ImageDebug header with four rectangles. No
                // zoom was set, so the zoom field reads "000".
                assertFrame(waitFrame(service, 1), "notify,ImageDebug", "000", 4);
            }
        }

        [Fact]
        public void GetImageAnswersOneFrame()
        {
            using (var service = new TestService(true, 1))
            {
                service.Connect(1);
                service.Ask(Request("Zoom", ",\"position\":25"));
                service.Process.DoProcess(Request("GetImage"));
                assertFrame(service.Client.Frames.Single(), "response,GetImage", "025", 2);
            }
        }

        [Fact]
        public void GetThumbnailAnswersLikeGetImage()
        {
            using (var service = new TestService(true, 1))
            {
                service.Connect(1);
                service.Process.DoProcess(Request("GetThumbnail"));
                assertFrame(service.Client.Frames.Single(), "response,GetThumbnail", "000", 2);
            }
        }

        [Fact]
        public void BadIdOrNoCameraGivesNoImage()
        {
            using (var service = new TestService(true, 1))
            {
                // Id 11 and id 0 name no known camera, and camera 1 is not connected. Each request
                // still gets a frame, but one that holds only its header text.
                service.Process.DoProcess("{\"type\":\"request\",\"command\":\"GetImage\",\"id\":11}");
                service.Process.DoProcess("{\"type\":\"request\",\"command\":\"GetThumbnail\",\"id\":0}");
                service.Process.DoProcess(Request("GetImage"));
                Assert.Equal(new[] { "response,GetImage", "response,GetThumbnail", "response,GetImage" }, service.Client.Frames.Select(f => text(f, 0, f.Length)));
                Assert.Equal("ack", Value(service.Ask(Request("CameraOperate", ",\"operate\":\"start\""))));
                // CameraOperate is acked, yet over 500 ms no frame is added to the three
                // header-only ones.
                Thread.Sleep(500);
                Assert.Equal(3, service.Client.Frames.Count);
            }
        }
    }
}
