/*
 * Tests the EULA gate. CheckEulaAccepted reads acceptance from a key under the current user's
 * registry. Clicking Accept on an EulaForm sets that key, and clicking Cancel leaves it unset.
 * Another test checks that the embedded Markdown document converts to HTML with Markdig.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Markdig;
using Microsoft.Win32;
using Xunit;

namespace IonConfigTool.Tests
{
    public class EulaFormTests
    {
        private const string RegistryPath = @"Software\ALTETIX\IonConfigTool";

        private static void ShowAndClick(string buttonText, bool expectedAccepted)
        {
            // The key is deleted first, with no exception when it is absent, so every run starts
            // with the gate closed.
            Registry.CurrentUser.DeleteSubKeyTree(RegistryPath, false);
            Assert.False(EulaForm.CheckEulaAccepted());
            using (EulaForm form = new EulaForm())
            {
                form.Show();
                // Finds the form's single FlowLayoutPanel and the button with the given text.
                // Single throws if either is missing or appears twice.
                form.Controls.OfType<FlowLayoutPanel>().Single().Controls.OfType<Button>().Single(b => b.Text == buttonText).PerformClick();
                Assert.Equal(expectedAccepted, form.Accepted);
            }
        }

        [Fact]
        public void AcceptingTheEulaPassesTheGate()
        {
            try
            {
                ShowAndClick("Accept", true);
                Assert.True(EulaForm.CheckEulaAccepted());
            }
            finally
            {
                // Deleting the key in finally keeps an acceptance from leaking into the other
                // tests even when an assertion fails.
                Registry.CurrentUser.DeleteSubKeyTree(RegistryPath, false);
            }
        }

        [Fact]
        public void CancellingTheEulaKeepsTheGateClosed()
        {
            ShowAndClick("Cancel", false);
            Assert.False(EulaForm.CheckEulaAccepted());
        }

        [Fact]
        public void TheEmbeddedEulaConvertsToHtml()
        {
            // The resource name must match the embedded name exactly, or the stream is null and
            // the reader throws.
            using (Stream stream = typeof(EulaForm).Assembly.GetManifestResourceStream("IonConfigTool.EULA_v17134282.3.md"))
            using (StreamReader reader = new StreamReader(stream))
                Assert.StartsWith("<h1>End User License Agreement</h1>", Markdown.ToHtml(reader.ReadToEnd()));
        }
    }
}
