using System.IO;
using System.Windows;
using Microsoft.Win32;

namespace ME_Game_Servers_Blocker.Dialogs
{
    /// <summary>
    /// Row model for the installed-programs list. Path is what the picker hands back as the
    /// selected executable.
    /// </summary>
    public class InstalledProgram
    {
        public string Name { get; set; }
        public string Path { get; set; }
        public string Source { get; set; }
        public System.Windows.Media.ImageSource Icon { get; set; }
    }
}
