using System.Windows.Controls;

namespace CalmeVia.SetupModule
{
	/// <summary>The Customers page, bound to a <see cref="CustomersViewModel"/>.</summary>
	public partial class CustomersPage : UserControl
	{
		/// <summary>Creates the page with its view-model.</summary>
		public CustomersPage()
		{
			// Set before InitializeComponent so bindings parsed from the markup see this
			// view-model immediately.
			DataContext = new CustomersViewModel();
			InitializeComponent();
		}
	}
}
