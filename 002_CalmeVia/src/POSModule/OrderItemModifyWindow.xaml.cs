using System.Windows;
using System.Windows.Controls;
using CalmeVia.Common;
using FlexButton;
using EvvaTra.Domain;
using EvvaTra.Domain.Models.Ticket;
using EvvaTra.Domain.Models.Settings;

namespace CalmeVia.POSModule
{
	/// <summary>
	/// Interaction logic for OrderItemModifyWindow.xaml
	/// </summary>
	public partial class OrderItemModifyWindow : Window
	{
		public OrderItemModifyWindow()
		{
			InitializeComponent();

			// The keypad is rebuilt in code, replacing anything placed in KeyPad by the markup.
			BigKeyPad bigKeyPad = new BigKeyPad(OnOKClick, false,false, "OK");

			this.KeyPad.Children.Clear();
			this.KeyPad.Children.Add(bigKeyPad);
		}

		/// <summary>
		/// The price typed for an open item; null when the window was closed without OK.
		/// </summary>
		public decimal? Price { get; private set; }

		private void OnOKClick(decimal KeyValue)
		{
			Price = KeyValue;
			this.DialogResult = true;
		}

		private void BtnClose_Click(object sender, RoutedEventArgs e)
		{
			this.DialogResult = false;
		}
	}
}
