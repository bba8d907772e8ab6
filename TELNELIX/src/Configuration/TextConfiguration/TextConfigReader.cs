/*
 * Reads the global configuration file as UTF-8 lines of the form key=value and turns them into a
 * GlobalConfig. Lines are first split into key/value pairs with their row numbers, and every
 * malformed row is reported through the validator; if any row error exists, reading stops with a
 * null result. ValidateKeys then rejects duplicate, unknown and missing keys, and SetValFromDict
 * converts each known key into its typed property. Range checks run right after the setter of the
 * value they check. A value that fails to convert adds an error but does not stop the remaining
 * keys from being read. The reader is a lazily created single instance for the file in the
 * application data folder.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using CsvHelper.Configuration;
using CsvHelper.TypeConversion;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TELNELIX.Configuration.TypeConversion;

namespace TELNELIX.Configuration.TextConfiguration
{
  internal class TextConfigReader : ConfigReader<GlobalConfig, KeyValuePairAtRow, TextConfigValidator>
  {
    private static TextConfigReader _instance = null;
    public static TextConfigReader Instance
    {
      get
      {
        if (_instance == null)
        {
          _instance = new TextConfigReader(Path.Combine(ExtensionBase.AppDataDir, "TELNELIX.config"));
        }
        return _instance;
      }
    }

    private TextConfigReader(string defaultConfigPath) : base(defaultConfigPath) { }

    #region Read
    protected override void Read(FileStream fs, ref GlobalConfig ret)
    {
      using (var sr = new StreamReader(fs, System.Text.Encoding.UTF8))
      {
        //read raw lines
        var keyValuePairs = new List<KeyValuePairAtRow>();
        // Row numbers start at 1 and count every physical line, so error messages point at the
        // real line in the file.
        int rowNumber = 1;
        while (true)
        {
          // Trim runs before comment removal; the spaces that a trailing comment leaves are
          // trimmed off the value below.
          var line = sr.ReadLine()?.Trim();
          if(line == null) { break; }
          //ignore comments
          var commentStart = line.IndexOf("//");
          // Any "//" cuts the line, even inside a value: "KEY = a//b" gives the value "a".
          if(commentStart > -1) { line = line.Substring(0, commentStart); }
          // A blank or comment-only line is skipped, and still counts for the row numbers.
          if(line.Length == 0) { rowNumber++; continue; }
          //get key/value pair
          var splitIndex = line.IndexOf('=');
          // A malformed row adds an error and reading goes on, so all row errors in the file are
          // collected in one pass.
          if(splitIndex < 0) { _validator.AddRowError(rowNumber, " nėra parametrą nuo reikšmės skiriančio simbolio \"=\"."); }
          else if(splitIndex == 0) { _validator.AddRowError(rowNumber, ", prieš simbolį \"=\" nėra parametro pavadinimo."); }
          else
          {
            // The split is at the first '=', so the value may itself contain '='. Keys and values
            // are trimmed around '='.
            keyValuePairs.Add(new KeyValuePairAtRow(line.Substring(0, splitIndex).Trim(), line.Substring(splitIndex + 1).Trim(), rowNumber));
          }
          rowNumber++;
        }
        // Any row error ends reading before the keys are checked, and the result is null.
        if (_validator.Errors.Any()) { ret = null; return; }

        var valsByKey = _validator.ValidateKeys(keyValuePairs);
        if (valsByKey == null) { ret = null; return; }

        // Copied into a local because lambdas cannot capture a ref parameter.
        var cfg = ret;
        #region SET VALUES
        SetValFromDict(valsByKey, GlobalConfig.DrawingValidatorDefaultConfigKey, null, false, (string val) => cfg.DrawingValidatorDefaultConfig = val);
        SetValFromDict(valsByKey, GlobalConfig.DrawingValidatorObjectClassFilterKey,
          RXClassConverter.ArrayConverterInstance, false,
          (RXClass[] val) => cfg.DrawingValidatorObjectClassFilter = val);
        SetValFromDict(valsByKey, GlobalConfig.DrawingValidatorMLJustificationFilterKey,
          MlineJustificationsConverter.Instance, false,
          (MlineJustification[] val) => cfg.DrawingValidatorMLJustificationFilter = val);
        SetValFromDict(valsByKey, GlobalConfig.DrawingValidatorSmoothFilterKey, Poly2dTypesConverter.Instance, false,
          (Poly2dType[] val) => cfg.DrawingValidatorSmoothFilter = val);

        SetValFromDict(valsByKey, GlobalConfig.ObjectListManagerMessageModeKey, null, false,
          (int val) => cfg.ObjectListManagerMessageMode = val);
        // Ordered after the message mode setter; when the value did not parse, that setter has
        // still assigned 0.
        _validator.ValidateObjectListManagerMessageMode();
        SetValFromDict(valsByKey, GlobalConfig.ObjectListManagerZoomScaleKey, DoubleConverterAllowingNull.Instance, false,
          (double? val) => cfg.ObjectListManagerZoomScale = val);
        // The zoom values are optional, so they are range-checked only when present.
        if (cfg.ObjectListManagerZoomScale.HasValue)
        { _validator.ValidateGreaterThanZero(cfg.ObjectListManagerZoomScale.Value, GlobalConfig.ObjectListManagerZoomScaleKey); }
        SetValFromDict(valsByKey, GlobalConfig.ObjectListManagerMaxZoomKey, DoubleConverterAllowingNull.Instance, false,
          (double? val) => cfg.ObjectListManagerMaxZoom = val);
        if (cfg.ObjectListManagerMaxZoom.HasValue)
        { _validator.ValidateGreaterThanZero(cfg.ObjectListManagerMaxZoom.Value, GlobalConfig.ObjectListManagerMaxZoomKey); }

        SetValFromDict(valsByKey, GlobalConfig.DrawingConverterDefaultConfigKey, null, false,
          (string val) => cfg.DrawingConverterDefaultConfig = val);
        SetValFromDict(valsByKey, GlobalConfig.DrawingConverterObjectClassFilterKey,
          RXClassConverter.ArrayConverterInstance, false,
          (RXClass[] val) => cfg.DrawingConverterObjectClassFilter = val);
        SetValFromDict(valsByKey, GlobalConfig.DrawingConverterMLJustificationFilterKey,
          MlineJustificationsConverter.Instance, false,
          (MlineJustification[] val) => cfg.DrawingConverterMLJustificationFilter = val);
        SetValFromDict(valsByKey, GlobalConfig.DrawingConverterSmoothFilterKey, Poly2dTypesConverter.Instance, false,
          (Poly2dType[] val) => cfg.DrawingConverterSmoothFilter = val);
        #endregion
      }
    }
    // ReSharper disable once InconsistentNaming
    private void SetValFromDict<T>(Dictionary<string, KeyValuePairAtRow> dict, string key,
      ITypeConverter converter, bool allowEmptyString, Action<T> valSetter)
    {
      // A key absent from the file leaves its property untouched.
      if (!dict.ContainsKey(key)) { return; }
      var kvp = dict[key];
      // Starts as default(T), so on any failure the setter below still runs, with null for
      // strings, arrays and double? and with 0 for int.
      object val = default(T);
      if (converter == null)
      {
        // Without a converter, a blank string is rejected unless allowEmptyString is set; every
        // call in Read passes false, so "KEY =" reports that the parameter must have a value.
        if (typeof(T) == typeof(string) && (allowEmptyString || !string.IsNullOrWhiteSpace(kvp.Value)))
        {
          val = kvp.Value; //if allowed value is string and allows empty string - assign value
        }
        else if (typeof(T) == typeof(int))
        {
          if (int.TryParse(kvp.Value, out var intVal))
          { val = intVal; }
          else { _validator.AddInvalidValueError(kvp); }
        }
        else { _validator.AddInvalidValueError(kvp); }
      }
      else
      {
        try
        {
          // The converter gets no CSV row or member data, only the raw value.
          val = converter.ConvertFromString(dict[key].Value, null, null);
        }
        catch (TypeConverterException)
        {
          // Only TypeConverterException is turned into a validation error; any other exception
          // propagates out of Read.
          _validator.AddInvalidValueError(kvp);
        }
      }
      valSetter((T)val);
    }
    #endregion
  }
}
