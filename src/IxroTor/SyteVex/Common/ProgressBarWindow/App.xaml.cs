using System.Windows;

namespace IxroTor.SyteVex.Common.ProgressBarWindow
{
	/// <summary>
	/// Interaction logic for App.xaml
	/// </summary>
	public partial class App : Application
	{
	}
}
