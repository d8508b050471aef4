/*
 * Checks RegistryUtil against a scratch key under HKCU that Dispose deletes after every test.
 * Writes, reads and deletes return a uint code that is 0 on success, and the tests pin down which
 * nonzero codes come back for a wrong value type, a missing value and a missing key. They also fix
 * that name lists are null for a missing key and empty for an empty one, and that the trailing
 * false argument reads and writes the 64-bit view.
 */
using System;
using System.Linq;
using MeldeNo;
using Xunit;

namespace Tests
{
    /// <summary>RegistryUtil's rules, under a key of the tests' own in HKCU.</summary>
    public class RegistryUtilTests : IDisposable
    {
        private const string Key = @"Software\MeldeNoTests";
        private const RegistryUtil.RootKey Root = RegistryUtil.RootKey.HKCU;

        public void Dispose()
        {
            RegistryUtil.DeleteSubKeyTree(Key, Root);
        }

        [Fact]
        public void WrittenValuesReadBackWithTheirTypes()
        {
            // Key\A does not exist yet, so SetValue must create the subkey on its way.
            Assert.Equal(0u, RegistryUtil.SetValue(Key + @"\A", "Path", "/opt/x", Root));
            Assert.Equal(0u, RegistryUtil.SetValue(Key + @"\A", "Count", 7, Root));

            string path = null;
            int count = 0;
            Assert.Equal(0u, RegistryUtil.GetValue(Key + @"\A", "Path", ref path, Root));
            Assert.Equal(0u, RegistryUtil.GetValue(Key + @"\A", "Count", ref count, Root));
            Assert.Equal("/opt/x", path);
            Assert.Equal(7, count);
            Assert.True(RegistryUtil.IsKeyExist(Key + @"\A", Root));
            // Subkey names are compared ignoring case.
            Assert.Equal(new[] { "A" }, RegistryUtil.GetSubKeyNames(Key, Root), StringComparer.OrdinalIgnoreCase);
            // The order of value names is not fixed, so they are sorted before comparing.
            Assert.Equal(new[] { "Count", "Path" }, RegistryUtil.GetValueNames(Key + @"\A", Root).OrderBy(n => n));
        }

        [Fact]
        public void ReadingFailuresGiveTheirErrorCodes()
        {
            RegistryUtil.SetValue(Key, "Path", "/opt/x", Root);

            int count = 5;
            // Reading the string value into an int gives 87 and resets the target from 5 to 0.
            Assert.Equal(87u, RegistryUtil.GetValue(Key, "Path", ref count, Root));
            Assert.Equal(0, count);

            string path = "untouched";
            // A missing key gives 1627 and leaves the ref argument as it was.
            Assert.Equal(1627u, RegistryUtil.GetValue(Key + @"\Missing", "Path", ref path, Root));
            Assert.Equal("untouched", path);
            Assert.False(RegistryUtil.IsKeyExist(Key + @"\Missing", Root));
        }

        [Fact]
        public void NamesAreNullForAMissingKeyAndEmptyForAnEmptyOne()
        {
            // The returned key is disposed at once; only the empty subkey is needed.
            RegistryUtil.CreateSubKey(Key + @"\Empty", Root, true).Dispose();

            Assert.Null(RegistryUtil.GetSubKeyNames(Key + @"\Missing", Root));
            Assert.Null(RegistryUtil.GetValueNames(Key + @"\Missing", Root));
            Assert.Empty(RegistryUtil.GetSubKeyNames(Key + @"\Empty", Root));
            Assert.Empty(RegistryUtil.GetValueNames(Key + @"\Empty", Root));
        }

        [Fact]
        public void DeleteValueRemovesTheValueAndNeedsTheKey()
        {
            RegistryUtil.SetValue(Key, "Path", "/opt/x", Root);

            Assert.Equal(0u, RegistryUtil.DeleteValue(Key, "Path", Root));
            string path = null;
            // A removed value also gives 87, the same code as the type mismatch above.
            Assert.Equal(87u, RegistryUtil.GetValue(Key, "Path", ref path, Root));
            // Deleting a value from a missing key gives 1627, as reading does.
            Assert.Equal(1627u, RegistryUtil.DeleteValue(Key + @"\Missing", "Path", Root));
        }

        [Fact]
        public void DeleteSubKeyRefusesAKeyWithSubkeysWhileDeleteSubKeyTreeRemovesIt()
        {
            RegistryUtil.SetValue(Key + @"\Parent\Child", "Path", "/opt/x", Root);

            // DeleteSubKey fails with a nonzero code on a key that has subkeys and leaves the
            // child in place.
            Assert.NotEqual(0u, RegistryUtil.DeleteSubKey(Key + @"\Parent", Root));
            Assert.True(RegistryUtil.IsKeyExist(Key + @"\Parent\Child", Root));

            Assert.Equal(0u, RegistryUtil.DeleteSubKeyTree(Key + @"\Parent", Root));
            Assert.False(RegistryUtil.IsKeyExist(Key + @"\Parent", Root));
            // Deleting a key that is already gone still returns 0.
            Assert.Equal(0u, RegistryUtil.DeleteSubKey(Key + @"\Parent", Root));
        }

        [Fact]
        public void The64BitViewIsWrittenAndReadWithoutRedirection()
        {
            Assert.Equal(0u, RegistryUtil.SetValue(Key, "Path", "/opt/x64", Root, false));

            string path = null;
            Assert.Equal(0u, RegistryUtil.GetValue(Key, "Path", ref path, Root, false));
            Assert.Equal("/opt/x64", path);
            // Opening the key directly in the 64-bit view confirms the value really lies there.
            using (var key = RegistryUtil.OpenSubKey(Key, Root, false, false))
            {
                Assert.Equal("/opt/x64", key.GetValue("Path"));
            }
            // Dispose only clears the default view, so the 64-bit copy is removed here.
            Assert.Equal(0u, RegistryUtil.DeleteSubKeyTree(Key, Root, false));
            Assert.False(RegistryUtil.IsKeyExist(Key, Root, false));
        }
    }
}
