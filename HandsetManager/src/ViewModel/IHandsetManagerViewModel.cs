/*
 * Central view model for the handset manager. It exposes the main view, advanced and simple
 * handset and base-station views, and a satellites view. It takes focus notifications and accepts
 * network ID, radio sequence and reindex requests, each addressed to a base station by its UID.
 */
using Talrelia.CALExtensions;
using Talrelia.SystemManager.HandsetManager.View;

namespace Talrelia.SystemManager.HandsetManager.ViewModel
{
    public interface IHandsetManagerViewModel : IMenuModel
    {
        IHandsetManagerView View { get; }
        IHandsetsView HandsetsViewAdvanced { get; }
        IHandsetsView HandsetsViewSimple { get; }
        IBaseStationsView BaseStationsViewAdvanced { get; }
        IBaseStationsView BaseStationsViewSimple { get; }
        ISatellitesView  SatellitesView {get;}
        void BaseStationsGotFocus();
        void HandsetsGotFocus();
        void RequestChangeNetworkID(uint basestationUID, int networkID);
        void RequestChangeRadioSequence(uint basestationUID, int radioSequence);
        void RequestReindex(uint basestationUID, int startIndex);
    }
}
