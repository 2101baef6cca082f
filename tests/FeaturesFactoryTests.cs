/*
 * Tests import a VFK text with SOBR points, SBP point order, HP boundary lines and PAR parcels
 * into a geodatabase formatted from the template. They then run TFeaturesFactory.Execute on it and
 * read the built shapes back by ID, comparing their coordinates as text. Each test imports afresh
 * into its own VfkFiles folder. The checks cover how points, lines and parcel rings are formed,
 * the success, fail and missing counts, callbacks and events, re-running, closing open rings,
 * choosing factories and aborting.
 */
using System;
using System.Collections.Generic;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using RALRARIX.ISKNDataLib;
using RALRARIX.ISKNLib;
using RALRARIX.ISKNLib.Geodatabase;
using RALRARIX.ISKNLib.Vfk;
using Xunit;

namespace RALRARIX.ISKNStudio.Tests
{
	/// <summary>Vector features built from a geodatabase formatted from the template and filled by an import.</summary>
	public class FeaturesFactoryTests : IDisposable
	{
		private readonly VfkFiles _files = new VfkFiles();

		public void Dispose()
		{
			_files.Dispose();
		}

		// Points 1-4 make the square parcel 100 (HP 11, 12, 13); points 5-8 a hole in parcel 200 (HP 14),
		// whose outer ring is shared with 100 (HP 11-13 have PAR_ID_2 = 200). Parcel 300 has only HP 15 (1-2-3),
		// which does not close; HP 16 has a point that is not in SOBR; parcel 400 has no boundary.
		private const string Data = VfkFiles.Header + VfkFiles.Sobr +
			"&DSOBR;1;0;1;1;1;100.00;200.00;3\r\n&DSOBR;2;0;1;1;2;110.00;200.00;3\r\n" +
			"&DSOBR;3;0;1;1;3;110.00;210.00;3\r\n&DSOBR;4;0;1;1;4;100.00;210.00;3\r\n" +
			"&DSOBR;5;0;1;1;5;102.00;202.00;3\r\n&DSOBR;6;0;1;1;6;104.00;202.00;3\r\n" +
			"&DSOBR;7;0;1;1;7;104.00;204.00;3\r\n&DSOBR;8;0;1;1;8;102.00;204.00;3\r\n" +
			"&BSBP;ID N30;STAV_DAT N2;BP_ID N30;PORADOVE_CISLO_BODU N38;HP_ID N30\r\n" +
			"&DSBP;1;0;2;2;11\r\n&DSBP;2;0;1;1;11\r\n&DSBP;3;0;2;1;12\r\n&DSBP;4;0;3;2;12\r\n" +
			"&DSBP;5;0;3;1;13\r\n&DSBP;6;0;4;2;13\r\n&DSBP;7;0;1;3;13\r\n" +
			"&DSBP;8;0;5;1;14\r\n&DSBP;9;0;6;2;14\r\n&DSBP;10;0;7;3;14\r\n&DSBP;11;0;8;4;14\r\n&DSBP;12;0;5;5;14\r\n" +
			"&DSBP;13;0;1;1;15\r\n&DSBP;14;0;2;2;15\r\n&DSBP;15;0;3;3;15\r\n" +
			"&DSBP;16;0;1;1;16\r\n&DSBP;17;0;999;2;16\r\n" +
			"&BHP;ID N30;STAV_DAT N2;TYPPPD_KOD N10;PAR_ID_1 N30;PAR_ID_2 N30\r\n" +
			"&DHP;11;0;1;100;200\r\n&DHP;12;0;1;100;200\r\n&DHP;13;0;1;200;100\r\n&DHP;14;0;1;200;\r\n" +
			"&DHP;15;0;1;300;\r\n&DHP;16;0;1;;\r\n" +
			"&BPAR;ID N30;STAV_DAT N2;KATUZE_KOD N6;KMENOVE_CISLO_PAR N5;PODDELENI_CISLA_PAR N3;VYMERA_PARCELY N9\r\n" +
			"&DPAR;100;0;1;1;;100\r\n&DPAR;200;0;1;2;;96\r\n&DPAR;300;0;1;3;;50\r\n&DPAR;400;0;1;4;;1\r\n&K\r\n";

		private IWorkspace Imported()
		{
			// The import must end without errors, so a failure here points at the data rather than
			// at the factory.
			IWorkspace workspace = _files.Geodatabase("a.mdb", true);
			ErrorProtocol errors = new ErrorProtocol("");
			_files.Document("a.vfk", Data).Export(workspace, errors, new ResultProtocol(""));
			Assert.Equal(0, errors.ErrorsCount);
			return workspace;
		}

		private static IGeometry Shape(IWorkspace workspace, BaseTable table, int id)
		{
			IQueryFilter filter = new QueryFilterClass();
			// Gives null when no row has the ID.
			filter.WhereClause = "ID = " + id;
			IRow row = ((IFeatureWorkspace)workspace).OpenTable(table.Name).Search(filter, false).NextRow();
			return row == null ? null : (IGeometry)row.get_Value(row.Fields.FindField(BaseTable.ShapeFieldName));
		}

		private static string Points(IPointCollection points)
		{
			List<string> text = new List<string>();
			// The values here are whole numbers, so they print without a decimal part, as in -110
			// -200.
			for (int i = 0; i < points.PointCount; i++) text.Add(points.get_Point(i).X + " " + points.get_Point(i).Y);
			return string.Join(", ", text.ToArray());
		}

