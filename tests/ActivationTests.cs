/*
 * Exercises the activation pieces against real files and the registry: the machine key from the
 * shipped settings, licence code storage and checking, IniFile round trips, the drive serial and
 * DES. Tests run one at a time because they share the static session fields, one registry key and
 * the settings file beside the program.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Activation.Tests
{
    public class ActivationTests
    {
        // The suffix that IniFile appends to every settings path, kept as the code holds it.
        const string IniSuffix = "*Ūɬͨ";

        static ActivationTests()
        {
            // Keeps the licence code that the tests store out of the machine's registry.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Path.GetTempPath(), "activation-tests-registry"));
        }

        /// <summary>
        /// Reads a private instance field of the form by reflection; a misspelt name makes GetField
        /// return null and GetValue then throw.
        /// </summary>
        static T Field<T>(ActivationForm form, string name)
        {
            return (T)typeof(ActivationForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        [Fact]
        public void StartShowsTheMachineKeyBuiltThroughTheShippedSetting()
        {
            // BuildMachineKey reads its settings from the program folder path plus the suffix, so
            // the shipped settings.ini is copied there and removed in finally before any assertion
            // can fail.
            string setting = Application.StartupPath + IniSuffix;
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../src/settings.ini"), setting, true);
            try
            {
                ConfigLoader.Session.sb = new MachineIdentity().BuildMachineKey();
            }
            finally
            {
                File.Delete(setting);
            }
            Assert.Equal(24, ConfigLoader.Session.sb.Length);
            using (ActivationForm form = new ActivationForm())
            {
                form.Show();
                // After Show, the label holds the same text as the session's machine key.
                Assert.Equal(ConfigLoader.Session.sb, Field<Label>(form, "machineIdLabel").Text);
            }
        }

        [Fact]
        public void LicenceCodeIsStoredOnlyAtItsLengthAndStaysUnlicensedWithoutItsKey()
        {
            // Passing false lets a missing key pass without an exception, so every run starts from
            // an empty store.
            Microsoft.Win32.Registry.LocalMachine.DeleteSubKeyTree(typeof(ActivationForm).Assembly.GetName().Name, false);
            MachineIdentity machineIdentity = new MachineIdentity();
            using (ActivationForm form = new ActivationForm())
            {
                Field<TextBox>(form, "licenseTextBox").Text = new string('1', 65);
                Field<Button>(form, "activateButton").PerformClick();
            }
            // A 65-character code entered on the form leaves nothing stored.
            Assert.Equal("", machineIdentity.LoadLicenseKey());

            // Direct storage drops 65 characters too, yet keeps a 66-character code as given.
            machineIdentity.StoreLicenseKey(new string('2', 65));
            Assert.Equal("", machineIdentity.LoadLicenseKey());

            string code = new string('3', 66);
            machineIdentity.StoreLicenseKey(code);
            Assert.Equal(code, machineIdentity.LoadLicenseKey());

            // A made-up 24-character machine key with today's date does not match the stored code,
            // so the result stays at 1, unlicensed.
            ConfigLoader.Session.sb = new string('A', 24);
            ConfigLoader.Session.sc = DateTime.Now.ToString("yyyyMMdd");
            machineIdentity.ValidateLicense();
            Assert.Equal(1, ConfigLoader.Session.rx);
        }

        [Fact]
        public void IniFileReadsBackWhatItWritesAndRefusesEmptyParts()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            IniFile iniFile = new IniFile();
            try
            {
                Assert.True(iniFile.WriteValue("main", "name", "first", path));
                Assert.True(iniFile.WriteValue("main", "name", "second", path));
                Assert.Equal("second", iniFile.ReadValue("main", "name", path));
                // Blank parts are refused: a blank key reads as an empty string and a blank value
                // is not written.
                Assert.Equal("", iniFile.ReadValue("main", " ", path));
                Assert.False(iniFile.WriteValue("main", "other", " ", path));
                Assert.Equal("", iniFile.ReadValue("main", "other", path));
            }
            finally
            {
                // IniFile adds the suffix to the given path, so that is the file to delete.
                File.Delete(path + IniSuffix);
            }
        }

        [Fact]
        public void DriveSerialIsTheStandInDisksSerial()
        {
            Assert.Equal(File.ReadAllText("/etc/machine-id").Trim(), MachineIdentity.GetPhysicalDriveSerial());
        }

        [Fact]
        public void DesRoundTripsAndRefusesTextThatIsNotBase64()
        {
            MachineIdentity machineIdentity = new MachineIdentity();
            string cipher = machineIdentity.EncryptDes("授权码 20261216", "abcdefgh");
            Assert.NotEqual("授权码 20261216", cipher);
            Assert.Equal("授权码 20261216", machineIdentity.DecryptDes(cipher, "abcdefgh"));
            // Text that is not Base64 gives an empty string rather than an exception.
            Assert.Equal("", machineIdentity.DecryptDes("not base64!", "abcdefgh"));
        }
    }
}
