// Stand-in for a device's web API, not the device itself: a small HTTP server on 127.0.0.1 that
// lets the library's requests and uploads run on this machine.
// Every request without a valid Digest Authorization gets 401 with Digest challenges (SHA-256 and
// MD5); GET serves the file of <folder> that the path names; a multipart/form-data POST stores its
// file part in <folder>. The whole request body is read before any answer.
// Usage: mono Device.exe <folder> <port> <user> <password> <realm>
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace Device
{
    internal static class Program
    {
        private static string s_Folder, s_User, s_Password, s_Realm;
        private static readonly string s_Opaque = Guid.NewGuid().ToString("N");
        private static readonly HashSet<string> s_Nonces = new HashSet<string>();

        private static void Main(string[] args)
        {
            s_Folder = args[0];
            s_User = args[2];
            s_Password = args[3];
            s_Realm = args[4];

            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + args[1] + "/");
            listener.Start();
            Console.WriteLine("Listening on http://127.0.0.1:" + args[1] + "/");

            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                try
                {
                    Answer(context.Request, context.Response);
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine(ex);
                    context.Response.StatusCode = 500;
                }
                context.Response.Close();
            }
        }

        private static void Answer(HttpListenerRequest request, HttpListenerResponse response)
        {
            byte[] body;
            using (MemoryStream buffer = new MemoryStream())
            {
                request.InputStream.CopyTo(buffer);
                body = buffer.ToArray();
            }

            if (!IsAuthorized(request))
            {
                string nonce = Guid.NewGuid().ToString("N");
                lock (s_Nonces)
                    s_Nonces.Add(nonce);
                foreach (string algorithm in new[] { "SHA-256", "MD5" })
                    response.Headers.Add("WWW-Authenticate", "Digest realm=\"" + s_Realm + "\", nonce=\"" + nonce +
                        "\", opaque=\"" + s_Opaque + "\", qop=\"auth\", algorithm=" + algorithm);
                response.StatusCode = 401;
                return;
            }

            if (request.HttpMethod == "POST")
            {
                StoreFilePart(request.ContentType, body);
                return;
            }

            string path = Path.Combine(s_Folder, Uri.UnescapeDataString(request.Url.AbsolutePath).TrimStart('/'));
            if (!File.Exists(path))
            {
                response.StatusCode = 404;
                return;
            }

            if (path.EndsWith(".xml.gz"))
                response.AddHeader("Content-Encoding", "gzip");
            response.ContentType = path.EndsWith(".xml") || path.EndsWith(".xml.gz") ? "text/xml"
                : path.EndsWith(".jpg") ? "image/jpeg"
                : path.EndsWith(".tar") ? "application/x-tar"
                : "text/plain";
            byte[] content = File.ReadAllBytes(path);
            response.ContentLength64 = content.Length;
            response.OutputStream.Write(content, 0, content.Length);
        }

        private static bool IsAuthorized(HttpListenerRequest request)
        {
            string header = request.Headers["Authorization"];
            if (header == null || !header.StartsWith("Digest ", StringComparison.OrdinalIgnoreCase))
                return false;

            Dictionary<string, string> fields = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (Match field in Regex.Matches(header.Substring(7), "(\\w+)\\s*=\\s*(?:\"((?:[^\"\\\\]|\\\\.)*)\"|([^,\\s]*))"))
                fields[field.Groups[1].Value] = field.Groups[2].Success ? Regex.Replace(field.Groups[2].Value, "\\\\(.)", "$1") : field.Groups[3].Value;

            string[] names = { "username", "realm", "nonce", "uri", "nc", "cnonce", "qop", "response" };
            if (names.Any(name => !fields.ContainsKey(name)))
                return false;

            string algorithm = fields.ContainsKey("algorithm") ? fields["algorithm"] : "MD5";
            bool knownNonce;
            lock (s_Nonces)
                knownNonce = s_Nonces.Contains(fields["nonce"]);
            if (!knownNonce || fields["username"] != s_User || fields["realm"] != s_Realm || fields["uri"] != request.RawUrl ||
                fields["qop"] != "auth" || (algorithm != "MD5" && algorithm != "SHA-256"))
                return false;

            string ha1 = Hash(algorithm, s_User + ":" + s_Realm + ":" + s_Password);
            string ha2 = Hash(algorithm, request.HttpMethod + ":" + fields["uri"]);
            string expected = Hash(algorithm, ha1 + ":" + fields["nonce"] + ":" + fields["nc"] + ":" + fields["cnonce"] + ":auth:" + ha2);
            return fields["response"] == expected;
        }

        private static string Hash(string algorithm, string text)
        {
            using (HashAlgorithm hash = algorithm == "SHA-256" ? (HashAlgorithm)SHA256.Create() : MD5.Create())
                return string.Concat(hash.ComputeHash(Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("x2")));
        }

        private static void StoreFilePart(string contentType, byte[] body)
        {
            string boundary = "--" + contentType.Substring(contentType.IndexOf("boundary=") + "boundary=".Length);
            // Latin-1 maps each byte to one character, so string offsets are byte offsets.
            string text = Encoding.GetEncoding(28591).GetString(body);
            int headerStart = text.IndexOf(boundary) + boundary.Length + 2;
            int dataStart = text.IndexOf("\r\n\r\n", headerStart) + 4;
            int dataEnd = text.IndexOf("\r\n" + boundary, dataStart);
            string fileName = Regex.Match(text.Substring(headerStart, dataStart - headerStart), "filename=\"([^\"]*)\"").Groups[1].Value;

            byte[] data = new byte[dataEnd - dataStart];
            Array.Copy(body, dataStart, data, 0, data.Length);
            File.WriteAllBytes(Path.Combine(s_Folder, Path.GetFileName(fileName)), data);
        }
    }
}
