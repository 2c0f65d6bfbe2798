/*
 * Client-side call to set the home and link custom screens, together with the link menu's
 * description.
 */
using ConnectorScreenManagementAPI;

namespace ConnectorScreenManagementAPIProxy
{
    public interface IConnectorScreenManagementProxy
    {
        void SetActiveCustomScreens(string homeScreen, string linkScreen, LinkMenuDescriptionType linkMenuDescription, string linkMenuDescriptionCustomValue);
    }
}
