/*
 * A text box that stops typed or pasted text from inserting any character in a fixed list. Typing
 * is filtered by marking the preview input handled. Pasting is filtered by a handler, registered
 * in the constructor, that cancels the paste. Both paths share one check, which rejects an input
 * outright if any single character in it is listed.
 */
namespace Talrelia.Modules
{
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;


    /// <summary>
    /// Customised textbox used within the meeting module that prevents you typing or pasting any illegal
    /// SQL database names
    /// </summary>
    public class DatabaseNameTextBox : TextBox
    {
        /// <summary>
        /// List of character not allowed in SQL database objects
        /// </summary>
        private readonly char[] _illegalDatabaseNameCharacters = 
            new char[]
                    {
                        '\\', '/', ';', ':', '*', '?', '"', '<', '>', '|', '[', ']', '&', '`', '¬', '¦', '!', '£', '$', '%', '^', '\'', '@', '#', '~'
                    };
    
        /// <summary>
        /// Constructor
        /// </summary>
        public DatabaseNameTextBox()
        {
            // Registered for each instance at construction; without it a paste would skip the
            // typing filter, which sees only composed text input.
            DataObject.AddPastingHandler(this, PastingHandler);
        }

        /// <summary>
        /// Is the pasted text valid?
        /// </summary>
        public void PastingHandler(object sender, DataObjectPastingEventArgs e)
        {
            // Check for string input
            if (e.DataObject.GetDataPresent(typeof(string)))
            {
                // Check if it is ok
                string text = (string)e.DataObject.GetData(DataFormats.UnicodeText);
                // Rejects the whole pasted text rather than stripping characters, e.g. pasting
                // "Job#1" inserts nothing. Non-string data is cancelled in the else branch below.
                if (!TextBoxInput(text))
                    e.CancelCommand();
            }
            else
            {
                // Not a string, prevent pasting happening
                e.CancelCommand();
            }
        }

        /// <summary>
        /// Handle preview text input
        /// </summary>
        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            // The base runs first, then Handled is overwritten either way, so a legal character
            // always clears Handled and an illegal one always blocks it.
            base.OnPreviewTextInput(e);

            // Prevent text from being typed in if it is illegal
            e.Handled = !TextBoxInput(e.Text);
        }

        /// <summary>
        /// Validate the imnput text.
        /// </summary>
        /// <param name="input">The text to validate</param>
        /// <returns>True if valid</returns>
        private bool TextBoxInput(string input)
        {
            // Look for any of the illegal chars in _illegalDatabaseNameCharacters
            if (input.IndexOfAny(_illegalDatabaseNameCharacters) != -1)
                return false;
            // Otherwise not found
            return true;
        }
    }
}
