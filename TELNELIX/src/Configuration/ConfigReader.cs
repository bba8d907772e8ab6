/*
 * Loads a configuration from a CSV file and runs it through a validator, using either the default
 * path or a path the user picks in the editor. PromptReadAndValidateConfig first offers keyword
 * choices, and after an invalid file keeps reopening the file dialog until a file validates or the
 * dialog is cancelled. Each read clears the validator's errors, creates the TConfig, gives it to
 * the validator and lets a subclass parse the stream. Any collected error turns the result into
 * null. Validator must be set before reading, since it also supplies the editor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TELNELIX.Utils;
using Autodesk.AutoCAD.EditorInput;
using CsvHelper;
using CsvHelper.Configuration;
using CsvHelper.TypeConversion;
using Microsoft.Win32;
using NLog;
using static TELNELIX.Utils.AcadUtils;

namespace TELNELIX.Configuration
{
    public abstract class ConfigReader<TConfig, TRecord, TConfigValidator> where TConfig : Config, new() where TConfigValidator : ConfigValidator<TConfig, TRecord>
    {
        /// <summary>
        /// Static fields exist once per closed generic type, so the last chosen file and keyword
        /// are shared by all readers with the same type arguments.
        /// </summary>
        private static string _lastUserConfigPath = null;

        private static readonly Logger _logger = TelneLixLogManager.Instance.GetCurrentClassLogger();

        private static string _lastKWOption;

        private Editor _ed;

        public bool UserCancelled { get; set; }

        public string DefaultConfigPath { get; set; }

        public string DefaultConfigFileName => Path.GetFileName(DefaultConfigPath);

        protected TConfigValidator _validator;

        /// <summary>
        /// Setting the validator also takes its editor, which the prompts and error output use.
        /// </summary>
        public TConfigValidator Validator { get => _validator; set { _validator = value; _ed = value.Editor; } }

        public ConfigReader() { }

        public ConfigReader(string defaultConfigPath)
        {
            DefaultConfigPath = defaultConfigPath;
        }

        public TConfig PromptReadAndValidateConfig(string message)
        {
            TConfig cfg = default(TConfig);

            UserCancelled = false;

            var showOptions = true;

            while (cfg == null)
            {
                // The first pass shows the keyword choice; later passes, after an invalid file, go
                // straight to the file dialog.
                string configPath = PromptConfigPath(showOptions, message);

                if (configPath == null)
                {
                    if(showOptions) // jei showOptions false, null reiškia, kad failo atidarymo dialogas buvo atšauktas
                        UserCancelled = true;

                    return default(TConfig);
                }

                showOptions = false;

                cfg = ReadAndValidateConfig(configPath);

            }

            return cfg;
        }

        public TConfig ReadAndValidateDefaultConfig(TConfigValidator validator, Logger logger)
        {
            Validator = validator;

            // A null result means the read or the validation failed.
            TConfig cfg = ReadAndValidateConfig(DefaultConfigPath);

            if(cfg == null)
                logger.Info(AcadUtils.FormatCommandCancelledMsg(_ed.Document));

            return cfg;

        }

        public TConfig ReadAndValidateConfig(string cfgPath)
        {
            TConfig cfg;

            // A failed read leaves cfg null; only cfg and the validator's errors are used
            // afterwards.
            TryRead(_ed, cfgPath, out cfg);

            if (cfg != null)
                _validator.ValidateConfig();

            // Errors from reading, such as a missing file, and from validation land in the same
            // list, so either kind discards the config and prints every message.
            if (_validator.Errors.Any())
            {
                cfg = default(TConfig);
                _validator.PrintErrors();
            }

            return cfg;
        }

        private string PromptConfigPath(bool showOptions, string message)
        {
            var executeOpenConfigDialog = true;

            if (showOptions)
            {
                var kwOptions = new List<string> { "1 Standartinį" };

                if (_lastUserConfigPath != null)
                {
                    kwOptions.Add("2 Anksčiau nurodytą");
                    kwOptions.Add("3 Nurodyti naują");

                    // When the remembered keyword is the new-file entry of the two-option list, it
                    // is swapped for the reuse entry of the three-option list.
                    if(_lastKWOption == "2 Nurodyti naują") //užtikrinti, kad prasidėjus kitai sekcijai nebus pasiūlyta to paties pasirinkimo
                        _lastKWOption = "2 Anksčiau nurodytą";

                } else
                {
                    kwOptions.Add("2 Nurodyti naują");
                }

                var kwResult = AcadUtils.PromptKeyword(_ed, message, kwOptions, ref _lastKWOption);

                if (!kwResult.HasValue)
                    return null;

                // The number depends on the list shown: with no remembered file, 2 opens the
                // dialog; with one, 2 reuses it and 3 opens the dialog.
                switch (kwResult)
                {
                    case 1:
                        return DefaultConfigPath;
                    case 2:
                        if (_lastUserConfigPath != null)
                            return _lastUserConfigPath;
                        executeOpenConfigDialog = true;
                        break;
                    default: //2 su pirma įdėta opcija 2 arba 3 su dviem
                        executeOpenConfigDialog = true;
                        break;
                }

            }

            if (executeOpenConfigDialog)
            {

                var ofd = new OpenFileDialog
                {
                    Title = $"Pasirinkite norimą konfigūracijos failą",
                    Filter = "CSV failai (*.csv)|*.csv",
                    RestoreDirectory = true
                };

                if (_lastUserConfigPath != null)
                    ofd.FileName = _lastUserConfigPath;

                if (!(ofd.ShowDialog() ?? false))
                    return null;

                // Only a confirmed dialog replaces the remembered path, which later prompts offer
                // again.
                _lastUserConfigPath = ofd.FileName;
            }

            return _lastUserConfigPath;
        }

        protected abstract void Read(FileStream fs, ref TConfig ret);

        private TConfig Read(string filePath)
        {
            TConfig ret = default(TConfig);
            // Errors are cleared on each read, so messages from an earlier attempt do not count
            // against this one.
            _validator.Errors.Clear();

            if (File.Exists(filePath))
            {
                // ReadWrite sharing lets the file be read while another process has it open for
                // writing.
                using (var fs = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    ret = new TConfig
                    {
                        FilePath = fs.Name
                    };

                    // The validator must hold the config before parsing, since its checks and
                    // messages use Config, including FilePath.
                    _validator.Config = ret;

                    Read(fs, ref ret);
                }

            }
            else
            {
                _validator.Errors.Add($"Failas \"{filePath}\" neegzistuoja");

            }

            return ret;
        }

        private bool TryRead(Editor ed, string filePath, out TConfig cfg)
        {
            cfg = default(TConfig);

            var readSuccessful = true;

            try
            {
                cfg = Read(filePath);
            }
            catch (Exception ex)
            {
                cfg = default(TConfig);

                // A CsvHelper ReaderException whose message starts with this text is dropped
                // without output; any other exception is printed and logged. Either way cfg stays
                // null.
                if (!(ex is ReaderException && ex.Message.StartsWith("No members are mapped for type")))
                {
                    AcadUtils.PrintErrorAndLogException(ed.Document, $"Klaida skaitant konfigūracijos failą \"{filePath}\"", _logger, ex);
                }
            }
            finally
            {
                if (_validator.Errors.Any())
                    readSuccessful = false;
            }
                        

            return readSuccessful;
        }
    }
}
