using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using Newtonsoft.Json;
using QuavoLix.UI.Grid;
using RalvaFen;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Data.Common;
using System.Data.SqlTypes;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace QuavoLix.Core
{
	/// <summary>
	/// Einfache Klasse, die aus einem Datensatz aufgebaut werden kann und ein Objekt einfach über Reflection speichern und laden kann
	/// </summary>
	public abstract class cDatabaseObject : ICloneable
	{
		#region Felder
		private List<cDatabasePrimaryKey> primaryKeys;
		private PropertyInfo[] properties;
		#endregion

		#region Events
		public event ObjectLoadedDelegate ObjectLoaded;
		public event ObjectSavedDelegate ObjectSaved;
		public event BeforeDeleteDelegate BeforeDelete;
		#endregion

		#region Delegates
		public delegate void ObjectLoadedDelegate();
		public delegate void ObjectSavedDelegate();
		public delegate void BeforeDeleteDelegate(ref bool cancel, cDatabaseObject dbObj);
		#endregion

		#region Properties
		/// <summary>
		/// Die Tabelle/der View der die Wert enthält, welche in das Objekt geladen werden
		/// </summary>
		public string Tabellenname { get; set; }

		/// <summary>
		/// Kann optional einem Objekt zugewiesen werden. Kann zur Identifizierung dieses Objektes verwendet werden z.B. wird zu diesem Objekt eine neue Instanz erzeugt, so lässt sich
		/// sich am GUID dieses Objektes feststellen.
		/// </summary>
		public string ObjectGUID { get; set; }

		/// <summary>
		/// Der Datenbankprovider welcher für die Connection verwendet wird
		/// </summary>
		public cConnection.enProvider Provider { get; set; }

		/// <summary>
		/// Der ConnectionString für die Datenbankverbindung
		/// </summary>
		public string ConnectionString { get; set; }

		/// <summary>
		/// Ist true wenn das Objekt komplett geladen ist
		/// </summary>
		public bool Geladen { get; set; }

		/// <summary>
		/// Wird für die Darstellung als Dropdown verwendet
		/// </summary>
		public string DisplayMember { get; set; }

		/// <summary>
		/// Wird für die Darstellung als Dropdown verwendet
		/// </summary>
		public string ValueMember { get; set; }

		/// <summary>
		/// Enthält Informationen zu den Relationen dieses Objektes
		/// </summary>
		public List<cDatabaseRelation> Relations { get; set; }

		/// <summary>
		/// Konfiguration für das ucDatabaseObectView
		/// </summary>
		public string AenderungenSpeichernText { get; set; }

		/// <summary>
		/// Konfiguration für das ucDatabaseObectView
		/// </summary>
		public string NeuSpeichernText { get; set; }

		/// <summary>
		/// Konfiguration für das ucDatabaseObectView
		/// </summary>
		public string BearbeitenFormText { get; set; }

		/// <summary>
		/// Konfiguration für das ucDatabaseObectView
		/// </summary>
		public string NeuFormText { get; set; }

		/// <summary>
		/// Konfiguration für das ucDatabaseObectView
		/// </summary>
		public string LoeschenFrageText { get; set; }

		/// <summary>
		/// Konfiguration für das ucDatabaseObectView
		/// </summary>
		public string LoeschenFrageTextMehrfach { get; set; }
		#endregion

		#region Konstruktoren
		public cDatabaseObject()
		{
			Relations = new List<cDatabaseRelation>();
			// Property metadata is read once per instance and reused by all the reflection loops.
			properties = GetType().GetProperties();
		}

		public cDatabaseObject(string connectionstring, cConnection.enProvider provider) : this()
		{
			ConnectionString = connectionstring;
			Provider = provider;
		}
		#endregion

		#region Methoden
		/// <param name="conn">Datenbankverbindung die verwendet werden soll</param>
		/// <param name="trans">Transaktion in der diese Aktion ausgeführt wird</param>
		public virtual bool UpdateDatabaseObject(cConnection conn, DbTransaction trans, int version)
		{
			return true;
		}

		public virtual object ValidateObject()
		{
			return null;
		}

		/// <summary>
		/// Erstellt die Datenbanktabelle des Objektes aus seinen Feldern
		/// </summary>
		/// <param name="conn">Datenbankverbindung die verwendet werden soll</param>
		public virtual void DatenbanktabelleErstellen(cConnection conn)
		{
			if (primaryKeys == null)
			{
				getPrimaryKeys();
			}
			StringBuilder query = new StringBuilder();
			query.Append("CREATE TABLE [" + Tabellenname + "] (");
			foreach (PropertyInfo property in properties)
			{
				object[] attribs = property.GetCustomAttributes(typeof(IsFeldAttribute), true);
				if (attribs.Count() == 0 || !((IsFeldAttribute)attribs[0]).IsFeld)
				{
					continue;
				}
				IsFeldAttribute.enDatabaseType datenbanktyp = ((IsFeldAttribute)attribs[0]).Datenbanktyp;
				if (datenbanktyp == IsFeldAttribute.enDatabaseType.Access && Provider != cConnection.enProvider.Access ||
					datenbanktyp == IsFeldAttribute.enDatabaseType.SQLServer && Provider != cConnection.enProvider.SQLServer)
				{
					continue;
				}
				cDatabasePrimaryKey pk = primaryKeys.Where(x => x.PropertyName.Equals(property.Name)).FirstOrDefault();
				query.Append("[" + property.Name + "] " + datenbankFeldtyp(property.PropertyType, pk != null, pk != null && pk.AutoWert, Provider));
				if (pk != null)
				{
					query.Append(" NOT NULL");
					if (primaryKeys.Count == 1)
					{
						query.Append(" PRIMARY KEY");
					}
				}
				query.Append(", ");
			}
			if (primaryKeys.Count > 1)
			{
				query.Append("PRIMARY KEY (" + string.Join(", ", primaryKeys.Select(x => "[" + x.PropertyName + "]")) + "), ");
			}
			query = query.Remove(query.Length - 2, 2);
			query.Append(")");
			using (cCommand cmd = new cCommand(query.ToString(), conn))
			{
				cmd.ExecuteNonQuery();
			}
		}

		public object Clone()
		{
			// A shallow copy: the clone shares the Relations list, the property array and the
			// primary key list with the original.
			return MemberwiseClone();
		}

		/// <summary>
		/// Ruft die Attribute des Types ab
		/// </summary>
		public PropertyInfo[] TypeProperties
		{
			get
			{
				return properties;
			}
		}

		/// <summary>
		/// Ermittelt den Feldnamen des Primärschlüssels um so einfach Beziehungen abzufrage
		/// </summary>
		/// <returns></returns>
		public string GetPrimaryKeyFieldName()
		{
			// Returns the first property marked as primary key, or an empty string if there is
			// none.
			foreach (PropertyInfo pInfo in properties)
			{
				object[] attribs = pInfo.GetCustomAttributes(typeof(IsPrimaryKeyAttribute), true);
				if (attribs.Count() > 0)
				{
					return pInfo.Name;
				}
			}
			return string.Empty;
		}

		/// <summary>
		/// Betimmt alle Felder die als Primärschlüssel deklariert wurden
		/// </summary>
		private void getPrimaryKeys()
		{
			// The key values are snapshots taken at call time. They must be read again after the
			// properties change.
			primaryKeys = new List<cDatabasePrimaryKey>();
			foreach (PropertyInfo pInfo in properties)
			{
				object[] attribs = pInfo.GetCustomAttributes(typeof(IsPrimaryKeyAttribute), true);
				if (attribs.Count() > 0)
				{
					cDatabasePrimaryKey pk = new cDatabasePrimaryKey();
					pk.PropertyName = pInfo.Name;
					if (pInfo.GetCustomAttributes(typeof(IsAutoWertFeldAttribute), true).Count() > 0)
					{
						pk.AutoWert = true;
					}
					pk.PropertyValue = pInfo.GetValue(this, null);
					pk.PropInfo = pInfo;
					primaryKeys.Add(pk);
				}
			}
		}

		/// <summary>
		/// Füllt das Objekt mit Werten anhand der Datenbankfeldern was als Wert mit übergeben wird.
		/// </summary>
		/// <param name="conn">Datenbankverbindung die verwendet werden soll</param>
		/// <param name="where">Hier wird angegeben nach welchem Feld der Datensatz geladen wird z.B. where.Add("Testfeld",100)</param>
		/// <returns>True wenn der Datensatz geladen werden konnte ansonsten false</returns>
		public virtual bool LoadFromDB(cConnection conn, ListDictionary where)
		{
			#region Parameterprüfung
			List<PropertyInfo> felder = new List<PropertyInfo>();
			StringBuilder query = new StringBuilder();
			query.Append("SELECT ");
			foreach (PropertyInfo property in properties)
			{
				object[] attribs = property.GetCustomAttributes(typeof(IsFeldAttribute), true);
				if (attribs.Count() > 0)
				{
					bool process = false;
					// A field is read or written only if its attribute names no database type or
					// names the provider in use. This same check is used for load, insert and
					// update.
					if (((IsFeldAttribute)attribs[0]).Datenbanktyp == IsFeldAttribute.enDatabaseType.All ||
						((IsFeldAttribute)attribs[0]).Datenbanktyp == IsFeldAttribute.enDatabaseType.Access &&
						Provider == cConnection.enProvider.Access ||
						((IsFeldAttribute)attribs[0]).Datenbanktyp == IsFeldAttribute.enDatabaseType.SQLServer &&
						Provider == cConnection.enProvider.SQLServer)
					{
						process = true;
					}
					if (process)
					{
						query.Append("[");
						query.Append(property.Name);
						query.Append("]");
						query.Append(", ");
						felder.Add(property);
					}
				}
			}
			// Removes the trailing ", " after the last column. If no field qualifies, this also
			// cuts into "SELECT ".
			query = query.Remove(query.Length - 2, 2);
			query.Append(" FROM " + Tabellenname);
			query.Append(" WHERE ");

			// An empty where list throws, so a load always has a restriction and never reads an
			// arbitrary first row.
			if (where.Count > 0)
			{
				foreach (DictionaryEntry dE in where)
				{
					query.Append(dE.Key);
					query.Append("=");
					query.Append("@");
					// Square brackets are stripped from the parameter name only. The key is still
					// placed in the SQL as given, e.g. "[Nr]" gives "[Nr]=@Nr".
					query.Append(cHelper.VarToString(dE.Key).Replace("[", "").Replace("]", ""));
					query.Append(" AND ");
				}
				query = query.Remove(query.Length - 5, 5);
			}
			else
			{
				throw new Exception("Es wurde keine Einschränkung für das Laden von Datensätzen übergeben");
			}
			#endregion

			bool closeConnection = false;
			// With no connection given, a private one is opened here and closed again below. A
			// connection passed in is left open for the caller.
			if (conn == null)
			{
				conn = new cConnection(Provider, ConnectionString);
				conn.Open();
				closeConnection = true;
			}

			using (cCommand cmd = new cCommand(query.ToString(), conn))
			{
				foreach (DictionaryEntry dE in where)
				{
					string parameterName = "@" + cHelper.VarToString(dE.Key).Replace("[", "").Replace("]", "");
					cmd.Parameters.Add(new cParameter(parameterName, dE.Value));
				}
				using (cDataAdapter da = new cDataAdapter(cmd))
				{
					using (DataSet ds = new DataSet())
					{
						da.Fill(ds);
						// With no matching row, the properties and Geladen stay unchanged, yet the
						// method still returns true and raises ObjectLoaded.
						if (ds.Tables[0].Rows.Count > 0)
						{
							DataRow row = ds.Tables[0].Rows[0];
							foreach (PropertyInfo property in felder)
							{
								// DBNull columns are skipped, so such properties keep their
								// previous value.
								if (row[property.Name] != DBNull.Value)
								{
									// The column value is assigned without conversion, so its CLR
									// type must match the property type.
									property.SetValue(this, row[property.Name], null);
								}
							}
							Geladen = true;
						}
					}
				}
			}
			if (closeConnection)
			{
				conn.Close();
				conn.Dispose();
			}

			ObjectLoaded?.Invoke();
			return true;
		}

		/// <summary>
		/// Speichert das Objekt in die korrekte Datenbankzeile. z.B. myCar.SaveToDB(conn);
		/// </summary>
		/// <param name="conn">Datenbankverbindung die verwendet werden soll</param>
		/// <param name="transaction">Eine Transaction die verwendet werden soll / optional</param>
		/// <param name="gridview">Wenn das GridView übergeben wird wird nach dem Speichern automatisch selektiert/aktualisiert</param>
		/// <returns></returns>
		public virtual bool SaveToDB(cConnection conn = null, DbTransaction transaction = null, object gridview = null)
		{
			List<PropertyInfo> felder = new List<PropertyInfo>();
			// The primary keys are read again on every save, so the WHERE values match the current
			// property values.
			getPrimaryKeys();
			StringBuilder query = new StringBuilder();
			StringBuilder insertItems = new StringBuilder();
			StringBuilder parameterItems = new StringBuilder();
			bool closeConnection = false;
			if (conn == null)
			{
				conn = new cConnection(Provider, ConnectionString);
				conn.Open();
				closeConnection = true;
			}
			// Geladen chooses the statement: false builds an INSERT and true builds an UPDATE
			// keyed on the primary keys.
			if (!Geladen)
			{
				//Insert ausführen
				query.Append("INSERT INTO ");
				query.Append(Tabellenname);
				query.Append(" (");
				foreach (PropertyInfo property in properties)
				{
					bool process = true;

					cDatabasePrimaryKey pk = primaryKeys.Where(x => x.PropertyName.Equals(property.Name)).FirstOrDefault();
					if (pk != null)
					{
						// Auto-value keys are left out of the column and parameter lists, and the
						// database assigns them.
						if (pk.AutoWert) //Nicht füllen bei autowert
						{
							process = false;
						}
						else
						{
							// The variant with a transaction is used whenever one is given, so the
							// MAX query runs on the same transaction as the insert.
							int maxNr;
							if (transaction == null)
							{
								// A non-auto primary key gets MAX(field) + 1 from the table before
								// the insert, e.g. a current maximum of 41 gives 42. The value is
								// written back to the property and to the key entry so that later
								// steps use it.
								maxNr = ermittleMaxNrZuTabelle(conn, Tabellenname, pk.PropInfo.Name) + 1;
							}
							else
							{
								maxNr = ermittleMaxNrZuTabelle(conn, Tabellenname, pk.PropInfo.Name, transaction) + 1;
							}
							pk.PropInfo.SetValue(this, maxNr, null);
							pk.PropertyValue = maxNr;
						}
					}

					if (process)
					{
						object[] attribs = property.GetCustomAttributes(typeof(IsFeldAttribute), true);
						if (attribs.Count() > 0)
						{
							bool processFeld = false;
							if (((IsFeldAttribute)attribs[0]).Datenbanktyp == IsFeldAttribute.enDatabaseType.All ||
								((IsFeldAttribute)attribs[0]).Datenbanktyp == IsFeldAttribute.enDatabaseType.Access && 
								Provider == cConnection.enProvider.Access || 
								((IsFeldAttribute)attribs[0]).Datenbanktyp == IsFeldAttribute.enDatabaseType.SQLServer && 
								Provider == cConnection.enProvider.SQLServer)
							{
								processFeld = true;
							}
							if (processFeld)
							{
								insertItems.Append("[");
								insertItems.Append(property.Name);
								insertItems.Append("]");
								insertItems.Append(", ");
								parameterItems.Append("@");
								parameterItems.Append(property.Name);
								parameterItems.Append(", ");
								felder.Add(property);
							}
						}
					}
				}
				insertItems = insertItems.Remove(insertItems.Length - 2, 2);
				parameterItems = parameterItems.Remove(parameterItems.Length - 2, 2);
				query.Append(insertItems.ToString());
				query.Append(") VALUES (");
				query.Append(parameterItems.ToString());
				query.Append(")");
			}
			else //Update ausführen
			{
				query.Append("UPDATE ");
				query.Append(Tabellenname);
				query.Append(" SET ");
				foreach (PropertyInfo property in properties)
				{
					// Primary key columns are never written in the SET clause. They are added to
					// the parameter list below, after the SET fields, for the WHERE clause only.
					if (primaryKeys.Where(x => x.PropertyName.Equals(property.Name)).ToList().Count == 0)
					{
						object[] attribs = property.GetCustomAttributes(typeof(IsFeldAttribute), true);
						if (attribs.Count() > 0)
						{
							bool processFeld = false;
							if (((IsFeldAttribute)attribs[0]).Datenbanktyp == IsFeldAttribute.enDatabaseType.All || 
								((IsFeldAttribute)attribs[0]).Datenbanktyp == IsFeldAttribute.enDatabaseType.Access &&
								Provider == cConnection.enProvider.Access || 
								((IsFeldAttribute)attribs[0]).Datenbanktyp == IsFeldAttribute.enDatabaseType.SQLServer && 
								Provider == cConnection.enProvider.SQLServer)
							{
									processFeld = true;
							}
							if (processFeld)
							{
								query.Append("[");
								query.Append(property.Name);
								query.Append("]");
								query.Append("=@");
								query.Append(property.Name);
								query.Append(", ");
								felder.Add(property);
							}
						}
					}
				}
				query = query.Remove(query.Length - 2, 2);

				query.Append(" WHERE ");
				foreach (cDatabasePrimaryKey pk in primaryKeys)
				{
					query.Append(pk.PropertyName);
					query.Append("=@");
					query.Append(pk.PropertyName);
					query.Append(" AND ");
					// The key properties are appended last, so every @name in SET and WHERE has a
					// parameter.
					felder.Add(pk.PropInfo);
				}
				query = query.Remove(query.Length - 5, 5);
			}

			using (cCommand cmd = new cCommand(query.ToString(), conn))
			{
				if (transaction != null)
				{
					cmd.Transaction = transaction;
				}
				foreach (PropertyInfo property in felder)
				{
					string name = "@" + property.Name;
					dynamic value = property.GetValue(this, null);
					object[] attribs = property.GetCustomAttributes(typeof(DataTypeAttribute), true);
					// A null value becomes a database NULL. Blob-typed properties get a binary
					// NULL instead, so the provider sees a binary parameter type.
					if (value == null)
					{
						if (attribs.Count() > 0)
						{
							if (((DataTypeAttribute)attribs[0]).DataType == cParameter.enDataType.Binary)
							{
								cmd.Parameters.Add(new cParameter(name, SqlBinary.Null));
							}
							else
							{
								cmd.Parameters.Add(new cParameter(name, DBNull.Value));
							}
						}
						else
						{
							cmd.Parameters.Add(new cParameter(name, DBNull.Value));
						}
					}
					else
					{
						if (attribs.Count() > 0)
						{
							DataTypeAttribute attrib = (DataTypeAttribute)attribs[0];
							// Date-typed values are cut to the date part, so a time of day is
							// never stored in the field.
							if (attrib.DataType == cParameter.enDataType.Date) //Daten für Datenbank aufbereiten
							{
								value = cHelper.VarToDate(value).Date;
							}
							// DateOLEDB values are converted through the helper before being
							// bound.
							if (attrib.DataType == cParameter.enDataType.DateOLEDB) //Daten für Datenbank aufbereiten
							{
								value = cHelper.DateOLEDBCompliant(cHelper.VarToDate(value));
							}
							cmd.Parameters.Add(new cParameter(name, value, attrib.DataType));
						}
						else
						{
							cmd.Parameters.Add(new cParameter(name, value));
						}
					}
				}
				cmd.ExecuteNonQuery();
			}
			// Geladen still holds its value from before the save here, so this block runs only
			// after an insert.
			if (!Geladen)
			{
				foreach (cDatabasePrimaryKey pk in primaryKeys)
				{
					if (pk.AutoWert)
					{
						// After an insert, auto-value keys are read back into the property. For
						// Access this is the table's current MAX of the key column. For other
						// providers it is @@Identity.
						if (Provider == cConnection.enProvider.Access)
						{
							if (transaction == null)
							{
								pk.PropInfo.SetValue(this, ermittleMaxNrZuTabelle(conn, Tabellenname, pk.PropInfo.Name), null);
							}
							else
							{
								pk.PropInfo.SetValue(this, ermittleMaxNrZuTabelle(conn, Tabellenname, pk.PropInfo.Name, transaction), null);
							}
						}
						else
						{
							// The command joins the transaction if one is given, so it runs in the
							// same context as the insert.
							using (cCommand cmd = new cCommand("SELECT @@Identity FROM " + Tabellenname, conn))
							{
								if (transaction != null)
								{
									cmd.Transaction = transaction;
								}
								pk.PropInfo.SetValue(this, cHelper.VarToInt(cmd.ExecuteScalar()));
							}
						}
					}
				}
			}
			if (closeConnection)
			{
				conn.Close();
				conn.Dispose();
			}

			// The grid is refreshed only when there is no transaction, because the rows it reloads
			// come through a new connection of their own. Geladen is passed before it is set to
			// true, so the grid can tell an update from an insert.
			if (transaction == null && gridview != null)
			{
				UpdateGridView(Geladen, gridview);
			}
			// From now on the object counts as stored, so the next SaveToDB call builds an UPDATE.
			Geladen = true;
			ObjectSaved?.Invoke();
			return true;
		}

		/// <summary>
		/// Hilfsmethode die ein gegebenes Grid anhand des aktuellen Objektes aktualisiert
		/// </summary>
		/// <param name="geladen">Ob das aktuelle Objekt (this) neu geladen wurde oder nicht</param>
		/// <param name="grid">Ein GridControl oder ein GridLookUpEdit welches dieses Objekt oder die Datenbanktabelle zum Objekt anzeigt</param>
		public virtual void UpdateGridView(bool geladen, object grid = null)
		{
			GridControl gridControl = null;
			GridLookUpEdit gridLookUp = null;
			ucDatabaseObjectListGridView gridView = null;

			// Only an exact GridControl or GridLookUpEdit is handled, not subclasses. In every
			// case the view must be a ucDatabaseObjectListGridView.
			if (grid.GetType() == typeof(GridControl))
			{
				gridControl = grid as GridControl;
				gridView = gridControl.MainView as ucDatabaseObjectListGridView;
			}
			else if (grid.GetType() == typeof(GridLookUpEdit))
			{
				gridLookUp = grid as GridLookUpEdit;
				gridView = gridLookUp.Properties.PopupView as ucDatabaseObjectListGridView;
			}

			// The focused row is remembered before the data source is replaced, so it can be
			// restored if the new row is not found.
			int lastviewFocusedRowHandle = gridView.FocusedRowHandle;

			// After an update, only the selected row is refreshed. After an insert, the whole data
			// source is reloaded and the new row is searched for.
			if (geladen)
			{
				gridView.UpdateSelectedRow(this);
			}
			else
			{
				DataTable data = null;
				if (gridControl != null)
				{
					data = TableView(string.Empty, string.Empty, null);
					gridControl.DataSource = data;
				}
				else
				{
					data = TableView(cHelper.VarToString(gridView.DropdownWhere), cHelper.VarToString(gridView.DropdownOrderBy), gridView.DropdownParameter);
					gridLookUp.Properties.DataSource = data;
				}

				if (gridControl != null)
				{
					StringBuilder sb = new StringBuilder();
					// primaryKeys is filled on first use here, so this also works when SaveToDB
					// was not called before.
					if (primaryKeys == null)
					{
						getPrimaryKeys();
					}
					foreach (cDatabasePrimaryKey pk in primaryKeys)
					{
						sb.Append(pk.PropertyName);
						sb.Append("=");
						sb.Append(pk.PropertyValue.ToString());
						sb.Append(" AND ");
					}
					// Builds a DataTable.Select filter from the key values, e.g. "Nr=42". The
					// values are formatted with ToString and without quotes.
					sb = sb.Remove(sb.Length - 5, 5);

					//Finde DataRow im DataTabel
					DataRow[] foundRows = data.Select(sb.ToString());

					if (foundRows.Count() > 0)
					{
						gridView.ClearSelection();
						gridView.FocusedRowHandle = gridView.GetRowHandle(data.Rows.IndexOf(foundRows[0])); //Focus auf DataRow mittels Gridview RowHandle
						gridView.SelectRow(gridView.FocusedRowHandle);
					}
					else if (gridView.DataRowCount > lastviewFocusedRowHandle) //sonst Focus wieder auf den zuletzt bekannten FocusedRowHandle (in der Regel ist dies die Zeile worin sich der User gerade befindet)
					{
						gridView.ClearSelection();
						gridView.FocusedRowHandle = lastviewFocusedRowHandle;
						gridView.SelectRow(gridView.FocusedRowHandle);
					}
				}
				if (gridLookUp != null)
				{
					if (primaryKeys == null)
					{
						getPrimaryKeys();
					}

					if (primaryKeys.Count > 0)
					{
						// The lookup takes the first key's value, so for a lookup only the first
						// primary key is used.
						gridLookUp.EditValue = primaryKeys[0].PropertyValue;
					}
				}
			}
			// Scrolls the focused row into view in every branch.
			gridView.MakeRowVisible(gridView.FocusedRowHandle, false);
		}

		/// <summary>
		/// Löscht den Datensatz in der Datenbank
		/// </summary>
		/// <param name="conn">Datenbankverbindung die verwendet werden soll</param>
		/// <param name="transaction">Eine Transaction die verwendet werden soll / optional</param>
		/// <returns></returns>
		public virtual bool DeleteFromDB(cConnection conn, DbTransaction transaction = null)
		{
			bool abbruch = false;
			// Any handler can set the flag to cancel the delete. Then the method returns false
			// before a connection is opened.
			BeforeDelete?.Invoke(ref abbruch, this);
			if (abbruch)
			{
				return false;
			}
			bool closeConnection = false;
			if (conn == null)
			{
				conn = new cConnection(Provider, ConnectionString);
				conn.Open();
				closeConnection = true;
			}
			// Throws the relation's message if dependent rows exist. This happens before any row
			// is deleted.
			CheckRelations(conn, transaction);
			getPrimaryKeys();
			// Without a primary key the DELETE would have no WHERE clause, so an exception is
			// thrown instead.
			if (primaryKeys.Count == 0)
			{
				throw new Exception("Es wurde kein Property gefunden welches als Primärschlüssel definiert wurde");
			}

			StringBuilder query = new StringBuilder();

			// Access is given the "DELETE * FROM" form, while other providers get plain "DELETE
			// FROM".
			if (Provider == cConnection.enProvider.Access)
				query.Append("DELETE * FROM ");
			else
				query.Append("DELETE FROM ");
			query.Append(Tabellenname);
			query.Append(" WHERE ");
			foreach (cDatabasePrimaryKey pk in primaryKeys)
			{
				query.Append(pk.PropertyName);
				query.Append("=@");
				query.Append(pk.PropertyName);
				query.Append(" AND ");
			}
			query = query.Remove(query.Length - 5, 5);

			using (cCommand cmd = new cCommand(query.ToString(), conn))
			{
				if (transaction != null)
				{
					cmd.Transaction = transaction;
				}
				foreach (cDatabasePrimaryKey pk in primaryKeys)
				{
					string name = "@" + pk.PropertyName;
					cmd.Parameters.Add(new cParameter(name, pk.PropertyValue));
				}
				cmd.ExecuteNonQuery();
			}
			if (closeConnection)
			{
				conn.Close();
				conn.Dispose();
			}
			return true;
		}

		/// <summary>
		/// Prüft ob für das Objekt noch Daten in anderen Tabellen gespeichert sind und wirft ggf. eine Excpetion mit der Meldung was nicht gelöscht werden kann
		/// </summary>
		/// <param name="conn">Datenbankverbindung die verwendet werden soll</param>
		/// <param name="trans">Transaktion in der diese Abfrage ausgeführt werden soll</param>
		public virtual void CheckRelations(cConnection conn, DbTransaction trans = null)
		{
			// Each relation counts rows in the foreign table whose field equals this object's
			// PrimaryFeld value. A count above zero throws MeldungLoeschen.
			foreach (cDatabaseRelation relation in Relations)
			{
				// PrimaryFeld must name a public property of this type.
				object value = GetType().GetProperty(relation.PrimaryFeld).GetValue(this, null);
				using (cCommand cmdCount = new cCommand("SELECT COUNT(" + relation.FremdtabelleFeld + ") " + 
					"FROM " + relation.Fremdtabelle + " " +
					"WHERE " + relation.FremdtabelleFeld + "=@Wert", conn))
				{
					if (trans != null)
					{
						cmdCount.Transaction = trans;
					}
					cmdCount.Parameters.Add(new cParameter("@Wert", value));
					if (cHelper.VarToInt(cmdCount.ExecuteScalar()) > 0)
					{
						throw new Exception(relation.MeldungLoeschen);
					}
				}
			}
		}

		/// <summary>
		/// Prüft ob für das Objekt noch Daten in anderen Tabellen gespeichert sind und wirft ggf. eine Excpetion mit der Meldung was nicht gelöscht werden kann
		/// </summary>
		/// <param name="conn">Datenbankverbindung die verwendet werden soll</param>
		/// <param name="where">Where Bedingungen die Verwendet werden sollen</param>
		/// <param name="trans">Transaktion in der diese Abfrage ausgeführt werden soll</param>
		public virtual void CheckRelations(cConnection conn, ListDictionary where, DbTransaction trans = null)
		{
			// The same where conditions are applied to every relation's foreign table, so the keys
			// must be columns in each of those tables. An empty where list cuts into the query
			// text when the trailing " AND " is removed.
			foreach (cDatabaseRelation relation in Relations)
			{
				StringBuilder query = new StringBuilder();
				query.Append("SELECT COUNT(" + relation.FremdtabelleFeld + ") FROM ");
				query.Append(relation.Fremdtabelle);
				query.Append(" WHERE ");
				foreach (DictionaryEntry dE in where)
				{
					query.Append(dE.Key);
					query.Append("=");
					query.Append("@");
					query.Append(dE.Key);
					query.Append(" AND ");
				}
				query = query.Remove(query.Length - 5, 5);
				using (cCommand cmdCount = new cCommand(query.ToString(), conn))
				{
					if (trans != null)
					{
						cmdCount.Transaction = trans;
					}
					foreach (DictionaryEntry dE in where)
					{
						string parameterName = "@" + dE.Key?.ToString();
						cmdCount.Parameters.Add(new cParameter(parameterName, dE.Value));
					}
					if (cHelper.VarToInt(cmdCount.ExecuteScalar()) > 0)
					{
						throw new Exception(relation.MeldungLoeschen);
					}
				}
			}
		}

		/// <summary>
		/// Ermittelt die Spalteninformationen der Tabelle die für das Anzeigen des aktuellen Datenbankobjektes in einem DropDown verwendet werden
		/// </summary>
		/// <returns>Liste der Spalteninformationen beim Einblenden der Spalte im DropDown</returns>
		public virtual List<cGridDisplayColumn> DropdownColumns()
		{
			List<cGridDisplayColumn> temp = new List<cGridDisplayColumn>();
			foreach (PropertyInfo property in properties)
			{
				object[] attribs = property.GetCustomAttributes(typeof(DisplayInDropdown), true);
				if (attribs.Count() > 0)
				{
					DisplayInDropdown di = (DisplayInDropdown)attribs[0];
					cGridDisplayColumn dropDownColumn = new cGridDisplayColumn();
					dropDownColumn.ColumnCaption = di.ColumnCaption;
					dropDownColumn.Columnname = di.Columnname;
					dropDownColumn.DisplayStyle = di.DisplayStyle;
					dropDownColumn.Nachkommastellen = di.Nachkommastellen;
					dropDownColumn.PrimaryKeyField = di.PrimaryKeyField;
					dropDownColumn.Tablename = di.Tablename;
					dropDownColumn.Visible = di.Visible;
					dropDownColumn.VisibleIndex = di.VisibleIndex;
					dropDownColumn.Width = di.Width;
					dropDownColumn.SortIndex = di.SortIndex;
					dropDownColumn.SortOrder = di.SortOrder;

					temp.Add(dropDownColumn);
				}
			}
			return temp;
		}

		/// <summary>
		/// Ermittelt die Spalteninformationen der Tabelle die für das Einblenden in einem GridControl verwendet werden
		/// </summary>
		/// <returns>Liste der Spalteninformationen beim Einblenden der Spalte im GridControl</returns>
		public virtual List<cGridDisplayColumn> GridColumns()
		{
			List<cGridDisplayColumn> temp = new List<cGridDisplayColumn>();
			foreach (PropertyInfo property in properties)
			{
				object[] attribs = property.GetCustomAttributes(typeof(DisplayInGrid), true);
				if (attribs.Count() > 0)
				{
					DisplayInGrid di = (DisplayInGrid)attribs[0];
					cGridDisplayColumn gridColumn = new cGridDisplayColumn();
					gridColumn.ColumnCaption = di.ColumnCaption;
					gridColumn.Columnname = di.Columnname;
					gridColumn.DisplayStyle = di.DisplayStyle;
					gridColumn.Nachkommastellen = di.Nachkommastellen;
					gridColumn.PrimaryKeyField = di.PrimaryKeyField;
					gridColumn.Tablename = di.Tablename;
					gridColumn.Visible = di.Visible;
					gridColumn.VisibleIndex = di.VisibleIndex;
					gridColumn.Width = di.Width;
					gridColumn.SortIndex = di.SortIndex;
					gridColumn.SortOrder = di.SortOrder;

					temp.Add(gridColumn);
				}
			}
			return temp;
		}

		/// <summary>
		/// Liefert eine Zeilen-Datensicht für das aktuelle Objekt
		/// </summary>
		/// <returns>DataTable welche die entsprechenden Zeilen des Objektes enthält</returns>
		public virtual DataTable RowView()
		{
			using (cConnection conn = new cConnection(Provider, ConnectionString))
			{
				conn.Open();
				// Uses the cached keys, so the key values are those from the last key lookup, not
				// necessarily the current property values.
				if (primaryKeys == null)
				{
					getPrimaryKeys();
				}
				StringBuilder query = new StringBuilder();
				query.Append("SELECT ");
				foreach (PropertyInfo pInfo in properties)
				{
					// Only properties marked DisplayInGrid are selected, and by property name.
					// tableViewData uses the attribute's Columnname instead.
					object[] attribs = pInfo.GetCustomAttributes(typeof(DisplayInGrid), true);
					if (attribs.Count() > 0)
					{
						query.Append("[");
						query.Append(pInfo.Name);
						query.Append("], ");
					}
				}
				query = query.Remove(query.Length - 2, 2);
				query.Append(" FROM ");
				query.Append(Tabellenname);
				query.Append(" WHERE ");
				foreach (cDatabasePrimaryKey pk in primaryKeys)
				{
					query.Append(pk.PropertyName);
					query.Append("=@");
					query.Append(pk.PropertyName);
					query.Append(" AND ");
				}
				query = query.Remove(query.Length - 5, 5);

				using (cCommand cmd = new cCommand(query.ToString(), conn))
				{
					foreach (cDatabasePrimaryKey pk in primaryKeys)
					{
						string name = "@" + pk.PropertyName;
						cmd.Parameters.Add(new cParameter(name, pk.PropertyValue));
					}
					// The table is disposed when the using block ends, while the caller still
					// holds the returned instance. DataTable keeps its rows after Dispose.
					using (DataTable dt = new DataTable())
					{
						var oReader = cmd.ExecuteReader();
						dt.Load(oReader);
						oReader.Close();
						return dt;
					}
				}
			}
		}

		/// <summary>
		/// Liefert eine Spalten-Datensicht für das aktuelle Objekt
		/// </summary>
		/// <param name="where">Where Bedingungen die Verwendet werden sollen</param>
		/// <param name="orderby">Orderby Anweisung die Verwendet werden soll</param>
		/// <param name="parameter">Parameter die im SQL benutzt werden sollen</param>
		/// <returns>DataTable welche die entsprechenden Spalten des Objektes enthält (anzeigbar im GridView)</returns>
		public virtual DataTable TableView(string where = "", string orderby = "", List<cParameter> parameter = null)
		{
			return tableViewData(where, orderby, parameter);
		}

		/// <summary>
		/// Eine asynchrone Funktion, welche parallel zum Call-Stack des GUIs ablaufen kann um so das GUI währed einer Datenbankabfrage weiterhin aktuell zu halten
		/// Liefert eine Spalten-Datensicht für das aktuelle Objekt
		/// </summary>
		/// <param name="where">Where Bedingungen die Verwendet werden sollen</param>
		/// <param name="orderby">Orderby Anweisung die Verwendet werden soll</param>
		/// <param name="parameter">Parameter die im SQL benutzt werden sollen</param>
		/// <returns>DataTable welche die entsprechenden Spalten des Objektes enthält (anzeigbar im GridView)</returns>
		public virtual async Task<DataTable> TableViewAsync(string where, string orderby, List<cParameter> parameter = null)
		{
			// Runs the query on a thread-pool thread, so the UI thread is not blocked while
			// waiting.
			return await Task.Run(() => { return tableViewData(where, orderby, parameter); });
		}

		/// <summary>
		/// Hier wird die Datensicht ermittelt
		/// </summary>
		/// <param name="where">Where Bedingungen die Verwendet werden sollen</param>
		/// <param name="orderby">Orderby Anweisung die Verwendet werden soll</param>
		/// <param name="parameter">Parameter die im SQL benutzt werden sollen</param>
		/// <returns>DataTable welche die entsprechenden Spalten des Objektes enthält (anzeigbar im GridView)</returns>
		private DataTable tableViewData(string where, string orderby, List<cParameter> parameter = null)
		{
			StringBuilder query = new StringBuilder();
			query.Append("SELECT ");
			foreach (PropertyInfo pInfo in properties)
			{
				object[] attribs = pInfo.GetCustomAttributes(typeof(DisplayInGrid), true);
				if (attribs.Count() > 0)
				{
					query.Append("[");
					query.Append(((DisplayInGrid)attribs[0]).Columnname);
					query.Append("], ");
				}
			}
			query = query.Remove(query.Length - 2, 2);
			query.Append(" FROM ");
			query.Append(Tabellenname);
			// The where and orderby text are appended unchanged. Each must carry its own keyword
			// and leading space, e.g. " WHERE Aktiv=1". An empty string adds nothing.
			query.Append(where);
			query.Append(orderby);

			using (cConnection conn = new cConnection(Provider, ConnectionString))
			{
				conn.Open();
				using (cCommand cmd = new cCommand(query.ToString(), conn))
				{
					if (parameter != null)
					{
						cmd.Parameters.AddRange(parameter);
					}
					using (DataTable dt = new DataTable())
					{
						var oReader = cmd.ExecuteReader();
						dt.Load(oReader);
						oReader.Close();
						return dt;
					}
				}
			}
		}

		/// <summary>
		/// Ermittelt den Spaltentyp zum Typ eines Properties für den angegebenen Datenbankprovider
		/// </summary>
		private static string datenbankFeldtyp(Type typ, bool schluessel, bool autoWert, cConnection.enProvider provider)
		{
			typ = Nullable.GetUnderlyingType(typ) ?? typ;
			bool access = provider == cConnection.enProvider.Access;
			if (autoWert)
				return access ? "COUNTER" : "int IDENTITY(1,1)";
			if (typ == typeof(int))
				return access ? "Long" : "int";
			if (typ == typeof(short) || typ == typeof(byte))
				return access ? "Short" : "smallint";
			if (typ == typeof(long))
				return access ? "Decimal(19,0)" : "bigint";
			if (typ == typeof(bool))
				return "Bit";
			if (typ == typeof(double) || typ == typeof(float))
				return access ? "Double" : "float";
			if (typ == typeof(decimal))
				return access ? "Currency" : "money";
			if (typ == typeof(DateTime))
				return "DateTime";
			if (typ == typeof(byte[]))
				return access ? "LongBinary" : "varbinary(max)";
			if (schluessel)
				return access ? "VarChar(255)" : "nvarchar(255)";
			return access ? "LongText" : "nvarchar(max)";
		}

		/// <summary>
		/// Ermittelt den aktuellen MAX-Wert des angegebenen Feldes einer bestimmten Datenbanktabelle
		/// </summary>
		/// <param name="conn">Datenbankverbindung die verwendet werden soll</param>
		/// <param name="tabelle">Datenbanktabelle</param>
		/// <param name="feld">Datenbankfeld mit dem das Maximum ermittelt werden soll</param>
		/// <returns>Ermittelter Maximalwert, 0 bei einem Fehler</returns>
		private int ermittleMaxNrZuTabelle(cConnection conn, string tabelle, string feld)
		{
			try
			{
				StringBuilder query = new StringBuilder();
				// A failed query returns 0, so a table error looks the same as an empty table and
				// the first generated number becomes 1.
				query.Append("SELECT MAX(" + feld + ") FROM " + tabelle);
				using (cCommand cmd = new cCommand(query.ToString(), conn))
				{
					return cHelper.VarToInt(cmd.ExecuteScalar());
				}
			}
			catch
			{
				return 0;
			}
		}

		/// <summary>
		/// Ermittelt den aktuellen MAX-Wert des angegebenen Tabellenfeldes
		///  innerhalb einer Datenbanktransaktion
		/// </summary>
		/// <param name="conn">Datenbankverbindung die verwendet werden soll</param>
		/// <param name="tabelle">Datenbanktabelle</param>
		/// <param name="feld">Datenbankfeld mit dem das Maximum ermittelt werden soll</param>
		/// <param name="trans">Transaktion in der diese Aktion ausgeführt wird</param>
		/// <returns>Ermittelter Maximalwert, 0 bei einem Fehler</returns>
		private int ermittleMaxNrZuTabelle(cConnection conn, string tabelle, string feld, DbTransaction trans)
		{
			try
			{
				StringBuilder query = new StringBuilder();
				query.Append("SELECT MAX(" + feld + ") FROM " + tabelle);
				using (cCommand cmd = new cCommand(query.ToString(), conn, trans))
				{
					return cHelper.VarToInt(cmd.ExecuteScalar());
				}
			}
			catch
			{
				return 0;
			}
		}

		/// <summary>
		/// Prüft ob die angegebene Tabelle existiert
		/// </summary>
		/// <param name="tablename">Name der Datenbanktabelle</param>
		/// <param name="conn">Datenbankverbindung die verwendet werden soll</param>
		/// <returns>True wenn die Tabelle vorhanden ist ansonsten false</returns>
		private bool tableExist(string tablename, cConnection conn)
		{
			try
			{
				// Any error from the query is treated as a missing table.
				string abfrage = "SELECT TOP 1 * FROM " + tablename;
				using (cCommand cmd = new cCommand(abfrage, conn))
				{
					cmd.ExecuteNonQuery();
				}
				return true;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Ermittelt spezifische Werte einer oder mehrere Datenbankfelder
		/// </summary>
		/// <param name="where">Where Bedingungen die Verwendet werden sollen</param>
		/// <param name="felder">Datenbankfelder nach denen die Werte ermittelt werden sollen</param>
		/// <returns>Werte zu den angeforderten Spalten</returns>
		public DataTable ErmittleTabellenWerte(ListDictionary where, params string[] felder)
		{
			StringBuilder query = new StringBuilder();
			query.Append("SELECT ");
			// At least one field must be given. With none, the remove step cuts into "SELECT ".
			for (int i = 0; i <= felder.GetUpperBound(0); i++)
			{
				query.Append(felder[i]);
				query.Append(", ");
			}
			query = query.Remove(query.Length - 2, 2);
			query.Append(" FROM ");
			query.Append(Tabellenname);
			// A null or empty where list selects all rows of the table.
			if (where != null)
			{
				if (where.Count > 0)
				{
					query.Append(" WHERE ");
					foreach (DictionaryEntry dE in where)
					{
						query.Append(cHelper.VarToString(dE.Key));
						query.Append("=@");
						query.Append(cHelper.VarToString(dE.Key));
						query.Append(" AND ");
					}
					query = query.Remove(query.Length - 5, 5);
				}
			}
			using (cConnection conn = new cConnection(Provider, ConnectionString))
			{
				conn.Open();
				using (cCommand cmd = new cCommand(query.ToString(), conn))
				{
					if (where != null)
						foreach (DictionaryEntry dE in where)
						{
							cmd.Parameters.Add(new cParameter("@" + cHelper.VarToString(dE.Key), dE.Value));
						}
					var oReader = cmd.ExecuteReader();
					DataTable dT = new DataTable();
					dT.Load(oReader);
					oReader.Close();
					return dT;
				}
			}
		}

		/// <summary>
		/// Ermittelt spezifische Werte einer oder mehrere Datenbankfelder sortiert
		/// </summary>
		/// <param name="orderby">Order By-Kriterien</param>
		/// <param name="where">Where Bedingungen die Verwendet werden sollen</param>
		/// <param name="felder">Datenbankfelder nach denen die Werte ermittelt werden sollen</param>
		/// <returns>Werte zu den angeforderten Spalten</returns>
		public DataTable ErmittleTabellenWerte(string orderby, ListDictionary where, params string[] felder)
		{
			StringBuilder query = new StringBuilder();
			query.Append("SELECT ");
			for (int i = 0; i <= felder.GetUpperBound(0); i++)
			{
				query.Append(felder[i]);
				query.Append(", ");
			}
			query = query.Remove(query.Length - 2, 2);
			query.Append(" FROM ");
			query.Append(Tabellenname);
			if (where != null)
			{
				if (where.Count > 0)
				{
					query.Append(" WHERE ");
					foreach (DictionaryEntry dE in where)
					{
						query.Append(cHelper.VarToString(dE.Key));
						query.Append("=@");
						query.Append(cHelper.VarToString(dE.Key));
						query.Append(" AND ");
					}
					query = query.Remove(query.Length - 5, 5);
				}
			}
			// orderby is appended unchanged after WHERE and must begin with a space and ORDER BY.
			query.Append(orderby);
			using (cConnection conn = new cConnection(Provider, ConnectionString))
			{
				conn.Open();
				using (cCommand cmd = new cCommand(query.ToString(), conn))
				{
					if (where != null)
						foreach (DictionaryEntry dE in where)
						{
							cmd.Parameters.Add(new cParameter("@" + cHelper.VarToString(dE.Key), dE.Value));
						}
					var oReader = cmd.ExecuteReader();
					DataTable dT = new DataTable();
					dT.Load(oReader);
					oReader.Close();
					return dT;
				}
			}
		}

		/// <summary>
		/// Ermittelt spezifische Werte einer oder mehrere Datenbankfelder innerhalb einer Transaktion. Die Transaktion wird über die Connection aufgrund von
		/// Paraleldurchführung übergeben werden
		/// </summary>
		/// <param name="conn">Eine offene Datenbankverbindung suf welcher die Transaktion ausgeführt wird</param>
		/// <param name="where">Where Bedingungen die Verwendet werden sollen</param>
		/// <param name="felder">Datenbankfelder nach denen die Werte ermittelt werden sollen</param>
		/// <returns>Werte zu den angeforderten Spalten</returns>
		public DataTable ErmittleTabellenWerte(cConnection conn, ListDictionary where, params string[] felder)
		{
			StringBuilder query = new StringBuilder();
			query.Append("SELECT ");
			for (int i = 0; i <= felder.GetUpperBound(0); i++)
			{
				query.Append(felder[i]);
				query.Append(", ");
			}
			query = query.Remove(query.Length - 2, 2);
			query.Append(" FROM ");
			query.Append(Tabellenname);
			// where must not be null in this variant. The connection belongs to the caller and is
			// not opened or closed here.
			if (where.Count > 0)
			{
				query.Append(" WHERE ");
				foreach (DictionaryEntry dE in where)
				{
					query.Append(cHelper.VarToString(dE.Key));
					query.Append("=@");
					query.Append(cHelper.VarToString(dE.Key));
					query.Append(" AND ");
				}
				query = query.Remove(query.Length - 5, 5);
			}

			using (cCommand cmd = new cCommand(query.ToString(), conn))
			{
				foreach (DictionaryEntry dE in where)
				{
					cmd.Parameters.Add(new cParameter("@" + cHelper.VarToString(dE.Key), dE.Value));
				}
				var oReader = cmd.ExecuteReader();
				DataTable dT = new DataTable();
				dT.Load(oReader);
				oReader.Close();
				return dT;
			}
		}

		/// <summary>
		/// Ermittelt spezifische Werte einer oder mehrere Datenbankfelder anhand einer SQL-Abfrage
		/// </summary>
		/// <param name="sql">Datenbankabfrage</param>
		/// <param name="parameter">Die Parameter die für diese Datenbankabfrage verwendet werden und die Werte für die Parameter</param>
		/// <returns>Werte zu den angeforderten Spalten</returns>
		public DataTable ErmittleTabellenWerte(string sql, params cParameter[] parameter)
		{
			using (cConnection conn = new cConnection(Provider, ConnectionString))
			{
				conn.Open();
				using (cCommand cmd = new cCommand(sql, conn))
				{
					cmd.Parameters.AddRange(parameter);
					var oReader = cmd.ExecuteReader();
					DataTable dT = new DataTable();
					dT.Load(oReader);
					oReader.Close();
					return dT;
				}
			}
		}

		/// <summary>
		/// Ermittelt spezifische Werte einer oder mehrere Datenbankfelder innerhalb einer Transaktion. Die Transaktion wird über die Connection aufgrund von
		/// Paraleldurchführung übergeben werden
		/// </summary>
		/// <param name="conn">Eine offene Datenbankverbindung suf welcher die Transaktion ausgeführt wird</param>
		/// <param name="sql">Datenbankabfrage</param>
		/// <param name="parameter">Die Parameter die für diese Datenbankabfrage verwendet werden und die Werte für die Parameter</param>
		/// <returns>Werte zu den angeforderten Spalten</returns>
		public DataTable ErmittleTabellenWerte(cConnection conn, string sql, params cParameter[] parameter)
		{
			using (cCommand cmd = new cCommand(sql, conn))
			{
				cmd.Parameters.AddRange(parameter);
				var oReader = cmd.ExecuteReader();
				DataTable dT = new DataTable();
				dT.Load(oReader);
				oReader.Close();
				return dT;
			}
		}

		/// <summary>
		/// Erzeugt einen JSON-String des aktuellen Datenbankobjektes
		/// </summary>
		/// <returns>JSON-String der die Serialisierung des Datenbankobjektes enthält</returns>
		public virtual string SerializeToJSON()
		{
			// The custom contract resolver decides which members are written to the JSON.
			JsonSerializerSettings settings = new JsonSerializerSettings();
			settings.ContractResolver = new cJSONContractResolver();
			settings.Formatting = Formatting.Indented;
			return JsonConvert.SerializeObject(this, settings);
		}

		/// <summary>
		/// Lädt ein anderes mit diesem Objekt verbundenes Objekt
		/// In der Regel ist dies der Datensatz des aktuallen Objektes in einer übergeordneten Tabelle in der Hierarchie
		/// </summary>
		/// <param name="foreignKeyFieldname">Der Datenbankfeldname vom aktuellen Objekt der Fremdschlüssel dieses Objektes ist</param>
		/// <param name="keyFieldname">Der Name der Schlüsselspalte anhand dessen der Datensatz für das andere Objekt geladen werden soll</param>
		/// <param name="t">Typ des Objektes welches geladen werden soll</param>
		/// <returns>Geladenes Objekt</returns>
		public virtual cDatabaseObject LoadJoinedObject(string foreignKeyFieldname, string keyFieldname, Type t)
		{
			// The target type needs a public constructor taking (string, provider), because it is
			// created with the same connection settings as this object.
			cDatabaseObject dbObject = (cDatabaseObject)Activator.CreateInstance(t, new object[] { ConnectionString, Provider });
			ListDictionary where = new ListDictionary();
			foreach (PropertyInfo pInfo in properties)
			{
				// The property name must match exactly. If no match is found, the where list stays
				// empty and an exception is thrown.
				if (pInfo.Name.Equals(foreignKeyFieldname))
				{
					where.Add(keyFieldname, pInfo.GetValue(this, null));
					break;
				}
			}
			if (where.Count == 0)
			{
				throw new Exception("Verbundenes Objekt konnte nicht geladen werden, Fremdschlüssel nicht gefunden!");
			}
			// null lets the loaded object open and close its own connection.
			dbObject.LoadFromDB(null, where);
			return dbObject;
		}

		/// <summary>
		/// Lädt ein anderes mit diesem Objekt verbundenes Objekt
		/// In der Regel ist dies der Datensatz des aktuallen Objektes in einer übergeordneten Tabelle in der Hierarchie
		/// </summary>
		/// <param name="conn">Datenbankverbindung die verwendet werden soll</param>
		/// <param name="foreignKeyFieldname">Der Datenbankfeldname vom aktuellen Objekt der Fremdschlüssel dieses Objektes ist</param>
		/// <param name="keyFieldname">Der Name der Schlüsselspalte anhand dessen der Datensatz für das andere Objekt geladen werden soll</param>
		/// <param name="t">Typ des Objektes welches geladen werden soll</param>
		/// <returns>Geladenes Objekt</returns>
		public virtual cDatabaseObject LoadJoinedObject(cConnection conn, string foreignKeyFieldname, string keyFieldname, Type t)
		{
			cDatabaseObject dbObject = (cDatabaseObject)Activator.CreateInstance(t, new object[] { ConnectionString, Provider });
			ListDictionary where = new ListDictionary();
			foreach (PropertyInfo pInfo in properties)
			{
				if (pInfo.Name.Equals(foreignKeyFieldname))
				{
					where.Add(keyFieldname, pInfo.GetValue(this, null));
					break;
				}
			}
			if (where.Count == 0)
			{
				throw new Exception("Verbundenes Objekt konnte nicht geladen werden, Fremdschlüssel nicht gefunden!");
			}
			// The caller's connection is passed through, so the load can run on an existing
			// connection.
			dbObject.LoadFromDB(conn, where);
			return dbObject;
		}

		#endregion
	}
}
