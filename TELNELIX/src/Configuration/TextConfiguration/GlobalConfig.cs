/*
 * Holds the settings read from the global text configuration file. The constants are the parameter
 * names expected in that file, and each property holds the typed value of one parameter for the
 * drawing validator, the object list manager or the drawing converter. TextConfigReader fills the
 * properties one key at a time, and TextConfigValidator checks the keys and some of the values.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using System.Collections.Generic;

namespace TELNELIX.Configuration.TextConfiguration
{
  public class GlobalConfig : Config
  {
    #region Parameter name constants
    /// <summary>
    /// These names are matched against keys in the file without regard to case.
    /// </summary>
    public const string DrawingValidatorDefaultConfigKey = "PATIKRA_TAISYKLIU_FAILAS";
    public const string DrawingValidatorObjectClassFilterKey = "PATIKRA_GALIMI_Object_type";
    public const string DrawingValidatorMLJustificationFilterKey = "PATIKRA_GALIMI_MLINE_JUST";
    public const string DrawingValidatorSmoothFilterKey = "PATIKRA_GALIMI_FIT_SMOOTH";
    public const string ObjectListManagerMessageModeKey = "AKTUALAUS_ELEMENTO_ISVEDIMAS";
    public const string ObjectListManagerZoomScaleKey = "OBJEKTO_DIDINIMAS_DAUGIKLIS";
    public const string ObjectListManagerMaxZoomKey = "OBJEKTO_DIDINIMAS_MINIMALUS_DYDIS";
    public const string DrawingConverterDefaultConfigKey = "KONVERTAVIMO_TAISYKLIU_FAILAS";
    public const string DrawingConverterObjectClassFilterKey = "KONVERTAVIMAS_GALIMI_Object_type";
    public const string DrawingConverterMLJustificationFilterKey = "KONVERTAVIMAS_GALIMI_MLINE_JUST";
    public const string DrawingConverterSmoothFilterKey = "KONVERTAVIMAS_GALIMI_FIT_SMOOTH";
    #endregion

    public string DrawingValidatorDefaultConfig { get; set; }
    public RXClass[] DrawingValidatorObjectClassFilter { get; set; }
    public MlineJustification[] DrawingValidatorMLJustificationFilter { get; set; }
    public Poly2dType[] DrawingValidatorSmoothFilter { get; set; }
    public int ObjectListManagerMessageMode { get; set; }
    /// <summary>
    /// Stays null when the key is not in the file; when set, it must be greater than 0.
    /// </summary>
    public double? ObjectListManagerZoomScale { get; set; }
    public double? ObjectListManagerMaxZoom { get; set; }
    public string DrawingConverterDefaultConfig { get; set; }
    public RXClass[] DrawingConverterObjectClassFilter { get; set; }
    public MlineJustification[] DrawingConverterMLJustificationFilter { get; set; }
    public Poly2dType[] DrawingConverterSmoothFilter { get; set; }

    public override void SetRecords<TId>(List<RecordAtRow<TId>> records)
    {

    }
  }
}
