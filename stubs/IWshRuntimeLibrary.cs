// Stand-in for IWshRuntimeLibrary, the Windows Script Host COM object ("Windows Script Host Object
// Model") that KreatorSkrotuWindow uses to create a .lnk shortcut. There is no package for it.
// Only the members KreatorSkrotuWindow calls are here. Save() writes the shortcut file as plain
// UTF-8 "key=value" lines holding the values set on it, not as a Windows .lnk file.
using System.IO;
using System.Text;

namespace IWshRuntimeLibrary
{
    public interface IWshShortcut
    {
        string Description { get; set; }
        string TargetPath { get; set; }
        string IconLocation { get; set; }
        string Arguments { get; set; }
        void Save();
    }

    public class WshShell
    {
        public object CreateShortcut(string sciezkaSkrotu)
        {
            return new WshShortcut(sciezkaSkrotu);
        }
    }

    internal class WshShortcut : IWshShortcut
    {
        private readonly string sciezka;

        public WshShortcut(string sciezka)
        {
            this.sciezka = sciezka;
        }

        public string Description { get; set; }
        public string TargetPath { get; set; }
        public string IconLocation { get; set; }
        public string Arguments { get; set; }

        public void Save()
        {
            var sb = new StringBuilder();
            sb.AppendLine("TargetPath=" + TargetPath);
            sb.AppendLine("Arguments=" + Arguments);
            sb.AppendLine("Description=" + Description);
            sb.AppendLine("IconLocation=" + IconLocation);
            File.WriteAllText(sciezka, sb.ToString(), new UTF8Encoding(false));
        }
    }
}
