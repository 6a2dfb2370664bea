using System.Windows;

namespace LANNENIA
{
	/// <summary>
	/// Program start: creates the main window, makes it Application.Current.MainWindow and shows
	/// it, since the 3D view's busy indicator and material pop-up use it as their owner.
	/// </summary>
	public partial class App : Application
	{
		protected override void OnStartup(StartupEventArgs e)
		{
			base.OnStartup(e);
			MainWindow = new MainWindow();
			MainWindow.Show();
		}
	}
}
