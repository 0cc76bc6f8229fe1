using System.Windows.Controls;

namespace CalmeVia.SetupModule
{
	/// <summary>The Printers page, bound to a <see cref="PrintersViewModel"/>.</summary>
	public partial class PrintersPage : UserControl
	{
		/// <summary>Creates the page with its view-model.</summary>
		public PrintersPage()
		{
			// The view-model is set before InitializeComponent, so bindings parsed from the markup
			// find their source at once rather than rebinding later.
			DataContext = new PrintersViewModel();
			InitializeComponent();
		}
	}
}
