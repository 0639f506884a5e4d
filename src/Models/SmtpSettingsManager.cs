using System;
using System.IO;
using System.Xml.Serialization;

namespace Nexo_Import_Towarow_XLS.Models
{
    /// <summary>
    /// SMTP settings for sending e-mail, as stored in smtp.xml.
    /// </summary>
    public class UstawieniaSmtp
    {
        public string Serwer { get; set; } = "";
        public int Port { get; set; } = 587;
        public bool UzyjSsl { get; set; } = true;
        public string Uzytkownik { get; set; } = "";
        public string Haslo { get; set; } = "";
        public string Nadawca { get; set; } = "";
        public string Odbiorca { get; set; } = "";
    }

    /// <summary>
    /// Loads the SMTP settings from smtp.xml in the data folder (defaults when the file is missing
    /// or unreadable) and saves them there. The password is stored as plain text.
    /// </summary>
    public class SmtpSettingsManager
    {
        private readonly string sciezkaPliku = Path.Combine(UstawieniaGlobalne.SciezkaDoDanych, "smtp.xml");

        public UstawieniaSmtp Ustawienia { get; private set; }

        public SmtpSettingsManager()
        {
            Ustawienia = Wczytaj();
        }

        private UstawieniaSmtp Wczytaj()
        {
            try
            {
                if (File.Exists(sciezkaPliku))
                {
                    using (var strumien = File.OpenRead(sciezkaPliku))
                    {
                        return (UstawieniaSmtp)new XmlSerializer(typeof(UstawieniaSmtp)).Deserialize(strumien);
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Zaloguj("Nie udało się wczytać ustawień SMTP (" + sciezkaPliku + "): " + ex.Message);
            }
            return new UstawieniaSmtp();
        }

        /// <summary>
        /// Writes the settings to smtp.xml and keeps them as the current ones; throws if the file
        /// cannot be written.
        /// </summary>
        public void Zapisz(UstawieniaSmtp ustawienia)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(sciezkaPliku));
            using (var strumien = File.Create(sciezkaPliku))
            {
                new XmlSerializer(typeof(UstawieniaSmtp)).Serialize(strumien, ustawienia);
            }
            Ustawienia = ustawienia;
        }
    }
}
