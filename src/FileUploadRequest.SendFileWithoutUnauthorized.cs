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
    public partial class FileUploadRequest
    {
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
            byte[] footer = GetBytes(string.Format("--{0}--\r\n", BOUNDARY_STRING));
            byte[] boundaryBytes = GetBytes("--" + BOUNDARY_STRING + "\r\n");
            // The path is used as given for the filename in the part header.
            byte[] fileMultipartHeader = GetBytes(CreateMultipartHeader(file));
            // This is outside the try, so a missing file throws instead of returning false.
            long fileLength = new FileInfo(file).Length;

            try
            {
                // The declared length must equal the bytes written below, or the request stream
                // rejects the write or the close. The 2 covers the CRLF written before the footer.
                // With this boundary, the opening line is 11 bytes and the footer 13.
                m_Request.ContentLength = boundaryBytes.Length + fileMultipartHeader.Length + footer.Length + fileLength + 2;

                BinaryWriter requestWriter = new BinaryWriter(m_Request.GetRequestStream());


                // Allocate a 256k buffer (this size influences speed a little bit)
                int uploadChunkSize = 1024 * 256;

                // Each read adds the share of the whole body, in percent, of the bytes it read.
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
                        totalProgress += (double)iBytesRead / m_Request.ContentLength * 100;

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
                using (HttpWebResponse response = (HttpWebResponse)m_Request.GetResponse())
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
    }
}
