using System.Windows.Controls;

namespace CalmeVia.SetupModule
{
	/// <summary>The Screen Menus page, bound to a <see cref="ScreenMenusViewModel"/>.</summary>
	public partial class ScreenMenusPage : UserControl
	{
		/// <summary>Creates the page with its view-model.</summary>
		public ScreenMenusPage()
		{
			// Set before InitializeComponent so the bindings in the markup find it at once.
			DataContext = new ScreenMenusViewModel();
			InitializeComponent();
		}
	}
}
