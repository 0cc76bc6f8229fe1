using System.Windows.Controls;

namespace CalmeVia.SetupModule
{
	/// <summary>The Employees page, bound to an <see cref="EmployeesViewModel"/>.</summary>
	public partial class EmployeesPage : UserControl
	{
		/// <summary>Creates the page with its view-model.</summary>
		public EmployeesPage()
		{
			// Set before InitializeComponent so the bindings in the markup resolve against this
			// view-model from the start.
			DataContext = new EmployeesViewModel();
			InitializeComponent();
		}
	}
}
