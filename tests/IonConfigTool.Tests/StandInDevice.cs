/*
 * A fixture that writes one file per reply kind into a fresh temp folder and picks a free loopback
 * port. It then starts Device.exe under mono with IonWebRequest's Username, Password and Domain,
 * and waits for its first line of output. Tests read Port, Folder and Uri from it, and Dispose
 * kills the process and deletes the folder. The static constructor sets up the process-wide Digest
 * module once, before any instance is made.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text;
using IonConfigTool.Authentication;

namespace IonConfigTool.Tests
{
    /// <summary>
    /// Runs the stand-in device (stubs/Device) on a free loopback port, with the library's default
    /// user, password and domain, over a folder of files to serve.
    /// </summary>
    public sealed class StandInDevice : IDisposable
    {
        /// <summary>
        /// AuthenticationManager is process-wide, so the modules are cleared first, leaving
        /// IonDigestAuthenticationModule as the one that answers Digest challenges.
        /// </summary>
        static StandInDevice()
        {
            // As the program does before its first request.
            IonWebRequest.UnregisterAuthenticationModules();
            AuthenticationManager.Register(new IonDigestAuthenticationModule());
        }

        private readonly Process m_Process;

        /// <summary>
        /// Each instance gets its own folder, so a second device, as one UploadTests test creates,
        /// shares no files with the first.
        /// </summary>
        public string Folder { get; } = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        public string Port { get; }

        public StandInDevice()
        {
            Directory.CreateDirectory(Folder);
            File.WriteAllText(Path.Combine(Folder, "status.xml"), "<ionrsp stat=\"ok\"><device><name>cam</name></device></ionrsp>");
            File.WriteAllText(Path.Combine(Folder, "fail.xml"), "<ionrsp stat=\"fail\"><err code=\"42\" msg=\"No such setting\"/></ionrsp>");
            using (GZipStream gzip = new GZipStream(File.Create(Path.Combine(Folder, "config.xml.gz")), CompressionMode.Compress))
            {
                byte[] xml = Encoding.UTF8.GetBytes("<config><port>80</port></config>");
                gzip.Write(xml, 0, xml.Length);
            }
            using (Bitmap snapshot = new Bitmap(4, 3))
                snapshot.Save(Path.Combine(Folder, "snapshot.jpg"), ImageFormat.Jpeg);
            File.WriteAllBytes(Path.Combine(Folder, "backup.tar"), new byte[1024]);
            File.WriteAllText(Path.Combine(Folder, "notes.txt"), "plain text");

            // Port 0 lets the system choose a free port. The listener is stopped so the device
            // process can bind that port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port.ToString();
            probe.Stop();

            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Device.exe");
            m_Process = Process.Start(new ProcessStartInfo("mono", $"\"{exe}\" \"{Folder}\" {Port} {IonWebRequest.Username} {IonWebRequest.Password} {IonWebRequest.Domain}")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            });
            // Blocks until the process prints its first line, so no test connects before the
            // device is listening.
            m_Process.StandardOutput.ReadLine(); // "Listening on ..."
        }

        public string Uri(string path) => "http://127.0.0.1:" + Port + path;

        public void Dispose()
        {
            // The process is killed before the folder is deleted, because it serves files from
            // that folder.
            m_Process.Kill();
            m_Process.Dispose();
            Directory.Delete(Folder, true);
        }
    }
}
