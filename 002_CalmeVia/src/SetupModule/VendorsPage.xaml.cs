using System.Windows.Controls;

namespace CalmeVia.SetupModule
{
	/// <summary>The Vendors page, bound to a <see cref="VendorsViewModel"/>.</summary>
	public partial class VendorsPage : UserControl
	{
		/// <summary>Creates the page with its view-model.</summary>
		public VendorsPage()
		{
			// Set before InitializeComponent so the bindings in the markup find it at once.
			DataContext = new VendorsViewModel();
			InitializeComponent();
		}
	}
}
