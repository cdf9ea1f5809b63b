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
            // No file for this culture or its parent in the assembly: the invariant one is used.
            Assert.Equal("Read from the manifest", manager.GetString("label.Text", CultureInfo.GetCultureInfo("fr-FR")));
        }
    }
}
