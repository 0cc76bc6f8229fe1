using System.Windows.Controls;

namespace CalmeVia.SetupModule
{
	/// <summary>The Room Types page, bound to a <see cref="RoomTypesViewModel"/>.</summary>
	public partial class RoomTypesPage : UserControl
	{
		/// <summary>Creates the page with its view-model.</summary>
		public RoomTypesPage()
		{
			// Set before InitializeComponent so the bindings in the markup find it at once.
			DataContext = new RoomTypesViewModel();
			InitializeComponent();
		}
	}
}
