using System.Windows.Controls;

namespace CalmeVia.SetupModule
{
	/// <summary>The User Roles page, bound to a <see cref="UserRolesViewModel"/>.</summary>
	public partial class UserRolesPage : UserControl
	{
		/// <summary>Creates the page with its view-model.</summary>
		public UserRolesPage()
		{
			// The view-model comes first so bindings built by InitializeComponent find it at once.
			DataContext = new UserRolesViewModel();
			InitializeComponent();
		}
	}
}
