/*
 * Sends requests to the audio action service through the inherited proxy methods and discards
 * every event the service pushes back. It registers itself as the callback instance and gives each
 * event method an empty body.
 */
using System.Collections.Generic;

namespace Talrelia.Services
{
    public class AudioActionServiceSendOnlyProxy : AudioActionServiceProxy, 
        IAudioActionServiceEvents,
        IServiceStatusEvents
    {
        /// <summary>
        /// A constructor initializer cannot refer to this, so the base's parameterless constructor
        /// runs first. Initialize then wires this object in as the callback receiver with the given
        /// endpoint configuration, and no remote address is appended.
        /// </summary>
        public AudioActionServiceSendOnlyProxy(string endpointConfigurationName)
        {
            base.Initialize(this, endpointConfigurationName);
        }

        /// <summary>
        /// Each event handler below is empty, so status, session, microphone and queue events
        /// arriving here have no effect.
        /// </summary>
        public void ServiceStatusChanged(AudioActionServiceStatus status)
        {
        }

        public void AudioActionStarted(Talrelia.Data.AudioAction action)
        {
        }

        public void AudioActionStopped(int actionId)
        {
        }

        public void MicrophoneQueueCleared(int actionId)
        {
        }



        public void MicrophoneOpened(Talrelia.Data.AudioUsage audioUsage)
        {
        }

        public void MicrophoneClosed(Talrelia.Data.AudioUsage audioUsage)
        {
        }

        /// <summary>
        /// Also satisfies IServiceStatusEvents, so initialisation status changes are dropped in the
        /// same way.
        /// </summary>
        public void ServiceInitialisationStatusChanged(ServiceInitialisationStatus status, string serviceName)
        {
        }

        public void MicrophoneQueueAdded(List<Talrelia.Data.AudioUsage> audioUsages)
        {
        }

        public void MicrophoneQueueRemoved(List<Talrelia.Data.AudioUsage> audioUsages)
        {
        }

        public void MicrophoneQueueIdentityAvailabilityChanged(List<Talrelia.Data.AudioUsage> audioUsages)
        {
        }

        public void PreviousSpeakerIdentityAvailabilityChanged(List<Talrelia.Data.AudioUsage> audioUsages)
        {
        }

        public void AudioSessionStarted(Talrelia.Data.Session session)
        {
        }

        public void AudioSessionStopped()
        {
        }

        public void CurrentSpeakerPersonDetailsUpdated(Talrelia.Data.AudioUsage audioUsage)
        {
        }

        public void MicrophoneQueuePersonDetailsUpdated(List<Talrelia.Data.AudioUsage> audioUsages)
        {
        }

        public void PreviousSpeakersPersonDetailsUpdated(List<Talrelia.Data.AudioUsage> audioUsages)
        {
        }

        public void MicrophoneQueueLinesUpdated(List<string> queueLines)
        {
        }
    }
}
