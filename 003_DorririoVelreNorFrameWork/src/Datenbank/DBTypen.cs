/*
 * Wraps database values for use in code: a connection holder, a helper that reads a member's name
 * from a lambda, and date and string wrappers that print themselves and, for dates, convert to and
 * from DateTime.
 */
using System;

using System.Data.OleDb;
using System.ComponentModel;



namespace Dorririo.VelreNor.FrameWork.Datenbank
{
  public class clsDatenbank
  {

    public OleDbConnection OleDB = null;
    public clsDatenbank(String pMDB)
    {}

  }

  // Datenbanktypen habe ich in eine eigene Klasse ausgelagert, damit nicht benötigte 
  // Typen nicht vom Fremdscript geladen werden müssen
  public static class DBTypen
  {

    
    /// <summary>
    /// Reads the name of the member the lambda body refers to, e.g. () =&gt; kunde.Name gives
    /// "Name"; a body that is not a plain member access throws InvalidCastException.
    /// </summary>
    public static String GetVariableName<T>(System.Linq.Expressions.Expression<Func<T>> expr)
    {        
        return ((System.Linq.Expressions.MemberExpression)expr.Body).Member.Name;
    }

    [DefaultProperty("Value")]
    public class DBDatum
    {
      /// <summary>
      /// Starts at today's date at midnight, so a new DBDatum does not hold DateTime.MinValue.
      /// </summary>
      private DateTime _Value = DateTime.Today;
      public DateTime Value
      {
        set { _Value = value; }
        get {
          var fields = this.GetType().GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);

          return _Value; }
      }

      /// <summary>
      /// The two implicit conversions let DBDatum and DateTime be swapped freely; converting a null
      /// DBDatum to DateTime throws because f.Value is read.
      /// </summary>
      public static implicit operator DBDatum(DateTime s)
      {
          return new DBDatum { Value = s };
      }

      public static implicit operator DateTime(DBDatum f)
      {
          return f.Value;
      }

      public override String ToString()
      {
        return Value.ToShortDateString();
      }
    }

    [DefaultProperty("Value")]
    public class DBString
    {
      private String _Value = string.Empty;
      
      public String _FieldName;
      public String Value
      {
        set { _Value = value; }
        get {
          System.Windows.Forms.MessageBox.Show(new System.Diagnostics.StackTrace().GetFrame(1).GetMethod().Name);
          return _Value; }
      }

      public override String ToString()
      {
        return Value;
      }
    }

  }
}
