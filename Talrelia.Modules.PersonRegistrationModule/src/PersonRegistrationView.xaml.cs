using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Windows.Controls.Primitives;
using Talrelia.Data;
using System.Collections.ObjectModel;
using Talrelia.Modules.PersonRegistrationModule.Properties;
using System.Windows.Threading;

namespace Talrelia.Modules.PersonRegistrationModule
{
	/// <summary>
	/// Interaction logic for PersonRegistrationView.xaml
	/// </summary>
	public partial class PersonRegistrationView : UserControl, IPersonRegistrationView
	{
		public PersonRegistrationView()
		{
			InitializeComponent();

			//bind help command
			CommandBinding cb = new CommandBinding(ApplicationCommands.Help);
			cb.Executed += new ExecutedRoutedEventHandler(Help_Executed);
			this.CommandBindings.Add(cb);

			//Wire up the Columns Collection event for synchronising the grid columns with the viewmodel ColumnState Collection
			registerGrid.Sorting += OnRegisterGridSorting;
		}

		#region IPersonRegistrationView Members

		public IPersonRegistrationViewModel ViewModel
		{
			get
			{
				return this.DataContext as IPersonRegistrationViewModel;
			}
			set
			{
				this.DataContext = value;

				//Wire up the registered persons collection event for scrolling to a new registered person
				ViewModel.PersonAdded += OnPersonAdded;
			}
		}

		public MessageBoxResult ConfirmDeletePerson(int count)
		{
			string action = Properties.Resources.DeleteAreYouSure;
			if (count == 1)
			{
				action = Properties.Resources.DeleteAreYouSureSingular;
			}
			return MessageBox.Show(Application.Current.MainWindow, String.Format(action, count), Properties.Resources.RegistrationModuleTitle, MessageBoxButton.YesNo, MessageBoxImage.Question);
		}

		public MessageBoxResult ConfirmAction(string message)
		{
			return MessageBox.Show(Application.Current.MainWindow, message, Properties.Resources.RegistrationModuleTitle, MessageBoxButton.YesNo, MessageBoxImage.Question);
		}

		#endregion

		/// <summary>
		/// Ensure current selection is kept in sync with viewmodel collection of selected people
		/// When data grid becomes enabled again, set currently selected people as the data grid selected items.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		public void DataGridIsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			PersonRegistrationViewModel vm = this.DataContext as PersonRegistrationViewModel;

