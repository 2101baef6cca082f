/*
 * Runs each factory in WorkingFactories, in list order, against one workspace, with one shared
 * error protocol and one shared result protocol, and reports progress per factory. The constructor
 * puts the point, line and polygon factories into Factories and copies them into WorkingFactories,
 * which callers can narrow to run a subset. The factories reach the callbacks, events, abort flag
 * and AutoClosePolygons through this owner.
 */
using System;
using System.Collections;
using ESRI.ArcGIS.Geodatabase;
using RALRARIX.ISKNLib;

namespace RALRARIX.ISKNDataLib
{
	/// <summary>
	/// Vektorizace: spustí pracovní továrny tříd prvků nad importovanými daty geodatabáze
	/// </summary>
	public class TFeaturesFactory
	{
		public delegate void TCallback(object sender, double status, string text);

		/// <summary>
		/// Gets the share of factories started: with three factories it gets 0, 33.3 and 66.7
		/// before each one, then 100 with empty text.
		/// </summary>
		public TCallback OuterCallback;
		public TFeatureFactory.TCallback InnerCallback;
		public event EventHandler OnError;
		public event TFeatureFactory.TOnQueryHandler OnQuery;
		public event EventHandler OnFeaturesCreate;
		public bool AutoClosePolygons;

		public readonly ArrayList Factories = new ArrayList();
		public readonly ArrayList WorkingFactories = new ArrayList();
		/// <summary>
		/// Volatile, so an Abort from another thread is seen by Progress in the running factory;
		/// Execute clears it at the start.
		/// </summary>
		internal volatile bool Aborted;

		public TFeaturesFactory()
		{
			Factories.Add(new TPointFactory());
			Factories.Add(new TLineFactory());
			Factories.Add(new TPolygonFactory());
			WorkingFactories.AddRange(Factories);
		}

		public TFeatureFactory Factory(int index)
		{
			return (TFeatureFactory)Factories[index];
		}

		public void Execute(IWorkspace workspace, ErrorProtocol errors, ResultProtocol results)
		{
			Aborted = false;
			for (int i = 0; i < WorkingFactories.Count; i++)
			{
				TFeatureFactory factory = (TFeatureFactory)WorkingFactories[i];
				if (OuterCallback != null)
					OuterCallback(this, 100.0 * i / WorkingFactories.Count, "Vektorizace - třída prvků \"" + factory.DestTable.Name + "\"");
				factory.Execute((IFeatureWorkspace)workspace, this, errors, results);
			}
			if (OuterCallback != null) OuterCallback(this, 100, "");
		}

		public void Abort()
		{
			Aborted = true;
		}

		internal void Error(ErrorProtocol errors, string message)
		{
			errors.AddItem(0, message, true);
			if (OnError != null) OnError(this, EventArgs.Empty);
		}

		internal void Query(string text)
		{
			if (OnQuery != null) OnQuery(this, text);
		}

		internal void FeaturesCreate()
		{
			if (OnFeaturesCreate != null) OnFeaturesCreate(this, EventArgs.Empty);
		}
	}
}
