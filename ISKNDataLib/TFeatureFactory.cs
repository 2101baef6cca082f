/*
 * Rebuilds the point, parcel boundary and parcel polygon feature classes from source tables
 * already imported into the geodatabase. Execute sets the shared owner, protocols, destination
 * table and insert cursor, empties the destination and then calls the subclass's CreateFeatures.
 * CreateFeatures loads whole source tables through ReadTable, calls Progress as it goes and
 * reports each source row through exactly one of Store, Refuse or Missing. Those helpers rely on
 * the state that Execute sets. The polygon factory reuses the line factory's point chains and
 * joins them into rings.
 */
using System;
using System.Collections.Generic;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using RALRARIX.ISKNLib;
using RALRARIX.ISKNLib.Geodatabase;

namespace RALRARIX.ISKNDataLib
{
	/// <summary>
	/// Továrna jedné cílové třídy prvků: staré prvky nahradí prvky z importovaných tabulek
	/// </summary>
	public abstract class TFeatureFactory
	{
		public delegate void TCallback(object sender, double status);
		public delegate void TOnQueryHandler(object sender, string text);

		public readonly BaseTable DestTable;
		protected TFeaturesFactory _owner;
		protected ErrorProtocol _errors;
		protected ResultProtocol _results;
		/// <summary>
		/// Buffered insert cursor; rows inserted through it may stay in the buffer until the Flush
		/// at the end of Execute.
		/// </summary>
		private ICursor _inserts;
		private ITable _dest;

		protected TFeatureFactory(BaseTable destTable)
		{
			DestTable = destTable;
		}

		/// <summary>Builds the features from the source tables through Store, Refuse and Missing.</summary>
		protected abstract void CreateFeatures(IFeatureWorkspace workspace);

		/// <summary>
		/// Creating the result item first lists a class even when it gets no rows, and deleting all
		/// old rows makes each run replace the data. An exception from CreateFeatures, such as
		/// EAbortException from Progress, skips FeaturesCreate and Flush and reaches the caller.
		/// </summary>
		internal void Execute(IFeatureWorkspace workspace, TFeaturesFactory owner, ErrorProtocol errors, ResultProtocol results)
		{
			_owner = owner;
			_errors = errors;
			_results = results;
			results.Item(DestTable.Name);
			_dest = workspace.OpenTable(DestTable.Name);
			_dest.DeleteSearchedRows(null);
			_inserts = _dest.Insert(true);
			CreateFeatures(workspace);
			_owner.FeaturesCreate();
			_inserts.Flush();
		}

		/// <summary>The rows of a source table, each as its field values by name.</summary>
		protected List<Dictionary<string, object>> ReadTable(IFeatureWorkspace workspace, string name)
		{
			_owner.Query("Načítám tabulku \"" + name + "\"...");
			ITable table = workspace.OpenTable(name);
			IFields fields = table.Fields;
			List<Dictionary<string, object>> rows = new List<Dictionary<string, object>>();
			ICursor cursor = table.Search(null, false);
			for (IRow row = cursor.NextRow(); row != null; row = cursor.NextRow())
			{
				Dictionary<string, object> values = new Dictionary<string, object>();
				for (int i = 0; i < fields.FieldCount; i++) values[fields.get_Field(i).Name] = row.get_Value(i);
				rows.Add(values);
			}
			return rows;
		}

		/// <summary>
		/// Throws EAbortException once the owner is aborted. Otherwise it reports, e.g., done 25 of
		/// count 200 as 12.5, and count 0 as 100 rather than dividing by zero.
		/// </summary>
		protected void Progress(int done, int count)
		{
			if (_owner.Aborted) throw new EAbortException();
			if (_owner.InnerCallback != null) _owner.InnerCallback(this, count == 0 ? 100 : 100.0 * done / count);
		}

		protected void Store(object id, IGeometry shape)
		{
			IRowBuffer buffer = _dest.CreateRowBuffer();
			IFields fields = buffer.Fields;
			buffer.set_Value(fields.FindField(BaseTable.SourceIdFieldName), id);
			buffer.set_Value(fields.FindField(BaseTable.ShapeFieldName), shape);
			_inserts.InsertRow(buffer);
			_results.AddSuccess(DestTable.Name, ResultOperation.Insert);
		}

		protected void Refuse(string message)
		{
			_owner.Error(_errors, message);
			_results.AddFail(DestTable.Name);
		}

