using InsERT.Mox.ObiektyBiznesowe;

namespace Nexo_Import_Towarow_XLS
{
    public static class Rozszerzenia
    {
        /// <summary>
        /// The reasons of the last failed save, written by WypiszBledy.
        /// </summary>
        public static string bledy;

        public static string getBledy()
        {
            return bledy ?? "";
        }

        /// <summary>
        /// Leaves in bledy the reasons why this object was not saved, one line each.
        /// </summary>
        public static void WypiszBledy(this IObiektBiznesowy obiekt)
        {
            bledy = null;
            foreach (string blad in obiekt.Bledy)
                bledy += blad + "\n";
        }
    }
}
