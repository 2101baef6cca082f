// Stand-in for the ArcGIS geodatabase (ArcObjects Geodatabase and DataSourcesGDB), written for ISKN Studio
// from its callers. A workspace is one file at its path, kept as a System.Data.DataSet written with its
// schema: a DataTable per dataset (table or feature class).
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Globalization;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geometry;

namespace ESRI.ArcGIS.Geodatabase
{
	public enum esriDatasetType
	{
		esriDTAny = 1,
		esriDTFeatureDataset = 4,
		esriDTFeatureClass = 5,
		esriDTTable = 10,
		esriDTRelationshipClass = 11
	}

	public enum esriWorkspaceType
	{
		esriFileSystemWorkspace = 0,
		esriLocalDatabaseWorkspace = 1,
		esriRemoteDatabaseWorkspace = 2
	}

	public interface IWorkspace
	{
		string PathName { get; }
		esriWorkspaceType Type { get; }
		IEnumDataset get_Datasets(esriDatasetType datasetType);
	}

	public enum esriFieldType
	{
		esriFieldTypeSmallInteger = 0,
		esriFieldTypeInteger = 1,
		esriFieldTypeSingle = 2,
		esriFieldTypeDouble = 3,
		esriFieldTypeString = 4,
		esriFieldTypeDate = 5,
		esriFieldTypeOID = 6,
		esriFieldTypeGeometry = 7
	}

	public enum esriFeatureType { esriFTSimple = 1 }

	public interface IFeatureWorkspace
	{
		ITable OpenTable(string name);
		ITable CreateTable(string name, IFields fields, UID clsid, UID extClsid, string configKeyword);
		IFeatureClass CreateFeatureClass(string name, IFields fields, UID clsid, UID extClsid, esriFeatureType featureType,
			string shapeFieldName, string configKeyword);
	}

	public interface IDataset
	{
		string Name { get; }
		esriDatasetType Type { get; }
		void Delete();
	}

	public interface IGeometryDef
	{
		esriGeometryType GeometryType { get; }
	}

	public interface IGeometryDefEdit
	{
		esriGeometryType GeometryType_2 { set; }
	}

	public class GeometryDefClass : IGeometryDef, IGeometryDefEdit
	{
		public esriGeometryType GeometryType { get; private set; }
		public esriGeometryType GeometryType_2 { set { GeometryType = value; } }
	}

	public interface IField
	{
		string Name { get; }
		esriFieldType Type { get; }
		int Length { get; }
		int Precision { get; }
		int Scale { get; }
		IGeometryDef GeometryDef { get; }
	}

	public interface IFieldEdit
	{
		string Name_2 { set; }
		esriFieldType Type_2 { set; }
		int Length_2 { set; }
		int Precision_2 { set; }
		int Scale_2 { set; }
		IGeometryDef GeometryDef_2 { set; }
	}

	public class FieldClass : IField, IFieldEdit
	{
		public string Name { get; private set; }
		public esriFieldType Type { get; private set; }
		public int Length { get; private set; }
		public int Precision { get; private set; }
		public int Scale { get; private set; }
		public IGeometryDef GeometryDef { get; private set; }
		public string Name_2 { set { Name = value; } }
		public esriFieldType Type_2 { set { Type = value; } }
		public int Length_2 { set { Length = value; } }
		public int Precision_2 { set { Precision = value; } }
		public int Scale_2 { set { Scale = value; } }
		public IGeometryDef GeometryDef_2 { set { GeometryDef = value; } }
	}

	public interface IFields
	{
		int FieldCount { get; }
		IField get_Field(int index);
		int FindField(string name);
	}

	public interface IFieldsEdit
	{
		void AddField(IField field);
	}

	public class FieldsClass : IFields, IFieldsEdit
	{
		private readonly List<IField> _fields = new List<IField>();

		public int FieldCount
		{
			get { return _fields.Count; }
		}

		public IField get_Field(int index)
		{
			return _fields[index];
		}

		public int FindField(string name)
		{
			return _fields.FindIndex(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase));
		}

