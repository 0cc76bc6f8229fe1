using System.Windows.Controls;

namespace CalmeVia.SetupModule
{
	/// <summary>The Product Groups page, bound to a <see cref="ProductGroupsViewModel"/>.</summary>
	public partial class ProductGroupsPage : UserControl
	{
		/// <summary>Creates the page with its view-model.</summary>
		public ProductGroupsPage()
		{
			// Set before InitializeComponent so the bindings in the markup find it at once.
			DataContext = new ProductGroupsViewModel();
			InitializeComponent();
		}
	}
}
