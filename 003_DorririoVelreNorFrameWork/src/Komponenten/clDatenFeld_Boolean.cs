/*
 * Data-field settings for a yes/no value that add a stored default on top of clDatenFeld;
 * clDatenFeld_BooleanConverter lets a property grid expand an instance.
 */
using System.ComponentModel;

namespace Dorririo.VelreNor.FrameWork.Komponenten
{
  [TypeConverter(typeof (clDatenFeld_BooleanConverter))]
  public class clDatenFeld_Boolean : clDatenFeld
  {
    private bool _Standardwert;

    [Description("Bestimmt den Standardwert, der in der Option angezeigt wird.\r\nDieser Wert wird bei EingabeFelder_leeren verwendet!")]
    [DefaultValue("")]
    public bool Standardwert
    {
      get
      {
        return this._Standardwert;
      }
      set
      {
        this._Standardwert = value;
      }
    }
  }
}
