/*
 * Runs CustomActions.WriteRegistry and RemoveRegistry with sessions from Installer.Session and
 * checks what they leave under HKLM, in the default view and in the view chosen by the trailing
 * false argument. The key paths are not written out here but read by reflection from
 * CustomActions' private static fields. Dispose deletes the parent key tree in both views after
 * every test, so each test starts without these keys.
 */
using System.Linq;
using System.Reflection;
using MeldeNo;
using Microsoft.Deployment.WindowsInstaller;
using Xunit;

namespace Tests
{
    /// <summary>WriteRegistry and RemoveRegistry, run as the installer runs them.</summary>
    public class MeldeNoCustomActionsTests : System.IDisposable
    {
        // The two key paths are read from CustomActions' private fields.
        private static readonly string[] KeyPaths = typeof(CustomActions)
            .GetFields(BindingFlags.NonPublic | BindingFlags.Static).Select(f => (string)f.GetValue(null)).ToArray();
        /// <summary>
        /// Both Single calls throw unless the private static fields hold exactly one path ending in
        /// "Ver1" and exactly one other path. The parent's trailing backslash is trimmed so that
        /// @"\Other" can be appended to it.
        /// </summary>
        private static readonly string Ver1Key = KeyPaths.Single(k => k.EndsWith("Ver1"));
        private static readonly string ParentKey = KeyPaths.Single(k => !k.EndsWith("Ver1")).TrimEnd('\\');
        private const RegistryUtil.RootKey Root = RegistryUtil.RootKey.HKLM;

        public void Dispose()
        {
            // Both views are cleared because WriteRegistry is expected to write to both.
            RegistryUtil.DeleteSubKeyTree(ParentKey, Root);
            RegistryUtil.DeleteSubKeyTree(ParentKey, Root, false);
        }

        [Fact]
        public void WriteRegistryStoresTheInstallFolderInBothViews()
        {
            // The space and semicolon check that CustomActionData is stored as the value
            // unchanged.
            const string folder = "/opt/install folder;";
            Assert.Equal(ActionResult.Success, CustomActions.WriteRegistry(Installer.Session(folder)));

            string path = null, path64 = null;
            // A return of 0 means the read succeeded; the trailing false reads the other view.
            Assert.Equal(0u, RegistryUtil.GetValue(Ver1Key, "Path", ref path, Root));
            Assert.Equal(0u, RegistryUtil.GetValue(Ver1Key, "Path", ref path64, Root, false));
            Assert.Equal(folder, path);
            Assert.Equal(folder, path64);
        }

        [Fact]
        public void RemoveRegistryRemovesVer1AndItsParent()
        {
            CustomActions.WriteRegistry(Installer.Session("/opt/install"));

            // RemoveRegistry gets empty CustomActionData, so it must find its keys without any
            // data.
            Assert.Equal(ActionResult.Success, CustomActions.RemoveRegistry(Installer.Session("")));

            Assert.False(RegistryUtil.IsKeyExist(Ver1Key, Root));
            Assert.False(RegistryUtil.IsKeyExist(ParentKey, Root));
            // The parent must also be gone from the second view.
            Assert.False(RegistryUtil.IsKeyExist(ParentKey, Root, false));
        }

        [Fact]
        public void RemoveRegistryKeepsAParentThatHoldsAnotherSubkey()
        {
            CustomActions.WriteRegistry(Installer.Session("/opt/install"));
            // A sibling subkey makes the parent non-empty, so RemoveRegistry has to delete only
            // Ver1 and keep the parent.
            RegistryUtil.SetValue(ParentKey + @"\Other", "Path", "/opt/other", Root);

            Assert.Equal(ActionResult.Success, CustomActions.RemoveRegistry(Installer.Session("")));

            Assert.False(RegistryUtil.IsKeyExist(Ver1Key, Root));
            Assert.True(RegistryUtil.IsKeyExist(ParentKey + @"\Other", Root));
        }
    }
}
