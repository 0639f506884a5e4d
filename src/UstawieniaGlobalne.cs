/*
 * Holds process-wide settings and helpers: version and link strings, the add-on's identity, a data
 * folder under the user's roaming application data, and a shared license API client built on that
 * folder. CzyWaznaLicencja fills the identity through Pobierz_DaneDodatku, queries the client with
 * the entered key and decides whether the license is active. ElevateApp relaunches the executable
 * through RunAsElevated and closes the current instance once the new one has started.
 */
using System;
using System.Diagnostics;
using System.Windows;
using ApiNexoDodatki;
using System.IO;
using System.Runtime.Versioning;
using System.Threading;

namespace Nexo_Import_Towarow_XLS
{
    public static class UstawieniaGlobalne
    {
        public static string Wersja = "4.3.0";
        public static string PromoLink = "http://www.addons-vendor.example/promo_launcher/nexo.php?dodatek=imp_tw_nexo";
        public static string LinkKup = "https://www.addons-vendor.example/moduly/nexo/import_towarow.html#kup";
        public static string LinkPobierz = "https://www.addons-vendor.example/moduly/nexo/import_towarow.html#pobieranie";
        public static string LinkAllInclusive = "https://www.addons-vendor.example/moduly/nexo/all_inclusive.html";
        /// <summary>
        /// Key entered by the user; the license check requires the key returned by the API to equal
        /// it.
        /// </summary>
        public static string PodanyKlucz = "";
        public static string[] InfoOWersji;
        /// <summary>
        /// One shared instance; Pobierz_DaneDodatku overwrites its fields and returns it, so every
        /// caller gets the same object.
        /// </summary>
        private static ApiNexoDodatki.DaneProgramu DaneDodatku = new ApiNexoDodatki.DaneProgramu();
        public static string SciezkaAppData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        /// <summary>
        /// Static initializers run in textual order, so this must stay after SciezkaAppData and
        /// before ApiZenrilor, which is built from it.
        /// </summary>
        public static string SciezkaDoDanych = Path.Combine(SciezkaAppData, "ZENRILOR", "Subiekt nexo PRO - Import towarow");
        public static ApiNexoDodatki.ApiZenrilor ApiZenrilor = new ApiNexoDodatki.ApiZenrilor(SciezkaDoDanych);

        public static ApiNexoDodatki.DaneProgramu Pobierz_DaneDodatku()
        {
            /* Symbol programu */
            DaneDodatku.Symbol = "impTW_NEXO";
            /* Wersja programu */
            DaneDodatku.Wersja = UstawieniaGlobalne.Wersja;
            /* Nazwa programu */
            DaneDodatku.Nazwa = "Subiekt nexo - Import i Aktualizacja Towarów z Excela";
            return DaneDodatku;
        }

        public static bool CzyWaznaLicencja(string nip)
        {
            bool _licencjaAktywna = false;
            try
            {
                // The "demo" value skips the API entirely and the method returns false.
                if (nip != "demo")
                {
                    ApiNexoDodatki.DaneProgramu _dane_programu = Pobierz_DaneDodatku();
                    if (_dane_programu != null)
                    {
                        ApiNexoDodatki.Licencja li = null;
                        // Up to five attempts: an exception waits five seconds before retrying,
                        // while a null result retries at once.
                        for (int i = 0; i < 5; i++)
                        {
                            try
                            {
                                /* Wywołaj API żeby pobrać wszystkie informacje o licencji dla podanego NIP */
                                li = ApiZenrilor.PobierzLicencjeNexo(nip, _dane_programu.Symbol, PodanyKlucz, false);
                                if (li != null)
                                    break;
                            }
                            catch (Exception)
                            {
                                Thread.Sleep(5000);
                            }
                        }

                        /* Sprawdź czy licencja istnieje, czy klucze są zgodne,
                         * czy licencja nie wygasła oraz czy nie została zablokowana */
                        if (li.Klucz != null && li.Klucz != "" && li.Klucz == PodanyKlucz && li.WaznaDo >= li.DataDzis)
                        {
                            if (li.Zablokowana == false)
                            {
                                _licencjaAktywna = true;
                            }
                            else
                            {
                                _licencjaAktywna = false;
                            }
                        }
                    }
                }

            }
            catch
            {
            }
            // Any exception, including one from the checks after the loop, leaves the result
            // false.
            return _licencjaAktywna;
        }


        [SupportedOSPlatform("windows")]
        public static bool IsAdministrator()
        {
            using (var identity = System.Security.Principal.WindowsIdentity.GetCurrent())
            {
                var principal = new System.Security.Principal.WindowsPrincipal(identity);
                return principal.IsInRole(System.Security.Principal.WindowsBuiltInRole.Administrator);
            }
        }

        [SupportedOSPlatform("windows")]
        public static void ElevateApp()
        {
            var processPath = Environment.ProcessPath;
            if (string.IsNullOrEmpty(processPath))
            {
                MessageBox.Show("Nie można odnaleźć ścieżki do ponownego uruchomienia aplikacji.");
                return;
            }

            try
            {
                // The new process receives "dostosuj" and this process's id as arguments; shutdown
                // happens only if the start call did not throw, for example when elevation is
                // declined.
                RunAsElevated(processPath, "dostosuj " + Environment.ProcessId);
                Application.Current.Shutdown();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Nie udało się ponownie uruchomić aplikacji z wyższymi uprawnieniami: " + ex.Message);
            }
        }

        [SupportedOSPlatform("windows")]
        private static void RunAsElevated(string path, string args="")
        {
            // The "runas" verb with shell execute asks Windows for elevation through a UAC prompt;
            // shell execute is required for the verb to apply.
            Process.Start(new ProcessStartInfo(path)
            {
                Arguments = args,
                Verb = "runas",
                UseShellExecute = true
            });
        }
    }
}
