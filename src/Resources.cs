/*
 * Reads the embedded EULA markdown resource into a new byte array on every access; if the resource
 * name is missing, GetManifestResourceStream returns null and CopyTo throws.
 */
using System.IO;

namespace IonConfigTool
{
    /// <summary>
    /// Files embedded in the assembly, read back as bytes.
    /// </summary>
    internal static class Resources
    {
        internal static byte[] EULA_v17134282_3
        {
            get
            {
                using (Stream stream = typeof(Resources).Assembly.GetManifestResourceStream("IonConfigTool.EULA_v17134282.3.md"))
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    stream.CopyTo(memoryStream);
                    return memoryStream.ToArray();
                }
            }
        }
    }
}
