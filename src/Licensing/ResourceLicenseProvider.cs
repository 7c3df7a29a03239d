/*
 * Finds, checks and stores a licence for a licensed type through the .NET LicenseProvider hook.
 * GetLicense records the type in checkedType and runs hd53MfAmsl. That method gathers candidate
 * licences from files under CommonApplicationData and from a file beside the type's assembly,
 * keeping the one with the highest Revision. The winner must pass LicenseLoader.Validate and
 * ReadLicense. It is then written back to registry values under the current user, beside the
 * assembly and to the common data folder, each copy being the base64 text from
 * LicenseData.Encrypt. Read and write errors fall into empty catches, so an unreachable location
 * simply contributes nothing.
 */
using System;
using System.Text;
using System.IO;
using System.Management;

using System.Resources;
using System.Reflection;
using System.Security;

namespace Licensing
{
    [System.ComponentModel.DesignTimeVisible(false)]
    partial class ResourceLicenseProvider : System.ComponentModel.LicenseProvider
    {
        /// <summary>
        /// Reads the file named p, or DefaultLicenseName when p is null or empty, from the folder
        /// of o's assembly. A file that is absent, unreadable or fails to decrypt leaves e
        /// unchanged. A null o makes o.Assembly throw, which is caught, so nothing is read.
        /// </summary>
        internal static void LoadFromAssemblyFolder(ref ResourceLicenseProvider.LicenseData e, Type o, string p)
        {
            try
            {
                string text_ = ResourceLicenseProvider.DefaultLicenseName;
                if (p != null)
                    if (p.Length > 0)
                        text_ = p;
                // The path must be non-empty and name an existing file, so GetDirectoryName then
                // yields the folder that holds the assembly.
                if (StringTable.LicenseSettings.GetAssemblyPath(o.Assembly).ToString().Length > 0)
                    if (File.Exists(StringTable.LicenseSettings.GetAssemblyPath(o.Assembly).ToString()))
                    {
                        ResourceLicenseProvider.LicenseData ee = new ResourceLicenseProvider.LicenseData();
                        string a = ResourceLicenseProvider.ReadLicenseFile(System.IO.Path.GetDirectoryName(StringTable.LicenseSettings.GetAssemblyPath(o.Assembly).ToString()), text_);
                        if (a != null)
                            if (a.Length > 0)
                            {
                                ee.Decrypt(a, ResourceLicenseProvider.EncryptionKey, ResourceLicenseProvider.InitializationVector);
                                // When e is null it takes ee, and the next test (equal revisions)
                                // is false. Otherwise only a strictly higher revision wins: e at 3
                                // and a file at 5 gives 5, while a file at 3 keeps the earlier e.
                                if (e == null)
                                    e = ee;
                                if (ee.Revision > e.Revision)
                                    e = ee;
                            }
                    }
            }
            catch { }
        }
        /// <summary>
        /// The default-name file is read first and the ProductName file second. On equal revisions
        /// the first one loaded stays.
        /// </summary>
        internal static void LoadLicense(ref ResourceLicenseProvider.LicenseData e, string o, bool p)
        {
            ResourceLicenseProvider.LoadFromCommonData(ref e, o, ResourceLicenseProvider.DefaultLicenseName);
            if (p)
                ResourceLicenseProvider.LoadFromCommonData(ref e, o, ResourceLicenseProvider.ProductName);
        }
        /// <summary>
        /// The path is CommonApplicationData, folder and name joined by plain concatenation, so a
        /// non-null o must begin and end with a separator. The default DataFolder is a single
        /// separator, giving for example "C:\ProgramData" + "\" + "HardwareId.lic".
        /// </summary>
        internal static void LoadFromCommonData(ref ResourceLicenseProvider.LicenseData e, string o, string p)
        {
            try
            {
                string text_ = ResourceLicenseProvider.LicensePaths.DataFolder;
                if (o != null)
                    text_ = o;
                if (File.Exists(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + text_ + p))
                {
                    ResourceLicenseProvider.LicenseData ee = new ResourceLicenseProvider.LicenseData();
                    // The file holds the UTF-16 bytes of the base64 text, so it is decoded with
                    // Encoding.Unicode before Decrypt.
                    ee.Decrypt(Encoding.Unicode.GetString(ResourceLicenseProvider.ReadFileBytes(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + text_ + p)), ResourceLicenseProvider.EncryptionKey, ResourceLicenseProvider.InitializationVector);
                    if (e == null)
                        e = ee;
                    if (ee.Revision > e.Revision)
                        e = ee;
                }
            }
            catch { }
        }
        /// <summary>
        /// Writes e to up to four stores, each in its own try, so a failure in one does not stop
        /// the rest. q chooses the key and file name the same way p does in LoadFromAssemblyFolder,
        /// and p adds a copy under ProductName.
        /// </summary>
        internal static void SaveLicense(ref ResourceLicenseProvider.LicenseData e, Type o, bool p, string q)
        {
            string text_ = ResourceLicenseProvider.DefaultLicenseName;
            if (q != null)
                if (q.Length > 0)
                    text_ = q;
            if (p)
            {
                try
                {
                    string rp_ = ResourceLicenseProvider.LicensePaths.RegistryPath;
                    string sk_ = ResourceLicenseProvider.ProductName + StringTable.LicenseSettings.GetString(406);
                    Microsoft.Win32.RegistryKey r = Microsoft.Win32.Registry.CurrentUser;
                    // The key is opened read-only just to test whether it exists, created if
                    // missing, then reopened writable. Only the writable handle receives the
                    // value.
                    Microsoft.Win32.RegistryKey t = r.OpenSubKey(rp_ + sk_, false);
                    if (t == null)
                    {
                        r = Microsoft.Win32.Registry.CurrentUser;
                        t = r.CreateSubKey(rp_ + sk_);
                    }
                    r = Microsoft.Win32.Registry.CurrentUser;
                    t = r.OpenSubKey(rp_ + sk_, true);

                    if (t != null)
                    {
                        string vl_ = e.Encrypt(EncryptionKey, InitializationVector).ToString();
                        t.SetValue(StringTable.LicenseSettings.GetString(466), vl_);
                        t.Close();
                    }
                }
                catch { }
            }

            try
            {
                string rp_ = ResourceLicenseProvider.LicensePaths.RegistryPath;
                string sk_ = text_ + StringTable.LicenseSettings.GetString(406);
                Microsoft.Win32.RegistryKey r = Microsoft.Win32.Registry.CurrentUser;
                Microsoft.Win32.RegistryKey t = r.OpenSubKey(rp_ + sk_, false);
                if (t == null)
                {
                    r = Microsoft.Win32.Registry.CurrentUser;
                    t = r.CreateSubKey(rp_ + sk_);
                }

                r = Microsoft.Win32.Registry.CurrentUser;
                t = r.OpenSubKey(rp_ + sk_, true);

                if (t != null)
                {
                    string vl_ = e.Encrypt(ResourceLicenseProvider.EncryptionKey, ResourceLicenseProvider.InitializationVector).ToString();
                    t.SetValue(StringTable.LicenseSettings.GetString(466), vl_);
                    t.Close();
                }

            }
            catch { }
            try
            {

                // This uses the same existence test as LoadFromAssemblyFolder, so the file written
                // here is the one that method reads.
                if (StringTable.LicenseSettings.GetAssemblyPath(o.Assembly).ToString().Length > 0)
                    if (File.Exists(StringTable.LicenseSettings.GetAssemblyPath(o.Assembly).ToString()))
                        ResourceLicenseProvider.WriteLicenseFile(System.IO.Path.GetDirectoryName(StringTable.LicenseSettings.GetAssemblyPath(o.Assembly).ToString()), text_, e.Encrypt(ResourceLicenseProvider.EncryptionKey, ResourceLicenseProvider.InitializationVector));
            }
            catch { }
            try
            {
                // FileMode.Create truncates any existing file. This always targets
                // LicensePaths.DataFolder, whatever folder a caller passes to LoadFromCommonData.
                System.IO.FileStream fileStream_ = new FileStream(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + LicensePaths.DataFolder + text_, FileMode.Create, FileAccess.ReadWrite);
                Byte[] buf = Encoding.Unicode.GetBytes(e.Encrypt(EncryptionKey, InitializationVector).ToString());
                fileStream_.Write(buf, 0, buf.Length);
                fileStream_.Close();
            }
            catch { }
        }

