// Stand-in for the Windows Script Host COM library (IWshRuntimeLibrary), which is not available
// outside Windows. Only the members CyviTro's StartmenuSettings.cs calls; Save writes a Shell Link
// (.lnk) file with the target, working folder, description and icon.
using System;
using System.IO;
using System.Text;

namespace IWshRuntimeLibrary
{
    public interface IWshShortcut
    {
        string TargetPath { get; set; }
        string WorkingDirectory { get; set; }
        string Description { get; set; }
        string IconLocation { get; set; }
        void Save();
    }

    public interface IWshShell
    {
        object CreateShortcut(string pathLink);
    }

    public class WshShellClass : IWshShell
    {
        public object CreateShortcut(string pathLink) => new WshShortcut(pathLink);
    }

    internal class WshShortcut : IWshShortcut
    {
        private readonly string _path;

        internal WshShortcut(string path) { _path = path; }

        public string TargetPath { get; set; } = "";
        public string WorkingDirectory { get; set; } = "";
        public string Description { get; set; } = "";
        public string IconLocation { get; set; } = "";

        public void Save()
        {
            // "file, index" names the icon file and the icon's index in it.
            int comma = IconLocation.LastIndexOf(',');
            int iconIndex = comma < 0 ? 0 : int.Parse(IconLocation.Substring(comma + 1).Trim());
            string iconFile = comma < 0 ? IconLocation : IconLocation.Substring(0, comma).Trim();
            using (var writer = new BinaryWriter(File.Create(_path)))
            {
                writer.Write(0x4C);
                writer.Write(new Guid("00021401-0000-0000-C000-000000000046").ToByteArray());
                // HasName | HasRelativePath | HasWorkingDir | HasIconLocation | IsUnicode
                writer.Write(0x04 | 0x08 | 0x10 | 0x40 | 0x80);
                writer.Write(0);
                writer.Write(new byte[24]);
                writer.Write(0);
                writer.Write(iconIndex);
                writer.Write(1);
                writer.Write(new byte[12]);
                foreach (var text in new[] { Description, TargetPath, WorkingDirectory, iconFile })
                {
                    writer.Write((ushort)text.Length);
                    writer.Write(Encoding.Unicode.GetBytes(text));
                }
            }
        }
    }
}
