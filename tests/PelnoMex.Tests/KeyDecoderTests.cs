using System;
using Microsoft.Win32;
using Xunit;
using static PelnoMex.Methods.Windows.GetMachineInfo.KeyDecoder;

namespace PelnoMex.Tests {
    [Collection("Registry")]
    public class KeyDecoderTests {
        // Bytes 52 to 66 of a DigitalProductId hold the key; byte 66 of the newer layout carries a flag in
        // bit 3. Mono's registry keeps the array it is given, so the tests store copies.
        public static byte[] DigitalProductId(params byte[] key) {
            var digitalProductId = new byte[164];
            Array.Copy(key, 0, digitalProductId, 52, key.Length);
            return digitalProductId;
        }

        public static readonly byte[] UpToWindows7Id = DigitalProductId(0xC3, 0xAA, 0xBF, 0xA6, 0x5B, 0xBA, 0x18, 0xB8, 0x87, 0x8E, 0x89, 0xD2, 0x4E, 0xD8, 0x00);
        public static readonly byte[] Windows8AndUpId = DigitalProductId(0xEC, 0x0C, 0x00, 0x00, 0x00, 0x00, 0xA8, 0xD2, 0x7B, 0x6E, 0x89, 0x81, 0x4F, 0x6D, 0x09);

        /// <summary>
        /// GetWindowsProductKeyFromRegistry picks the layout from the OS version, which under Mono is the
        /// kernel's: the key read through the registry is one of the two layouts' decodings of the same bytes.
        /// </summary>
        internal static void AssertKeyOfRegistryValue(byte[] digitalProductId, string key) {
            Assert.Contains(key, new[] {
                GetWindowsProductKeyFromDigitalProductId((byte[])digitalProductId.Clone(), DigitalProductIdVersion.UpToWindows7),
                GetWindowsProductKeyFromDigitalProductId((byte[])digitalProductId.Clone(), DigitalProductIdVersion.Windows8AndUp)
            });
        }

        [Fact]
        public void DecodesBothDigitalProductIdLayouts() {
            Assert.Equal("FJ82H-XT6CR-J8D7P-XQJJ2-GPDD4", GetWindowsProductKeyFromDigitalProductId((byte[])UpToWindows7Id.Clone(), DigitalProductIdVersion.UpToWindows7));
            Assert.Equal("VK7JG-NPHTM-C97JM-9MPGT-3V66T", GetWindowsProductKeyFromDigitalProductId((byte[])Windows8AndUpId.Clone(), DigitalProductIdVersion.Windows8AndUp));
        }

        [Fact]
        public void ReadsTheKeyFromTheRegistry() {
            using (var key = Registry.LocalMachine.CreateSubKey("SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion")) {
                key.DeleteValue("DigitalProductId", false);
                Assert.Equal("Failed to get DigitalProductId from registry", GetWindowsProductKeyFromRegistry());

                key.SetValue("DigitalProductId", Windows8AndUpId.Clone(), RegistryValueKind.Binary);
                AssertKeyOfRegistryValue(Windows8AndUpId, GetWindowsProductKeyFromRegistry());
            }
        }
    }
}
