using System.Windows.Controls;

namespace CalmeVia.SetupModule
{
	/// <summary>The Rooms page, bound to a <see cref="RoomsViewModel"/>.</summary>
	public partial class RoomsPage : UserControl
	{
		/// <summary>Creates the page with its view-model.</summary>
		public RoomsPage()
		{
			// Set before InitializeComponent so the bindings in the markup find it at once.
			DataContext = new RoomsViewModel();
			InitializeComponent();
		}
	}
}
