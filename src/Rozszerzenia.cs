using InsERT.Mox.ObiektyBiznesowe;

namespace Nexo_Import_Towarow_XLS
{
    public static class Rozszerzenia
    {
        /// <summary>
        /// The reasons of the failed saves, appended by WypiszBledy until a caller sets it to null.
        /// </summary>
        public static string bledy;

        public static string getBledy()
        {
            return bledy ?? "";
        }

        /// <summary>
        /// Appends the reasons why the object was not saved, one line each.
        /// </summary>
        public static void WypiszBledy(this IObiektBiznesowy obiekt)
        {
            foreach (string blad in obiekt.Bledy)
                bledy += blad + "\n";
        }
    }
}
