/*
 * Tests uploads through IonWebRequest.UploadFile and FileUploadRequest.SendFile against a
 * StandInDevice. The class shares the "IonWebRequest settings" collection with DeviceQueryTests
 * because both set the static Host and Port. Each test writes the same content to a new temp file,
 * uploads it, and compares the bytes that land in the device folder. It also checks the reported
 * progress and the unauthorized flag, including with a device that has no cached challenge and
 * with a wrong password.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Xunit;

namespace IonConfigTool.Tests
{
    [Collection("IonWebRequest settings")]
    public class UploadTests : IClassFixture<StandInDevice>
    {
        private readonly StandInDevice m_Device;
        /// <summary>
        /// The content is 1272 bytes of i*7 cut to a byte, so it is not uniform. For example, i=37
        /// gives 259, which is stored as 3.
        /// </summary>
        private readonly byte[] m_Content = Enumerable.Range(0, 1272).Select(i => (byte)(i * 7)).ToArray();

        public UploadTests(StandInDevice device)
        {
            m_Device = device;
            IonWebRequest.Host = "127.0.0.1";
            IonWebRequest.Port = device.Port;
            // The upload is not buffered: it passes Digest only with a challenge that an earlier
            // request to the device left in the cache, as the program's first query does.
            Assert.False(IonWebRequest.GetWebResponse(IonWebRequest.GetWebRequest("/status.xml", "")).Failed);
        }

        private string WriteFile(string name)
        {
            // A fresh directory per file lets the chosen name be reused, and that name is what
            // appears in the device folder.
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), name);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllBytes(file, m_Content);
            return file;
        }

        private FileUploadRequest NewRequest(StandInDevice device, string password)
        {
            // A 300000 timeout, and the domain is taken from IonWebRequest.Domain, which is the
            // domain the device was started with.
            FileUploadRequest request = new FileUploadRequest(device.Uri("/upload?"), 300000);
            request.Credentials = new NetworkCredential("admin", password, IonWebRequest.Domain);
            return request;
        }

        [Fact]
        public void UploadingAFileStoresTheSameBytes()
        {
            List<double> progress = new List<double>();
            bool unauthorized = false;

            // Progress reports go into the list, and the unauthorized flag must stay false after a
            // successful upload.
            Assert.True(IonWebRequest.UploadFile(IonWebRequest.GetWebRequestUri("/upload", ""), WriteFile("firmware.bin"), progress.Add, ref unauthorized));

            Assert.False(unauthorized);
            Assert.Equal(m_Content, File.ReadAllBytes(Path.Combine(m_Device.Folder, "firmware.bin")));
            Assert.Equal(100, progress.Last());
        }

        [Fact]
        public void EveryUploadFileAndSendFileFormDeliversTheFile()
        {
            string uri = IonWebRequest.GetWebRequestUri("/upload", "");
            bool unauthorized = false;
            // Six overloads, some with a null progress callback. Each one uploads under its own
            // file name, so a file from an earlier upload can never satisfy a later check.
            Func<string, bool>[] uploads =
            {
                file => IonWebRequest.UploadFile(uri, file),
                file => IonWebRequest.UploadFile(uri, file, null),
                file => NewRequest(m_Device, "admin").SendFile(file),
                file => NewRequest(m_Device, "admin").SendFile(null, file),
                file => NewRequest(m_Device, "admin").SendFile(file, ref unauthorized),
                file => NewRequest(m_Device, "admin").SendFile(null, file, ref unauthorized),
            };

            for (int i = 0; i < uploads.Length; i++)
            {
                Assert.True(uploads[i](WriteFile("form" + i + ".bin")));
                Assert.Equal(m_Content, File.ReadAllBytes(Path.Combine(m_Device.Folder, "form" + i + ".bin")));
            }
        }

        [Fact]
        public void ProgressRisesToOneHundred()
        {
            bool unauthorized = false;
            List<double> withFlag = new List<double>();
            List<double> withoutFlag = new List<double>();

            Assert.True(NewRequest(m_Device, "admin").SendFile(withFlag.Add, WriteFile("a.bin"), ref unauthorized));
            Assert.True(NewRequest(m_Device, "admin").SendFile(withoutFlag.Add, WriteFile("b.bin")));

            foreach (List<double> progress in new[] { withFlag, withoutFlag })
            {
                // Progress must have at least two reports, never decrease, and reach 100 only in
                // the last one.
                Assert.True(progress.Count > 1);
                Assert.Equal(progress.OrderBy(value => value), progress);
                Assert.True(progress[progress.Count - 2] < 100);
                Assert.Equal(100, progress.Last());
            }
        }

        [Fact]
        public void AnUploadWithoutACachedChallengeOrWithAWrongPasswordIsUnauthorized()
        {
            bool unauthorized = false;
            // A new device on a new port has no cached challenge, so the unbuffered upload cannot
            // answer Digest. It fails and sets the flag.
            using (StandInDevice newDevice = new StandInDevice())
                Assert.False(NewRequest(newDevice, "admin").SendFile(WriteFile("first.bin"), ref unauthorized));
            Assert.True(unauthorized);

            unauthorized = false;
            // A wrong password also sets the flag. The form without the flag returns false as
            // well, and no file is stored.
            Assert.False(NewRequest(m_Device, "wrong").SendFile(null, WriteFile("wrong.bin"), ref unauthorized));
            Assert.True(unauthorized);
            Assert.False(NewRequest(m_Device, "wrong").SendFile(WriteFile("wrong.bin")));
            Assert.False(File.Exists(Path.Combine(m_Device.Folder, "wrong.bin")));
        }
    }
}
