/*
 * Builds authenticated HTTP or HTTPS requests and turns the responses into IonWebResponse objects.
 * UploadFile hands a file to FileUploadRequest with Digest credentials and a five-minute timeout.
 * GetWebRequest assembles a URL with the version header and pre-authentication. GetWebResponse
 * reads the reply by content type, keeping XML as text and JPEG or tar data as bytes, and reports
 * failures in the returned object's Failed, ErrorCode and Message rather than throwing.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace IonConfigTool
{
    public static partial class IonWebRequest
    {
        private const string AUTHENTICATION_TYPE = "Digest";
        private const string IONAPI_VERSION = "100";

        public static bool UploadFile(string uri, string filePath, OnUploadProgressChangedEventHandler progressHandler, ref bool unauthorized)
        {
            // 300000 ms gives the whole upload request a five-minute timeout.
            FileUploadRequest request = new FileUploadRequest(uri, 300000);
            NetworkCredential networkCredentials = new NetworkCredential(Username, Password, Domain);
            // Built from the class-level Username, Password and Domain. The constructor left
            // Credentials null, and this setter also turns on PreAuthenticate.
            request.Credentials = networkCredentials.GetCredential(request.RequestUri, AUTHENTICATION_TYPE);

            return request.SendFile(progressHandler, filePath, ref unauthorized);
        }

        public static WebRequest GetWebRequest(string host, ushort port, string username, string password, string version, string authenticationType, string path, string queryString)
        {
            // UriBuilder supplies scheme, host, port and path. The query string is appended after
            // "?" without escaping, so callers must pass it already encoded; the "?" is added even
            // when it is empty.
            string address = new UriBuilder(IsSecure ? "https" : "http", host, port, path).ToString() + "?" + queryString;
            WebRequest request = WebRequest.Create(address);

            // The version argument is sent unchanged on every request built here.
            request.Headers["x-ionapiversion"] = version; // custom header

            NetworkCredential networkCredentials = new NetworkCredential(username, password);
            request.PreAuthenticate = true;
            request.Credentials = networkCredentials.GetCredential(request.RequestUri, authenticationType);

            return request;
        }

        public static IonWebResponse GetWebResponse(WebRequest request)
        {
            IonWebResponse ionWebResponse = new IonWebResponse();
            try
            {
                bool gZipped = false;
                using (WebResponse response = request.GetResponse())
                {
                    using (Stream responseStream = response.GetResponseStream())
                    {
                        // Only an exact "gzip" Content-Encoding marks the body as compressed, and
                        // that flag is acted on only for XML.
                        if (response.Headers["Content-Encoding"] != null)
                        {
                            if (response.Headers["Content-Encoding"] == "gzip")
                                gZipped = true;
                        }
                        if (response.ContentType.StartsWith("text/xml"))
                        {
                            if (gZipped)
                            {
                                ionWebResponse.ParseResponse(responseStream, response.ContentLength, "text/xml");
                                return ionWebResponse;
                            }
                            else
                            {
                                using (StreamReader reader = new StreamReader(responseStream))
                                {
                                    string content = reader.ReadToEnd();

                                    // An empty XML body skips parsing and falls to the final
                                    // return, giving a response that is not failed and has an
                                    // empty Payload.
                                    if (content != null && content != String.Empty)
                                    {
                                        ionWebResponse.ParseResponse(content);
                                        return ionWebResponse;
                                    }
                                }
                            }
                        }
                        else if (response.ContentType.StartsWith("image/jpeg"))
                        {
                            ionWebResponse.ParseResponse(responseStream, response.ContentLength, "image/jpeg");
                            return ionWebResponse;
                        }
                        else if (response.ContentType.StartsWith("application/x-tar"))
                        {
                            ionWebResponse.ParseResponse(responseStream, response.ContentLength, "application/x-tar");
                            return ionWebResponse;
                        }
                        else
                        {
                            // Any other content type returns null rather than a failed response,
                            // so callers must check for null as well as Failed.
                            return null;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ionWebResponse.Failed = true;
                // A 401 is recognised only when the exception text contains both "401" and
                // "Unauthorized"; every other error, including timeouts and XML parse failures, is
                // reported as "500".
                if (ex.Message.IndexOf("401") >= 0 && ex.Message.IndexOf("Unauthorized") >= 0)
                    ionWebResponse.ErrorCode = "401";
                else
                    ionWebResponse.ErrorCode = "500";
                ionWebResponse.Message = ex.Message;
            }
            return ionWebResponse;
        }
    }
}
