using System.Configuration;

namespace IxroTor.SyteVex.Utilities.EverNoteDropper.Properties
{
    /// <summary>
    /// The program's user settings, saved when the main window closes.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        private static readonly Settings DefaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return DefaultInstance; }
        }
    }
}
