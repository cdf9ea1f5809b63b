/*
 * Tests IonWebRequest against a StandInDevice process that the xUnit class fixture starts once for
 * all tests in the class. The constructor points the static Host and Port at that process. Each
 * test then builds requests with GetWebRequest and reads them back with GetWebResponse. The tests
 * cover a plain payload, every GetWebRequest overload passing Digest, the certificate callback,
 * each kind of reply, and refused or missing requests.
 */
using System.Drawing;
using System.Net;
using System.Net.Security;
using Xunit;

namespace IonConfigTool.Tests
{
    // IonWebRequest.Host and Port are static: the classes that set them do not run in parallel.
    [Collection("IonWebRequest settings")]
    public class DeviceQueryTests : IClassFixture<StandInDevice>
    {
        /// <summary>
        /// One StandInDevice instance is shared by every test in the class, so files and port stay
        /// the same between tests.
        /// </summary>
        private readonly StandInDevice m_Device;

        public DeviceQueryTests(StandInDevice device)
        {
            m_Device = device;
            // xUnit builds a new instance for each test, so Host and Port are set again before
            // every test, even if UploadTests changed them in between.
            IonWebRequest.Host = "127.0.0.1";
            IonWebRequest.Port = device.Port;
        }

        /// <summary>
        /// Builds a request from the static Host and Port and sends it at once, so tests that use
        /// it depend on the constructor having run.
        /// </summary>
        private static IonWebResponse Get(string path) => IonWebRequest.GetWebResponse(IonWebRequest.GetWebRequest(path, ""));

        [Fact]
        public void QueryingAPathGivesTheDevicesPayload()
        {
            IonWebResponse response = Get("/status.xml");

            Assert.False(response.Failed);
            Assert.Equal("<device><name>cam</name></device>", response.Payload);
        }

        [Fact]
        public void EveryGetWebRequestFormPassesTheDigestCheck()
        {
            // Three overloads reach the same file: a full URI with a 10000 timeout, host with a
            // ushort port, and host with a string port plus a domain; each must come back with the
            // same payload.
            WebRequest[] requests =
            {
                IonWebRequest.GetWebRequest(m_Device.Uri("/status.xml"), 10000),
                IonWebRequest.GetWebRequest("127.0.0.1", ushort.Parse(m_Device.Port), "admin", "admin", "100", "Digest", "/status.xml", ""),
                IonWebRequest.GetWebRequest("127.0.0.1", m_Device.Port, "admin", "admin", "Altetix", "100", "Digest", "/status.xml", ""),
            };

            foreach (WebRequest request in requests)
                Assert.Equal("<device><name>cam</name></device>", IonWebRequest.GetWebResponse(request).Payload);
        }

        [Fact]
        public void OnlyACertificateWithoutPolicyErrorsIsAccepted()
        {
            // The call is only made for its side effect, installing the callback, so it must come
            // before ServicePointManager is read.
            IonWebRequest.GetWebRequest("/status.xml", "");
            RemoteCertificateValidationCallback validate = ServicePointManager.ServerCertificateValidationCallback;

            // Null sender, certificate and chain still give a result, so the callback decides on
            // the policy errors alone.
            Assert.True(validate(null, null, null, SslPolicyErrors.None));
            Assert.False(validate(null, null, null, SslPolicyErrors.RemoteCertificateChainErrors));
        }

        [Fact]
        public void EachKindOfReplyIsParsed()
        {
            // Each file in the device folder stands for one reply kind: fail.xml holds an ionrsp
            // with stat="fail".
            IonWebResponse failed = Get("/fail.xml");
            Assert.True(failed.Failed);
            Assert.Equal("42", failed.ErrorCode);
            Assert.Equal("No such setting", failed.Message);

            // The .gz file is expected to come back decompressed into Payload.
            Assert.Equal("<config><port>80</port></config>", Get("/config.xml.gz").Payload);

            // The JPEG is decoded into a Bitmap whose size must match the 4 by 3 image
            // StandInDevice wrote.
            using (Bitmap image = Get("/snapshot.jpg").Image)
                Assert.Equal(new Size(4, 3), image.Size);

            Assert.False(Get("/backup.tar").Failed);
            // A .txt file is none of the parsed kinds, and GetWebResponse is expected to give null
            // rather than a failed response.
            Assert.Null(Get("/notes.txt"));
        }

        [Fact]
        public void RefusedAndMissingRequestsFail()
        {
            // A wrong password is expected to fail with ErrorCode 401, while a file the device
            // lacks fails with 500.
            IonWebResponse refused = IonWebRequest.GetWebResponse(
                IonWebRequest.GetWebRequest("127.0.0.1", m_Device.Port, "admin", "wrong", "Altetix", "100", "Digest", "/status.xml", ""));
            Assert.True(refused.Failed);
            Assert.Equal("401", refused.ErrorCode);

            IonWebResponse missing = Get("/missing.xml");
            Assert.True(missing.Failed);
            Assert.Equal("500", missing.ErrorCode);
        }
    }
}
