/*
 * Sets up the current user's environment and registers a machine-wide Windows Active Setup entry
 * that runs setup again for each user. On stage 0 the public entry point copies the shipped
 * default text configuration into the user's location. It also installs command aliases for every
 * AutoCAD edition. When a stub path is given, it then writes StubPath and an incremented Version
 * under HKLM. Failures are logged rather than thrown.
 */
using System;
using System.IO;
using Microsoft.Win32;
using NLog;
using TELNELIX.Configuration.TextConfiguration;

namespace TELNELIX.Deployment
{
    public class DeploymentHelper
    {
        protected readonly static Logger _logger = TelneLixLogManager.Instance.GetCurrentClassLogger();

        public static void TryToSetUpForCurrentUserAndTryToSetUpActiveSetup(int setupStage, string activeSetupPath)
        {
            try
            {
                _logger.Trace($"TryToSetUpForCurrentUserAndTryToSetUpActiveSetup({setupStage}, {activeSetupPath})");

                // The non-short-circuit & makes alias setup run even when the config copy fails;
                // the combined flag is true only if both succeed.
                var currentUserDone = TryToSetUpGlobalConfig(setupStage) & CommandsBase.TrySetUpCommandAliasesForAllAutoCadEditions(setupStage);

                // With a blank path the registry is left untouched.
                if (!string.IsNullOrWhiteSpace(activeSetupPath))
                    SetUpActiveSetup(activeSetupPath, setupStage, currentUserDone);
            }
            catch (Exception e)
            {
                // Errors are only logged; the caller gets no indication of failure.
                _logger.Error(e);
            }
        }

        private static bool TryToSetUpGlobalConfig(int setupStage)
        {
            _logger.Trace($"TryToSetUpGlobalConfig({setupStage})");

            // Only stage 0 copies the config; any other stage reports success without touching
            // files.
            if (setupStage != 0) return true;

            bool result;
            try
            {
                var currentUserConfigFile = new FileInfo(TextConfigReader.Instance.DefaultConfigPath);
                var defaultConfigFile = new FileInfo(Path.Combine(ExtensionBase.ContentsDir, TextConfigReader.Instance.DefaultConfigFileName));

                // The user copy is replaced when it is missing or older than the shipped default,
                // and CopyTo overwrites it, so a newer default discards earlier user edits.
                if (!currentUserConfigFile.Exists || currentUserConfigFile.LastWriteTime < defaultConfigFile.LastWriteTime)
                {
                    // A new user has no AppData\TELNELIX folder yet.
                    currentUserConfigFile.Directory.Create();
                    defaultConfigFile.CopyTo(currentUserConfigFile.FullName, true);
                }

                result = true;
            }
            catch (Exception e)
            {
                result = false;
                _logger.Error(e);
            }

            _logger.Trace("TryToSetUpGlobalConfig " + (result ? "success" : "failed"));

            return result;
        }

        private static bool SetUpActiveSetup(string activeSetupPath, int setupStage, bool currentUserDone)
        {
            int? version = null;
            _logger.Trace($"SetUpActiveSetup({activeSetupPath}, {setupStage}, {currentUserDone})");

            var result = SetUpActiveSetup(activeSetupPath, setupStage, Registry.LocalMachine, ref version);

            _logger.Trace("SetUpActiveSetup " + (result ? "success" : "failed"));
            return result;
        }

        private static bool SetUpActiveSetup(string activeSetupPath, int setupStage, RegistryKey root, ref int? version)
        {
            var forCurrentUser = root != Registry.LocalMachine;
            // A per-user root needs the version already known, since on that root it is only
            // written, never read or incremented.
            if (forCurrentUser && !version.HasValue)
                return false;

            var done = false;
            const string Guid = "{A7F22AB7-64E2-48F4-AC05-0EC8D92E7DAE}";
            using (RegistryKey key = root.CreateSubKey("Software\\Microsoft\\Active Setup\\Installed Components\\" + Guid))
            {
                if (key != null)
                {
                    if (!forCurrentUser)
                    {
                        if (!version.HasValue)
                            version = 0;

                        var versionRegVal = key.GetValue("Version");
                        if (versionRegVal != null)
                            try { version = Convert.ToInt32(versionRegVal); } catch { }

                        // Example: a stored "3" becomes 4, and no stored value gives 1. Active
                        // Setup runs the stub at logon for users whose recorded version is lower,
                        // so raising it makes every user run the stub again.
                        version = version + 1;
                    }

                    if (!forCurrentUser)
                        key.SetValue("StubPath", $"\"{activeSetupPath}\" {setupStage}", RegistryValueKind.String);

                    key.SetValue("Version", version.ToString(), RegistryValueKind.String);

                    done = true;
                }
            }

            return done;
        }
    }
}
