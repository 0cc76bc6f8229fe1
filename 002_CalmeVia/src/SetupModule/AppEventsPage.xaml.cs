using System.Windows.Controls;

namespace CalmeVia.SetupModule
{
	/// <summary>The Events page, bound to an <see cref="AppEventsViewModel"/>.</summary>
	public partial class AppEventsPage : UserControl
	{
		/// <summary>Creates the page with its view-model.</summary>
		public AppEventsPage()
		{
			// Set before InitializeComponent so the bindings in the markup find it at once.
			DataContext = new AppEventsViewModel();
			InitializeComponent();
		}
	}
}
