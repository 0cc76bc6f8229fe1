using System.Windows.Controls;

namespace CalmeVia.SetupModule
{
	/// <summary>The Accounts page, bound to an <see cref="AccountsViewModel"/>.</summary>
	public partial class AccountsPage : UserControl
	{
		/// <summary>Creates the page with its view-model.</summary>
		public AccountsPage()
		{
			// Set before InitializeComponent so the bindings in the markup find it at once.
			DataContext = new AccountsViewModel();
			InitializeComponent();
		}
	}
}
