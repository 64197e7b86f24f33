using System.Windows;

namespace IxroTor.SyteVex.Utilities.EverNoteDropper
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
    }
}
