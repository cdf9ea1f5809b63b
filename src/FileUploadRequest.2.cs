using System;
using System.Linq;
using System.Text;
using System.Net;
using System.IO;

namespace IonConfigTool
{
    /// <summary>
    /// Simple post form request for uploading a file and
    /// retreiving the response.
    /// </summary>
    public class FileUploadRequest
    {
        private HttpWebRequest request;

        /// <summary>
        /// Get/Set request credentials
        /// </summary>
        public ICredentials Credentials
        {
            get
            {
                return request.Credentials;
            }
            set
            {
                request.Credentials = value;
                // Credentials passed to the constructor are set without PreAuthenticate; only this
                // setter turns it on.
                request.PreAuthenticate = true;
            }
        }

        /// <summary>
        /// Get the request Uri
        /// </summary>
        public Uri RequestUri
        {
            get
            {
                return request.RequestUri;
            }
        }

        public FileUploadRequest(string requestUriString, int timeout)
            : this(requestUriString, null, timeout)
        {
        }

        /// <summary>
        /// Used in both the Content-Type header and the body, so both must use the same value, and
        /// it must not occur inside the uploaded bytes.
        /// </summary>
        private string boundaryString = "VsCx4ty";

        public FileUploadRequest(string requestUriString, ICredentials requestCredentials, int timeout)
        {
            Uri requestUri = new Uri(requestUriString);
            // With any other scheme, WebRequest.Create returns a type that the HttpWebRequest cast
            // rejects.
            if (requestUri.Scheme != "http" && requestUri.Scheme != "https")
            {
                throw new ArgumentException("requestUriString");
            }

            request = (HttpWebRequest)WebRequest.Create(requestUri);
            request.ContentType = "multipart/form-data; boundary=" + boundaryString;
            request.Method = "POST";
            request.KeepAlive = false;
            request.ProtocolVersion = new Version("1.1");
            request.Timeout = timeout;
            request.Credentials = requestCredentials;
        }

        /// <summary>
        /// Send file post request.
        /// </summary>
        /// <returns></returns>
        public bool SendFile(string file)
        {
            return this.SendFile(null, file);
        }

        /// <summary>
        /// Send file post request.
        /// </summary>
        /// <param name="progressHandler">Upload progress handler.</param>
        /// <returns></returns>
        /// <param name="file">File path to be uploaded</param>
        public bool SendFile(OnUploadProgressChangedEventHandler progressHandler, string file)
        {
            string bString = "--" + boundaryString + "\r\n";
            byte[] footer = GetBytes(string.Format("--{0}--\r\n", boundaryString));
            byte[] boundaryBytes = GetBytes(bString);
            // The path is used as given for the filename in the part header.
            byte[] fileMultipartHeader = GetBytes(this.CreateMultipartHeader(file));
            // This is outside the try, so a missing file throws instead of returning false.
            long fileLength = new FileInfo(file).Length;

            try
            {
                // The declared length must equal the bytes written below, or the request stream
                // rejects the write or the close. The 2 covers the CRLF written before the footer.
                // With this boundary, the opening line is 11 bytes and the footer 13.
                request.ContentLength = boundaryBytes.Length + fileMultipartHeader.Length + footer.Length + fileLength + 2;

                BinaryWriter requestWriter = new BinaryWriter(request.GetRequestStream());


                // Allocate a 256k buffer (this size influences speed a little bit)
                int uploadChunkSize = 1024 * 256;

                // Share of the whole body, in percent, added for each chunk read. For a body of
                // 1,048,576 bytes, a 262,144-byte chunk adds 25.
                double progressIncPerUploadChunk = ((double)uploadChunkSize / (double)request.ContentLength) * 100;
                double totalProgress = 0;

                requestWriter.Write(boundaryBytes);

                // Write multipart file header
                requestWriter.Write(fileMultipartHeader, 0, fileMultipartHeader.Length);

                // Start upload file
                using (FileStream fileStream = File.OpenRead(file))
                {
                    byte[] uploadChunk = new byte[uploadChunkSize];
                    int iBytesRead = 0;
                    while ((iBytesRead = fileStream.Read(uploadChunk, 0, uploadChunkSize)) > 0)
                    {
                        // Write current chunk to the stream
                        requestWriter.Write(uploadChunk, 0, iBytesRead);
                        totalProgress += progressIncPerUploadChunk;

                        // Call upload progress handler
                        if (progressHandler != null)
                        {
                            progressHandler(totalProgress);
                        }
                    }
                }

                // Attach footer
                requestWriter.Write(GetBytes("\r\n"));
                requestWriter.Write(footer);

                // Report completion
                if (progressHandler != null)
                {
                    // Reported after the footer is written but before the server answers.
                    progressHandler(100);
                }

                // Send request to server
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                // Only 200 counts as accepted; any other status falls through to false.
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }

            return false;
        }

        // Returns byte array representation of the value
        private byte[] GetBytes(string value)
        {
            // ASCII gives one byte per character, so the lengths summed for ContentLength match
            // what is written.
            return Encoding.ASCII.GetBytes(value);
        }

        // Create multipart header
        private string CreateMultipartHeader(string fileName)
        {
            StringBuilder stringBuilder = new StringBuilder();

            stringBuilder.AppendFormat("Content-Disposition: file; filename=\"{0}\"\r\n", fileName);
            stringBuilder.AppendFormat("Content-Transfer-Encoding: binary\r\n");
            stringBuilder.AppendFormat("Content-Type: application/octet-stream\r\n");
            stringBuilder.Append("\r\n");

            return stringBuilder.ToString();
        }
    }

    public class UploadProgressChangedEventArgs : System.ComponentModel.ProgressChangedEventArgs
    {
        private long m_BytesReceived;
        private long m_TotalBytesToReceive;
        private long m_BytesSent;
        private long m_TotalBytesToSend;

        public UploadProgressChangedEventArgs(int progressPercentage, object userToken)
            : base(progressPercentage, userToken)
        {
        }

        public UploadProgressChangedEventArgs(int progressPercentage, object userToken, long bytesSent, long totalBytesToSend, long bytesReceived, long totalBytesToReceive)
            : base(progressPercentage, userToken)
        {
            m_BytesReceived = bytesReceived;
            m_TotalBytesToReceive = totalBytesToReceive;
            m_BytesSent = bytesSent;
            m_TotalBytesToSend = totalBytesToSend;
        }

        public long BytesReceived
        {
            get { return m_BytesReceived; }
        }

        public long TotalBytesToReceive
        {
            get { return m_TotalBytesToReceive; }
        }

        public long BytesSent
        {
            get { return m_BytesSent; }
        }

        public long TotalBytesToSend
        {
            get { return m_TotalBytesToSend; }
        }
    }

}
