/*
 * Declares a callback type that receives one message string.
 */
using System.Windows.Forms;

namespace IonConfigTool
{
    public delegate void DisplayDebugStringDelegate(string message);
}
