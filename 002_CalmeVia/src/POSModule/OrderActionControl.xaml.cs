/*
 * Provides three actions on the current ticket: open another ticket for the same table, change the
 * table, and move selected orders elsewhere. Each click handler runs its checks against the
 * TicketViewModel's ticket in a fixed order. On the first check that fails it shows a stop message
 * and returns. If every check passes, it calls the callback the owner passed to the constructor.
 * The add and change handlers do nothing when their callback is null.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using EvvaTra.Domain.Models.Settings;
using CalmeVia.Common;
using Entity = EvvaTra.Domain.Models.Settings.Entity;
using Order = EvvaTra.Domain.Models.Ticket.Order;
using EvvaTra.Domain.Models.Ticket;
using FlexButton;
using EvvaTra.MyEnums;
using System.Windows.Controls;
using EvvaTra.Domain;

namespace CalmeVia.POSModule
{
	public partial class OrderActionControl : UserControl
	{
		/// <summary>
		/// The owner supplies these callbacks; the control only validates and then delegates the
		/// actual work to them.
		/// </summary>
		System.Action ChangeTable;
		System.Action<Entity, int> AddNewTicket;
		Action<List<Order>> MoveOrders;

		TicketViewModel ViewModel;
		/// <summary>
		/// viewModel serves both as the XAML binding source and as the object the click handlers
		/// inspect.
		/// </summary>
		public OrderActionControl(TicketViewModel viewModel, System.Action changeTable, System.Action<Entity, int> addNewTicket, System.Action<List<Order>> moveOrders)
		{
			InitializeComponent();
			DataContext = viewModel;
			ViewModel = viewModel;
			ChangeTable = changeTable;
			AddNewTicket = addNewTicket;
			MoveOrders = moveOrders;
		}

		private void BtnAddTicket_Click(object sender, RoutedEventArgs e)
		{
			if(AddNewTicket != null)
			{
				if (ViewModel.TicketModel == null)
				{
					MyMessageBox.MyStopMessage("Invalid Ticket");
					return;
				}

				// An Id below 1 is treated as the unsaved new ticket, so a second one is refused.
				if(ViewModel.TicketModel.Id<1)
				{
					MyMessageBox.MyStopMessage("New Ticket is already open\nSubmit current ticket and add new ticket...");
					return;
				}

				// Orders still New/Normal are unsent; opening another ticket first would leave
				// them on a ticket the screen moves away from.
				if (ViewModel.TicketModel.Orders.Count(x => x.OrderStates == enOrderState.New && x.OrderSubStates == enOrderSubState.Normal) > 0)
				{
					MyMessageBox.MyStopMessage("Submit new orders before add new ticket.");
					return;
				}

				if (ViewModel.TicketModel.IsClosed)
				{
					MyMessageBox.MyStopMessage("Ticket is closed!\nThis ticket is not linked with a table...");
					return;
				}

				// Both EntityId and the loaded Entity must be present, because Entity is what gets
				// passed to AddNewTicket.
				if (ViewModel.TicketModel.EntityId < 1)
				{
					MyMessageBox.MyStopMessage("This ticket is not linked with a table...");
					return;
				}

				if (ViewModel.TicketModel.Entity==null)
				{
					MyMessageBox.MyStopMessage("This ticket is not linked with a table...");
					return;
				}

				// The ticket's table is passed together with 0 as the second argument.
				AddNewTicket(ViewModel.TicketModel.Entity,0);
			}
		}

		/// <summary>
		/// Runs the same checks as BtnAddTicket_Click, with its own wording for the Id and
		/// pending-order cases, then calls ChangeTable with no arguments.
		/// </summary>
		private void BtnChangeTable_Click(object sender, RoutedEventArgs e)
		{
			if(ChangeTable != null)
			{
				if (ViewModel.TicketModel == null)
				{
					MyMessageBox.MyStopMessage("Invalid Ticket");
					return;
				}

				if (ViewModel.TicketModel.Id < 1)
				{
					MyMessageBox.MyStopMessage("Tables can change for submitted tickets only...");
					return;
				}

				if (ViewModel.TicketModel.Orders.Count(x => x.OrderStates == enOrderState.New && x.OrderSubStates == enOrderSubState.Normal) > 0)
				{
					MyMessageBox.MyStopMessage("Submit new orders before change table.");
					return;
				}

				if (ViewModel.TicketModel.IsClosed)
				{
					MyMessageBox.MyStopMessage("Ticket is closed!\nThis ticket is not linked with a table...");
					return;
				}

				if (ViewModel.TicketModel.EntityId < 1)
				{
					MyMessageBox.MyStopMessage("This ticket is not linked with a table...");
					return;
				}

				if (ViewModel.TicketModel.Entity == null)
				{
					MyMessageBox.MyStopMessage("This ticket is not linked with a table...");
					return;
				}

				ChangeTable();
			}
		}

		private void BtnMoveOrders_Click(object sender, RoutedEventArgs e)
		{
			// With no multi-selection but one selected order, that order is wrapped in a one-item
			// collection so that single selection can be moved too.
			if (ViewModel.SelectedOrdersList1 == null && ViewModel.SelectedOrder1 != null)
				ViewModel.SelectedOrdersList1 = new ObservableCollection<Order>(new List<Order>() { ViewModel.SelectedOrder1 });

			// Returns silently when nothing is selected or there is no ticket.
			if (ViewModel.SelectedOrdersList1 == null)
				return;

			if (ViewModel.TicketModel == null)
			{
				return;

			}

			if (ViewModel.TicketModel.IsClosed)
			{
				MyMessageBox.MyStopMessage("Ticket is closed!");
				return;
			}

			// Only the counts are compared: with 3 orders and 3 selected the move is refused in
			// favour of changing the table, but with 2 selected it continues.
			if (ViewModel.OrdersList.Count() == ViewModel.SelectedOrdersList1.Count())
			{
				MyMessageBox.MyStopMessage("All orders are not allowed to move!\nPlease use change table insted...");
				return;
			}

			// Every selected order must be Submitted with sub-state Normal; one other order blocks
			// the whole move.
			if (ViewModel.SelectedOrdersList1.Count(x => x.OrderStates != enOrderState.Submitted || x.OrderSubStates != enOrderSubState.Normal) > 0)
			{
				MyMessageBox.MyStopMessage("Only submitted orders can move to another table!\nSelect only submitted orders to move...");
				return;
			}

			// MoveOrders receives a new List built from the selected collection.
			MoveOrders(ViewModel.SelectedOrdersList1.ToList());
		}
	}
}
