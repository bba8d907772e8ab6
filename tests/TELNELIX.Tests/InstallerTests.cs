/*
 * Runs the installer as a separate mono process with XDG_CONFIG_HOME pointed at a fresh temporary
 * folder. It then checks the files written there and the Active Setup key under HKLM. Stage 0
 * copies the default config and appends command aliases to acad.pgp after saving a .bak copy.
 * Stage 0 also raises the key's Version, and stage 1 strips the aliases again. Dispose deletes the
 * folder and the whole key after each test, so every test starts with no key.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Xunit;

namespace TELNELIX.Tests
{
    /// <summary>
    /// TelvoLio.exe run as Active Setup runs it, on a temporary AppData (Mono's
    /// ApplicationData is $XDG_CONFIG_HOME).
    /// </summary>
    public class InstallerTests : IDisposable
    {
        /// <summary>
        /// Stage 0 reads this key's Version and writes it back one higher.
        /// </summary>
        private const string ActiveSetupKey = @"Software\Microsoft\Active Setup\Installed Components\{A7F22AB7-64E2-48F4-AC05-0EC8D92E7DAE}";

        private static readonly string Installer = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TelvoLio.exe");
        private static readonly string DefaultConfig = Path.Combine(ExtensionBase.ContentsDir, "TELNELIX.config");

        /// <summary>
        /// A new random path per test instance that does not exist until the installer or the test
        /// creates it, which WrongArgumentsDoNothing relies on.
        /// </summary>
        private readonly string _appData = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        /// <summary>
        /// Where the installer is expected to find the user's acad.pgp under the redirected
        /// AppData.
        /// </summary>
        private string Pgp => Path.Combine(_appData, "Autodesk", "R24.0", "enu", "Support", "acad.pgp");

        private string UserConfig => Path.Combine(_appData, "TELNELIX", "TELNELIX.config");

        public void Dispose()
        {
            if (Directory.Exists(_appData))
                Directory.Delete(_appData, true);
            Registry.LocalMachine.DeleteSubKeyTree(ActiveSetupKey, false);
        }

        private void Install(params string[] args)
        {
            // Arguments are joined with spaces and not quoted, and only the installer path is
            // quoted; every run must exit with code 0, even with wrong arguments.
            var start = new ProcessStartInfo("mono", $"\"{Installer}\" {string.Join(" ", args)}") { UseShellExecute = false };
            start.EnvironmentVariables["XDG_CONFIG_HOME"] = _appData;
            using (var installer = Process.Start(start))
            {
                installer.WaitForExit();
                Assert.Equal(0, installer.ExitCode);
            }
        }

        /// <summary>
        /// Gives 0 when the key or its Version value is missing; Version is stored as a string, so
        /// Convert parses it.
        /// </summary>
        private static int ActiveSetupVersion()
        {
            using (var key = Registry.LocalMachine.OpenSubKey(ActiveSetupKey))
                return Convert.ToInt32(key?.GetValue("Version") ?? "0");
        }

        [Fact]
        public void StageZeroInstallsWithActiveSetupAndStageOneRemovesTheAliases()
        {
            // The user's own file holds a comment, two aliases of their own and one alias (SAR) to
            // a plug-in command.
            var userLines = new[] { "; user's aliases", "LN,\t*LINE", "kit,\t*MYKIT", "SAR,  *TORNENOR_SARASAS" };
            Directory.CreateDirectory(Path.GetDirectoryName(Pgp));
            File.WriteAllLines(Pgp, userLines);
            var version = ActiveSetupVersion();

            Install("0", "1");

            Assert.Equal(File.ReadAllText(DefaultConfig), File.ReadAllText(UserConfig));
            var added = new[] { "TIK,\t*TORNENOR_TIKRINTI", "PIR,\t*TORNENOR_PIRMAS", "ART,\t*TORNENOR_ARTINTI", "ANK,\t*TORNENOR_ANKSTESNIS", "PAZ,\t*TORNENOR_PAZYMETI", "KON,\t*TORNENOR_KONVERTUOTI", "EKS,\t*TORNENOR_EKSPORTUOTI" };
            var installed = File.ReadAllLines(Pgp);
            // The user's lines stay first and unchanged, and the seven added aliases follow in any
            // order, so both sides are sorted before comparing.
            Assert.Equal(userLines, installed.Take(userLines.Length));
            Assert.Equal(added.OrderBy(l => l), installed.Skip(userLines.Length).OrderBy(l => l));
            Assert.Equal(userLines, File.ReadAllLines(Pgp + ".bak"));
            using (var key = Registry.LocalMachine.OpenSubKey(ActiveSetupKey))
            {
                // The Active Setup stub reruns the installer with stage 0 alone.
                Assert.Equal($"\"{Installer}\" 0", key.GetValue("StubPath"));
                Assert.Equal((version + 1).ToString(), key.GetValue("Version"));
            }

            Install("1");

            // Stage 1 removes every alias to a TORNENOR_ command, including the user's SAR line,
            // and keeps the first three lines. It saves the previous file as .bak1 and leaves
            // Version at its stage 0 value.
            Assert.Equal(userLines.Take(3), File.ReadAllLines(Pgp));
            Assert.Equal(installed, File.ReadAllLines(Pgp + ".bak1"));
            Assert.Equal(version + 1, ActiveSetupVersion());
        }

        [Fact]
        public void TheUsersConfigIsReplacedOnlyWhenOlderThanTheDefault()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(UserConfig));
            File.WriteAllText(UserConfig, "edited");
            // Timestamps decide, not contents: a user copy one minute newer than the default is
            // kept, and one a minute older is overwritten.
            File.SetLastWriteTime(UserConfig, File.GetLastWriteTime(DefaultConfig).AddMinutes(1));

            Install("0");
            Assert.Equal("edited", File.ReadAllText(UserConfig));

            File.SetLastWriteTime(UserConfig, File.GetLastWriteTime(DefaultConfig).AddMinutes(-1));
            Install("0");
            Assert.Equal(File.ReadAllText(DefaultConfig), File.ReadAllText(UserConfig));
        }

        [Fact]
        public void WrongArgumentsDoNothing()
        {
            var version = ActiveSetupVersion();

            // No arguments, a non-numeric stage and three arguments all exit with 0, but they
            // create no folder and leave Version as it was.
            Install();
            Install("zero");
            Install("0", "1", "2");

            Assert.False(Directory.Exists(_appData));
            Assert.Equal(version, ActiveSetupVersion());
        }
    }
}
