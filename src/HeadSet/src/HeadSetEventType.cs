/*
 * Kinds of events passed through HeadSetEventOccurred as ints, so the order of the members fixes
 * the values.
 */
namespace HeadSets
{
    public enum HeadSetEventType
    {
        OpenCompleted,
        CloseCompleted,
        DeviceAdded,
        DeviceRemoved,
        OutgoingCall,
        IncomingCall,
        AcceptOutgoingCall,
        AcceptIncomingCall,
        HangUp,
        MuteOn,
        MuteOff,
        ChangeHookSwitch,
        ChangeMute,
        Error,
    }
}
