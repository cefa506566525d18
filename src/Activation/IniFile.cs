/*
 * Reads and writes INI values through the kernel32 profile functions and, in MachineIdentity,
 * builds a machine key from hardware identifiers, DES-encrypts and decrypts text, and stores and
 * checks a license key under HKEY_LOCAL_MACHINE. BuildMachineKey reads a setting from an INI file
 * beside the executable to choose between two hardware sources, hashing one of them with MD5.
 * ValidateLicense loads the registry value, rebuilds candidate codes for i from 1 to 10 from
 * values held in ConfigLoader.Session, and reports the outcome through Session.rx, because every
 * return it makes is true. InitModuloTable fills the shared static ModuloTable declared at the
 * end.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Diagnostics;

namespace Activation
{
    /// <summary>
    /// 使用INI操作需要
    /// </summary>
    class IniFile
    {
        /// <summary>
        /// WriteValue ignores this call's result, so a failed write is not detected.
        /// </summary>
        [DllImport("kernel32", EntryPoint = "WritePrivateProfileString")]
        private static extern long WritePrivateProfileString(string section, string key, string value, string filePath);
        [DllImport("kernel32", EntryPoint = "GetPrivateProfileString")]
        private static extern int GetPrivateProfileString(string section, string key, string defaultValue, StringBuilder result, int size, string filePath);
        /// <summary>
        /// 读INI文件
        /// </summary>
        public string ReadValue(string section, string key, string filePath)
        {
            try
            {
                // IndexOf searches the whole path rather than only its end, so a path that
                // contains the decoded text anywhere is left unchanged.
                bool missing = filePath.IndexOf(StringDecoder.Decode("*Ūɬͨ")) == -1;
                if (missing)
                {
                    filePath += StringDecoder.Decode("*Ūɬͨ");
                }
                // A key that trims to the decoded comparison value returns before the API is
                // called; a null key throws here and ends in the catch.
                missing = key.Trim() == StringDecoder.Decode("");
                if (missing)
                {
                    return StringDecoder.Decode("");
                }
                // The API truncates any value longer than the 799 characters that fit in this
                // 800-character buffer with its terminator.
                StringBuilder result = new StringBuilder(800);
                // A missing section, key or file makes the API copy the default argument into the
                // buffer, so the method cannot tell an absent entry from a stored one.
                GetPrivateProfileString(section, key, StringDecoder.Decode(""), result, 800, filePath);
                return result.ToString();
            }
            catch
            {
                // Any exception, such as a null filePath or key, ends here.
                return StringDecoder.Decode("");
            }
        }
        /// <summary>
        /// 写INI文件
        /// </summary>
        public bool WriteValue(string section, string key, string value, string filePath)
        {
            try
            {
                bool missing = filePath.IndexOf(StringDecoder.Decode("*Ūɬͨ")) == -1;
                if (missing)
                {
                    filePath += StringDecoder.Decode("*Ūɬͨ");
                }
                // All three inputs are compared after trimming, and any match rejects the write; a
                // null value, key or section throws and the catch returns false.
                missing = value.Trim() == StringDecoder.Decode("") || key.Trim() == StringDecoder.Decode("") || section.Trim() == StringDecoder.Decode("");
                if (missing)
                {
                    return false;
                }
                // The API's own result is not checked, so true means only that the call was made.
                WritePrivateProfileString(section, key, value, filePath);
                return true;
            }
            catch
            {
                return false;
            }
        }
    }

    /// <summary>
    /// 硬盘序列号
    /// </summary>
    class MachineIdentity
    {
        // 获取硬盘信息需要
        [DllImport("kernel32.dll", EntryPoint = "GetVolumeInformation")]
        private static extern int GetVolumeInformation(string rootPath, string volumeName, int volumeNameSize, ref int serialNumber, int maxComponentLength, int fileSystemFlags, string fileSystemName, int fileSystemNameSize);
        /// <summary>
        /// 字符串 MD5后结果
        /// </summary>
        public string ComputeHash(string text)
        {
            System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create();
            // Encoding.Default depends on the runtime and, on .NET Framework, on the system code
            // page, so the same text may hash differently on machines with different settings.
            byte[] hash = md5.ComputeHash(Encoding.Default.GetBytes(text));
            StringBuilder builder = new StringBuilder();
            int i = 0;
            while (i < hash.Length)
            {
                builder.Append(hash[i].ToString(StringDecoder.Decode("zĳ")));
                i++;
            }
            // ToUpper makes the letter case of the hex digits consistent whatever the format
            // string yields.
            return (builder.ToString()).ToUpper();
        }
        /// <summary>
        /// 获取硬盘ID 英文+数字+英文格式
        /// </summary>
        /// <returns></returns>
        private static string GetDiskId()
        {
            try
            {
                System.Management.ManagementClass managementClass = new System.Management.ManagementClass(StringDecoder.Decode(""));
                System.Management.ManagementObject disk = new System.Management.ManagementObject(StringDecoder.Decode(""));
                // Get loads the object's properties; a missing object throws, and a null property
                // makes ToString throw, and both reach the catch.
                disk.Get();
                return disk.GetPropertyValue(StringDecoder.Decode("")).ToString();
            }
            catch
            {
                return StringDecoder.Decode("");
            }
        }
        /// <summary>
        /// 获取CPU序列号 另一个版本 abc123456格式
        /// </summary>
        /// <returns></returns>
        private static string GetCpuId()
        {
            try
            {
                string result = StringDecoder.Decode("");
                System.Management.ManagementClass managementClass = new System.Management.ManagementClass(StringDecoder.Decode(""));
                System.Management.ManagementObjectCollection instances = managementClass.GetInstances();
                using (System.Management.ManagementObjectCollection.ManagementObjectEnumerator enumerator = instances.GetEnumerator())
                {
                    // Each instance overwrites result, so with several instances the last one's
                    // value is returned, and with none the initial decoded value is.
                    while (enumerator.MoveNext())
                    {
                        System.Management.ManagementObject item = (System.Management.ManagementObject)enumerator.Current;
                        result = item.Properties[StringDecoder.Decode("")].Value.ToString();
                    }
                }
                return result;
            }
            catch
            {
                return StringDecoder.Decode("");
            }
        }
        /// <summary>
        /// 生成24位机器码
        /// </summary>
        /// <returns></returns>
        public string BuildMachineKey()
        {
            string source = StringDecoder.Decode("");
            // Only a trimmed INI value of exactly "0" selects the hashed drive-serial branch; any
            // other value, including the default returned when the file or key is absent, takes
            // the else branch.
            bool useDriveSerial = new IniFile().ReadValue(StringDecoder.Decode("iŢɫͯ"), StringDecoder.Decode("oů"), System.Windows.Forms.Application.StartupPath + StringDecoder.Decode("")).Trim() == StringDecoder.Decode("0");
            if (useDriveSerial)
            {
                // The CPU id and drive serial are joined, hashed, and then uppercased again.
                source = GetCpuId() + GetPhysicalDriveSerial();
                string hash = ComputeHash(source);
                source = hash.ToUpper();
            }
            else
            {
                source = GetCpuId() + GetDiskId();
            }
            // The key is the first 24 characters, so source must have at least 24, or Substring
            // throws ArgumentOutOfRangeException, which nothing here catches.
            return source.Substring(0, 24);
        }
        // 兼容VB程序需要
        /// <summary>
        /// 初始化计算机信息码和验证码数组
        /// </summary>
        public static void InitModuloTable()
        {
            // The loop starts at 1, leaving index 0 at its default of 0, which equals 0 % 9
            // anyway; for example, entry 10 becomes 1, 125 becomes 8 and 126 becomes 0.
            for (int i = 1; i < ModuloTable.Length; i++)
            {
                ModuloTable[i] = i % 9;
            }
        }
        /// <summary>
        /// EncryptDes and DecryptDes share this IV, so ciphertext decrypts only with the same IV
        /// and key.
        /// </summary>
        private static byte[] DesIv = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
        /// <summary>
        ///   加密数据   
        /// </summary>
        /// <param name="text"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public string EncryptDes(string text, string key)
        {
            try
            {
                // Only the first 8 characters of key are used, and DES needs exactly 8 key bytes,
                // so a shorter key or non-ASCII characters that encode to more than 8 UTF-8 bytes
                // throw, and the catch returns text unchanged.
                byte[] keyBytes = Encoding.UTF8.GetBytes(key.Substring(0, 8));
                byte[] iv = DesIv;
                byte[] input = Encoding.UTF8.GetBytes(text);
                System.Security.Cryptography.DESCryptoServiceProvider des = new System.Security.Cryptography.DESCryptoServiceProvider();
                System.IO.MemoryStream stream = new System.IO.MemoryStream();
                System.Security.Cryptography.CryptoStream cryptoStream = new System.Security.Cryptography.CryptoStream((System.IO.Stream)stream, des.CreateEncryptor(keyBytes, iv), System.Security.Cryptography.CryptoStreamMode.Write);
                cryptoStream.Write(input, 0, input.Length);
                // FlushFinalBlock pads and writes the last block; without it the final bytes would
                // be missing from stream.
                cryptoStream.FlushFinalBlock();
                return Convert.ToBase64String(stream.ToArray());
            }
            catch
            {
                // On failure the plaintext comes back unchanged instead of ciphertext.
                return text;
            }
        }
        /// <summary>
        ///   解密数据   
        /// </summary>
        /// <param name="text"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public string DecryptDes(string text, string key)
        {
            try
            {
                // Unlike EncryptDes, the whole key is used, so a round trip works only when key
                // already encodes to exactly 8 bytes.
                byte[] keyBytes = Encoding.UTF8.GetBytes(key);
                byte[] iv = DesIv;
                // Text that is not valid Base64 throws FormatException here and ends in the catch.
                byte[] input = Convert.FromBase64String(text);
                System.Security.Cryptography.DESCryptoServiceProvider des = new System.Security.Cryptography.DESCryptoServiceProvider();
                System.IO.MemoryStream stream = new System.IO.MemoryStream();
                System.Security.Cryptography.CryptoStream cryptoStream = new System.Security.Cryptography.CryptoStream((System.IO.Stream)stream, des.CreateDecryptor(keyBytes, iv), System.Security.Cryptography.CryptoStreamMode.Write);
                cryptoStream.Write(input, 0, input.Length);
                // A wrong key or corrupted ciphertext usually fails at the padding check here and
                // throws CryptographicException.
                cryptoStream.FlushFinalBlock();
                return Encoding.UTF8.GetString(stream.ToArray());
            }
            catch (Exception ex)
            {
                string format = StringDecoder.Decode("");
                // Debug.Print is compiled only into DEBUG builds, so release builds just return
                // the fallback.
                System.Diagnostics.Debug.Print(format, text, "***", ex.Message.ToString());
                return StringDecoder.Decode("");
            }
        }
        /// <summary>
        /// 加密，使用默认密钥
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public string EncryptDefault(string text)
        {
            // EncryptDefault and DecryptDefault decode the same literal as their key, so they pair
            // with each other.
            string key = StringDecoder.Decode("");
            return EncryptDes(text, key);
        }
        /// <summary>
        /// 解密，使用默认密钥
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public string DecryptDefault(string text)
        {
            string key = StringDecoder.Decode("");
            return DecryptDes(text, key);
        }
        /// <summary>
        /// 写注册表
        /// </summary>
        public void StoreLicenseKey(string licenseKey)
        {
            try
            {
                // The subkey path is a decoded prefix plus the executing assembly's name, opened
                // writable; writing under HKEY_LOCAL_MACHINE usually needs administrator rights,
                // and the empty catch swallows any denial.
                Microsoft.Win32.RegistryKey registryKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(StringDecoder.Decode("") + System.Reflection.Assembly.GetExecutingAssembly().GetName().Name, true);
                bool missing = registryKey == null;
                if (missing)
                {
                    // When the key is absent it is built under a decoded parent, a decoded child
                    // and then the assembly name; CreateSubKey also opens a subkey that already
                    // exists.
                    registryKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(StringDecoder.Decode(""), true).CreateSubKey(StringDecoder.Decode("")).CreateSubKey(System.Reflection.Assembly.GetExecutingAssembly().GetName().Name);
                }
                // The value name must match the one LoadLicenseKey reads.
                registryKey.SetValue(StringDecoder.Decode("iōɭͤѮ"), licenseKey);
            }
            catch
            {
            }
        }
        /// <summary>
        /// 读注册表
        /// </summary>
        public string LoadLicenseKey()
        {
            try
            {
                Microsoft.Win32.RegistryKey registryKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(StringDecoder.Decode("") + System.Reflection.Assembly.GetExecutingAssembly().GetName().Name, true);
                bool found = registryKey != null;
                if (found)
                {
                    // GetValue returns the decoded default when the value is absent.
                    string value = ((Microsoft.Win32.RegistryKey)registryKey).GetValue(StringDecoder.Decode("iōɭͤѮ"), (object)StringDecoder.Decode("")).ToString();
                    // Only a stored value of exactly 66 characters is accepted; ValidateLicense
                    // relies on this length when it takes Substring(1, 8).
                    found = value.Length == 66;
                    if (found)
                    {
                        return value;
                    }
                    else
                    {
                        return StringDecoder.Decode("");
                    }
                }
            }
            catch
            {
                return StringDecoder.Decode("");
            }
            // Reached when the registry key itself does not exist.
            return StringDecoder.Decode("");
        }
        /// <summary>
        ///   取得文件的唯一的标识码
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        public static string ComputeFileMd5(string file)
        {
            try
            {
                // FileShare.Read lets other processes keep reading the file while it is hashed.
                System.IO.FileStream stream = new System.IO.FileStream(file, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read);
                System.Security.Cryptography.MD5CryptoServiceProvider md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
                byte[] hash = md5.ComputeHash(stream);
                // BitConverter.ToString gives uppercase hex pairs joined by hyphens, such as
                // "0A-1B-2C".
                string result = BitConverter.ToString(hash);
                result = result.Replace(StringDecoder.Decode(","), StringDecoder.Decode(""));
                return result;
            }
            catch (Exception ex)
            {
                // On failure the exception text is returned, so callers get a string that is not a
                // hash.
                return ex.ToString();
            }

        }
        /// <summary>
        /// 验证注册表里的注册码
        /// </summary>
        /// <returns></returns>
        public bool ValidateLicense()
        {
            string licenseKey = LoadLicenseKey();
            // The double negation sets failed when the loaded key equals the decoded comparison
            // value, which happens when LoadLicenseKey rejects or finds no value.
            bool failed = !(licenseKey != StringDecoder.Decode(""));
            if (failed)
            {
                ConfigLoader.Session.rx = 1;
                return true;
            }
            try
            {
                // licenseKey does not change inside the loop, so ry and rz are the same on every
                // pass and only the seed built from i varies.
                for (int i = 1; i <= 10; i++)
                {
                    ConfigLoader.Session.ry = licenseKey;
                    // rz is the eight characters starting at index 1 of the key.
                    ConfigLoader.Session.rz = ConfigLoader.Session.ry.Substring(1, 8);
                    // For example, with i = 3 and sb = "ABCDEFG", seed is "3ABCDEFG3", and
                    // inserting rz at index 5 gives "3ABCD" + rz + "EFG3"; a seed shorter than 5
                    // characters makes Insert throw.
                    string seed = i + ConfigLoader.Session.sb + i;
                    string plain = seed.Insert(5, ConfigLoader.Session.rz);
                    string cipher = EncryptDes(plain, ConfigLoader.Session.sa);
                    // The || operators short-circuit, so int.Parse runs only when the rebuilt code
                    // matches and sc passes its check; non-numeric rz or sc throws and the catch
                    // sets rx to 1.
                    failed = ConfigLoader.Session.ry != String.Format(StringDecoder.Decode(""), ConfigLoader.Session.rz, cipher)
                        || ConfigLoader.Session.sc == StringDecoder.Decode("")
                        || int.Parse(ConfigLoader.Session.rz) - int.Parse(ConfigLoader.Session.sc) < 0;
                    if (failed)
                    {
                        ConfigLoader.Session.rx = 1;
                        continue;
                    }
                    // A match at pass i stores -i, so a match on the fourth pass gives rx = -4; if
                    // no pass matches, rx stays 1.
                    ConfigLoader.Session.rx = -i;
                    break;
                }
                return true;
            }
            catch
            {
                ConfigLoader.Session.rx = 1;
                return true;
            }
        }
        /// <summary>
        /// 获取U盘或者移动硬盘序列号
        /// </summary>
        /// <returns></returns>
        public static string GetPhysicalDriveSerial()
        {
            try
            {
                string serial = string.Empty;
                int driveIndex = 0;
                // Only the device with index 0 is queried.
                string drivePath = StringDecoder.Decode("") + driveIndex.ToString();
                // Access 0 allows device queries without reading or writing, share mode 3 is read
                // plus write, and creation disposition 3 is OPEN_EXISTING.
                uint handle = NativeMethods.CreateFile(drivePath, 0, 3, 0, 3, 0, 0);
                bool ok = handle != 0;
                if (ok)
                {
                    NativeMethods.StorageQuery query = default(NativeMethods.StorageQuery);
                    uint bytesReturned = 0;
                    // Both fields are set to their zero members, which is the standard query for
                    // the device descriptor.
                    query.Access = NativeMethods.ShareMode.None; query.Mode = NativeMethods.QueryType.Standard;
                    IntPtr buffer = Marshal.AllocHGlobal(1000);
                    int querySize = Marshal.SizeOf(query);
                    // 0x2D1400 is the IOCTL_STORAGE_QUERY_PROPERTY control code; the descriptor
                    // and the strings it points to are written into the 1000-byte buffer.
                    ok = 0 != NativeMethods.DeviceIoControl(handle, 0x2D1400, ref query, Marshal.SizeOf(query), buffer, 1000, ref bytesReturned, 0);
                    if (ok)
                    {
                        NativeMethods.StorageDescriptor descriptor = (NativeMethods.StorageDescriptor)Marshal.PtrToStructure(buffer, typeof(NativeMethods.StorageDescriptor));
                        // SerialNumberOffset is a byte offset from the start of the returned
                        // buffer to an ANSI, null-terminated string.
                        serial = Marshal.PtrToStringAnsi((IntPtr)(buffer.ToInt64() + (int)descriptor.SerialNumberOffset)).Trim();
                    }
                    // The unmanaged buffer and the handle are released on this path before
                    // returning.
                    Marshal.FreeHGlobal(buffer);
                    NativeMethods.CloseHandle((IntPtr)(long)handle);
                }
                return serial;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.Print(StringDecoder.Decode("") + ex.Message);
                return string.Empty;
            }
        }
        public class NativeMethods
        {
            [DllImport("kernel32.dll", EntryPoint = "DeviceIoControl")]
            public static extern int DeviceIoControl(uint device, uint ioControlCode, ref StorageQuery inBuffer, int inBufferSize, IntPtr outBuffer, int outBufferSize, ref uint bytesReturned, int overlapped);
            [DllImport("kernel32.dll", EntryPoint = "CreateFile")]
            public static extern uint CreateFile(string fileName, uint desiredAccess, uint shareMode, int securityAttributes, uint creationDisposition, uint flagsAndAttributes, int templateFile);
            [DllImport("kernel32.dll", EntryPoint = "CloseHandle")]
            public static extern bool CloseHandle(IntPtr handle);
            public enum ShareMode
            {
                None, Read
            }
            public enum QueryType
            {
                Standard, Device,
                Controller,
                Partition
            }
            /// <summary>
            /// Field order follows the query structure passed by reference to DeviceIoControl:
            /// property, query type, then extra parameters.
            /// </summary>
            public struct StorageQuery
            {
                public ShareMode Access; public QueryType Mode;
                public IntPtr Handle;
            }
            public enum StorageProperty
            {
                Unknown = 0x00,
                Vendor = 0x01,
                Product = 0x02,
                Revision = 0x03,
                Serial = 0x04,
                Firmware = 0x05,
                Capacity = 0x06,
                Removable = 0x07,
                Bus = 0x08,
                Other = 0x7F
            }
            /// <summary>
            /// Sequential layout lets Marshal.PtrToStructure read the descriptor from the buffer;
            /// GetPhysicalDriveSerial reads only SerialNumberOffset.
            /// </summary>
            public struct StorageDescriptor
            {
                public uint Version, Size;
                public char Reserved1, Reserved2;
                public byte Flags1, Flags2;
                public uint VendorOffset, ProductOffset, RevisionOffset, SerialNumberOffset;
                public StorageProperty PropertyType;
                public uint Reserved3;
                public IntPtr Buffer;
            }
        }
        public static string DefaultText = string.Empty;
        /// <summary>
        /// 127 entries, filled by InitModuloTable with each index modulo 9.
        /// </summary>
        public static int[] ModuloTable = new int[127];
        public static int[] Slots = new int[25];
        public static char[] CharBuffer = new char[25];
    }
}
