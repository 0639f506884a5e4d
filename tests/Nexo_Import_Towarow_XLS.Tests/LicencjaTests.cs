/*
 * With a key set, CzyWaznaLicencja must reject both a ten-digit NIP and the word "demo".
 */
using Nexo_Import_Towarow_XLS;
using Xunit;

namespace Nexo_Import_Towarow_XLS.Tests
{
    public class LicencjaTests
    {
        [Fact]
        public void CzyWaznaLicencja_OdmawiaDlaNipuZKluczemIDlaDemo()
        {
            UstawieniaGlobalne.PodanyKlucz = "ABCD-1234";
            Assert.False(UstawieniaGlobalne.CzyWaznaLicencja("5250001009"));
            Assert.False(UstawieniaGlobalne.CzyWaznaLicencja("demo"));
        }
    }
}