		[Fact]
		public void ExecuteBuildsPointsLinesAndParcels()
		{
			IWorkspace workspace = Imported();
			TFeaturesFactory factory = new TFeaturesFactory();
			List<string> outer = new List<string>();
			int inner = 0, queries = 0, creates = 0;
			factory.OuterCallback = (s, status, text) => outer.Add(text);
			factory.InnerCallback = (s, status) => inner++;
			factory.OnQuery += (s, text) => queries++;
			factory.OnFeaturesCreate += (s, e) => creates++;
			ErrorProtocol errors = new ErrorProtocol("");
			ResultProtocol results = new ResultProtocol("");
			factory.Execute(workspace, errors, results);

			// SOBR row 2 holds 110.00 and 200.00, and the point comes out as X -110, Y -200, with
			// both values negated.
			IPoint point = (IPoint)Shape(workspace, BaseTable.Points, 2);
			Assert.Equal(-110, point.X);
			Assert.Equal(-200, point.Y);
			// HP 11 takes SBP rows 1 and 2. Ordered by PORADOVE_CISLO_BODU it runs from point 1 to
			// point 2, though row 1 lists point 2.
			Assert.Equal("-100 -200, -110 -200", Points((IPointCollection)Shape(workspace, BaseTable.Lines, 11)));
			IGeometryCollection parcel = (IGeometryCollection)Shape(workspace, BaseTable.Polygons, 100);
			Assert.Equal(1, parcel.GeometryCount);
			// HP 11, 12 and 13 chain points 1-2, 2-3 and 3-4-1 into one closed ring. HP 13 names
			// parcel 100 only as PAR_ID_2 and is still used.
			Assert.Equal("-100 -200, -110 -200, -110 -210, -100 -210, -100 -200", Points((IPointCollection)parcel.get_Geometry(0)));
			Assert.Equal(8, results.Item(BaseTable.Points.Name).SuccessCount);
			Assert.True(outer.Count >= 3 && inner > 0 && queries > 0);
			// OnFeaturesCreate is expected three times in one run.
			Assert.Equal(3, creates);

			factory.Execute(workspace, new ErrorProtocol(""), new ResultProtocol(""));
			// A second run is expected to leave 8 points, not 16.
			Assert.Equal(8, VfkFiles.Rows(workspace, BaseTable.Points.Name, null));
		}

		[Fact]
		public void ParcelRulesRingsUnclosedMissingPointAndNoBoundary()
		{
			IWorkspace workspace = Imported();
			TFeaturesFactory factory = new TFeaturesFactory();
			ErrorProtocol errors = new ErrorProtocol("");
			ResultProtocol results = new ResultProtocol("");
			factory.Execute(workspace, errors, results);

			// Parcel 200 gets the outer ring of HP 11-13, which name it on their other side, and
			// the hole of HP 14 (points 5-6-7-8-5).
			Assert.Equal(2, ((IGeometryCollection)Shape(workspace, BaseTable.Polygons, 200)).GeometryCount);
			Assert.Null(Shape(workspace, BaseTable.Polygons, 300));
			Assert.Null(Shape(workspace, BaseTable.Lines, 16));
			ResultProtocolItem lines = results.Item(BaseTable.Lines.Name), parcels = results.Item(BaseTable.Polygons.Name);
			Assert.Equal(new[] { 5, 1 }, new[] { lines.SuccessCount, lines.FailCount });
			// Parcels 100 and 200 are built. Parcel 300, whose ring is open, and parcel 400, which
			// has no boundary, make up the one fail and the one missing.
			Assert.Equal(new[] { 2, 1, 1 }, new[] { parcels.SuccessCount, parcels.FailCount, parcels.MissingCount });
			Assert.Equal(2, errors.ErrorsCount);

			factory.AutoClosePolygons = true;
			factory.Execute(workspace, new ErrorProtocol(""), new ResultProtocol(""));
			IGeometryCollection closed = (IGeometryCollection)Shape(workspace, BaseTable.Polygons, 300);
			// With AutoClosePolygons the open HP 15 gets its first point appended, giving the ring
			// 1-2-3-1.
			Assert.Equal("-100 -200, -110 -200, -110 -210, -100 -200", Points((IPointCollection)closed.get_Geometry(0)));
		}

		[Fact]
		public void OnlyWorkingFactoriesRunAndAbortStops()
		{
			IWorkspace workspace = Imported();
			TFeaturesFactory factory = new TFeaturesFactory();
			// Clearing WorkingFactories and adding back Factory(2) runs the parcel factory alone.
			// This gives no points, parcels 100 and 200, and a single result line.
			factory.WorkingFactories.Clear();
			factory.WorkingFactories.Add(factory.Factory(2));
			ResultProtocol results = new ResultProtocol("");
			factory.Execute(workspace, new ErrorProtocol(""), results);
			Assert.Equal(0, VfkFiles.Rows(workspace, BaseTable.Points.Name, null));
			Assert.Equal(2, VfkFiles.Rows(workspace, BaseTable.Polygons.Name, null));
			Assert.Equal(1, results.Lines.Count);

			// Calling Abort from the inner callback is expected to end Execute with
			// EAbortException.
			factory.InnerCallback = (s, status) => factory.Abort();
			Assert.Throws<EAbortException>(() => factory.Execute(workspace, new ErrorProtocol(""), new ResultProtocol("")));
		}
	}
}
