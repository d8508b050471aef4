using System.Reflection;
using MeldeNo;
using Microsoft.Deployment.WindowsInstaller;
using Xunit;

namespace Tests
{
    /// <summary>WriteRegistry and RemoveRegistry, run as the installer runs them.</summary>
    public class MeldeNoCustomActionsTests : System.IDisposable
    {
        // The key paths are read from CustomActions itself.
        private static readonly string ParentKey = KeyPath("REG_KEY_SCLINK").TrimEnd('\\');
        private static readonly string Ver1Key = KeyPath("REG_KEY_SCLINK_VER1");
        private const RegistryUtil.RootKey Root = RegistryUtil.RootKey.HKLM;

        private static string KeyPath(string field)
        {
            return (string)typeof(CustomActions).GetField(field, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        }

        public void Dispose()
        {
            RegistryUtil.DeleteSubKeyTree(ParentKey, Root);
            RegistryUtil.DeleteSubKeyTree(ParentKey, Root, false);
        }

        [Fact]
        public void WriteRegistryStoresTheInstallFolderInBothViews()
        {
            Assert.Equal(ActionResult.Success, CustomActions.WriteRegistry(Installer.Session("/opt/install folder")));

            string path = null, path64 = null;
            Assert.Equal(0u, RegistryUtil.GetValue(Ver1Key, "Path", ref path, Root));
            Assert.Equal(0u, RegistryUtil.GetValue(Ver1Key, "Path", ref path64, Root, false));
            Assert.Equal("/opt/install folder", path);
            Assert.Equal("/opt/install folder", path64);
        }

        [Fact]
        public void RemoveRegistryRemovesVer1AndItsParent()
        {
            CustomActions.WriteRegistry(Installer.Session("/opt/install"));

            Assert.Equal(ActionResult.Success, CustomActions.RemoveRegistry(Installer.Session("")));

            Assert.False(RegistryUtil.IsKeyExist(Ver1Key, Root));
            Assert.False(RegistryUtil.IsKeyExist(ParentKey, Root));
            Assert.False(RegistryUtil.IsKeyExist(ParentKey, Root, false));
        }

        [Fact]
        public void RemoveRegistryKeepsAParentThatHoldsAnotherSubkey()
        {
            CustomActions.WriteRegistry(Installer.Session("/opt/install"));
            RegistryUtil.SetValue(ParentKey + @"\Other", "Path", "/opt/other", Root);

            Assert.Equal(ActionResult.Success, CustomActions.RemoveRegistry(Installer.Session("")));

            Assert.False(RegistryUtil.IsKeyExist(Ver1Key, Root));
            Assert.True(RegistryUtil.IsKeyExist(ParentKey + @"\Other", Root));
        }
    }
}
