/*
 * Pairs an AlarmState value with its display text, like the identification mode pair, but its
 * constructor takes the mode first. Neither property raises change notifications, so later edits
 * are not seen by existing bindings.
 */
using Microsoft.Practices.Composite.Presentation.Commands;
using ConnectorManagementAPI;

namespace Talrelia.SystemManager.HandsetManager
{
    public class AlarmModeDescription
    {
        private AlarmState _mode;
        private string _description = string.Empty;

        public AlarmModeDescription(AlarmState mode, string description)
        {
            _mode = mode;
            _description = description;
        }

        public AlarmState Mode
        {
            get { return _mode; }
            set { _mode = value; }
        }

        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }
    }
}
