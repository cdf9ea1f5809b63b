using System.Globalization;
using Xunit;

namespace IonConfigTool.Tests
{
    /// <summary>
    /// Owns ResourceOwner.resx, embedded as IonConfigTool.Tests.ResourceOwner.resources.
    /// </summary>
    public class ResourceOwner
    {
    }

    public class SingleAssemblyComponentResourceManagerTests
    {
        [Fact]
        public void ResolvesTheTypesResourcesFromItsAssemblysManifest()
        {
            SingleAssemblyComponentResourceManager manager = new SingleAssemblyComponentResourceManager(typeof(ResourceOwner));

            Assert.Equal("Read from the manifest", manager.GetString("label.Text", CultureInfo.InvariantCulture));
            // No file for this culture in the assembly, and no embedded resource assembly either.
            Assert.Null(manager.GetString("label.Text", CultureInfo.GetCultureInfo("fr-FR")));
        }
    }
}
