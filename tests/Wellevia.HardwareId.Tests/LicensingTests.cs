/*
 * Tests the licence provider's check, its storage, its RSA signature check and its payload reader.
 * The storage tests write real files under common application data and beside the program's
 * assembly, and a key under the current user's registry, so the fixture clears all of these before
 * and after each test. The payload tests build blobs in the layout the reader expects: an Int32
 * signature length, the signature bytes, then UTF-16 name|value pairs.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Hardware;
using Licensing;
using Microsoft.Win32;
using Xunit;
using LicenseData = Licensing.ResourceLicenseProvider.LicenseData;
using LicenseLoader = Licensing.ResourceLicenseProvider.LicenseLoader;

namespace Wellevia.HardwareId.Tests
{
    // The check and the storage share the stored files and registry keys, so they run in one class,
    // one at a time; each test starts and ends with nothing stored.
    public class LicenseCheckAndStorageTests : IDisposable
    {
        // A type from the program's assembly, as LicenseManager hands it on; App itself needs WPF.
        static readonly Type ProgramType = typeof(HardwareDevice);

        static string InCommonData(string name)
        {
            // The parts are joined by plain concatenation, so the separators come from DataFolder
            // itself.
            return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + ResourceLicenseProvider.LicensePaths.DataFolder + name;
        }

        static string BesideProgram(string name)
        {
            return Path.Combine(Path.GetDirectoryName(ProgramType.Assembly.Location), name);
        }

        public LicenseCheckAndStorageTests()
        {
            // xUnit creates a new instance for each test, so clearing here also removes anything
            // an earlier or aborted run left behind.
            Dispose();
        }

        public void Dispose()
        {
            foreach (string name in new[] { ResourceLicenseProvider.DefaultLicenseName, ResourceLicenseProvider.ProductName })
            {
                // File.Delete raises no error for a missing file, so the cleanup also runs when
                // nothing is stored.
                File.Delete(InCommonData(name));
                File.Delete(BesideProgram(name));
            }
            // TrimEnd drops the trailing backslash that lets names be appended to the path.
            // Passing false keeps DeleteSubKeyTree from throwing when the key is absent.
            Registry.CurrentUser.DeleteSubKeyTree(ResourceLicenseProvider.LicensePaths.RegistryPath.TrimEnd('\\'), false);
        }

        [Fact]
        public void CheckRefusesWhenNothingIsStoredAndWhenTheSignatureDoesNotVerify()
        {
            ResourceLicenseProvider provider = new ResourceLicenseProvider();
            // The last argument is allowExceptions, yet a missing licence is still expected to
            // give null rather than throw.
            Assert.Null(provider.GetLicense(LicenseManager.CurrentContext, ProgramType, null, true));

            // A 128-byte signature of zeros, the length a 1024-bit RSA signature has, so the blob
            // is well formed but its signature is expected to fail.
            LicenseData unsigned = new LicenseData { Revision = 1, License = PayloadTests.Blob(new byte[128], "CPU|c") };
            // It is encrypted with the provider's own key and IV, so decryption succeeds and the
            // refusal below has to come from the signature.
            ResourceLicenseProvider.WriteLicenseFile(Path.GetDirectoryName(BesideProgram("")), ResourceLicenseProvider.DefaultLicenseName,
                unsigned.Encrypt(ResourceLicenseProvider.EncryptionKey, ResourceLicenseProvider.InitializationVector));
            Assert.Null(provider.GetLicense(LicenseManager.CurrentContext, ProgramType, null, true));
        }

        [Fact]
        public void SavedLicenceLoadsBackEverywhereAndTheHighestRevisionWins()
        {
            LicenseData older = new LicenseData { Revision = 1, License = new byte[] { 9 } };
            // Revision 1 is saved under the product name. Revision 2 is then saved with the flag
            // set and no name, and every load below expects revision 2.
            ResourceLicenseProvider.SaveLicense(ref older, ProgramType, false, ResourceLicenseProvider.ProductName);
            LicenseData newer = new LicenseData { Revision = 2, License = new byte[] { 1, 2, 3 } };
            ResourceLicenseProvider.SaveLicense(ref newer, ProgramType, true, null);

            LicenseData loaded = null;
            // Starting from null, LoadLicense has to return the highest revision among the stored
            // copies.
            ResourceLicenseProvider.LoadLicense(ref loaded, null, true);
            Assert.Equal(2, loaded.Revision);
            Assert.Equal(new byte[] { 1, 2, 3 }, loaded.License);

            // The load starts from the older licence and must still replace it, so a lower
            // revision already in hand never hides a newer stored one.
            loaded = older;
            ResourceLicenseProvider.LoadFromAssemblyFolder(ref loaded, ProgramType, null);
            Assert.Equal(new byte[] { 1, 2, 3 }, loaded.License);

            // This is the registry value under the product name. Decrypting it shows that the
            // newer save overwrote the copy stored there.
            string key = ResourceLicenseProvider.LicensePaths.RegistryPath + ResourceLicenseProvider.ProductName + StringTable.LicenseSettings.GetString(406);
            using (RegistryKey stored = Registry.CurrentUser.OpenSubKey(key))
                loaded.Decrypt((string)stored.GetValue(StringTable.LicenseSettings.GetString(466)), ResourceLicenseProvider.EncryptionKey, ResourceLicenseProvider.InitializationVector);
            Assert.Equal(2, loaded.Revision);
        }
    }

    public class SignatureTests
    {
        [Fact]
        public void VerifySignatureAcceptsOnlyTheSignedBodyUnderItsKey()
        {
            // UTF-16 bytes, the same encoding the payload blobs use.
            byte[] body = Encoding.Unicode.GetBytes("CPU|c");
            using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(1024))
            {
                // SignData here uses PKCS#1 v1.5 padding over a SHA-1 hash. Only the public
                // modulus and exponent are exported.
                byte[] signature = rsa.SignData(body, "SHA1");
                RSAParameters key = rsa.ExportParameters(false);
                // The key size is given in bits, and the key parts go in wrapped as ByteSource.
                ResourceLicenseProvider.ValidationState state = new ResourceLicenseProvider.ValidationState(1024);
                state.Modulus = new ResourceLicenseProvider.ByteSource(key.Modulus);
                state.Exponent = new ResourceLicenseProvider.ByteSource(key.Exponent);

                Assert.True(ResourceLicenseProvider.VerifySignature(state, body, signature));
                // A null state is expected to give false, not an exception.
                Assert.False(ResourceLicenseProvider.VerifySignature(null, body, signature));
                // Flipping a single bit of the body has to break verification.
                body[0] ^= 1;
                Assert.False(ResourceLicenseProvider.VerifySignature(state, body, signature));
            }
        }

        [Fact]
        public void ValidateRefusesATruncatedBlob()
        {
            // Two bytes can't even hold the Int32 length prefix, so Validate must refuse the blob
            // instead of reading past its end.
            Assert.False(LicenseLoader.Validate(new byte[] { 128, 0 }));
        }
    }

    public class PayloadTests
    {
        // A licence blob: the Int32 signature length, the signature, then the UTF-16 payload.
        internal static byte[] Blob(byte[] signature, string payload)
        {
            // BinaryWriter writes the Int32 length little-endian.
            MemoryStream blob = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(blob);
            writer.Write(signature.Length);
            writer.Write(signature);
            writer.Write(Encoding.Unicode.GetBytes(payload));
            return blob.ToArray();
        }

        static string Text(string text)
        {
            // Options and CustomFields values are Base64 of UTF-16 text, so they can carry pipes
            // and spaces.
            return Convert.ToBase64String(Encoding.Unicode.GetBytes(text));
        }

        [Fact]
        public void ReadLicenseFillsFlagsNumbersTextDateAndCustomFields()
        {
            LicenseLoader reader = new LicenseLoader();
            // The Options value " trial " is expected to come back trimmed. 20270115 is read as
            // year, month, day. The CustomFields text decodes into pairs in the same pipe format.
            Assert.True(reader.ReadLicense(Blob(new byte[] { 7, 7 }, "CPU|c|HDD|x|Interval|30|Options|" + Text(" trial ")
                + "|USR_VIRTUALBOX_CHECKDATE|20270115|CustomFields|" + Text("Seats|5|Owner|Ann"))));
            // CPU with the value c sets its flag, while HDD with x leaves its flag false.
            Assert.True(reader.fEJTjy8AFV);
            Assert.False(reader.KriTiYEqpI);
            Assert.Equal(30, reader.BPLTwJg5bl);
            Assert.Equal("trial", reader.h0STScxDIo);
            Assert.Equal(new DateTime(2027, 1, 15), reader.CEQlTgXpJf);
            Assert.Equal("5", reader.UfKlx81nhZ["Seats"]);
            Assert.Equal("Ann", reader.UfKlx81nhZ["Owner"]);
        }

        [Fact]
        public void AVirtualMachineFlagClearsTheCurrentVirtualBoxFlagAndAMalformedPayloadIsRefused()
        {
            LicenseLoader reader = new LicenseLoader();
            Assert.True(reader.ReadLicense(Blob(new byte[0], "USR_VIRTUALBOX_CURRENT|c")));
            Assert.True(reader.kGol29adrN);
            // The same reader is used again: adding USR_QEMU clears the VirtualBox flag, so the
            // flag is not kept from the previous read.
            Assert.True(reader.ReadLicense(Blob(new byte[0], "USR_VIRTUALBOX_CURRENT|c|USR_QEMU|c")));
            Assert.False(reader.kGol29adrN);

            // A non-numeric Interval makes ReadLicense return false.
            Assert.False(reader.ReadLicense(Blob(new byte[0], "Interval|thirty")));
        }
    }
}
