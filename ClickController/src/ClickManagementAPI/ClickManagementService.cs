/*
 * Exposes the click controller to remote clients as a single-instance WCF subscription service.
 * The constructor hooks each controller event to a handler that turns keypad, status, vote-mode
 * and licence data into event objects tagged with the hub UID, then publishes them through the
 * subscriber access. Receiver state lives in one ReceiverData object: status, count and training
 * updates change its fields and then republish it. The constructor also registers per-type getters
 * that build current state on demand. Most public methods pass straight through to the controller;
 * the licence methods manage files on disk and republish the licence list afterwards.
 */
using APIInterfaces;
using Talrelia.Diagnostics;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Xml.Serialization;
using ClickController;
using SubscriptionServices;
using Talrelia;

namespace ClickManagementAPI
{
    /// <summary>
    /// A simple subscription service.
    /// </summary>
    /// <remarks>
    /// Push events are sent to subscribed clients via their callback interface.
    /// </remarks>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single,
        ConcurrencyMode = ConcurrencyMode.Single)]
    public class ClickManagementService : IClickManagementSubscriptionService, IDisposable
    {
        #region Construction

        /// <summary>
        /// Registers the five event payload types with KnownTypesProvider; it is static and needs
        /// no service instance.
        /// </summary>
        public static void RegisterKnownTypes()
        {
            KnownTypesProvider.RegisterKnownType(typeof(KeypadData));
            KnownTypesProvider.RegisterKnownType(typeof(ReceiverData));
            KnownTypesProvider.RegisterKnownType(typeof(VoteMode));
            KnownTypesProvider.RegisterKnownType(typeof(ReceiverFileLicenseDataEvent));
            KnownTypesProvider.RegisterKnownType(typeof(ReceiverFileLicenseData));
        }

        public ClickManagementService(IHubUID uidProvider, ClickController.ClickController clickController, IModeController modeController)
        {
            // The hub UID is read once and stamped onto each ReceiverData, KeypadData, VoteMode
            // and licence-list event this service creates.
            _hubUid = uidProvider.GetHubUID();
            _receiverData = new ReceiverData(_hubUid);
            // The training index starts at 1 until StartTraining or a TrainingIndexChanged event
            // overwrites it.
            _receiverData.TrainingIndex = 1;
            _modeController = modeController;

            _clickController = clickController;
            _clickController.BaseStationStatusChanged += BaseStationStatusChanged;
            _clickController.KeypadDataReceived += KeypadDataReceived;
            _clickController.KeypadAlertReceived += KeypadAlertReceived;
            _clickController.VoteModeChanged += VoteModeChanged;
            _clickController.KeypadCountChanged += KeypadCountChanged;
            _clickController.ReceiverLicenseFilesChanged += ReceiverLicenseFilesChanged;
            _clickController.KeypadTrained += KeypadTrained;
            _clickController.TrainingIndexChanged += TrainingIndexChanged;
            _subscriberAccess = new SubscriberAccess();
            // Each event type's full name is paired with a getter that builds that type's current
            // state when asked.
            _subscriberAccess.RegisterGetForType(typeof(ReceiverFileLicenseDataEvent).FullName, () => { return GetAllLicenseFiles(); });
            _subscriberAccess.RegisterGetForType(typeof(ReceiverData).FullName, () => { return GetReceiverData(); });
            // This getter does not return one event: it publishes one KeypadData for each keypad
            // the controller knows of and then returns null.
            _subscriberAccess.RegisterGetForType(typeof(KeypadData).FullName, () =>
            {
                foreach (var kd in GetFullKeypadDataList())
                {
                    _subscriberAccess.Publish(kd);
                }
                return null;
            });
            _subscriberAccess.RegisterGetForType(typeof(VoteMode).FullName, () => { return GetCurrentVoteMode(); });
        }

        void TrainingIndexChanged(object sender, EventArgs<uint> e)
        {
            // The shared receiver state is updated first, then the whole ReceiverData is
            // republished, not just the index.
            _receiverData.TrainingIndex = e.Payload;
            _subscriberAccess.Publish(GetReceiverData());
        }

        void KeypadTrained(object sender, EventArgs<TalreliaClickKeypad> e)
        {
            _subscriberAccess.Publish(ToKeypadData(e.Payload));
        }

        #endregion

        #region IClickManagementSubscriptionService implementation

        public List<EventBase> Subscribe(List<string> eventTypes, string subscriberName)
        {
            // Delegates entirely to the subscriber access, which holds the getters registered in
            // the constructor.
            return _subscriberAccess.Subscribe(eventTypes, subscriberName);
        }

        #endregion

        #region Implementation

        /// <summary>
        /// Builds a new licence-list event from the controller's current licence files; an empty
        /// controller list gives an event with an empty Data list.
        /// </summary>
        private ReceiverFileLicenseDataEvent GetAllLicenseFiles()
        {
            return new ReceiverFileLicenseDataEvent(_hubUid)
            {
                Data = _clickController.GetAllLicenseFiles().ConvertAll<ReceiverFileLicenseData>(e => ToReceiverFileLicenseData(e))
            };
        }

        private List<KeypadData> GetFullKeypadDataList()
        {
            List<KeypadData> keypadDataList = new List<KeypadData>();
            var keypads = _clickController.GetKeypads();
            // Only the Values of the controller's keypad collection are converted, in that
            // collection's enumeration order.
            foreach (var k in keypads.Values)
            {
                keypadDataList.Add(ToKeypadData(k));
            }
            return keypadDataList;
        }

        public void Dispose()
        {
            // Releases only the subscriber access.
            _subscriberAccess.Dispose();
        }
        #region For testing framework
        /// <summary>
        /// The body is empty, so a call changes no service state.
        /// </summary>
        public void KeepAlive()
        {
        }
        #endregion

        private void ReceiverLicenseFilesChanged(object sender, EventArgs<List<ReceiverFileLicense>> e)
        {
            // The payload list is ignored, and the licence list is rebuilt from the controller
            // instead.
            _subscriberAccess.Publish(GetAllLicenseFiles());
        }

        /// <summary>
        /// Copies status fields into the shared ReceiverData, leaving DeviceCount, TrainingMode and
        /// TrainingIndex unchanged, then republishes it.
        /// </summary>
        private void BaseStationStatusChanged(object sender, EventArgs<BaseStationStatus> e)
        {
            // Present is true only for Connected; Initialising, Error, InvalidVersion and every
            // other status count as absent.
            _receiverData.Present = e.Payload.Status == BaseStationStatus.StatusEnum.Connected;
            _receiverData.IsLicensed = e.Payload.IsLicensed;
            _receiverData.LicensedHandsetLimit = e.Payload.LicensedHandsetLimit;
            // Dongle maps to Dongle and any other value to File; below, Dynamic maps to Dynamic
            // and anything else to Static.
            _receiverData.LicenseType = e.Payload.LicenseType == BaseStationStatus.LicenseTypeEnum.Dongle ? ReceiverData.ReceiverLicenseType.Dongle : ReceiverData.ReceiverLicenseType.File;
            _receiverData.Id = e.Payload.Id;
            _receiverData.AddressingMode = e.Payload.AddressingMode == BaseStationStatus.ReceiverAddressingMode.Dynamic ? ReceiverData.ReceiverAddressingMode.Dynamic : ReceiverData.ReceiverAddressingMode.Static;
            _receiverData.Channel = e.Payload.Channel;
            _receiverData.RemainingDays = e.Payload.RemainingDays;

            _subscriberAccess.Publish(GetReceiverData());
        }

        private void KeypadCountChanged(object sender, EventArgs<uint> e)
        {
            _receiverData.DeviceCount = e.Payload;
            _subscriberAccess.Publish(GetReceiverData());
        }

        /// <summary>
        /// Returns the field itself rather than a copy, and the handlers change this same object's
        /// fields before each publish.
        /// </summary>
        private ReceiverData GetReceiverData()
        {
            return _receiverData;
        }

        private VoteMode GetCurrentVoteMode()
        {
            // Reads the controller's multi-digit flag at call time, whereas VoteModeChanged uses
            // the event payload.
            return new VoteMode(_hubUid)
            {
                IsMultiDigit = _clickController.IsVoteMultiDigit
            };
        }

        private void KeypadDataReceived(object sender, EventArgs<List<TalreliaClickKeypad>> keypads)
        {
            // Each keypad in the batch is published as its own event; an empty batch publishes
            // nothing.
            foreach (var k in keypads.Payload)
            {
                _subscriberAccess.Publish(ToKeypadData(k));
            }
        }

        private void KeypadAlertReceived(object sender, EventArgs<TalreliaClickKeypad> keypad)
        {
            _subscriberAccess.Publish(ToKeypadData(keypad.Payload));
        }

        private void VoteModeChanged(object sender, EventArgs<bool> isMultiDigit)
        {
            _subscriberAccess.Publish(new VoteMode(_hubUid) { IsMultiDigit = isMultiDigit.Payload });
        }

        /// <summary>
        /// Copies keypad fields one to one, except the serial number, which is formatted as
        /// uppercase hexadecimal (255 becomes "FF"); the alignment of 0 adds no padding.
        /// </summary>
        private KeypadData ToKeypadData(TalreliaClickKeypad k)
        {
            return new KeypadData(_hubUid)
            {
                Channel = k.Channel,
                UID = String.Format("{0, 0:X}", k.SerialNumber),
                Index = k.KeypadId,
                QuestionNumber = k.QuestionNumber,
                Response = k.Response,
                Type = k.KeypadType,
                BatteryLevel = k.BatteryLevel,
                Version = k.Version,
                VoteTimer = k.TimeStamp,
                Alert = k.Alert
            };
        }

        private ReceiverFileLicenseData ToReceiverFileLicenseData(ReceiverFileLicense l)
        {
            return new ReceiverFileLicenseData()
            {
                Id = l.ReceiverUID,
                LicensedHandsetLimit = l.MaxNumHandsets,
                FromDateTime = l.FromDateTime,
                ToDateTime = l.ToDateTime
            };
        }

        /// <summary>
        /// Returns true once the scan finishes, even if no file matched. Any exception, including
        /// one from parsing a single file, stops the scan, is logged, and returns false without
        /// republishing.
        /// </summary>
        public bool DeleteReceverLicense(string receiverUID, DateTime fromDateTime, DateTime toDateTime)
        {
            try
            {
                // A receiver UID is part of a file name: it may not carry path parts or wildcards
                if (receiverUID != null && receiverUID.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                {
                    Log.Info("Invalid receiver UID for license deletion: " + receiverUID);
                    return false;
                }

                // Find license file using time and ReceiverUID
                DirectoryInfo directory = new DirectoryInfo(Path.Combine(Talrelia.Utils.GetTalreliaSharedDocumentsDirectory("TALRELIA"), "Licences"));
                // The pattern matches any file whose name contains the UID. Each candidate is then
                // parsed and deleted only when its UID, start time and end time all equal the
                // arguments.
                FileInfo[] filesInDir = directory.GetFiles("*" + receiverUID + "*");
                for (int i = 0; i < filesInDir.Count(); i++)
                {
                    ReceiverFileLicense license = ReceiverFileLicense.GetLicenseFromFile(filesInDir[i].FullName, null);
                    if ((license.ReceiverUID == receiverUID) && (license.FromDateTime == fromDateTime) && (license.ToDateTime == toDateTime))
                    {
                        filesInDir[i].Delete();
                    }
                }

                // Notify
                _subscriberAccess.Publish(GetAllLicenseFiles());
                return true;
            }
            catch (Exception e)
            {
                Log.Info("Exception deleting license for receiver " + receiverUID + " : " + e);
                return false;
            }
        }

        /// <summary>
        /// Succeeded stays false unless the uploaded bytes parse as a licensed file; the parser's
        /// Message is returned whenever parsing completes.
        /// </summary>
        public ReceiverLicenseInstallInfo InstallReceiverLicense(byte[] file, string filename)
        {
            ReceiverLicenseInstallInfo info = new ReceiverLicenseInstallInfo()
            {
                Succeeded = false
            };

            try
            {
                // The licence parser takes a file path, so the uploaded bytes are first written to
                // a temp file.
                string tempFile = System.IO.Path.GetTempFileName();
                System.IO.File.WriteAllBytes(tempFile, file);

                // Validity is judged against the date and time returned by CurrentDateTime.
                CurrentDateTime cdt = CurrentDateTime.GetCurrentDateTime();
                var licence = ReceiverFileLicense.GetLicenseFromFile(tempFile, cdt);
                info.Message = licence.Message;
                if (licence.IsLicensed)
                {
                    // Save license to licenses directory - overwrite if file exists
                    try
                    {
                        // GetFileName keeps only the last segment of the client's file name, so
                        // "dir/x.lic" becomes "x.lic" inside the licences directory.
                        string licensePath = System.IO.Path.Combine(ReceiverFileLicense.LicensesDirectory, System.IO.Path.GetFileName(filename));
                        // Any existing file with that name is deleted first, because File.Move
                        // throws when the destination exists.
                        if (System.IO.File.Exists(licensePath))
                        {
                            System.IO.File.Delete(licensePath);
                        }
                        System.IO.File.Move(tempFile, licensePath);
                    }
                    catch (Exception e1)
                    {
                        // A failed move is only logged here; it does not prevent the success
                        // fields and the republish below.
                        Log.Info("InstallReceiverLicense : Duplicate licence file: ", e1.ToString());
                    }
                    info.Succeeded = true;
                    info.ReceiverUID = licence.ReceiverUID;
                    info.NumHandsets = licence.MaxNumHandsets;

                    _subscriberAccess.Publish(GetAllLicenseFiles());
                }
            }
            catch (Exception e)
            {
                Log.Info("Exception during InstallReceiverLicense : " + e);
            }

            return info;
        }

        public void ResetDeviceList()
        {
            _clickController.ResetDeviceList();
        }

        public void ResetDeviceResponses()
        {
            _clickController.ResetDeviceResponses();
        }

        public void ConfigureReceiver(bool isDynamic, int channel)
        {
            _clickController.ConfigureBaseStation(isDynamic, channel);
        }

        public APIMethodInvocationResult RequestOpenModalVote(bool isMultiDigit)
        {
            Log.Info("RequestOpenModalVote");
            // The controller begins the question before the mode request, whatever the mode
            // controller then returns.
            _clickController.BeginQuestion(isMultiDigit, false);
            return new APIMethodInvocationResult(_modeController.RequestMode(Feature.MultiChoiceVote));
        }
        #region Training
        public bool StartTraining(int channel, int startIndex)
        {
            // The index is stored before the controller is asked, so the published ReceiverData
            // carries startIndex even if training fails to start; TrainingMode mirrors the
            // controller's result.
            _receiverData.TrainingIndex = (uint)startIndex;
            _receiverData.TrainingMode = _clickController.StartTraining(channel, startIndex);
            _subscriberAccess.Publish(GetReceiverData());
            return _receiverData.TrainingMode;
        }

        public bool StopTraining()
        {
            // When the controller reports a successful stop, TrainingMode becomes false and the
            // method returns true; on failure TrainingMode is set to true and the method returns
            // false.
            _receiverData.TrainingMode = !_clickController.StopTraining();
            _subscriberAccess.Publish(GetReceiverData());
            return !_receiverData.TrainingMode;
        }
        #endregion

        #region IndexRange
        public uint GetMaxIndexNumberToPoll()
        {
            return _clickController.GetMaxIndexNumberToPoll();
        }

        public uint GetMinIndexNumberToPoll()
        {
            return _clickController.GetMinIndexNumberToPoll();
        }

        /// <summary>
        /// No bounds are checked here; the values are forwarded as given, even if min exceeds max.
        /// </summary>
        public void SetIndexRangeToPoll(uint minIndexNumberToPoll, uint maxIndexNumberToPoll)
        {
            _clickController.SetIndexRangeToPoll(minIndexNumberToPoll, maxIndexNumberToPoll);
        }
        #endregion
        #endregion

        #region Members

        /// <summary>
        /// Set once in the constructor; the single-instance, single-concurrency behaviour means one
        /// object serves every client, one call at a time.
        /// </summary>
        string _hubUid;
        ISubscriberAccess _subscriberAccess;
        ClickController.ClickController _clickController;
        /// <summary>
        /// The one receiver-state object that the status, count and training paths all modify.
        /// </summary>
        ReceiverData _receiverData;
        IModeController _modeController;

        #endregion
    }
}
