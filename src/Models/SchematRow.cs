using System.Collections.Generic;

namespace Nexo_Import_Towarow_XLS.Models
{
    /// <summary>
    /// The mapping of one column: the list of the program's fields and the chosen one.
    /// </summary>
    public class SchematRow
    {
        public List<string> ListaPolTw { get; set; }
        public string WybranePole { get; set; }
    }
}
