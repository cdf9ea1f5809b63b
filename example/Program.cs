/*
 * Runs one device request from the command line. It replaces the registered authentication modules
 * with the tool's Digest module and requires the EULA to be accepted. It then queries path args[2]
 * with query args[3] on host args[0] and port args[1], and prints the reply according to its kind.
 * Given six arguments, it also uploads file args[5] to path args[4].
 */
using System;
using System.Drawing;
using System.Net;
using IonConfigTool;
using IonConfigTool.Authentication;

namespace Example
{
    /// <summary>
    /// Queries one path of a device, then uploads a file if asked, as the main window does.
    /// Usage: mono Example.exe host port path query [uploadPath file]
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static int Main(string[] args)
        {
            // This must come before the Register call: it unregisters every module registered at
            // that moment, so if it ran afterwards it would remove the Digest module as well.
            IonWebRequest.UnregisterAuthenticationModules();
            AuthenticationManager.Register(new IonDigestAuthenticationModule());

            if (!EulaForm.CheckEulaAccepted())
            {
                using (EulaForm eulaForm = new EulaForm())
                {
                    eulaForm.ShowDialog();
                    if (!eulaForm.Accepted)
                        return 1;
                }
            }

            IonWebRequest.Host = args[0];
            IonWebRequest.Port = args[1];
            IonWebResponse response = IonWebRequest.GetWebResponse(IonWebRequest.GetWebRequest(args[2], args[3]));
            if (response == null)
                Console.WriteLine("The reply is neither XML, JPEG nor tar.");
            else if (response.Failed)
                Console.WriteLine("Error " + response.ErrorCode + ": " + response.Message);
            else if (args[2].EndsWith(".jpg"))
                using (Bitmap image = response.Image)
                    Console.WriteLine("Image: " + image.Width + " x " + image.Height);
            else
                Console.WriteLine(response.Payload);

            // With fewer than six arguments only the query runs, and the exit code is 0 whatever
            // the reply was.
            if (args.Length < 6)
                return 0;

            bool unauthorized = false;
            bool sent = IonWebRequest.UploadFile(IonWebRequest.GetWebRequestUri(args[4], ""), args[5],
                progress => Console.WriteLine("Upload: {0:0.0} %", progress), ref unauthorized);
            Console.WriteLine(sent ? "Upload done." : unauthorized ? "Upload refused: unauthorized." : "Upload failed.");
            return sent ? 0 : 1;
        }
    }
}
