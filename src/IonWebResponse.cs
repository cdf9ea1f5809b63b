/*
 * Holds the outcome of one API call: a failure flag with code and message, a text payload, or raw
 * bytes for images and archives. The string overload reads the ionrsp XML envelope. The stream
 * overload buffers the body, unzipping it into Payload for XML and keeping other types as bytes,
 * which Image turns into a Bitmap.
 */
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Xml;

namespace IonConfigTool
{
    public class IonWebResponse
    {
        public bool Failed { get; set; }
        public string ErrorCode { get; set; } = "";
        public string Message { get; set; } = "";
        public string Payload { get; set; } = "";

        public void ParseResponse(string response)
        {
            XmlDocument document = new XmlDocument();
            // Stops the parser from fetching external DTDs or entities named in the response.
            document.XmlResolver = null;
            document.LoadXml(response);

            XmlNode node = document.SelectSingleNode("/ionrsp");

            if (node != null)
            {
                // Any stat other than "fail" counts as success, and the root's inner XML, tags
                // included, becomes Payload.
                if (node.Attributes["stat"].Value == "fail")
                {
                    Failed = true;

                    node = document.SelectSingleNode("/ionrsp/err");
                    // A failure without an err child leaves ErrorCode and Message at their empty
                    // defaults while Failed is true.
                    if (node != null)
                    {
                        ErrorCode = node.Attributes["code"].Value;
                        Message = node.Attributes["msg"].Value;
                    }
                }
                else
                {
                    Payload = node.InnerXml;
                }
            }
        }

        private MemoryStream m_BinaryPayload;

        public void ParseResponse(Stream stream, long length, string mime)
        {
            MemoryStream memoryStream = new MemoryStream();
            // The length sets the initial capacity only, and the stream grows if more bytes
            // arrive. A zero or unknown (-1) length starts with an empty stream.
            if (length > 0)
            {
                memoryStream = new MemoryStream((int)length);
            }
            if (memoryStream != null)
            {
                byte[] buffer = new byte[4096]; // Read block size = 4 Ko
                int read;

                while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    memoryStream.Write(buffer, 0, read);
                }
            }

            if (mime == "text/xml")
            {
                // Writing left the position at the end, so the stream is rewound before
                // decompression reads it from the start.
                memoryStream.Position = 0;

                GZipStream gZipStream = new GZipStream(memoryStream, CompressionMode.Decompress);
                m_BinaryPayload = new MemoryStream();
                byte[] buffer = new byte[4096]; // Read block size = 4 Ko
                int read;

                while((read = gZipStream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    m_BinaryPayload.Write(buffer, 0, read);
                }

                if (mime == "text/xml") // XML
                {
                    // GetBuffer avoids a copy, and Length bounds the decode because the buffer can
                    // be larger than the data written.
                    Payload = Encoding.UTF8.GetString(m_BinaryPayload.GetBuffer(), 0, (int)m_BinaryPayload.Length);
                }

            }
            else if (mime == "application/x-tar")
            {
                // Tar and JPEG bytes are kept exactly as received; only the text/xml branch
                // decompresses.
                m_BinaryPayload = memoryStream;
            }
            else
            {
                m_BinaryPayload = memoryStream;
            }
        }

        public Bitmap Image
        {
            get
            {
                if (m_BinaryPayload != null)
                {
                    // Rewinds on every read so the getter can be called more than once; each call
                    // builds a new Bitmap over the same stream.
                    m_BinaryPayload.Position = 0;
                    return new Bitmap(m_BinaryPayload);
                }
                else
                    return null;
            }
        }
    }
}
