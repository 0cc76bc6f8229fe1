using System.Windows.Controls;

namespace CalmeVia.SetupModule
{
	/// <summary>The Menu Items page, bound to a <see cref="MenuItemsViewModel"/>.</summary>
	public partial class MenuItemsPage : UserControl
	{
		/// <summary>Creates the page with its view-model.</summary>
		public MenuItemsPage()
		{
			// Set before InitializeComponent so the markup's bindings find this view-model from
			// the start.
			DataContext = new MenuItemsViewModel();
			InitializeComponent();
		}
	}
}
