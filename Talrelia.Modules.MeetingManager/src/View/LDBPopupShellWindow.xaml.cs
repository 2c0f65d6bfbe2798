/*
 * Dialog that hosts a Live Database Backup plugin's control for one mirror host. The constructor
 * titles the window with the machine name and docks the plugin control into its panel. Closing the
 * window raises PopupClosedEvent so the code that opened it can react.
 */
namespace Talrelia.Modules.View
{
    using System.Windows;
    using System.Windows.Controls;
    using System.ComponentModel;

    /// <summary>
    /// Shows the LiveDatabaseBackup Monitor for a particular mirroring host in its own dialog
    /// </summary>
    public partial class LDBPopupShellWindow : Window
    {
        /// <summary>
        /// Raised when the window is closing
        /// </summary>
        public event PopupClosed PopupClosedEvent = delegate { };

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="machineName">The name of the mirror host being monitored</param>
        /// <param name="address">The FQN network path to the particular mirror DB instance</param>
        /// <param name="plugin">The LDB GUI control</param>
        public LDBPopupShellWindow(string machineName, string address, global::LiveDatabaseBackup.LiveDatabaseBackupPlugin plugin)
        {
            InitializeComponent();

            // Any exception from setting up the plugin control is shown in a message box and not
            // rethrown, so the window still constructs, possibly with an empty panel.
            try
            {
                // Add the plugin which displays the Live DB Backup monitor
                this.Title = string.Format("Live Database Backup on {0}", machineName);
                this._dockPanel.Children.Add(plugin.GetPluginControl());
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        void Window_Closing(object sender, CancelEventArgs e)
        {
            // Needs no null check: the event is initialised with an empty delegate, so it always
            // has at least one handler.
            PopupClosedEvent();
        }

        /// <summary>
        /// Delegate for signifying the event when this popup dialog closes
        /// </summary>
        public delegate void PopupClosed();
    }
}
