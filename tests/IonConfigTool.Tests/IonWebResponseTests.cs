/*
 * Calls IonWebResponse.ParseResponse directly, without a device: once with an ok ionrsp string,
 * once with a gzip stream of unknown length, and once with a failed ionrsp, checking Payload,
 * Failed, ErrorCode and Message.
 */
using System.IO;
using System.IO.Compression;
using System.Text;
using Xunit;

namespace IonConfigTool.Tests
{
    public class IonWebResponseTests
    {
        [Fact]
        public void AnIonrspReplyGivesItsPayload()
        {
            IonWebResponse response = new IonWebResponse();
            // Payload is expected to be the inner XML of the ionrsp element, without the wrapper.
            response.ParseResponse("<ionrsp stat=\"ok\"><device><name>cam</name></device></ionrsp>");

            Assert.False(response.Failed);
            Assert.Equal("<device><name>cam</name></device>", response.Payload);
        }

        [Fact]
        public void AGzipReplyOfUnknownLengthGivesItsPayload()
        {
            MemoryStream body = new MemoryStream();
            // leaveOpen is true so that disposing the GZipStream writes its footer but leaves the
            // body readable. The position is then rewound to 0.
            using (GZipStream gzip = new GZipStream(body, CompressionMode.Compress, true))
            {
                byte[] xml = Encoding.UTF8.GetBytes("<config><port>80</port></config>");
                gzip.Write(xml, 0, xml.Length);
            }
            body.Position = 0;

            IonWebResponse response = new IonWebResponse();
            // A length of -1 stands for an unknown length, so the parser has to read the stream to
            // its end.
            response.ParseResponse(body, -1, "text/xml");

            Assert.Equal("<config><port>80</port></config>", response.Payload);
        }

        [Fact]
        public void AFailedReplyGivesItsErrorCodeAndMessage()
        {
            IonWebResponse response = new IonWebResponse();
            response.ParseResponse("<ionrsp stat=\"fail\"><err code=\"42\" msg=\"No such setting\"/></ionrsp>");

            Assert.True(response.Failed);
            Assert.Equal("42", response.ErrorCode);
            Assert.Equal("No such setting", response.Message);
            // A failed reply leaves Payload as an empty string, not null.
            Assert.Equal("", response.Payload);
        }
    }
}