		protected void Missing()
		{
			_results.AddMissing(DestTable.Name);
		}

		/// <summary>
		/// A row with Y 744000 and X 1045000 becomes the point (-744000, -1045000).
		/// </summary>
		protected static IPoint Point(Dictionary<string, object> sobr)
		{
			IPoint point = new PointClass();
			point.PutCoords(-Convert.ToDouble(sobr["Y"]), -Convert.ToDouble(sobr["X"]));
			return point;
		}

		/// <summary>
		/// Null or DBNull gives null and anything else a boxed double, so an integer 5 and a
		/// decimal 5.0 from different tables meet as the same dictionary key 5.0.
		/// </summary>
		protected static object Key(object value)
		{
			return (value == null || value is DBNull) ? null : (object)Convert.ToDouble(value);
		}
	}

	/// <summary>Body z tabulky SOBR (x = -Y, y = -X)</summary>
	public class TPointFactory : TFeatureFactory
	{
		public TPointFactory() : base(BaseTable.Points) { }

		protected override void CreateFeatures(IFeatureWorkspace workspace)
		{
			List<Dictionary<string, object>> sobr = ReadTable(workspace, "SOBR");
			for (int i = 0; i < sobr.Count; i++)
			{
				Progress(i, sobr.Count);
				if (sobr[i]["Y"] is DBNull || sobr[i]["X"] is DBNull) Missing();
				else Store(sobr[i]["ID"], Point(sobr[i]));
			}
		}
	}

	/// <summary>Hranice parcel z tabulky HP přes SBP a SOBR</summary>
	public class TLineFactory : TFeatureFactory
	{
		public TLineFactory() : this(BaseTable.Lines) { }

		protected TLineFactory(BaseTable destTable) : base(destTable) { }

		/// <summary>The points of each HP line (by HP ID), in the order of PORADOVE_CISLO_BODU; null for a line with a missing point.</summary>
		protected Dictionary<object, List<IPoint>> ReadLines(IFeatureWorkspace workspace)
		{
			Dictionary<object, Dictionary<string, object>> points = new Dictionary<object, Dictionary<string, object>>();
			// A repeated SOBR ID keeps the last row.
			foreach (Dictionary<string, object> row in ReadTable(workspace, "SOBR")) points[Key(row["ID"])] = row;
			List<Dictionary<string, object>> sbp = ReadTable(workspace, "SBP");
			// Sorting every SBP row by point order lets each line's points be appended in order;
			// List.Sort is unstable, so rows with equal order numbers keep no fixed order.
			sbp.Sort((a, b) => Convert.ToDouble(a["PORADOVE_CISLO_BODU"]).CompareTo(Convert.ToDouble(b["PORADOVE_CISLO_BODU"])));
			Dictionary<object, List<IPoint>> lines = new Dictionary<object, List<IPoint>>();
			foreach (Dictionary<string, object> row in sbp)
			{
				object hp = Key(row["HP_ID"]);
				if (hp == null) continue;
				if (!lines.ContainsKey(hp)) lines[hp] = new List<IPoint>();
				Dictionary<string, object> point;
				// A BP_ID without a SOBR row turns the line to null, and a null line stays null.
				// An empty BP_ID does the same, because its empty-string key matches no double
				// key. E.g. HP 7 with points 10, 11 and 12 gets three points, but if SOBR lacks 12
				// the line is null.
				if (lines[hp] != null && points.TryGetValue(Key(row["BP_ID"]) ?? "", out point)) lines[hp].Add(Point(point));
				else lines[hp] = null;
			}
			return lines;
		}

		protected override void CreateFeatures(IFeatureWorkspace workspace)
		{
			Dictionary<object, List<IPoint>> lines = ReadLines(workspace);
			List<Dictionary<string, object>> hp = ReadTable(workspace, "HP");
			object missing = Type.Missing;
			for (int i = 0; i < hp.Count; i++)
			{
				Progress(i, hp.Count);
				List<IPoint> points;
				if (!lines.TryGetValue(Key(hp[i]["ID"]), out points)) Missing();
				else if (points == null) Refuse("Hranice parcely HP " + hp[i]["ID"] + " má bod, který v tabulce SOBR není.");
				else
				{
					IPointCollection polyline = new PolylineClass();
					foreach (IPoint point in points) polyline.AddPoint(point, ref missing, ref missing);
					Store(hp[i]["ID"], (IGeometry)polyline);
				}
			}
		}
	}

