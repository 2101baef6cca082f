using System;
using ESRI.ArcGIS.Geodatabase;

namespace RALRARIX.ISKNStudio
{
    /// <summary>
    /// třída pro grupu tříd/tabulek v hierarchické struktuře při výběru datového zdroje
    /// </summary>
    public class GDBClassGroup
    {
        /// <summary>
        /// Type is the dataset type shared by the classes or tables in this group.
        /// </summary>
        public String Text;
        public esriDatasetType Type;

        public GDBClassGroup(String sText, esriDatasetType tType)
        {
            Text = sText;
            Type = tType;
        }
    }
}