        internal const string DefaultLicenseName = "HardwareId.lic";
        internal const string ProductName = "HardwareId";
        /// <summary>
        /// One key and IV serve every Encrypt and Decrypt here, so a stored copy decrypts only with
        /// the pair it was written with. The 32-byte key is a 256-bit Rijndael key, and the 16-byte
        /// IV matches the default 128-bit block.
        /// </summary>
        internal static readonly byte[] EncryptionKey = new byte[32]; // placeholder
        internal static readonly byte[] InitializationVector = new byte[16]; // placeholder

        // Set when the check accepts a licence.
        static bool rbhd3cwqmC;
        // The licensed type that GetLicense was handed: the licence file lies beside its assembly.
        static Type checkedType;

        /// <summary>
        /// Returns the shared LicenseRecord.Instance when the check passes and null otherwise.
        /// context, instance and allowExceptions are not consulted.
        /// </summary>
        public override System.ComponentModel.License GetLicense(System.ComponentModel.LicenseContext context, Type type, object instance, bool allowExceptions)
        {
            checkedType = type;
            // Passing true makes the ProductName file a candidate too.
            if (ResourceLicenseProvider.hd53MfAmsl(true))
                return ResourceLicenseProvider.LicenseRecord.Instance;
            return null;
        }
        // The check: loads the newest stored licence, verifies its signature and reads it; an
        // accepted licence is written back everywhere and kept in LicenseRecord.Instance.
        internal static bool hd53MfAmsl(bool p)
        {
            ResourceLicenseProvider.LicenseData e = null;
            ResourceLicenseProvider.LoadLicense(ref e, null, p);
            // The assembly-folder copy is loaded last, so it replaces the common-data choice only
            // with a strictly higher revision.
            ResourceLicenseProvider.LoadFromAssemblyFolder(ref e, checkedType, null);
            if (e == null || !LicenseLoader.Validate(e.License))
                return false;
            LicenseLoader reader = new LicenseLoader();
            if (!reader.ReadLicense(e.License))
                return false;
            // A null name means DefaultLicenseName, and true adds the ProductName copy. The
            // revision is unchanged, so every store ends up holding the accepted copy.
            ResourceLicenseProvider.SaveLicense(ref e, checkedType, true, null);
            ResourceLicenseProvider.LicenseRecord.Instance = new ResourceLicenseProvider.LicenseRecord(e.License, reader);
            // Nothing here resets rbhd3cwqmC when a later check fails.
            rbhd3cwqmC = true;
            return true;
        }

