/*
 * Exports the document into a geodatabase or an XML file, and creates geodatabase tables from a
 * template document. The geodatabase export reads the file once with endBlocks set. Each &B line
 * resolves a table and field indices into an ExportTarget, and each &D row is checked, then
 * inserted through a buffered cursor or applied as an update or delete according to its STAV_DAT.
 * Buffered inserts are flushed when each run of rows ends, before each search, and after the read
 * even when it fails. FormatGdb works from _blocks rather than reading rows.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Xml;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using RALRARIX.ISKNLib.Geodatabase;
using RALRARIX.ISKNLib.Settings;

namespace RALRARIX.ISKNLib.Vfk
{
	public partial class VfkDocument
	{
		#region Export to a geodatabase
		/// <summary>The table of a block being imported, its field per column, and its insert cursor.</summary>
		private class ExportTarget
		{
			/// <summary>
			/// Fields holds the table field index for each block column, and Inserts is created on
			/// the first insert. Refused marks a missing table or field and refuses every row of
			/// the block.
			/// </summary>
			public ITable Table;
			public int[] Fields;
			public ICursor Inserts;
			public bool Refused;
		}

		public void Export(IWorkspace workspace, ErrorProtocol errors, ResultProtocol results)
		{
			// A null list exports every block.
			Export(workspace, null, errors, results);
		}

		/// <summary>Writes the rows of the blocks (only the listed ones, when a list is given) into the tables of the same names.</summary>
		public void Export(IWorkspace workspace, ArrayList tables, ErrorProtocol errors, ResultProtocol results)
		{
			Dictionary<string, ITable> gdbTables = Tables(workspace);
			Dictionary<string, ExportTarget> targets = new Dictionary<string, ExportTarget>();
			// Flushes a block's buffered inserts when its rows end.
			VfkDocumentEventHandler flushBlock = delegate(object sender, VfkDocumentEventArgs args)
			{
				ExportTarget target;
				if (args.Element != null && targets.TryGetValue(args.Element.Caption, out target) && target.Inserts != null)
					target.Inserts.Flush();
			};
			// Attached only for this call and removed in finally, so repeated exports do not stack
			// handlers.
			OnEndBlock += flushBlock;
			try
			{
				Read(delegate(char kind, string name, string rest, uint lineNum, VfkBlock block)
				{
					// With a list, every line whose name is not listed is skipped, including its
					// &B.
					if (tables != null && !tables.Contains(name)) return;
					if (kind == 'B')
						targets[name] = Target(gdbTables, block, errors, results);
					else if (kind == 'D')
						ExportRow(targets, block, SplitValues(rest), lineNum, errors, results);
				}, true);
			}
			finally
			{
				OnEndBlock -= flushBlock;
				foreach (ExportTarget target in targets.Values)
					if (target.Inserts != null) target.Inserts.Flush();
			}
		}

		private ExportTarget Target(Dictionary<string, ITable> gdbTables, VfkBlock block, ErrorProtocol errors, ResultProtocol results)
		{
			ExportTarget target = new ExportTarget();
			results.Item(block.Caption);
			// A missing table refuses the block. Missing fields are all reported, not only the
			// first.
			if (!gdbTables.TryGetValue(block.Caption, out target.Table))
			{
				AddError(errors, block.LineNum, "Tabulka " + block.Caption + " v geodatabázi neexistuje.", true);
				target.Refused = true;
				return target;
			}
			IFields fields = target.Table.Fields;
			target.Fields = new int[block.Columns.Count];
			for (int i = 0; i < block.Columns.Count; i++)
			{
				target.Fields[i] = fields.FindField(block.Columns[i].Name);
				if (target.Fields[i] < 0)
				{
					AddError(errors, block.LineNum, "Pole " + block.Columns[i].Name + " v tabulce " + block.Caption + " neexistuje.", true);
					target.Refused = true;
				}
			}
			return target;
		}

		private void ExportRow(Dictionary<string, ExportTarget> targets, VfkBlock block, List<string> values, uint lineNum,
			ErrorProtocol errors, ResultProtocol results)
		{
			ExportTarget target = null;
			object[] parsed = new object[values.Count];
			string error = CheckRow(block, values, parsed);
			// A valid row still fails when no target was made for its block or that target was
			// refused.
			if (error == null && (!targets.TryGetValue(block.Caption, out target) || target.Refused))
				error = "Řádek nelze zapsat do tabulky " + block.Caption + ".";
			if (error != null)
			{
				AddError(errors, lineNum, error, true);
				results.AddFail(block.Caption);
				return;
			}

			int idColumn = block.ColumnIndex("ID");
			int stateColumn = block.ColumnIndex("STAV_DAT");
			// A missing or empty STAV_DAT counts as 0, which inserts.
			double state = (stateColumn < 0 || parsed[stateColumn] == null) ? 0 : (double)parsed[stateColumn];
			ResultOperation operation = ResultOperation.Insert;
			// Unless InsertAll is set, 3 deletes, -1 updates and 0–2 insert. Other states fail
			// unless UnknownSentencesAsInsert is set.
			if (!ExportSettings.InsertAll)
			{
				if (state == 3)
				{
					// Ignored rows return without being counted as either a success or a failure.
					if (ExportSettings.IgnoreDeleteSentences) return;
					operation = ResultOperation.Delete;
				}
				else if (state == -1)
				{
					if (ExportSettings.IgnoreHistoricalSentences) return;
					operation = ResultOperation.Update;
				}
				else if (state != 0 && state != 1 && state != 2 && !ExportSettings.UnknownSentencesAsInsert)
				{
					AddError(errors, lineNum, "Neznámý stav dat " + state.ToString(CultureInfo.InvariantCulture) + ".", true);
					results.AddFail(block.Caption);
					return;
				}
			}

			IQueryFilter filter = null;
			if (idColumn >= 0 && parsed[idColumn] != null)
			{
				filter = new QueryFilterClass();
				// Built from the parsed number in the invariant culture; 12.0 gives "ID = 12".
				filter.WhereClause = "ID = " + ((double)parsed[idColumn]).ToString(CultureInfo.InvariantCulture);
			}
			if (operation == ResultOperation.Insert)
			{
				if (ExportSettings.RequireRecordUniqueness && filter != null && target.Table.RowCount(filter) > 0)
				{
					AddError(errors, lineNum, "Záznam s ID " + values[idColumn] + " v tabulce " + block.Caption + " již existuje.", true);
					results.AddFail(block.Caption);
					return;
				}
				// Insert(true) gives a buffered cursor, created once per target and flushed by
				// OnEndBlock and at the end.
				if (target.Inserts == null) target.Inserts = target.Table.Insert(true);
				IRowBuffer buffer = target.Table.CreateRowBuffer();
				SetValues(buffer, target, parsed);
				target.Inserts.InsertRow(buffer);
			}
			else
			{
				if (filter == null)
				{
					AddError(errors, lineNum, "Řádek bez ID nelze změnit ani vymazat.", true);
					results.AddFail(block.Caption);
					return;
				}
				// Flushed first so that the search also finds rows inserted earlier.
				if (target.Inserts != null) target.Inserts.Flush();
				ICursor cursor = target.Table.Search(filter, false);
				IRow row = cursor.NextRow();
				// A missing row fails an update, but deleting a missing ID still counts as a
				// success.
				if (row == null && operation == ResultOperation.Update)
				{
					AddError(errors, lineNum, "Záznam s ID " + values[idColumn] + " v tabulce " + block.Caption + " neexistuje.", true);
					results.AddFail(block.Caption);
					return;
				}
				// Every row with the ID is deleted or overwritten, not only the first.
				for (; row != null; row = cursor.NextRow())
				{
					if (operation == ResultOperation.Delete) row.Delete();
					else
					{
						SetValues(row, target, parsed);
						row.Store();
					}
				}
			}
			results.AddSuccess(block.Caption, operation);
		}

		private static void SetValues(IRowBuffer buffer, ExportTarget target, object[] parsed)
		{
			IFields fields = buffer.Fields;
			for (int i = 0; i < parsed.Length; i++)
			{
				object value = parsed[i];
				esriFieldType type = fields.get_Field(target.Fields[i]).Type;
				// Numbers are parsed as doubles. For integer fields Convert.ToInt32 rounds half to
				// even, so 2.5 becomes 2 and 3.5 becomes 4.
				if (value is double && (type == esriFieldType.esriFieldTypeInteger || type == esriFieldType.esriFieldTypeSmallInteger))
					value = Convert.ToInt32(value);
				// Null values are stored as DBNull.
				buffer.set_Value(target.Fields[i], value ?? DBNull.Value);
			}
		}
		#endregion

		#region Export to XML
		/// <summary>Writes the header items and the rows of every block as XML elements named after the blocks and columns.</summary>
		public void Export(string xmlFilename, ErrorProtocol errors, ResultProtocol results)
		{
			// Writes indented UTF-8 whatever the encoding of the VFK file.
			XmlWriterSettings settings = new XmlWriterSettings();
			settings.Indent = true;
			settings.Encoding = Encoding.UTF8;
			using (XmlWriter writer = XmlWriter.Create(xmlFilename, settings))
			{
				writer.WriteStartElement("VFK");
				bool inHeader = false, inData = false;
				Read(delegate(char kind, string name, string rest, uint lineNum, VfkBlock block)
				{
					if (kind == 'H')
					{
						// Consecutive &H lines share one HLAVICKA element, which the first other
						// line closes. Names go through XmlConvert.EncodeName so that any block,
						// column or header name is valid in XML.
						if (!inHeader) writer.WriteStartElement("HLAVICKA");
						inHeader = true;
						List<string> values = SplitValues(rest);
						// Only the first value of a header line is written, without its quote
						// marker.
						writer.WriteElementString(XmlConvert.EncodeName(name), values.Count == 0 || values[0] == null ? "" : values[0].TrimStart('"'));
						return;
					}
					if (inHeader) writer.WriteEndElement();
					inHeader = false;
					if (kind != 'D') return;
					// DATA opens at the first row and stays open until WriteEndDocument closes it
					// together with VFK.
					if (!inData) writer.WriteStartElement("DATA");
					inData = true;
					List<string> row = SplitValues(rest);
					object[] parsed = new object[row.Count];
					string error = CheckRow(block, row, parsed);
					if (error != null)
					{
						AddError(errors, lineNum, error, true);
						results.AddFail(name);
						return;
					}
					// Null values are omitted, so empty columns produce no element.
					writer.WriteStartElement(XmlConvert.EncodeName(name));
					for (int i = 0; i < row.Count; i++)
						if (parsed[i] != null)
							writer.WriteElementString(XmlConvert.EncodeName(block.Columns[i].Name), XmlValue(parsed[i]));
					writer.WriteEndElement();
					results.AddSuccess(name, ResultOperation.Insert);
				}, true);
				writer.WriteEndDocument();
			}
		}

		private static string XmlValue(object value)
		{
			// Dates are written without a time zone, and numbers in XML's invariant form.
			if (value is DateTime) return XmlConvert.ToString((DateTime)value, "yyyy-MM-ddTHH:mm:ss");
			if (value is double) return XmlConvert.ToString((double)value);
			return (string)value;
		}
		#endregion

		#region Format
		/// <summary>
		/// Creates a table for each block of this (template) document that the workspace lacks, and with
		/// featureClasses the feature classes of the vector features.
		/// </summary>
		public void FormatGdb(IFeatureWorkspace workspace, esriLicenseProductCode license, bool featureClasses, GlobalSettings settings)
		{
			// With a Basic license, only a local-database workspace may be formatted.
			if (license == esriLicenseProductCode.esriLicenseProductCodeBasic &&
				((IWorkspace)workspace).Type != esriWorkspaceType.esriLocalDatabaseWorkspace)
				throw new EISKNError("Aplikace nemá licenci požadovanou pro tuto operaci.",
					"Licence ArcGIS Desktop Basic dovoluje formátovat jen osobní geodatabázi.");
			if (_blocks == null) Load();
			// Clears any earlier abort, as Read does.
			_aborted = false;
			// Names of datasets of any type, compared case-insensitively, so nothing already
			// present is created again.
			Dictionary<string, bool> existing = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
			IEnumDataset datasets = ((IWorkspace)workspace).get_Datasets(esriDatasetType.esriDTAny);
			datasets.Reset();
			for (IDataset dataset = datasets.Next(); dataset != null; dataset = datasets.Next()) existing[dataset.Name] = true;
			string keyword = settings.Environment.ConfigurationKeyword;
			// Progress runs over blocks plus feature classes; 40 blocks and 10 classes report 2
			// percent per step.
			int count = _blocks.Count + (featureClasses ? BaseTable.FeatureClasses.Length : 0), done = 0;
			foreach (VfkBlock block in _blocks)
			{
				if (_aborted) throw new EAbortException();
				if (!existing.ContainsKey(block.Caption))
					workspace.CreateTable(block.Caption, BlockFields(block), null, null, keyword);
				if (OnProgress != null) OnProgress(this, new VfkDocumentEventArgs(100.0 * ++done / count, block));
			}
			if (!featureClasses) return;
			foreach (BaseTable table in BaseTable.FeatureClasses)
			{
				if (!existing.ContainsKey(table.Name))
					workspace.CreateFeatureClass(table.Name, table.Fields, null, null, esriFeatureType.esriFTSimple, BaseTable.ShapeFieldName, keyword);
				if (OnProgress != null) OnProgress(this, new VfkDocumentEventArgs(100.0 * ++done / count, null));
			}
		}

		private static IFields BlockFields(VfkBlock block)
		{
			IFieldsEdit fields = new FieldsClass();
			// Each table gets an OBJECTID field first, then one field per column.
			fields.AddField(BaseTable.NewField("OBJECTID", esriFieldType.esriFieldTypeOID, 0, 0, null));
			foreach (VfkColumn column in block.Columns)
			{
				IField field;
				if (column.Kind == 'T') field = BaseTable.NewField(column.Name, esriFieldType.esriFieldTypeString, column.Length, 0, null);
				else if (column.Kind == 'D') field = BaseTable.NewField(column.Name, esriFieldType.esriFieldTypeDate, 0, 0, null);
				else if (column.Decimals == 0 && column.Length <= 9) field = BaseTable.NewField(column.Name, esriFieldType.esriFieldTypeInteger, 0, column.Length, null);
				else
				{
					field = BaseTable.NewField(column.Name, esriFieldType.esriFieldTypeDouble, 0, column.Length, null);
					((IFieldEdit)field).Scale_2 = column.Decimals;
				}
				fields.AddField(field);
			}
			return (IFields)fields;
		}
		#endregion
	}
}
