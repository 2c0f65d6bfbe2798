using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Talrelia.Modules.PersonRegistrationModule.Properties;

namespace Talrelia.Modules.PersonRegistrationModule
{
    /// <summary>
    /// Interaction logic for PersonEditorView.xaml
    /// </summary>
    public partial class PersonEditorView : UserControl, IPersonEditorView
    {
        private Dispatcher _uiThreadDispatcher;

        public PersonEditorView()
        {
            _uiThreadDispatcher = Dispatcher.CurrentDispatcher;
            InitializeComponent();
        }

        private bool AreAllValidNumericChars(string str)
        {
            foreach (char c in str)
            {
                if (!Char.IsNumber(c))
                    return false;
            }
            return true;
        }

        private void DataGrid_CurrentCellChanged(object sender, System.EventArgs e)
        {
            try
            {
                if (((PersonRegistrationViewModel)DataContext).PersonViewModelBeingEdited.Person.ErrorList.Count == 0)
                {
                    //If we don't have any data errors (e.g. Error could be because the edited person is missing a mandatory attribute), then we don't want
                    //to enter a grid cell for edit and display the validation errors. Start editing next cell right away
                    //ie: selected person has no error state, skip highlighting the existing data and start editing next cell
                    dataGrid.BeginEdit();
                }
                else
                {
                    if (this.dataGrid.CurrentCell == null) return;
                    if (this.dataGrid.CurrentCell.Column == null) return;
                    //The second column contains the editable TextBox, it is of type ContentPresenter
                    if (this.dataGrid.CurrentCell.Column.DisplayIndex == 1)
                    {

                        //This selects text in the TextBox in the DataGrid Cell
                        TextBox textBox = VisualTreeHelper.GetChild((ContentPresenter)this.dataGrid.Columns[this.dataGrid.CurrentCell.Column.DisplayIndex].GetCellContent(this.dataGrid.CurrentCell.Item), 0) as TextBox;
                        if (textBox != null)
                        {
                            textBox.Focus();
                            textBox.SelectAll();
                        }
                    }
                }
            }
            catch
            {
            }
        }

        private void DataGrid_PreparingCellForEdit(object sender, DataGridPreparingCellForEditEventArgs e)
        {
            //This selects text in the TextBox in the DataGrid Cell
            TextBox textBox = VisualTreeHelper.GetChild((ContentPresenter)e.EditingElement, 0) as TextBox;
            if (textBox != null)
            {
                textBox.Focus();
                textBox.SelectAll();
            }
        }
        private void DataGridIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                //Make the okButton the default button
                okButton.IsDefault = true;
                
                //Column width is set Auto, causing performance issues. Set width to zero
                //and then Auto again after layout so we get a smaller more correct
                //column size at the start of the grid update
                dataGrid.Columns[1].Width = 0;
                dataGrid.UpdateLayout();  //Cause a recalc
                dataGrid.Columns[1].Width = new DataGridLength(1, DataGridLengthUnitType.Auto);  //back to original

                _uiThreadDispatcher.BeginInvoke(new System.Action(() =>
                {
                    dataGrid.Focus();
                    
                    //Position editing on the fist name
                    for (int i = 0; i < dataGrid.Items.Count; i++)
                    {
                        if (((PersonEditorRowViewModel)dataGrid.Items[i]).Name == Properties.Resources.FirstName)
                        {
                            dataGrid.CurrentCell = new DataGridCellInfo(dataGrid.Items[i], dataGrid.Columns[1]);
                            return;
                        }
                    }
                }), null);

            }
        }
        private void DatagridLoadingRow(object sender, DataGridRowEventArgs e)
        {
            //attach a keybinding to the return key for saving the person. 
            //We do this here to get access to the row's "item" so we can pass it to the command
            KeyBinding keyBind = new KeyBinding(((PersonRegistrationViewModel)DataContext).SaveEditPersonCommand, new KeyGesture(Key.Return));
            keyBind.CommandParameter = e.Row.Item;
            e.Row.InputBindings.Add(keyBind);
        }
    }
}