	/// <summary>Parcely z tabulky PAR: kruhy spojené z hranic HP, jejichž PAR_ID_1 nebo PAR_ID_2 je parcela</summary>
	public class TPolygonFactory : TLineFactory
	{
		public TPolygonFactory() : base(BaseTable.Polygons) { }

		private static bool Same(IPoint a, IPoint b)
		{
			return a.X == b.X && a.Y == b.Y;
		}

		/// <summary>
		/// Each HP boundary is listed under both parcels it separates, so one boundary can go into
		/// the rings of two parcels.
		/// </summary>
		protected override void CreateFeatures(IFeatureWorkspace workspace)
		{
			Dictionary<object, List<IPoint>> lines = ReadLines(workspace);
			Dictionary<object, List<object>> parcelLines = new Dictionary<object, List<object>>();
			foreach (Dictionary<string, object> hp in ReadTable(workspace, "HP"))
				foreach (string column in new string[] { "PAR_ID_1", "PAR_ID_2" })
				{
					object par = Key(hp[column]);
					if (par == null) continue;
					if (!parcelLines.ContainsKey(par)) parcelLines[par] = new List<object>();
					parcelLines[par].Add(Key(hp["ID"]));
				}
			List<Dictionary<string, object>> parcels = ReadTable(workspace, "PAR");
			for (int i = 0; i < parcels.Count; i++)
			{
				Progress(i, parcels.Count);
				List<object> ids;
				if (!parcelLines.TryGetValue(Key(parcels[i]["ID"]), out ids)) { Missing(); continue; }
				List<List<IPoint>> paths = new List<List<IPoint>>();
				string error = null;
				foreach (object id in ids)
				{
					List<IPoint> points;
					// Any boundary without points fails the parcel; when several lack points, the
					// message names the last one.
					if (!lines.TryGetValue(id, out points) || points == null) error = "hranice HP " + id + " nemá body";
					else if (points.Count > 0) paths.Add(points);
				}
				IGeometry polygon = (error == null) ? Rings(paths, ref error) : null;
				if (error != null) Refuse("Parcelu PAR " + parcels[i]["ID"] + " nelze vytvořit: " + error + ".");
				else Store(parcels[i]["ID"], polygon);
			}
		}

		/// <summary>Chains the lines into closed rings; a ring that does not close is closed with AutoClosePolygons, else refused.</summary>
		private IGeometry Rings(List<List<IPoint>> paths, ref string error)
		{
			// Takes the first remaining path as a ring. While the ring's ends differ, it appends
			// the first remaining path that touches the ring's last point, reversed when needed
			// and without the shared point. E.g. with A 1→2, B 3→2 and C 3→1, the ring starts as
			// 1,2; B reversed adds 3; C adds 1, closing 1,2,3,1. Each closed ring becomes one part
			// of the polygon, and the list passed in is emptied.
			IGeometryCollection polygon = new PolygonClass();
			object missing = Type.Missing;
			while (paths.Count > 0)
			{
				List<IPoint> ring = new List<IPoint>(paths[0]);
				paths.RemoveAt(0);
				while (!Same(ring[0], ring[ring.Count - 1]))
				{
					// Ends are matched by exact coordinate equality through Same, with no
					// tolerance.
					int next = paths.FindIndex(p => Same(p[0], ring[ring.Count - 1]) || Same(p[p.Count - 1], ring[ring.Count - 1]));
					if (next < 0)
					{
						// Without AutoClosePolygons the whole parcel fails; with it, the ring is
						// closed by repeating its first point.
						if (!_owner.AutoClosePolygons) { error = "kruh se neuzavírá"; return null; }
						ring.Add(ring[0]);
						break;
					}
					List<IPoint> path = new List<IPoint>(paths[next]);
					paths.RemoveAt(next);
					if (!Same(path[0], ring[ring.Count - 1])) path.Reverse();
					ring.AddRange(path.GetRange(1, path.Count - 1));
				}
				IPointCollection points = new RingClass();
				foreach (IPoint point in ring) points.AddPoint(point, ref missing, ref missing);
				polygon.AddGeometry((IGeometry)points, ref missing, ref missing);
			}
			return (IGeometry)polygon;
		}
	}
}
