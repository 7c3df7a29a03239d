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
        internal static void LoadFromAssemblyFolder(ref ResourceLicenseProvider.LicenseData e, Type o, string p)
        {
            try
            {
                string text_ = ResourceLicenseProvider.DefaultLicenseName;
                if (p != null)
                    if (p.Length > 0)
                        text_ = p;
                if (StringTable.LicenseSettings.GetAssemblyPath(o.Assembly).ToString().Length > 0)
                    if (File.Exists(StringTable.LicenseSettings.GetAssemblyPath(o.Assembly).ToString()))
                    {
                        ResourceLicenseProvider.LicenseData ee = new ResourceLicenseProvider.LicenseData();
                        string a = ResourceLicenseProvider.ReadLicenseFile(System.IO.Path.GetDirectoryName(StringTable.LicenseSettings.GetAssemblyPath(o.Assembly).ToString()), text_);
                        if (a != null)
                            if (a.Length > 0)
                            {
                                ee.Decrypt(a, ResourceLicenseProvider.EncryptionKey, ResourceLicenseProvider.InitializationVector);
                                if (e == null)
                                    e = ee;
                                if (ee.Revision > e.Revision)
                                    e = ee;
                            }
                    }
            }
            catch { }
        }
        internal static void LoadLicense(ref ResourceLicenseProvider.LicenseData e, string o, bool p)
        {
            ResourceLicenseProvider.LoadFromCommonData(ref e, o, ResourceLicenseProvider.DefaultLicenseName);
            if (p)
                ResourceLicenseProvider.LoadFromCommonData(ref e, o, ResourceLicenseProvider.ProductName);
        }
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
                    ee.Decrypt(Encoding.Unicode.GetString(ResourceLicenseProvider.ReadFileBytes(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + text_ + p)), ResourceLicenseProvider.EncryptionKey, ResourceLicenseProvider.InitializationVector);
                    if (e == null)
                        e = ee;
                    if (ee.Revision > e.Revision)
                        e = ee;
                }
            }
            catch { }
        }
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

                if (StringTable.LicenseSettings.GetAssemblyPath(o.Assembly).ToString().Length > 0)
                    if (File.Exists(StringTable.LicenseSettings.GetAssemblyPath(o.Assembly).ToString()))
                        ResourceLicenseProvider.WriteLicenseFile(System.IO.Path.GetDirectoryName(StringTable.LicenseSettings.GetAssemblyPath(o.Assembly).ToString()), text_, e.Encrypt(ResourceLicenseProvider.EncryptionKey, ResourceLicenseProvider.InitializationVector));
            }
            catch { }
            try
            {
                System.IO.FileStream fileStream_ = new FileStream(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + LicensePaths.DataFolder + text_, FileMode.Create, FileAccess.ReadWrite);
                Byte[] buf = Encoding.Unicode.GetBytes(e.Encrypt(EncryptionKey, InitializationVector).ToString());
                fileStream_.Write(buf, 0, buf.Length);
                fileStream_.Close();
            }
            catch { }
        }
    }
}
