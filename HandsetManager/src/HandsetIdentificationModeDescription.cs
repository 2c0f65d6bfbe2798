/*
 * Pairs an IdentificationMode value with its display text, so a list of these can back a selection
 * control that shows the text and yields the mode. Neither property raises change notifications,
 * so later edits do not refresh existing bindings.
 */
using Microsoft.Practices.Composite.Presentation.Commands;
using ConnectorManagementAPI;

namespace Talrelia.SystemManager.HandsetManager
{
    public class HandsetIdentificationModeDescription
    {
        private IdentificationMode _mode;
        private string _description = string.Empty;

        public HandsetIdentificationModeDescription(IdentificationMode mode, string description)
        {
            _description = description;
            _mode = mode;
        }

        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }

        public IdentificationMode Mode
        {
            get { return _mode; }
            set { _mode = value; }
        }
    }
}