			if ((bool)e.NewValue)//isenabled
			{
				registerGrid.BatchingUpdates = true;

				vm.CurrentlySelectedPeople.ForEach(p => registerGrid.SelectedItems.Add(p));

				registerGrid.BatchingUpdates = false;
				vm.CurrentlySelectedPeople.Clear();

			}
			else
			{
				//Disabled
				//if no people selected, don't add anything. we want to restore selection from this list later, so preserve it.
				if (vm.CurrentlySelectedPeople.Count == 0)
				{
					foreach (object p in registerGrid.SelectedItems)
					{
						vm.CurrentlySelectedPeople.Add(p as PersonEditorViewModel);
					}
				}
			}
		}
		public void DataGridMouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			IInputElement element = e.MouseDevice.DirectlyOver;
			if (element != null && element is FrameworkElement && ((FrameworkElement)element).Parent is DataGridCell)
			{
				DataGrid grid = sender as DataGrid;
				if (grid != null && grid.SelectedItems != null && grid.SelectedItems.Count == 1)
				{
					PersonRegistrationViewModel vm = this.DataContext as PersonRegistrationViewModel;
					if (vm != null && vm.CanExecuteEditPersonCommand(null)) vm.ExecuteEditPersonCommand(null);
				}
			}
		}

		#region Private Event Handlers
		void Window_Loaded(object sender, RoutedEventArgs e)
		{
			BindColumns();
			ViewModel.Columns.CollectionChanged += Columns_CollectionChanged;
		}

		void OnRegisterGridSorting(object sender, DataGridSortingEventArgs e)
		{
			PersonRegistrationViewModel vm = this.DataContext as PersonRegistrationViewModel;
			if (vm != null) vm.SetSortColumn(e.Column.Header.ToString());
			e.Handled = true;
		}


		void DataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			PersonRegistrationViewModel vm = this.DataContext as PersonRegistrationViewModel;

			if (vm != null && e.OriginalSource is TextBlock)
			{
				vm.EditPersonCommand.Execute(null);
			}
		}

		void Columns_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			//Synchronise the grid columns with the viewmodel ColumnState Collection
			BindColumns();
		}

		#region BindColumns
		/// <summary>
		/// Repopulates the registration Datagrid with the DataColumn and Visibility settings from viewmodel.Columns
		/// </summary>
		private void BindColumns()
		{
			registerGrid.Columns.Clear();
			foreach (ColumnState state in ViewModel.Columns)
			{
				//Default column, fixed
				DataGridTextColumn column = new DataGridTextColumn();
				column.Header = state.Name;
				column.Visibility = state.Visible ? Visibility.Visible : Visibility.Collapsed;
				column.Binding = new Binding();
				column.SortDirection = state.SortDirection;
				string fixedColumnBinding;
				if (PersonRegistrationViewModel.ColumnBindingLookup.TryGetValue((string)column.Header, out fixedColumnBinding))
				{
					((Binding)column.Binding).Path = new PropertyPath(fixedColumnBinding);
				}
				else
				{
					((Binding)column.Binding).Path = new PropertyPath("DynamicColumnData");
					((Binding)column.Binding).Converter = new ColumnStateSelector();
					((Binding)column.Binding).ConverterParameter = state.Name;
				}
				state.PropertyChanged -= OnColumnPropertyChanged;
				state.PropertyChanged += OnColumnPropertyChanged;
				registerGrid.Columns.Add(column);
			}
		}

		/// <summary>
		/// Handler for when the collumn visibility in the View Model is changed.
		/// Uppdates the view to reflect the ViewModel state.
		/// </summary>
		/// <param name="sender">ColumnState that owns the property changed</param>
		/// <param name="e">property changed event args</param>
		private void OnColumnPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			ColumnState state = sender as ColumnState;
			if (state != null)
			{
				foreach (DataGridColumn column in registerGrid.Columns)
				{
					if (column.Header.ToString() == state.Name)
					{
						if (e.PropertyName == "Visible")
						{
							column.Visibility = state.Visible ? Visibility.Visible : Visibility.Collapsed;
							return;
						}
						else if (e.PropertyName == "SortDirection")
						{
							column.SortDirection = state.SortDirection;
							return;
						}
					}
				}
			}
		}
		#endregion

		private void Help_Executed(object sender, ExecutedRoutedEventArgs e)
		{
		}

		/// <summary>
		/// Close all popups when the usercontrol becomes visible. In particular the smartcard popup
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void UserControlIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if ((bool)e.NewValue)
			{
				PersonRegistrationViewModel vm = this.DataContext as PersonRegistrationViewModel;
				vm.HideAllPopups();
			}
		}

		/// <summary>
		/// Picks up events on new people being registered and scrolls the data grid to the most recently added person
		/// </summary>
		/// <param name="e"></param>
		void OnPersonAdded(PersonEditorViewModel e)
		{
			this.registerGrid.ScrollIntoView(e, null);
		}
		#endregion

		#region EventHandlers

		void DataGridTargetUpdated(object sender, DataTransferEventArgs e)
		{
		}
		#endregion
	}

	#region SelectableDataGrid
	/// <summary>
	/// This was implemented to reduce sluggish performance when selecting people.  To ensure that the list
	/// of selected people is synchronised when updates are made firstly by databinding, the individual person's IsSelected property is set
	/// but we don't set the people's IsSelected property on a fresh selectionchanged, due to the intense operations that causes.  Therefore
	/// we queue up the selection/deselection changes, and apply them ourself to the individual people's IsSelected property.
	/// </summary>
	public class SelectableDataGrid : DataGrid
	{
		List<PersonEditorViewModel> _toadd = new List<PersonEditorViewModel>();
		List<PersonEditorViewModel> _toremove = new List<PersonEditorViewModel>();

		bool _batchingUpdates;

		public bool BatchingUpdates
		{
			set
			{
				_batchingUpdates = value;
				if (_batchingUpdates)
				{
					//throw away anything that has been queued
					_toadd.Clear();
					_toremove.Clear();
				}
				else
				{
					//Flush queue
					Dequeue();
					_toadd.Clear();
					_toremove.Clear();
				}
			}
		}

		protected override void OnSelectionChanged(SelectionChangedEventArgs e)
		{
			base.OnSelectionChanged(e);
			Enqueue(e);
			if (!_batchingUpdates)
			{
				Dequeue();
				_toadd.Clear();
				_toremove.Clear();
			}
		}

		private void Enqueue(SelectionChangedEventArgs e)
		{
			foreach (object o in e.AddedItems) _toadd.Add(o as PersonEditorViewModel);
			foreach (object o in e.RemovedItems) _toremove.Add(o as PersonEditorViewModel);
		}

		private void Dequeue()
		{
			foreach (PersonEditorViewModel p in _toadd) p.SetSelectedPropertyWithoutTriggeringOnPropChanged(true);
			foreach (PersonEditorViewModel p in _toremove) p.SetSelectedPropertyWithoutTriggeringOnPropChanged(false);

			if (_toadd.Count == 1) ScrollIntoView(_toadd[0], null);

			PersonRegistrationViewModel vm = this.DataContext as PersonRegistrationViewModel;
			vm.UpdateButtonState();
		}
	}
	#endregion
}
