using System.Windows.Controls;

namespace CalmeVia.SetupModule
{
	/// <summary>The Ticket Types page, bound to a <see cref="TicketTypesViewModel"/>.</summary>
	public partial class TicketTypesPage : UserControl
	{
		/// <summary>Creates the page with its view-model.</summary>
		public TicketTypesPage()
		{
			// Set before InitializeComponent so the bindings in the markup find it at once.
			DataContext = new TicketTypesViewModel();
			InitializeComponent();
		}
	}
}
