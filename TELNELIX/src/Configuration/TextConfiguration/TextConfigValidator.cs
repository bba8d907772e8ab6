/*
 * Collects Lithuanian error messages about the global configuration file into the base class's
 * Errors list. TextConfigReader calls its checks in sequence: row errors while lines are split,
 * ValidateKeys once all pairs are read, and the value checks after their values are set. Key
 * checks use two case-insensitive sets: nine required keys, and the allowed keys, which add the
 * two optional zoom keys. ValidateConfig enforces that the two zoom values are given together.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TELNELIX.Configuration.TextConfiguration
{
  internal class TextConfigValidator : ConfigValidator<GlobalConfig, KeyValuePairAtRow>
  {
    private static readonly Logger _logger = TelneLixLogManager.Instance.GetCurrentClassLogger();
    private const string _defaultRowAddressFormat = "Failo \"{0}\" {1} eilutėje";
    private const string _defaultRowErrorFormat = "Failo \"{0}\" {1} eilutėje{2}";
    private static readonly HashSet<string> _requiredKeys = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
    {
      GlobalConfig.DrawingValidatorDefaultConfigKey,
      GlobalConfig.DrawingConverterDefaultConfigKey,
      GlobalConfig.ObjectListManagerMessageModeKey,
      GlobalConfig.DrawingValidatorObjectClassFilterKey,
      GlobalConfig.DrawingValidatorMLJustificationFilterKey,
      GlobalConfig.DrawingValidatorSmoothFilterKey,
      GlobalConfig.DrawingConverterObjectClassFilterKey,
      GlobalConfig.DrawingConverterMLJustificationFilterKey,
      GlobalConfig.DrawingConverterSmoothFilterKey
    };
    /// <summary>
    /// Reuses the comparer of the required set, so allowed keys are also matched without regard to
    /// case.
    /// </summary>
    private static readonly HashSet<string> _allowedKeys = new HashSet<string>(
      _requiredKeys.Concat(new string[] {
        GlobalConfig.ObjectListManagerZoomScaleKey,
        GlobalConfig.ObjectListManagerMaxZoomKey }),
      _requiredKeys.Comparer);

    public TextConfigValidator(Editor editor) : base(editor, _logger) { }

    #region Validations
    /// <summary>
    /// For example, a zoom scale without a maximum zoom adds one error; giving both, or neither,
    /// adds none.
    /// </summary>
    public override void ValidateConfig()
    {
      if (Config.ObjectListManagerZoomScale.HasValue)
      {
        if (!Config.ObjectListManagerMaxZoom.HasValue)
        {
          Errors.Add($"Faile \"{Config.FilePath}\" nurodžius parametro {GlobalConfig.ObjectListManagerZoomScaleKey} reikšmę, " +
            $"privalu nurodyti ir parametro {GlobalConfig.ObjectListManagerMaxZoomKey} reikšmę.");
          return;
        }
      }
      else
      {
        if (Config.ObjectListManagerMaxZoom.HasValue)
        {
          Errors.Add($"Faile \"{Config.FilePath}\" nurodžius parametro {GlobalConfig.ObjectListManagerMaxZoomKey} reikšmę, " +
            $"privalu nurodyti ir parametro {GlobalConfig.ObjectListManagerZoomScaleKey} reikšmę.");
        }
      }
    }
    /// <summary>
    /// Returns null on duplicate, unknown or missing keys, but only after every unknown and every
    /// missing key has been reported, not just the first.
    /// </summary>
    public Dictionary<string, KeyValuePairAtRow> ValidateKeys(List<KeyValuePairAtRow> records)
    {
      // Duplicates are found without regard to case, so "key" and "KEY" count as the same
      // parameter.
      var valUniqueRecs = ValidateUniqueRecordIds(records,
        $"Faile \"{{0}}\" parametras {{2}} aprašytas daugiau nei vieną kartą (eilutėse {{1}}).",
        StringComparer.OrdinalIgnoreCase);
      if (valUniqueRecs == null) { return null; }

      var invalidKvps = valUniqueRecs.Where(kvp => !_allowedKeys.Contains(kvp.Key)).ToList();
      foreach (var invalidKVP in invalidKvps)
      {
        AddRowError(invalidKVP.Value.SourceRow, $" yra parametras neleistinu vardu \"{invalidKVP.Key}\".");
      }
      var missingKeys = _requiredKeys.Where(requiredKey => !valUniqueRecs.ContainsKey(requiredKey)).ToList();
      foreach (var missingKey in missingKeys)
      {
        Errors.Add($"Faile \"{Config.FilePath}\" neaprašytas privalomas parametras {missingKey}.");
      }

      if (invalidKvps.Any() || missingKeys.Any()) { return null; }
      return valUniqueRecs;
    }
    public void AddRowError(int rowNumber, string error)
    {
      // The error text is appended straight after the row number and usually starts with a space
      // or comma; TrimEnd drops trailing whitespace from the joined message.
      Errors.Add(string.Format(_defaultRowErrorFormat, Config.FilePath, rowNumber, error).TrimEnd());
    }
    public void AddInvalidValueError(KeyValuePairAtRow value)
    {
      // A blank value gets the "must have a value" message instead of the invalid-value message.
      if (string.IsNullOrWhiteSpace(value.Value))
      {
        Errors.Add($"Faile \"{Config.FilePath}\" parametras {value.Id} privalo turėti reikšmę.");
      }
      else
      {
        Errors.Add($"Faile \"{Config.FilePath}\" parametras {value.Id} turi negalimą reikšmę \"{value.Value}\".");
      }
    }
    public void ValidateObjectListManagerMessageMode()
    {
      // Only 0 and 1 are accepted.
      if (Config.ObjectListManagerMessageMode < 0 || Config.ObjectListManagerMessageMode > 1)
      {
        Errors.Add($"Faile \"{Config.FilePath}\" parametras {GlobalConfig.ObjectListManagerMessageModeKey} turi negalimą reikšmę \"{Config.ObjectListManagerMessageMode}\".");
      }
    }
    public void ValidateGreaterThanZero(double val, string key)
    {
      // Zero is rejected as well as negative values.
      if (val <= 0) { Errors.Add($"Faile \"{Config.FilePath}\" parametro {key} reikšmė privalo būti didesnė už 0."); }
    }
    #endregion
  }
}
