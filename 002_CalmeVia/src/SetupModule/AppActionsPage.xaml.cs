using System.Windows.Controls;

namespace CalmeVia.SetupModule
{
	/// <summary>The Actions page, bound to an <see cref="AppActionsViewModel"/>.</summary>
	public partial class AppActionsPage : UserControl
	{
		/// <summary>Creates the page with its view-model.</summary>
		public AppActionsPage()
		{
			// Set before InitializeComponent so the bindings in the markup find it at once.
			DataContext = new AppActionsViewModel();
			InitializeComponent();
		}
	}
}
