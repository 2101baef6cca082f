/*
 * Empties a geodatabase of its feature classes or of its tables by deleting each dataset the
 * workspace enumerates for that type.
 */
using System;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;

using RALRARIX.ISKNLib;

namespace RALRARIX.ISKNStudio
{
    public partial class GDBFormatProgressAction
    {
        protected void DeleteFeatureClasses()
        {
            DeleteDatasets(esriDatasetType.esriDTFeatureClass);
        }

        protected void DeleteTables()
        {
            DeleteDatasets(esriDatasetType.esriDTTable);
        }

        /// <summary>
        /// Deletes every dataset of the type; under Basic only in a local geodatabase.
        /// </summary>
        private void DeleteDatasets(esriDatasetType type)
        {
            IWorkspace workspace = (IWorkspace)_workspace;
            // Under a Basic license only a local database workspace may be changed; any other
            // workspace raises EISKNError before anything is deleted.
            if (_license == esriLicenseProductCode.esriLicenseProductCodeBasic && workspace.Type != esriWorkspaceType.esriLocalDatabaseWorkspace)
                throw new EISKNError(EXC_REQUIRED_LICENSE);
            IEnumDataset datasets = workspace.get_Datasets(type);
            datasets.Reset();
            for (IDataset dataset = datasets.Next(); dataset != null; dataset = datasets.Next())
                dataset.Delete();
        }
    }
}
