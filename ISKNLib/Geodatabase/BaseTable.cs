/*
 * Describes one destination feature class of the vectorisation by its name and geometry type, and
 * builds its field set of OBJECTID, ID and SHAPE. The three static instances are the destinations
 * of the point, line and polygon factories. Those factories write the ID and SHAPE fields through
 * the two name constants.
 */
using System;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;

namespace RALRARIX.ISKNLib.Geodatabase
{
	/// <summary>
	/// Definice cílové třídy prvků vektorizace: název, pole a typ geometrie
	/// </summary>
	public class BaseTable
	{
		public const string ShapeFieldName = "SHAPE";
		public const string SourceIdFieldName = "ID";

		public readonly string Name;
		public readonly esriGeometryType GeometryType;

		public BaseTable(string name, esriGeometryType geometryType)
		{
			Name = name;
			GeometryType = geometryType;
		}

		/// <summary>Points from SOBR, parcel boundary lines from HP, parcel polygons from PAR.</summary>
		public static readonly BaseTable Points = new BaseTable("SOBR_BODY", esriGeometryType.esriGeometryPoint);
		public static readonly BaseTable Lines = new BaseTable("HP_HRANICE", esriGeometryType.esriGeometryPolyline);
		public static readonly BaseTable Polygons = new BaseTable("PAR_PARCELY", esriGeometryType.esriGeometryPolygon);

		/// <summary>
		/// Builds a new array on each call, in the order points, lines, polygons.
		/// </summary>
		public static BaseTable[] FeatureClasses
		{
			get { return new BaseTable[] { Points, Lines, Polygons }; }
		}

		/// <summary>OBJECTID, the ID of the source row, and the shape.</summary>
		public IFields Fields
		{
			// Builds a new field set on each call. ID is stored as a double, and SHAPE carries
			// this class's geometry type.
			get
			{
				IFieldsEdit fields = new FieldsClass();
				fields.AddField(NewField("OBJECTID", esriFieldType.esriFieldTypeOID, 0, 0, null));
				fields.AddField(NewField(SourceIdFieldName, esriFieldType.esriFieldTypeDouble, 0, 30, null));
				IGeometryDefEdit geometryDef = new GeometryDefClass();
				geometryDef.GeometryType_2 = GeometryType;
				fields.AddField(NewField(ShapeFieldName, esriFieldType.esriFieldTypeGeometry, 0, 0, (IGeometryDef)geometryDef));
				return (IFields)fields;
			}
		}

		public static IField NewField(string name, esriFieldType type, int length, int precision, IGeometryDef geometryDef)
		{
			IFieldEdit field = new FieldClass();
			field.Name_2 = name;
			field.Type_2 = type;
			field.Length_2 = length;
			field.Precision_2 = precision;
			// Only the shape field gets a geometry definition; the other fields pass null.
			if (geometryDef != null) field.GeometryDef_2 = geometryDef;
			return (IField)field;
		}
	}
}
