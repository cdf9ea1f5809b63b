/*
 * Sends one local file to an HTTP or HTTPS address as a single multipart/form-data POST. The
 * constructor fixes the request settings once. SendFile then writes the boundary line, a part
 * header naming the file, the raw file bytes, a line break and the closing boundary, streaming the
 * file in 256 KB blocks and reporting percentage progress. Since an HttpWebRequest cannot be sent
 * twice, each instance serves one SendFile call.
 */
using System;
using System.IO;
using System.Net;
using System.Text;

namespace IonConfigTool
{
    /// <summary>
    /// Implementation of the multipart/form-data media type (<see href="http://www.faqs.org/rfcs/rfc2388.html"/>).
    /// </summary>
    public partial class FileUploadRequest
    {
        /// <summary>
        /// Marks the part edges in the body; the same value is announced in the Content-Type header
        /// set by the constructor.
        /// </summary>
        const string BOUNDARY_STRING = "VsCx4ty";
        readonly HttpWebRequest m_Request;

        /// <summary>
        /// Credentials.
        /// </summary>
        public ICredentials Credentials
        {
            get { return m_Request.Credentials; }
            set
            {
                m_Request.Credentials = value;
                // With PreAuthenticate on, later requests to the same URI can send the
                // authorization header without first waiting for a 401 challenge.
                m_Request.PreAuthenticate = true;
            }
        }

        public Uri RequestUri
        {
            get { return m_Request.RequestUri; }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="requestUriString">Upload address.</param>
        public FileUploadRequest(string requestUriString, int timeout)
            : this(requestUriString, null, timeout)
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="requestUriString">Upload address.</param>
        /// <param name="requestCredentials">User credentials to logon to upload ressource.</param>
        public FileUploadRequest(string requestUriString, ICredentials requestCredentials, int timeout)
        {
            Uri requestUri = new Uri(requestUriString);
            // Only http and https are accepted; an ftp or file URI throws ArgumentException here,
            // and a malformed string throws UriFormatException from the Uri constructor.
            if (requestUri.Scheme != Uri.UriSchemeHttp && requestUri.Scheme != Uri.UriSchemeHttps)
                throw new ArgumentException("requestUriString");

            m_Request = (HttpWebRequest)WebRequest.Create(requestUri);
            m_Request.ContentType = "multipart/form-data; boundary=" + BOUNDARY_STRING;
            m_Request.Method = "POST";
            m_Request.KeepAlive = false;
            m_Request.ProtocolVersion = new Version("1.1");
            m_Request.Timeout = timeout;
            m_Request.Credentials = requestCredentials;
            // With write buffering off, the body goes straight to the connection, which is why
            // SendFile must set ContentLength before calling GetRequestStream.
            m_Request.AllowWriteStreamBuffering = false;
        }

        public bool SendFile(string file, ref bool unauthorized)
        {
            return SendFile(null, file, ref unauthorized);
        }

        public bool SendFile(OnUploadProgressChangedEventHandler progressHandler, string file, ref bool unauthorized)
        {
            // Cleared up front so a caller reusing the variable sees true only when this call got
            // a 401.
            unauthorized = false;
            const string boundaryText = "--" + BOUNDARY_STRING + "\r\n";
            byte[] boundaryFooter = GetBytes($"--{BOUNDARY_STRING}--\r\n");
            byte[] boundaryHeader;

            byte[] multipartHeader;

            boundaryHeader = GetBytes(boundaryText);
            multipartHeader = GetBytes(CreateMultipartHeader(file));

            // Read before the try block, so a missing file throws FileNotFoundException to the
            // caller instead of returning false.
            long fileDataLength = new FileInfo(file).Length;

            try
            {
                // The extra 2 counts the CRLF written after the file data. For a 1000-byte file
                // the total is the three ASCII header and footer arrays plus 1002. A mismatch
                // makes HttpWebRequest throw when writing or closing the stream.
                m_Request.ContentLength = boundaryHeader.Length + multipartHeader.Length +
                    boundaryFooter.Length + fileDataLength + 2;

                const int bufferSize = 1024 * 256;
                double progress = 0.0;

                using (Stream output = m_Request.GetRequestStream())
                using (BinaryWriter writer = new BinaryWriter(output))
                {
                    writer.Write(boundaryHeader);
                    writer.Write(multipartHeader);
                    using (FileStream fs = File.OpenRead(file))
                    {
                        byte[] buffer = new byte[bufferSize];
                        int read;
                        while ((read = fs.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            writer.Write(buffer, 0, read);
                            // The share is taken of the whole body, headers included, so the loop
                            // never reaches 100 on its own; the explicit 100 after the footer
                            // completes it. For example, a file making up 90% of ContentLength
                            // reports about 90 after its last block.
                            progress += (double)read / m_Request.ContentLength * 100.0;
                            progressHandler?.Invoke(progress);
                        }
                    }
                    writer.Write(GetBytes("\r\n"));
                    writer.Write(boundaryFooter);
                    progressHandler?.Invoke(100.0);
                } // using writer

                // Only a 200 status counts as success; any other status that does not throw falls
                // through to the final return false.
                using (HttpWebResponse response = (HttpWebResponse)m_Request.GetResponse())
                if (response.StatusCode == HttpStatusCode.OK)
                    return true;
            }
            catch (WebException wex)
            {
                // Failures such as timeouts carry no response. Only an HTTP 401 sets the
                // unauthorized flag, and every caught exception ends in false.
                if (wex.Response != null)
                {
                    HttpWebResponse httpWebResponse = (HttpWebResponse)wex.Response;
                    if (httpWebResponse != null)
                    {
                        if (httpWebResponse.StatusCode == HttpStatusCode.Unauthorized)
                        {
                            unauthorized = true;
                        }
                        httpWebResponse.Close();
                    }
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        static byte[] GetBytes(string value)
        {
            return Encoding.ASCII.GetBytes(value);
        }

        /// <summary>
        /// Creates multipart header.
        /// </summary>
        static string CreateMultipartHeader(string fileName)
        {
            StringBuilder sb = new StringBuilder();
            // The file argument goes into the filename parameter as passed, so a full path is sent
            // when the caller passes one.
            sb.Append("Content-Disposition: file; " + "filename=\"" + fileName + "\"\r\n");
            sb.Append("Content-Transfer-Encoding: binary\r\n");
            sb.Append("Content-Type: application/octet-stream\r\n");
            sb.Append("\r\n");
            return sb.ToString();
        }
    }
}
