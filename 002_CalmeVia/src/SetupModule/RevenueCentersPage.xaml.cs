using System.Windows.Controls;

namespace CalmeVia.SetupModule
{
	/// <summary>The Revenue Centers page, bound to a <see cref="RevenueCentersViewModel"/>.</summary>
	public partial class RevenueCentersPage : UserControl
	{
		/// <summary>Creates the page with its view-model.</summary>
		public RevenueCentersPage()
		{
			// Set before InitializeComponent so the bindings in the markup find it at once.
			DataContext = new RevenueCentersViewModel();
			InitializeComponent();
		}
	}
}
