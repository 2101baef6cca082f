// Stand-in for the ArcGIS geometry library (ArcObjects Geometry), written for ISKN Studio from its callers.
namespace ESRI.ArcGIS.Geometry
{
	public enum esriGeometryType
	{
		esriGeometryNull = 0,
		esriGeometryPoint = 1,
		esriGeometryPolyline = 3,
		esriGeometryPolygon = 4
	}
}
