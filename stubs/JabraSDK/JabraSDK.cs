// Stand-in for the Jabra SDK and the headsets behind it: no registry serves the SDK and the devices can't be had here.
// It only carries the plug-in's calls: a host or a test plugs Devices in, pulls them out and presses their buttons, and each Device records what it is told.
using System;

namespace JabraSDK
{
    public enum ErrorStatus
    {
        None,
        DeviceError,
    }

    public enum DeviceConnectionType
    {
        Direct,
        Indirect,
    }

    public enum HidState
    {
        Normal,
        Locked,
    }

    public enum ButtonId
    {
        Offhook,
        Mute,
        Hold,
    }

    public interface IServiceFactory
    {
        IDeviceService CreateDeviceService(string clientId);
    }

    public interface IDeviceService : IDisposable
    {
        event EventHandler<DeviceAddedEventArgs> DeviceAdded;
        event EventHandler<DeviceRemovedEventArgs> DeviceRemoved;
        event EventHandler<TranslatedButtonInputEventArgs> TranslatedButtonInput;
    }

    public interface IDevice
    {
        string Name { get; }
        int DeviceId { get; }
        string UsbDevicePath { get; }
        ErrorStatus ErrorStatus { get; }
        DeviceConnectionType DeviceConnectionType { get; }
        bool IsGnHidStdHidSupported { get; }
        string GetErrorMessage();
        HidState GetHidWorkingState();
        void SetHidWorkingState(HidState hidState);
        void SetHookState(bool offHook);
        void SetRinger(bool ring);
        void SetMicrophoneMuted(bool mute);
        void SetCallOnHold(bool hold);
    }

    public class DeviceAddedEventArgs : EventArgs
    {
        public IDevice Device { get; set; }
    }

    public class DeviceRemovedEventArgs : EventArgs
    {
        public IDevice Device { get; set; }
    }

    public class TranslatedButtonInputEventArgs : EventArgs
    {
        public int DeviceId { get; set; }
        public ButtonId ButtonId { get; set; }
        public bool? Value { get; set; }
    }

    public class ServiceFactory : IServiceFactory
    {
        public IDeviceService CreateDeviceService(string clientId)
        {
            return DeviceService.Last = new DeviceService();
        }
    }

    public class DeviceService : IDeviceService
    {
        public static DeviceService Last { get; internal set; }

        public event EventHandler<DeviceAddedEventArgs> DeviceAdded;
        public event EventHandler<DeviceRemovedEventArgs> DeviceRemoved;
        public event EventHandler<TranslatedButtonInputEventArgs> TranslatedButtonInput;

        public void Plug(Device device) => DeviceAdded?.Invoke(this, new DeviceAddedEventArgs { Device = device });

        public void Unplug(Device device) => DeviceRemoved?.Invoke(this, new DeviceRemovedEventArgs { Device = device });

        public void Press(Device device, ButtonId buttonId, bool? value) => TranslatedButtonInput?.Invoke(this, new TranslatedButtonInputEventArgs { DeviceId = device.DeviceId, ButtonId = buttonId, Value = value });

        public void Dispose()
        {
            DeviceAdded = null;
            DeviceRemoved = null;
            TranslatedButtonInput = null;
        }
    }

    public class Device : IDevice
    {
        private HidState hidState;

        public Device(int deviceId, string name, string usbDevicePath)
        {
            DeviceId = deviceId;
            Name = name;
            UsbDevicePath = usbDevicePath;
        }

        public string Name { get; }
        public int DeviceId { get; }
        public string UsbDevicePath { get; }
        public ErrorStatus ErrorStatus { get; set; }
        public DeviceConnectionType DeviceConnectionType { get; set; }
        public bool IsGnHidStdHidSupported { get; set; } = true;
        public bool IsOffHook { get; private set; }
        public bool IsRinging { get; private set; }
        public bool IsMicrophoneMuted { get; private set; }
        public bool IsCallOnHold { get; private set; }

        public string GetErrorMessage() => $"{Name}: {ErrorStatus}";
        public HidState GetHidWorkingState() => hidState;
        public void SetHidWorkingState(HidState hidState) => this.hidState = hidState;
        public void SetHookState(bool offHook) => IsOffHook = offHook;
        public void SetRinger(bool ring) => IsRinging = ring;
        public void SetMicrophoneMuted(bool mute) => IsMicrophoneMuted = mute;
        public void SetCallOnHold(bool hold) => IsCallOnHold = hold;

        public override string ToString() => $"{DeviceId} {Name}: hid={hidState} offhook={IsOffHook} ringer={IsRinging} muted={IsMicrophoneMuted} hold={IsCallOnHold}";
    }
}
