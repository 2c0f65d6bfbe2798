/*
 * Declares the contracts binding the registration screen's views to their view models. Each view
 * holds a settable ViewModel that points back to a view model exposing its View, so the pair is
 * wired after both are resolved. Confirmation dialogs are asked of the view and answered with a
 * MessageBoxResult.
 */
using System.Collections.ObjectModel;
using System.Windows;
using Microsoft.Practices.Composite.Presentation.Events;
using Talrelia.CALExtensions;

namespace Talrelia.Modules.PersonRegistrationModule
{
    /// <summary>
    /// Raised with the editor view model of a person who has been added.
    /// </summary>
    public delegate void PersonAddedEventHandler(PersonEditorViewModel person);

    /// <summary>
    /// A Prism event whose payload is an untyped object.
    /// </summary>
    public class PersonBeingEditedChangedEvent : CompositePresentationEvent<object>
    {
    }

    public interface IPersonRegistrationViewModel
    {
        /// <summary>
        /// Supplies the menu content that the module binds into the registration menu region.
        /// </summary>
        ObservableCollection<MenuComponent> MenuItems { get; }
        ObservableCollection<ColumnState> Columns { get; }
        IPersonRegistrationView View { get; }
        string ProgressText { get; set; }
        string ProgressSubText { get; set; }
        int UpdatePersonTransactionNumber { get; set; }

        event PersonAddedEventHandler PersonAdded;
    }

    public interface IPersonRegistrationView
    {
        IPersonRegistrationViewModel ViewModel { get; set; }
        /// <summary>
        /// Asks the user to confirm deleting count people and returns the button they chose.
        /// </summary>
        MessageBoxResult ConfirmDeletePerson(int count);
        MessageBoxResult ConfirmAction(string message);
    }

    public interface IPersonEditorViewModel
    {
    }

    public interface IPersonEditorView
    {
    }

    public interface IAttributeSettingsRowViewModel
    {
        string Name { get; }
        bool Mandatory { get; }
        bool CanSelfRegister { get; }
    }

    public interface ISmartcardMessageViewModel
    {
        ISmartcardMessageView View { get; }
    }

    public interface ISmartcardMessageView
    {
        ISmartcardMessageViewModel ViewModel { get; set; }
    }

    public class SmartcardMessageInfo
    {
        /// <summary>
        /// Names the kinds of smartcard message that can be shown.
        /// </summary>
        public enum MessageType
        {
            Insert,
            Success,
            Error,
            AlreadyIssued,
            DetailsMissing,
            ServicesError
        }
    }
}
