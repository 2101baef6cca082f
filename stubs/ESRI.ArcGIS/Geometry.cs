// Stand-in for the ArcGIS geometry library (ArcObjects Geometry), written for ISKN Studio from its callers.
// Geometries are kept in a workspace file as text: POINT (x y), LINESTRING (x y, ...), POLYGON ((x y, ...), ...).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace ESRI.ArcGIS.Geometry
{
	public enum esriGeometryType
	{
		esriGeometryNull = 0,
		esriGeometryPoint = 1,
		esriGeometryPolyline = 3,
		esriGeometryPolygon = 4,
		esriGeometryRing = 11
	}

	public interface IGeometry
	{
		esriGeometryType GeometryType { get; }
	}

	public interface IPoint : IGeometry
	{
		double X { get; set; }
		double Y { get; set; }
		void PutCoords(double x, double y);
	}

	public interface IPointCollection
	{
		int PointCount { get; }
		IPoint get_Point(int index);
		void AddPoint(IPoint point, ref object before, ref object after);
	}

	public interface IGeometryCollection
	{
		int GeometryCount { get; }
		IGeometry get_Geometry(int index);
		void AddGeometry(IGeometry geometry, ref object before, ref object after);
	}

	public class PointClass : IPoint
	{
		public double X { get; set; }
		public double Y { get; set; }

		public esriGeometryType GeometryType
		{
			get { return esriGeometryType.esriGeometryPoint; }
		}

		public void PutCoords(double x, double y)
		{
			X = x;
			Y = y;
		}
	}

	public class PathClass : IGeometry, IPointCollection
	{
		private readonly List<IPoint> _points = new List<IPoint>();

		public virtual esriGeometryType GeometryType
		{
			get { return esriGeometryType.esriGeometryPolyline; }
		}

		public int PointCount
		{
			get { return _points.Count; }
		}

		public IPoint get_Point(int index)
		{
			return _points[index];
		}

		/// <summary>
		/// The before and after arguments are ignored here, and the point is always appended at the
		/// end. In ArcObjects they give the index to insert before or after, and the point is
		/// appended only when both are missing.
		/// </summary>
		public void AddPoint(IPoint point, ref object before, ref object after)
		{
			_points.Add(point);
		}
	}

	public class PolylineClass : PathClass
	{
	}

	public class RingClass : PathClass
	{
		public override esriGeometryType GeometryType
		{
			get { return esriGeometryType.esriGeometryRing; }
		}
	}

	public class PolygonClass : IGeometry, IGeometryCollection
	{
		private readonly List<IGeometry> _rings = new List<IGeometry>();

		public esriGeometryType GeometryType
		{
			get { return esriGeometryType.esriGeometryPolygon; }
		}

		public int GeometryCount
		{
			get { return _rings.Count; }
		}

		public IGeometry get_Geometry(int index)
		{
			return _rings[index];
		}

		/// <summary>
		/// As with AddPoint, before and after are ignored here and the ring always goes last,
		/// unlike ArcObjects, which takes them as positions.
		/// </summary>
		public void AddGeometry(IGeometry geometry, ref object before, ref object after)
		{
			_rings.Add(geometry);
		}
	}

	/// <summary>The text form of the geometries in a workspace file.</summary>
	public static class GeometryText
	{
		public static string ToText(IGeometry geometry)
		{
			if (geometry is IPoint) return "POINT (" + Coords((IPoint)geometry) + ")";
			if (geometry is PolygonClass)
			{
				PolygonClass polygon = (PolygonClass)geometry;
				List<string> rings = new List<string>();
				for (int i = 0; i < polygon.GeometryCount; i++) rings.Add(Path((IPointCollection)polygon.get_Geometry(i)));
				return "POLYGON (" + string.Join(", ", rings.ToArray()) + ")";
			}
			return "LINESTRING " + Path((IPointCollection)geometry);
		}

		private static string Coords(IPoint p)
		{
			return p.X.ToString("R", CultureInfo.InvariantCulture) + " " + p.Y.ToString("R", CultureInfo.InvariantCulture);
		}

		private static string Path(IPointCollection points)
		{
			StringBuilder text = new StringBuilder("(");
			for (int i = 0; i < points.PointCount; i++) text.Append(i > 0 ? ", " : "").Append(Coords(points.get_Point(i)));
			return text.Append(")").ToString();
		}

		public static IGeometry Parse(string text)
		{
			string body = text.Substring(text.IndexOf('(')).Trim();
			if (text.StartsWith("POINT")) return ParsePath(body, new PolylineClass()).get_Point(0);
			if (text.StartsWith("LINESTRING")) return (IGeometry)ParsePath(body, new PolylineClass());
			PolygonClass polygon = new PolygonClass();
			object missing = Type.Missing;
			foreach (string ring in body.Substring(1, body.Length - 2).Split(new string[] { ")" }, StringSplitOptions.RemoveEmptyEntries))
				if (ring.Contains("(")) polygon.AddGeometry((IGeometry)ParsePath(ring.Substring(ring.IndexOf('(')) + ")", new RingClass()), ref missing, ref missing);
			return polygon;
		}

		private static IPointCollection ParsePath(string body, IPointCollection points)
		{
			object missing = Type.Missing;
			foreach (string pair in body.Trim('(', ')', ' ').Split(','))
			{
				string[] xy = pair.Trim().Split(' ');
				IPoint point = new PointClass();
				point.PutCoords(double.Parse(xy[0], CultureInfo.InvariantCulture), double.Parse(xy[1], CultureInfo.InvariantCulture));
				points.AddPoint(point, ref missing, ref missing);
			}
			return points;
		}
	}
}
