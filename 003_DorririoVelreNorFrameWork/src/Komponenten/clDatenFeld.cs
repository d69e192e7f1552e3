using System.ComponentModel;

namespace Dorririo.VelreNor.FrameWork.Komponenten
{
	/// <summary>
	/// Die Klasse "clDatenFeld" dient der Kontrolle beim Speichern der Maske. Dabei wird geprüft, ob das Datenfeld leer ist.
	/// </summary>
	public class clDatenFeld
	{
		#region Variablendefinitionen

		/// <summary>
		/// All three fields start as null and false; nothing here checks them, the save check reads
		/// them from outside.
		/// </summary>
		string _Name;
		string _Fehlertext;
		bool _bPflichtfeld;

		#endregion

		#region Konstruktor
		/// <summary>
		/// Parameterless so the designer and collection editors can create instances and fill the
		/// properties afterwards.
		/// </summary>
		public clDatenFeld()
		{
		}
		#endregion

		#region Properties

		#region Name
		/// <summary>
		/// Bestimmt welches Datenfeld in der Textbox angezeigt wird.
		/// </summary>
		[Description("Bestimmt weches Datenfeld in der Textbox angezeigt wird.")]
		[DefaultValue("")]
		public string Name
		{
			get { return _Name; }
			set { _Name = value; }
		}

		#endregion

		#region Fehlertext
		/// <summary>
		/// Bestimmt den Ausgabetext bei der Inhaltsprüfung.
		/// <para>
		/// (zB:"Mandant(in)" für: Das Feld "Mandant(in)" darf nicht leer sein!)</para>
		/// <para>
		/// Sollte der Name des Datenfeldes schon eine eindeutige Bezeichnung darstellen, 
		/// so kann diese Property leer gelassen werden, 
		/// und es wird auf diesen abgestellt.</para>
		/// </summary>
		[Description("Bestimmt den Ausgabetext bei der Inhaltsprüfung.\r\n(zB:\"Mandant(in)\" für: Das Feld \"Mandant(in)\" darf nicht leer sein!) \r\nSollte der Name des Datenfeldes schon eine eindeutige Bezeichnung darstellen, so kann diese Property leer gelassen werden, und es wird auf diesen abgestellt.")]
		[DefaultValue("")]
		public string Fehlertext
		{
			get { return _Fehlertext; }
			set { _Fehlertext = value; }
		}
		#endregion

		#region bPflichtfeld
		/// <summary>
		/// Besimmt, ob beim Speichern eines Datensatzes dieses Feld befüllt sein muss!
		/// </summary>
		[Description("Bestimmt, ob beim Speichern eines Datensatzes dieses Feld befüllt sein muss!")]
		[DefaultValue(false)]
		public bool bPflichtfeld
		{
			get { return _bPflichtfeld; }
			set { _bPflichtfeld = value; }
		}
		#endregion
		#endregion

		#region Methoden

		#region ToString
		/// <summary>
		/// Übesteuertes "ToString", so das die interne Name-Property im Debugfenster angezeigt wird.
		/// </summary>
		/// <returns> Der Name der Datenfeldes.</returns>
		public override string ToString()
		{
			// Returns null until Name has been assigned, so an unnamed field shows as empty in
			// lists and the debugger.
			return _Name;
		}
		#endregion

		#endregion
	}
}
