/*
 * Holds one status message with an item name, a number, a total, and flags for update, removal and
 * success.
 */
namespace Nexo_Import_Towarow_XLS
{
    class WiadomoscDoBG
    {
        public string wiadomosc { get; set; }
        public string nazwaTw { get; set; }
        public bool aktualizacja { get; set; }
        public int nr { get; set; }
        public bool usuniety;
        public bool sukces { get; set; }
        public int suma { get; set; }
        /// <summary>
        /// Clears only the message text; all other fields keep their values.
        /// </summary>
        public void czyscMsg()
        {
            wiadomosc = null;
        }
    }
}