        internal static class LicensePaths
        {
            // Stands between CommonApplicationData and the file name: the file lies in that folder.
            internal static readonly string DataFolder = Path.DirectorySeparatorChar.ToString();
            /// <summary>
            /// This is relative to HKEY_CURRENT_USER. The trailing backslash lets SaveLicense
            /// append the subkey name directly.
            /// </summary>
            internal const string RegistryPath = @"Software\Wellevia\";
        }

        // The text of a licence file, or null when there is none.
        internal static string ReadLicenseFile(string folder, string name)
        {
            string path = System.IO.Path.Combine(folder, name);
            if (!File.Exists(path))
                return null;
            // The bytes are decoded as UTF-16 little-endian, matching how WriteLicenseFile and
            // SaveLicense encode them.
            return Encoding.Unicode.GetString(ResourceLicenseProvider.ReadFileBytes(path));
        }
        internal static void WriteLicenseFile(string folder, string name, string text)
        {
            // WriteAllBytes replaces any existing file of that name.
            File.WriteAllBytes(System.IO.Path.Combine(folder, name), Encoding.Unicode.GetBytes(text));
        }
        internal static byte[] ReadFileBytes(string path)
        {
            return File.ReadAllBytes(path);
        }

        /// <summary>
        /// A stored licence: its revision and its signed blob, kept as base64 text of the
        /// Rijndael (CBC) encryption of the Int32 revision followed by the blob.
        /// </summary>
        internal class LicenseData
        {
            internal int Revision;
            internal byte[] License;

            internal void Decrypt(string text, byte[] key, byte[] iv)
            {
                byte[] cipherText = Convert.FromBase64String(text);
                byte[] plain;
                // Rijndael.Create defaults to CBC with PKCS7 padding. A wrong key or corrupt text
                // usually fails the padding check and throws CryptographicException, which the
                // callers' catches absorb.
                using (System.Security.Cryptography.SymmetricAlgorithm cipher = System.Security.Cryptography.Rijndael.Create())
                    plain = cipher.CreateDecryptor(key, iv).TransformFinalBlock(cipherText, 0, cipherText.Length);
                // The first four bytes hold the revision in machine byte order, as Encrypt writes
                // them. With a 20-byte plaintext the revision comes from bytes 0 to 3 and License
                // gets the other 16.
                Revision = BitConverter.ToInt32(plain, 0);
                // A plaintext shorter than 4 bytes makes BitConverter throw. Exactly 4 bytes gives
                // an empty License.
                License = new byte[plain.Length - 4];
                Array.Copy(plain, 4, License, 0, License.Length);
            }
            internal string Encrypt(byte[] key, byte[] iv)
            {
                // As an example, revision 2 and a 10-byte License give 14 plain bytes. Padding
                // brings that to 16, and its base64 form is 24 characters. A null License throws
                // here.
                byte[] plain = new byte[4 + License.Length];
                BitConverter.GetBytes(Revision).CopyTo(plain, 0);
                License.CopyTo(plain, 4);
                using (System.Security.Cryptography.SymmetricAlgorithm cipher = System.Security.Cryptography.Rijndael.Create())
                    return Convert.ToBase64String(cipher.CreateEncryptor(key, iv).TransformFinalBlock(plain, 0, plain.Length));
            }
        }
    }
}
