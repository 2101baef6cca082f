/*
 * Lists the datasets of one workspace group in ClassesListView with their row counts, and writes
 * the row counts of all tables and feature classes as semicolon-separated lines. Both walk a
 * dataset enumerator from Reset until Next gives null, and both take the count from RowCount,
 * which leaves the cell empty for a dataset that is not an ITable.
 */
using System;
using System.Text;
using System.Windows.Forms;
using ESRI.ArcGIS.Geodatabase;

namespace RALRARIX.ISKNStudio
{
    public partial class GDBChildForm
    {
        /// <summary>
        /// Shows the datasets of the group's type with their row counts.
        /// </summary>
        protected void ShowGroupClasses(int index)
        {
            ClassesListView.Items.Clear();
            // _ClassesNames is cleared and filled with the list items, so entry i names item i; an
            // index outside _GroupsTypes, such as -1, leaves both empty.
            _ClassesNames.Clear();
            if (index < 0 || index >= _GroupsTypes.Count)
                return;
            IEnumDataset datasets = _workspace.get_Datasets(((GDBClassGroup) _GroupsTypes[index]).Type);
            datasets.Reset();
            for (IDataset dataset = datasets.Next(); dataset != null; dataset = datasets.Next())
            {
                ListViewItem item = new ListViewItem(dataset.Name);
                item.SubItems.Add(RowCount(dataset));
                ClassesListView.Items.Add(item);
                _ClassesNames.Add(dataset.Name);
            }
        }

        private static string RowCount(IDataset dataset)
        {
            ITable table = dataset as ITable;
            // RowCount(null) counts every row, so a table of 12 rows gives "12".
            return table == null ? "" : table.RowCount(null).ToString();
        }

        /// <summary>
        /// The row counts of the tables and feature classes as CSV: a header line, then name;count lines.
        /// </summary>
        public string ExportRowCountsToCSV()
        {
            StringBuilder csv = new StringBuilder();
            csv.AppendLine(NameHeader.Text + ";" + RowsHeader.Text);
            // Tables are written before feature classes, so the lines are grouped by type and not
            // sorted by name.
            foreach (esriDatasetType type in new esriDatasetType[] { esriDatasetType.esriDTTable, esriDatasetType.esriDTFeatureClass })
            {
                IEnumDataset datasets = _workspace.get_Datasets(type);
                datasets.Reset();
                for (IDataset dataset = datasets.Next(); dataset != null; dataset = datasets.Next())
                    csv.AppendLine(dataset.Name + ";" + RowCount(dataset));
            }
            return csv.ToString();
        }
    }
}