		public void AddField(IField field)
		{
			_fields.Add(field);
		}
	}

	public interface IQueryFilter
	{
		string WhereClause { get; set; }
	}

	/// <summary>A query filter that understands only FIELD = value, or none.</summary>
	public class QueryFilterClass : IQueryFilter
	{
		public string WhereClause { get; set; }
	}

	public interface IRowBuffer
	{
		object get_Value(int index);
		void set_Value(int index, object value);
		IFields Fields { get; }
	}

	public interface IRow : IRowBuffer
	{
		int OID { get; }
		void Store();
		void Delete();
	}

	public interface ICursor
	{
		IRow NextRow();
		object InsertRow(IRowBuffer buffer);
		void Flush();
	}

	public interface ITable
	{
		IFields Fields { get; }
		IRow CreateRow();
		IRowBuffer CreateRowBuffer();
		ICursor Search(IQueryFilter filter, bool recycling);
		ICursor Insert(bool useBuffering);
		int RowCount(IQueryFilter filter);
		void DeleteSearchedRows(IQueryFilter filter);
	}

	public interface IFeatureClass : ITable
	{
		esriGeometryType ShapeType { get; }
		string ShapeFieldName { get; }
	}

	public interface IEnumDataset
	{
		void Reset();
		IDataset Next();
	}

	public interface IWorkspaceName
	{
		string PathName { get; }
	}

	public interface IWorkspaceFactory
	{
		IWorkspace OpenFromFile(string fileName, int hWnd);
		IWorkspaceName Create(string parentDirectory, string name, IPropertySet connectionProperties, int hWnd);
	}

	/// <summary>A workspace file: a DataSet with a DataTable per dataset.</summary>
	public class Workspace : IWorkspace, IFeatureWorkspace, IWorkspaceName
	{
		internal const string DatasetTypeProperty = "DatasetType";
		private static readonly Dictionary<string, Workspace> _opened = new Dictionary<string, Workspace>(StringComparer.Ordinal);

		private readonly string _path;
		private readonly esriWorkspaceType _type;
		internal readonly DataSet Data;

		private Workspace(string path, esriWorkspaceType type, DataSet data)
		{
			_path = path;
			_type = type;
			Data = data;
		}

		internal static Workspace Open(string fileName, esriWorkspaceType type)
		{
			string path = Path.GetFullPath(fileName);
			if (!File.Exists(path))
				throw new IOException("Workspace does not exist: " + path);
			lock (_opened)
			{
				Workspace ws;
				if (_opened.TryGetValue(path, out ws)) return ws;
				DataSet data = new DataSet("Workspace");
				data.ReadXml(path, XmlReadMode.ReadSchema);
				ws = new Workspace(path, type, data);
				_opened[path] = ws;
				return ws;
			}
		}

		internal static Workspace Create(string parentDirectory, string name, esriWorkspaceType type)
		{
			string path = Path.GetFullPath(Path.Combine(parentDirectory, name));
			if (File.Exists(path))
				throw new IOException("Workspace already exists: " + path);
			Workspace ws = new Workspace(path, type, new DataSet("Workspace"));
			ws.Write();
			lock (_opened) _opened[path] = ws;
			return ws;
		}

		/// <summary>Stores the workspace file, as ArcGIS stores each change at once.</summary>
		internal void Write()
		{
			lock (Data) Data.WriteXml(_path, XmlWriteMode.WriteSchema);
		}

		internal static esriDatasetType TypeOf(DataTable table)
		{
			object type = table.ExtendedProperties[DatasetTypeProperty];
			return type == null ? esriDatasetType.esriDTTable : (esriDatasetType)Enum.Parse(typeof(esriDatasetType), type.ToString());
		}

		public string PathName
		{
			get { return _path; }
		}

		public esriWorkspaceType Type
		{
			get { return _type; }
		}

		public IEnumDataset get_Datasets(esriDatasetType datasetType)
		{
			List<IDataset> list = new List<IDataset>();
			foreach (DataTable table in Data.Tables)
				if (datasetType == esriDatasetType.esriDTAny || TypeOf(table) == datasetType)
					list.Add(new Dataset(this, table));
			return new EnumDataset(list);
		}

		public ITable OpenTable(string name)
		{
			if (!Data.Tables.Contains(name))
				throw new ArgumentException("Dataset does not exist: " + name);
			return new Dataset(this, Data.Tables[name]);
		}

		public ITable CreateTable(string name, IFields fields, UID clsid, UID extClsid, string configKeyword)
		{
			return CreateDataset(name, fields, esriDatasetType.esriDTTable, null);
		}

		public IFeatureClass CreateFeatureClass(string name, IFields fields, UID clsid, UID extClsid, esriFeatureType featureType,
			string shapeFieldName, string configKeyword)
		{
			// In this stub featureType, clsid, extClsid and configKeyword are ignored, and
			// CreateTable likewise ignores clsid, extClsid and configKeyword; ArcGIS uses them to
			// pick the feature type, the row class, the class extension and the storage settings.
			return CreateDataset(name, fields, esriDatasetType.esriDTFeatureClass, shapeFieldName);
		}

		private Dataset CreateDataset(string name, IFields fields, esriDatasetType type, string shapeFieldName)
		{
			if (Data.Tables.Contains(name))
				throw new ArgumentException("Dataset already exists: " + name);
			DataTable table = new DataTable(name);
			table.ExtendedProperties[DatasetTypeProperty] = type.ToString();
			for (int i = 0; i < fields.FieldCount; i++)
			{
				IField field = fields.get_Field(i);
				DataColumn column = table.Columns.Add(field.Name, ColumnType(field.Type));
				if (field.Type == esriFieldType.esriFieldTypeOID)
				{
					column.AutoIncrement = true;
					column.AutoIncrementSeed = 1;
					table.PrimaryKey = new DataColumn[] { column };
				}
				column.ExtendedProperties["FieldType"] = field.Type.ToString();
				column.ExtendedProperties["Length"] = field.Length.ToString();
				column.ExtendedProperties["Precision"] = field.Precision.ToString();
				column.ExtendedProperties["Scale"] = field.Scale.ToString();
				if (field.GeometryDef != null)
				{
					column.ExtendedProperties["GeometryType"] = field.GeometryDef.GeometryType.ToString();
					table.ExtendedProperties["ShapeFieldName"] = shapeFieldName ?? field.Name;
				}
			}
			Data.Tables.Add(table);
			Write();
			return new Dataset(this, table);
		}

		private static Type ColumnType(esriFieldType type)
		{
			switch (type)
			{
				case esriFieldType.esriFieldTypeSmallInteger:
				case esriFieldType.esriFieldTypeInteger:
				case esriFieldType.esriFieldTypeOID: return typeof(int);
				case esriFieldType.esriFieldTypeSingle:
				case esriFieldType.esriFieldTypeDouble: return typeof(double);
				case esriFieldType.esriFieldTypeDate: return typeof(DateTime);
				default: return typeof(string);
			}
		}
	}

	/// <summary>A table or feature class of a workspace file.</summary>
	public class Dataset : IDataset, IFeatureClass
	{
		internal readonly Workspace Workspace;
		internal readonly DataTable Table;

		internal Dataset(Workspace workspace, DataTable table)
		{
			Workspace = workspace;
			Table = table;
		}

		public string Name
		{
			get { return Table.TableName; }
		}

		public esriDatasetType Type
		{
			get { return Workspace.TypeOf(Table); }
		}

		public void Delete()
		{
			lock (Workspace.Data) Workspace.Data.Tables.Remove(Table);
			Workspace.Write();
		}

		public IFields Fields
		{
			get
			{
				FieldsClass fields = new FieldsClass();
				foreach (DataColumn column in Table.Columns)
				{
					FieldClass field = new FieldClass();
					field.Name_2 = column.ColumnName;
					field.Type_2 = (esriFieldType)Enum.Parse(typeof(esriFieldType), (string)column.ExtendedProperties["FieldType"]);
					field.Length_2 = int.Parse((string)column.ExtendedProperties["Length"]);
					field.Precision_2 = int.Parse((string)column.ExtendedProperties["Precision"]);
					field.Scale_2 = int.Parse((string)column.ExtendedProperties["Scale"]);
					if (column.ExtendedProperties.Contains("GeometryType"))
					{
						GeometryDefClass geometryDef = new GeometryDefClass();
						geometryDef.GeometryType_2 = (esriGeometryType)Enum.Parse(typeof(esriGeometryType), (string)column.ExtendedProperties["GeometryType"]);
						field.GeometryDef_2 = geometryDef;
					}
					fields.AddField(field);
				}
				return fields;
			}
		}

		public string ShapeFieldName
		{
			get { return (string)Table.ExtendedProperties["ShapeFieldName"]; }
		}

		public esriGeometryType ShapeType
		{
			get { return Fields.get_Field(Table.Columns.IndexOf(ShapeFieldName)).GeometryDef.GeometryType; }
		}

		public IRow CreateRow()
		{
			return new Row(this, null);
		}

		public IRowBuffer CreateRowBuffer()
		{
			return new Row(this, null);
		}

		public ICursor Search(IQueryFilter filter, bool recycling)
		{
			// recycling is ignored in this stub, where each NextRow builds a new Row; a recycling
			// ArcGIS cursor hands back the same row object each time.
			return new Cursor(this, Select(filter));
		}

		public ICursor Insert(bool useBuffering)
		{
			return new Cursor(this, null);
		}

		public int RowCount(IQueryFilter filter)
		{
			return Select(filter).Count;
		}

		public void DeleteSearchedRows(IQueryFilter filter)
		{
			List<DataRow> rows = Select(filter);
			lock (Workspace.Data) foreach (DataRow row in rows) Table.Rows.Remove(row);
			Workspace.Write();
		}

		/// <summary>The rows that fit a FIELD = value filter, or all rows.</summary>
		internal List<DataRow> Select(IQueryFilter filter)
		{
			List<DataRow> rows = new List<DataRow>();
			string where = (filter == null) ? null : filter.WhereClause;
			DataColumn column = null;
			object value = null;
			if (!string.IsNullOrEmpty(where))
			{
				// ArcGIS passes the where clause on as SQL, but this stub parses it itself: the
				// text before the first '=' names the column, and the rest, trimmed of spaces and
				// quotes, is converted to that column's type. For example, "KOD = '7'" on an int
				// column matches the rows whose KOD is 7.
				int eq = where.IndexOf('=');
				if (eq < 0) throw new ArgumentException("Unsupported where clause: " + where);
				column = Table.Columns[where.Substring(0, eq).Trim()];
				if (column == null) throw new ArgumentException("Unknown field in where clause: " + where);
				value = Convert.ChangeType(where.Substring(eq + 1).Trim().Trim('\''), column.DataType, CultureInfo.InvariantCulture);
			}
			lock (Workspace.Data)
				foreach (DataRow row in Table.Rows)
					if (column == null || value.Equals(row[column])) rows.Add(row);
			return rows;
		}
	}

	/// <summary>A row of a dataset: new until it is stored.</summary>
	internal class Row : IRow
	{
		private readonly Dataset _dataset;
		private readonly object[] _values;
		private DataRow _row;

		internal Row(Dataset dataset, DataRow row)
		{
			_dataset = dataset;
			_row = row;
			_values = (row == null) ? new object[dataset.Table.Columns.Count] : row.ItemArray;
			for (int i = 0; i < _values.Length; i++)
			{
				if (_values[i] == null) _values[i] = DBNull.Value;
				else if (_values[i] is string && dataset.Table.Columns[i].ExtendedProperties.Contains("GeometryType"))
					_values[i] = GeometryText.Parse((string)_values[i]);
			}
		}

		public IFields Fields
		{
			get { return _dataset.Fields; }
		}

		public int OID
		{
			get { return (_row == null) ? -1 : (int)_row[0]; }
		}

		public object get_Value(int index)
		{
			return _values[index];
		}

		public void set_Value(int index, object value)
		{
			_values[index] = value ?? DBNull.Value;
		}

		private void CopyValues()
		{
			for (int i = 0; i < _values.Length; i++)
				if (!_dataset.Table.Columns[i].AutoIncrement)
					_row[i] = (_values[i] is IGeometry) ? GeometryText.ToText((IGeometry)_values[i]) : _values[i];
		}

		internal void Add()
		{
			lock (_dataset.Workspace.Data)
			{
				_row = _dataset.Table.NewRow();
				CopyValues();
				_dataset.Table.Rows.Add(_row);
			}
		}

		public void Store()
		{
			if (_row == null) Add();
			else lock (_dataset.Workspace.Data) CopyValues();
			_dataset.Workspace.Write();
		}

		public void Delete()
		{
			lock (_dataset.Workspace.Data) _dataset.Table.Rows.Remove(_row);
			_dataset.Workspace.Write();
		}
	}

	/// <summary>A search cursor over selected rows, or an insert cursor (no rows).</summary>
	internal class Cursor : ICursor
	{
		private readonly Dataset _dataset;
		private readonly List<DataRow> _rows;
		private int _next;

		internal Cursor(Dataset dataset, List<DataRow> rows)
		{
			_dataset = dataset;
			_rows = rows;
		}

		public IRow NextRow()
		{
			return (_rows != null && _next < _rows.Count) ? new Row(_dataset, _rows[_next++]) : null;
		}

		public object InsertRow(IRowBuffer buffer)
		{
			Row row = new Row(_dataset, null);
			for (int i = 0; i < _dataset.Table.Columns.Count; i++) row.set_Value(i, buffer.get_Value(i));
			row.Add();
			return row.OID;
		}

		public void Flush()
		{
			_dataset.Workspace.Write();
		}
	}

	internal class EnumDataset : IEnumDataset
	{
		private readonly List<IDataset> _list;
		private int _next;

		internal EnumDataset(List<IDataset> list)
		{
			_list = list;
		}

		public void Reset()
		{
			_next = 0;
		}

		public IDataset Next()
		{
			return _next < _list.Count ? _list[_next++] : null;
		}
	}
}

