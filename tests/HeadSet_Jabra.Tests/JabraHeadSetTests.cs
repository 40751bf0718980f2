/*
 * xUnit tests that drive JabraHeadSet through the stub SDK. xUnit builds a new instance for each
 * test, so each test gets its own headset, event queue and target device, and the constructor
 * deletes the settings file so the vendor ids start from defaults. Call checks that a command
 * returns 0 and that the next queued event matches. Plug does the same for DeviceAdded through the
 * static DeviceService.Last, so every test initializes before it plugs.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using JabraSDK;
using Xunit;
using static HeadSets.HeadSetEventType;

namespace HeadSets.Jabra.Tests
{
    public class JabraHeadSetTests
    {
        /// <summary>
        /// Follows HeadSetConfig's tag + ".ini" naming in the application folder.
        /// </summary>
        private static readonly string settingsPath = Path.Combine(AppContext.BaseDirectory, "HeadSet_Jabra.ini");
        private readonly JabraHeadSet headSet = new JabraHeadSet();
        private readonly BlockingCollection<HeadSetEventType> events = new BlockingCollection<HeadSetEventType>();
        /// <summary>
        /// Its path holds vid_0b0e and pid_24b8, the ids that Open passes to DeviceChanged.
        /// </summary>
        private readonly Device target = new Device(1, "Evolve", @"\\?\hid#vid_0b0e&pid_24b8&mi_03#1");

        public JabraHeadSetTests()
        {
            File.Delete(settingsPath);
            headSet.HeadSetEventOccurred += (sender, eventType) => events.Add((HeadSetEventType)eventType);
        }

        [Fact]
        public void InitializeLoadsAndWritesTheVendorIds()
        {
            Assert.Empty(headSet.HeadSetVids);
            Call(headSet.Initialize, OpenCompleted);
            Assert.Equal(new[] { "0B0E" }, headSet.HeadSetVids);
            // With no file, the first Initialize writes the count and the one default id.
            Assert.Equal(new[] { "JabraVIDCount=1", "JabraVID1=0B0E" }, File.ReadAllLines(settingsPath));

            File.WriteAllLines(settingsPath, new[] { "JabraVIDCount=2", "JabraVID2=1234" });
            Call(headSet.Initialize, OpenCompleted);
            Assert.Equal(new[] { "0B0E", "1234" }, headSet.HeadSetVids);
            // Count 2 with only JabraVID2 given: JabraVID1 gets the default 0B0E and is written
            // after the keys read from the file.
            Assert.Equal(new[] { "JabraVIDCount=2", "JabraVID2=1234", "JabraVID1=0B0E" }, File.ReadAllLines(settingsPath));

            File.WriteAllLines(settingsPath, new[] { "JabraVIDCount=two" });
            // A non-numeric count still returns 0 but is reported as an Error event.
            Call(headSet.Initialize, Error);
        }

        [Fact]
        public void OnlyDirectDevicesWithoutErrorAreTakenUntilRemoved()
        {
            Open();
            // Taking the device as the target sets its HID state to Locked.
            Assert.Equal(HidState.Locked, target.GetHidWorkingState());
            var indirect = new Device(2, "Link", @"\\?\hid#vid_0b0e&pid_0002&mi_03#2") { DeviceConnectionType = DeviceConnectionType.Indirect };
            var failing = new Device(3, "Broken", @"\\?\hid#vid_0b0e&pid_0002&mi_03#3") { ErrorStatus = ErrorStatus.DeviceError };
            Plug(indirect);
            Plug(failing);
            // The indirect and failing devices are plugged and reported, yet a DeviceChanged with
            // their ids does not take them: they neither ring nor get locked.
            headSet.DeviceChanged("0b0e", "0002");
            Call(headSet.IncomingCall, IncomingCall);
            foreach (var device in new[] { indirect, failing })
            {
                Assert.False(device.IsRinging);
                Assert.Equal(HidState.Normal, device.GetHidWorkingState());
            }

            DeviceService.Last.Unplug(target);
            Expect(DeviceRemoved);
            // After removal, the same ids no longer reach the target.
            headSet.DeviceChanged("0b0e", "24b8");
            Call(headSet.IncomingCall, IncomingCall);
            Assert.False(target.IsRinging);
        }

        [Fact]
        public void DeviceChangedGivesTheTargetTheCallInForce()
        {
            Call(headSet.Initialize, OpenCompleted);
            var other = new Device(2, "Evolve", @"\\?\hid#vid_0b0e&pid_24b9&mi_03#2");
            Plug(target);
            Plug(other);
            Call(headSet.IncomingCall, IncomingCall);
            Call(headSet.MuteOn, MuteOn);
            // Calls before any DeviceChanged still return 0 and raise events, but the target does
            // not ring.
            Assert.False(target.IsRinging);

            // DeviceChanged applies the status already in force, ringing and muted, to the device
            // with the matching product id only.
            Assert.Equal(0, headSet.DeviceChanged("0b0e", "24b8"));
            Assert.True(target.IsRinging);
            Assert.True(target.IsMicrophoneMuted);
            Assert.False(other.IsRinging);
        }

        [Fact]
        public void IncomingCallRingsUntilAccepted()
        {
            Open();
            Call(headSet.IncomingCall, IncomingCall);
            Assert.True(target.IsRinging);
            Assert.False(target.IsOffHook);
            Call(headSet.AcceptIncomingCall, AcceptIncomingCall);
            Assert.False(target.IsRinging);
            Assert.True(target.IsOffHook);
        }

        [Fact]
        public void OutgoingCallOpensTheLineWithoutRinging()
        {
            Open();
            Call(headSet.OutgoingCall, OutgoingCall);
            Assert.True(target.IsOffHook);
            Assert.False(target.IsRinging);
            Call(headSet.AcceptOutgoingCall, AcceptOutgoingCall);
            Assert.True(target.IsOffHook);
        }

        [Fact]
        public void MuteSetsTheMicrophone()
        {
            Open();
            Call(headSet.MuteOn, MuteOn);
            Assert.True(target.IsMicrophoneMuted);
            Call(headSet.MuteOff, MuteOff);
            Assert.False(target.IsMicrophoneMuted);
        }

        [Fact]
        public void EndCallHangsUpAndUnmutes()
        {
            Open();
            // Accepting needs no earlier IncomingCall.
            Call(headSet.AcceptIncomingCall, AcceptIncomingCall);
            Call(headSet.MuteOn, MuteOn);
            Call(headSet.EndCall, HangUp);
            Assert.False(target.IsOffHook);
            Assert.False(target.IsMicrophoneMuted);
        }

        [Fact]
        public void HeadSetButtonsOfTheTargetAreReported()
        {
            Open();
            var other = new Device(2, "Evolve", @"\\?\hid#vid_0b0e&pid_24b9&mi_03#2");
            Plug(other);
            // The first hook press on the target is reported. A repeat with the same value and a
            // press on the other device raise nothing, or the IncomingCall expected below would
            // not come next.
            DeviceService.Last.Press(target, ButtonId.Offhook, true);
            Expect(ChangeHookSwitch);
            DeviceService.Last.Press(target, ButtonId.Offhook, true);
            DeviceService.Last.Press(other, ButtonId.Offhook, false);
            Call(headSet.IncomingCall, IncomingCall);
            DeviceService.Last.Press(target, ButtonId.Mute, true);
            // While ringing, a mute press on the target queues nothing.
            Assert.Empty(events);

            Call(headSet.AcceptIncomingCall, AcceptIncomingCall);
            // Once the call is accepted, mute and hook presses are reported.
            DeviceService.Last.Press(target, ButtonId.Mute, false);
            Expect(ChangeMute);
            DeviceService.Last.Press(target, ButtonId.Offhook, false);
            Expect(ChangeHookSwitch);
        }

        [Fact]
        public void CompletePutsTheDeviceOnHookAndUnmuted()
        {
            Open();
            Call(headSet.AcceptOutgoingCall, AcceptOutgoingCall);
            Call(headSet.MuteOn, MuteOn);
            Call(headSet.Complete, CloseCompleted);
            Assert.False(target.IsOffHook);
            Assert.False(target.IsMicrophoneMuted);
        }

        /// <summary>
        /// Initializes, plugs the target and selects it by its own vendor and product ids.
        /// </summary>
        private void Open()
        {
            Call(headSet.Initialize, OpenCompleted);
            Plug(target);
            Assert.Equal(0, headSet.DeviceChanged("0b0e", "24b8"));
        }

        private void Plug(Device device)
        {
            DeviceService.Last.Plug(device);
            Expect(DeviceAdded);
        }

        private void Call(Func<int> call, HeadSetEventType expected)
        {
            Assert.Equal(0, call());
            Expect(expected);
        }

        private void Expect(HeadSetEventType expected)
        {
            // Waits up to five seconds, so events raised on another thread still arrive, and a
            // missing event fails instead of blocking.
            Assert.True(events.TryTake(out var actual, 5000));
            Assert.Equal(expected, actual);
        }
    }
}
