/*
 * Checks through TestService.Ask that a truncated JSON request gets no response at all, while a
 * well-formed PTS request whose id is a string gets a nack.
 */
using Xunit;

namespace TrackingControl.Tests
{
    /// <summary>J18: bad input.</summary>
    public class RequestTests
    {
        [Fact]
        public void UnparsableJsonIsIgnoredAndAWrongFieldTypeIsNacked()
        {
            using (var service = new TestService())
            {
                Assert.Null(service.Ask("{\"type\":\"request\",\"command\":"));
                var response = service.Ask("{\"type\":\"request\",\"command\":\"PTS\",\"id\":\"x\",\"pan\":5,\"tilt\":5}");
                Assert.Equal("PTS", response["command"]);
                Assert.Equal("nack", TestService.Value(response));
            }
        }
    }
}