namespace ESRI.ArcGIS.DataSourcesGDB
{
	using ESRI.ArcGIS.Geodatabase;

	/// <summary>Personal geodatabases (.mdb): local database workspaces.</summary>
	public class AccessWorkspaceFactoryClass : IWorkspaceFactory
	{
		public IWorkspace OpenFromFile(string fileName, int hWnd)
		{
			return Workspace.Open(fileName, esriWorkspaceType.esriLocalDatabaseWorkspace);
		}

		public IWorkspaceName Create(string parentDirectory, string name, IPropertySet connectionProperties, int hWnd)
		{
			// In this stub the new workspace is an XML file holding an empty DataSet, where ArcGIS
			// creates a Microsoft Access database.
			return Workspace.Create(parentDirectory, name, esriWorkspaceType.esriLocalDatabaseWorkspace);
		}
	}

	/// <summary>Connection files (.sde): remote database workspaces.</summary>
	public class SdeWorkspaceFactoryClass : IWorkspaceFactory
	{
		public IWorkspace OpenFromFile(string fileName, int hWnd)
		{
			// In this stub the file itself holds the workspace data; ArcGIS reads connection
			// properties from an .sde file and connects to a remote database server.
			return Workspace.Open(fileName, esriWorkspaceType.esriRemoteDatabaseWorkspace);
		}

		public IWorkspaceName Create(string parentDirectory, string name, IPropertySet connectionProperties, int hWnd)
		{
			// In this stub a data file is written at the path; ArcGIS writes only a connection
			// file there.
			return Workspace.Create(parentDirectory, name, esriWorkspaceType.esriRemoteDatabaseWorkspace);
		}
	}
}
