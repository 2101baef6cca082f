// Stand-in for the ArcGIS geodatabase (ArcObjects Geodatabase and DataSourcesGDB), written for ISKN Studio
// from its callers. A workspace is one file at its path, kept as a System.Data.DataSet written with its
// schema: a DataTable per dataset (table or feature class).
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using ESRI.ArcGIS.esriSystem;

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

	public interface IFeatureWorkspace
	{
	}

	public interface IDataset
	{
		string Name { get; }
		esriDatasetType Type { get; }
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
	}

	/// <summary>A table or feature class of a workspace file.</summary>
	public class Dataset : IDataset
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
			return Workspace.Create(parentDirectory, name, esriWorkspaceType.esriLocalDatabaseWorkspace);
		}
	}

	/// <summary>Connection files (.sde): remote database workspaces.</summary>
	public class SdeWorkspaceFactoryClass : IWorkspaceFactory
	{
		public IWorkspace OpenFromFile(string fileName, int hWnd)
		{
			return Workspace.Open(fileName, esriWorkspaceType.esriRemoteDatabaseWorkspace);
		}

		public IWorkspaceName Create(string parentDirectory, string name, IPropertySet connectionProperties, int hWnd)
		{
			return Workspace.Create(parentDirectory, name, esriWorkspaceType.esriRemoteDatabaseWorkspace);
		}
	}
}
