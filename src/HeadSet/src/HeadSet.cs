/*
 * Base class for headset plug-ins. Each public call first records the new phone or mute status,
 * then hands over to the matching Act method and returns its code unchanged. Because the status is
 * set first, an override can read the status it is asked to apply. Overrides report events through
 * OnHeadSetEventOccurred, which raises HeadSetEventOccurred with the event as an int.
 */
using System;
using System.Collections.Generic;

namespace HeadSets
{
    public abstract class HeadSet
    {
        /// <summary>
        /// The int is a HeadSetEventType value, and the host and the tests cast it back.
        /// </summary>
        public event EventHandler<int> HeadSetEventOccurred;

        public HeadSetPhoneStatus HeadSetPhoneStatus { get; private set; }
        public HeadSetMuteStatus HeadSetMuteStatus { get; private set; }
        public abstract IEnumerable<string> HeadSetVids { get; }

        public int Initialize()
        {
            // Initialize, Complete and EndCall each reset to HookOff and MuteOff, which IsOffHook
            // and IsMuteOn both read as false.
            SetStatus(HeadSetPhoneStatus.HookOff, HeadSetMuteStatus.MuteOff);
            return ActInitialize();
        }

        public int Complete()
        {
            SetStatus(HeadSetPhoneStatus.HookOff, HeadSetMuteStatus.MuteOff);
            return ActComplete();
        }

        /// <summary>
        /// Leaves both statuses as they are.
        /// </summary>
        public int DeviceChanged(string vid, string pid) => ActDeviceChanged(vid, pid);

        public int OutgoingCall()
        {
            HeadSetPhoneStatus = HeadSetPhoneStatus.Out;
            return ActOutgoingCall();
        }

        public int IncomingCall()
        {
            HeadSetPhoneStatus = HeadSetPhoneStatus.In;
            return ActIncomingCall();
        }

        public int AcceptOutgoingCall()
        {
            // Accepting either kind of call gives HookOn, which IsOffHook reads as true, as it
            // does for Out.
            HeadSetPhoneStatus = HeadSetPhoneStatus.HookOn;
            return ActAcceptOutgoingCall();
        }

        public int AcceptIncomingCall()
        {
            HeadSetPhoneStatus = HeadSetPhoneStatus.HookOn;
            return ActAcceptIncomingCall();
        }

        public int EndCall()
        {
            SetStatus(HeadSetPhoneStatus.HookOff, HeadSetMuteStatus.MuteOff);
            return ActEndCall();
        }

        public int MuteOn()
        {
            HeadSetMuteStatus = HeadSetMuteStatus.MuteOn;
            return ActMuteOn();
        }

        public int MuteOff()
        {
            HeadSetMuteStatus = HeadSetMuteStatus.MuteOff;
            return ActMuteOff();
        }

        protected void OnHeadSetEventOccurred(int eventType)
        {
            // With no subscriber the event is dropped.
            HeadSetEventOccurred?.Invoke(this, eventType);
        }

        protected abstract int ActInitialize();
        protected abstract int ActComplete();
        protected abstract int ActDeviceChanged(string vid, string pid);
        protected abstract int ActOutgoingCall();
        protected abstract int ActIncomingCall();
        protected abstract int ActAcceptOutgoingCall();
        protected abstract int ActAcceptIncomingCall();
        protected abstract int ActEndCall();
        protected abstract int ActMuteOn();
        protected abstract int ActMuteOff();

        private void SetStatus(HeadSetPhoneStatus phoneStatus, HeadSetMuteStatus muteStatus)
        {
            HeadSetPhoneStatus = phoneStatus;
            HeadSetMuteStatus = muteStatus;
        }
    }
}
