using Nexo_Import_Towarow_XLS.Models;

namespace Nexo_Import_Towarow_XLS
{
    /// <summary>
    /// One row of the mapping grid: a column of the loaded sheet and the field it is mapped to.
    /// </summary>
    public class DGVRow
    {
        /// <summary>The column's header in the file.</summary>
        public string ColExcel { get; set; }
        public SchematRow schemat { get; set; }
        /// <summary>The column's position (0-based); the grid's ComboBox and button carry it as ToolTip.</summary>
        public int Index { get; set; }
    }
}
