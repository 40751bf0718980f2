/*
 * Drives a Jabra headset through the SDK device service for the HeadSet base class. Most Act
 * overrides queue their work on the thread pool through ActAsync and report a completion or Error
 * event when it ends. SDK callbacks add direct-connected devices to a lock-guarded list and remove
 * them again. The target device is picked from that list by matching the vid and pid last given to
 * ActDeviceChanged. Call actions send hook, ringer and mute to that target and cache the values in
 * isOffHook and isMuteOn; button presses from the target update the same fields and raise hook or
 * mute change events. Devices are only reported after ActInitialize creates the service, and
 * ActComplete resets every listed device and disposes it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using JabraSDK;

namespace HeadSets.Jabra
{
    public class JabraHeadSet : HeadSet
    {
        /// <summary>
        /// The assembly name, used as the tag for logging, for HeadSetConfig.Write and for the
        /// vendor id EnumParamInfo.
        /// </summary>
        internal static readonly string Tag = Assembly.GetExecutingAssembly().GetName().Name;

        private const string ClientID = "YOUR_CLIENT_ID";
        /// <summary>
        /// SetPhoneStatus and SetMuteStatus log an exception with this HResult as an invalid device
        /// instead of letting it propagate.
        /// </summary>
        private const int DeviceInvalidHResult = -2146233088;

        /// <summary>
        /// Holds the devices accepted by DeviceAdded. It is read and written only inside
        /// deviceLock, because SDK callbacks and thread-pool tasks both reach it.
        /// </summary>
        private readonly List<IDevice> availableDevices = new List<IDevice>();
        /// <summary>
        /// Static, so all instances share one lock although each instance has its own list.
        /// </summary>
        private static readonly object deviceLock = new object();
        /// <summary>
        /// The last hook state sent to the device or reported by its buttons; the Set helpers and
        /// TranslatedButtonInput both write it.
        /// </summary>
        private bool isOffHook = false;
        private bool isMuteOn = false;
        /// <summary>
        /// Upper-case ids of the wanted device. ActDeviceChanged sets them, ActComplete clears
        /// them, and GetTargetDevice compares each device's parsed path against them.
        /// </summary>
        private string targetVid = string.Empty;
        private string targetPid = string.Empty;
        private IServiceFactory serviceFactory;
        private IDeviceService deviceService;
        /// <summary>
        /// Configurable list of headset vendor ids, with one default entry; HeadSetConfig.Load
        /// refreshes it on each initialize.
        /// </summary>
        private EnumParamInfo JabraVID = new EnumParamInfo("JabraVIDCount", 1, @"", "JabraVID{0}", new Dictionary<int, string> { { 1, "0B0E" } }, Tag);

        /// <summary>
        /// Yields the configured vendor id strings, or an empty sequence when EnumValues is null.
        /// </summary>
        public override IEnumerable<string> HeadSetVids => JabraVID.EnumValues?.Select(item => item.Value) ?? Array.Empty<string>();

        public JabraHeadSet()
        {
        }

        /// <summary>
        /// Returns 0 at once. The SDK setup runs on a pool thread, and its outcome arrives later as
        /// OpenCompleted or Error.
        /// </summary>
        protected override int ActInitialize()
        {
            Logging.WriteTrace(Tag, nameof(ActInitialize));
            ActAsync(HeadSetEventType.OpenCompleted, ErrorCode.JabraInitializingSdkError, () =>
            {
                isOffHook = false;
                isMuteOn = false;

                HeadSetConfig.Load(ref JabraVID);
                HeadSetConfig.Write(Tag);

                // The service is built once per open. A repeated ActInitialize without ActComplete
                // keeps the existing service, so its handlers are not attached twice.
                if (serviceFactory == null)
                {
                    serviceFactory = new ServiceFactory();
                    deviceService = serviceFactory.CreateDeviceService(ClientID);
                    deviceService.DeviceAdded += DeviceAdded;
                    deviceService.DeviceRemoved += DeviceRemoved;
                    deviceService.TranslatedButtonInput += TranslatedButtonInput;
                }
                return true;
            });

            return 0;
        }

        /// <summary>
        /// Returns 0 at once. Later it resets mute and hook on each listed device, empties the list
        /// and drops the service and factory, so the next ActInitialize builds new ones.
        /// </summary>
        protected override int ActComplete()
        {
            Logging.WriteTrace(Tag, nameof(ActComplete));
            ActAsync(HeadSetEventType.CloseCompleted, ErrorCode.JabraCommandError, () =>
            {
                targetVid = string.Empty;
                targetPid = string.Empty;

                // The reset runs under the lock so DeviceRemoved cannot change the list while it
                // is being enumerated.
                lock (deviceLock)
                {
                    foreach (var device in availableDevices)
                    {
                        SetMuteStatus(device, HeadSetMuteStatus.MuteOff);
                        SetPhoneStatus(device, HeadSetPhoneStatus.HookOff);
                    }
                    availableDevices.Clear();
                }
                deviceService?.Dispose();
                deviceService = null;
                serviceFactory = null;
                return true;
            });

            return 0;
        }

        /// <summary>
        /// Unlike the other actions, this runs synchronously. It re-sends the base class's current
        /// phone and mute status to the newly chosen device, and returns -1 and raises Error if
        /// that throws.
        /// </summary>
        protected override int ActDeviceChanged(string vid, string pid)
        {
            Logging.WriteTrace(Tag, nameof(ActDeviceChanged));
            try
            {
                // Upper-casing matches what GetVidPid produces, so an input of "0b0e" still finds
                // a device whose path contains "VID_0B0E".
                targetVid = vid?.ToUpper(CultureInfo.InvariantCulture) ?? string.Empty;
                targetPid = pid?.ToUpper(CultureInfo.InvariantCulture) ?? string.Empty;

                // If no device matches, target is null and the Set helpers only update the cached
                // flags.
                var target = GetTargetDevice();
                SetPhoneStatus(target, HeadSetPhoneStatus);
                SetMuteStatus(target, HeadSetMuteStatus);
            }
            catch (Exception ex)
            {
                Logging.WriteError(Tag, (int)ErrorCode.JabraCommandError, ex.Message);
                OnHeadSetEventOccurred((int)HeadSetEventType.Error);
                return -1;
            }
            return 0;
        }

        protected override int ActOutgoingCall()
        {
            Logging.WriteTrace(Tag, nameof(ActOutgoingCall));
            // Each call action follows the same pattern: find the target on a pool thread, send
            // the state, and raise the event named here once the lambda returns true.
            ActAsync(HeadSetEventType.OutgoingCall, ErrorCode.JabraCommandError, () =>
            {
                var device = GetTargetDevice();
                SetPhoneStatus(device, HeadSetPhoneStatus.Out);
                return true;
            });

            return 0;
        }

        protected override int ActIncomingCall()
        {
            Logging.WriteTrace(Tag, nameof(ActIncomingCall));
            ActAsync(HeadSetEventType.IncomingCall, ErrorCode.JabraCommandError, () =>
            {
                var device = GetTargetDevice();
                SetPhoneStatus(device, HeadSetPhoneStatus.In);
                return true;
            });

            return 0;
        }

        protected override int ActAcceptOutgoingCall()
        {
            Logging.WriteTrace(Tag, nameof(ActAcceptOutgoingCall));
            ActAsync(HeadSetEventType.AcceptOutgoingCall, ErrorCode.JabraCommandError, () =>
            {
                var device = GetTargetDevice();
                // Accepting an outgoing call and accepting an incoming call both send HookOn.
                SetPhoneStatus(device, HeadSetPhoneStatus.HookOn);
                return true;
            });

            return 0;
        }

        protected override int ActAcceptIncomingCall()
        {
            Logging.WriteTrace(Tag, nameof(ActAcceptIncomingCall));
            ActAsync(HeadSetEventType.AcceptIncomingCall, ErrorCode.JabraCommandError, () =>
            {
                var device = GetTargetDevice();
                SetPhoneStatus(device, HeadSetPhoneStatus.HookOn);
                return true;
            });

            return 0;
        }

        /// <summary>
        /// Unmutes and then sends HookOff, the same pair ActComplete sends to each device.
        /// </summary>
        protected override int ActEndCall()
        {
            Logging.WriteTrace(Tag, nameof(ActEndCall));
            ActAsync(HeadSetEventType.HangUp, ErrorCode.JabraCommandError, () =>
            {
                var device = GetTargetDevice();
                SetMuteStatus(device, HeadSetMuteStatus.MuteOff);
                SetPhoneStatus(device, HeadSetPhoneStatus.HookOff);
                return true;
            });

            return 0;
        }

        protected override int ActMuteOn()
        {
            Logging.WriteTrace(Tag, nameof(ActMuteOn));
            ActAsync(HeadSetEventType.MuteOn, ErrorCode.JabraCommandError, () =>
            {
                var device = GetTargetDevice();
                SetMuteStatus(device, HeadSetMuteStatus.MuteOn);
                return true;
            });

            return 0;
        }

        protected override int ActMuteOff()
        {
            Logging.WriteTrace(Tag, nameof(ActMuteOff));
            ActAsync(HeadSetEventType.MuteOff, ErrorCode.JabraCommandError, () =>
            {
                var device = GetTargetDevice();
                SetMuteStatus(device, HeadSetMuteStatus.MuteOff);
                return true;
            });

            return 0;
        }

        /// <summary>
        /// Runs on the SDK's thread and defers its checks to ActAsync. Rejected devices still
        /// return true, so DeviceAdded is raised for them too, but only devices that pass every
        /// check enter the list.
        /// </summary>
        private void DeviceAdded(object sender, DeviceAddedEventArgs e)
        {
            Logging.WriteTrace(Tag, $"{nameof(DeviceAdded)}: DeviceName = {e.Device.Name}");

            ActAsync(HeadSetEventType.DeviceAdded, ErrorCode.DeviceStateChangeError, () =>
            {
                var device = e.Device;
                if (device.ErrorStatus != ErrorStatus.None)
                {
                    Logging.WriteError(Tag, (int)ErrorCode.DeviceStateChangeError, device.GetErrorMessage());
                    return true;
                }

                if (device.DeviceConnectionType != DeviceConnectionType.Direct)
                {
                    // Device Does Not Support RCC Feature...
                    Logging.WriteTrace(Tag, "Device Does Not Support RCC Feature");
                    return true;
                }

                // Where this is supported, a device in the Normal HID state is switched to Locked
                // before it is added; other states are left as they are.
                if (device.IsGnHidStdHidSupported)
                {
                    if (device.GetHidWorkingState() == HidState.Normal)
                    {
                        device.SetHidWorkingState(HidState.Locked);
                    }
                }

                Logging.WriteTrace(Tag, "Add Device");
                lock (deviceLock)
                {
                    // The Contains check keeps a device that is reported twice from being listed
                    // twice.
                    if (!availableDevices.Contains(device))
                    {
                        availableDevices.Add(device);
                    }
                }
                return true;
            });
        }

        private void DeviceRemoved(object sender, DeviceRemovedEventArgs e)
        {
            Logging.WriteTrace(Tag, $"{nameof(DeviceRemoved)}: DeviceName = {e.Device.Name}");

            ActAsync(HeadSetEventType.DeviceRemoved, ErrorCode.DeviceStateChangeError, () =>
            {
                var device = e.Device;
                lock (deviceLock)
                {
                    // Remove does nothing for a device that was never added, such as one rejected
                    // above, and DeviceRemoved is still raised.
                    availableDevices.Remove(device);
                }
                return true;
            });
        }

        /// <summary>
        /// Runs directly on the SDK callback thread, without ActAsync, and acts only on input from
        /// the current target device.
        /// </summary>
        private void TranslatedButtonInput(object sender, TranslatedButtonInputEventArgs e)
        {
            Logging.WriteTrace(Tag, $"{nameof(TranslatedButtonInput)}: DeviceId = {e.DeviceId}, ButtonId = {e.ButtonId}, Value = {e.Value}");

            var device = GetTargetDevice();
            // A null target means no listed device matches targetVid and targetPid, so all input
            // is ignored.
            if (device == null || e.DeviceId != device.DeviceId)
            {
                Logging.WriteTrace(Tag, "Ignore Not Target Device");
                return;
            }

            switch (e.ButtonId)
            {
                case ButtonId.Offhook:
                {
                    var oldValue = isOffHook;
                    // A null Value counts as false. ChangeHookSwitch fires only when the flag
                    // actually flips, so repeats of the same state raise nothing.
                    isOffHook = e.Value ?? false;
                    if (isOffHook != oldValue)
                    {
                        OnHeadSetEventOccurred((int)HeadSetEventType.ChangeHookSwitch);
                    }
                    break;
                }
                case ButtonId.Hold:
                {
                    if (e.Value ?? false)
                    {
                        // A true Hold value makes the code call SetCallOnHold(false) on the
                        // device, and no event is raised.
                        device.SetCallOnHold(false);
                    }
                    break;
                }
                case ButtonId.Mute:
                {
                    var oldValue = isMuteOn;
                    isMuteOn = e.Value ?? false;
                    if (isMuteOn != oldValue)
                    {
                        // ChangeMute is raised only while both the base class's phone status and
                        // the headset's own hook flag are off-hook. Otherwise the new mute flag is
                        // stored without an event.
                        if (HeadSetPhoneStatus.IsOffHook() && isOffHook)
                        {
                            OnHeadSetEventOccurred((int)HeadSetEventType.ChangeMute);
                        }
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Because this is async void, callers cannot await it, so each Act method returns before
        /// the work ends. Exceptions from func are logged with errorCode and count as false, and a
        /// null func also counts as false. For example, if SetMicrophoneMuted in ActMuteOn throws
        /// anything but the invalid-device error, JabraCommandError is logged and Error is raised
        /// instead of MuteOn.
        /// </summary>
        private async void ActAsync(HeadSetEventType eventType, ErrorCode errorCode, Func<bool> func)
        {
            var result = await Task.Run(() =>
            {
                var ret = false;
                try
                {
                    ret = func?.Invoke() ?? false;
                }
                catch (Exception ex)
                {
                    Logging.WriteError(Tag, (int)errorCode, ex.Message);
                }
                return ret;
            });

            if (result)
            {
                OnHeadSetEventOccurred((int)eventType);
            }
            else
            {
                Logging.WriteError(Tag, (int)errorCode, $"{nameof(ActAsync)}: {eventType}");
                OnHeadSetEventOccurred((int)HeadSetEventType.Error);
            }
        }

        /// <summary>
        /// Returns the first listed device whose path parses to the target vid and pid, or null.
        /// Each device's path is parsed again on every call.
        /// </summary>
        private IDevice GetTargetDevice()
        {
            lock (deviceLock)
            {
                return availableDevices.Where(device =>
                {
                    device.UsbDevicePath.GetVidPid(out string vid, out string pid);
                    return string.Equals(vid, targetVid) && string.Equals(pid, targetPid);
                }).FirstOrDefault();
            }
        }

        /// <summary>
        /// Updates isOffHook first, so the cached flag changes even when device is null or the call
        /// fails. With checkStatus true, the hook command is skipped when the state is unchanged,
        /// but the ringer is still sent; every call shown uses the default of false.
        /// </summary>
        private void SetPhoneStatus(IDevice device, HeadSetPhoneStatus phoneStatus, bool checkStatus = false)
        {
            var oldValue = isOffHook;
            isOffHook = phoneStatus.IsOffHook();
            var ringer = phoneStatus.IsRinging();
            try
            {
                if (!(checkStatus && (isOffHook == oldValue)))
                {
                    device?.SetHookState(isOffHook);
                }
                device?.SetRinger(ringer);
            }
            catch (Exception ex) when (ex.HResult == DeviceInvalidHResult)
            {
                // Only the invalid-device HResult is absorbed here. Any other exception reaches
                // ActAsync's handler or the catch in ActDeviceChanged.
                Logging.WriteError(Tag, (int)ErrorCode.DeviceStateChangeError, "Device Invalid");
            }
        }

        /// <summary>
        /// Follows the same caching and checkStatus rule as SetPhoneStatus, applied to the
        /// microphone mute alone.
        /// </summary>
        private void SetMuteStatus(IDevice device, HeadSetMuteStatus muteStatus, bool checkStatus = false)
        {
            var oldValue = isMuteOn;
            isMuteOn = muteStatus.IsMuteOn();
            try
            {
                if (!(checkStatus && (isMuteOn == oldValue)))
                {
                    device?.SetMicrophoneMuted(isMuteOn);
                }
            }
            catch (Exception ex) when (ex.HResult == DeviceInvalidHResult)
            {
                Logging.WriteError(Tag, (int)ErrorCode.DeviceStateChangeError, "Device Invalid");
            }
        }
    }
}
