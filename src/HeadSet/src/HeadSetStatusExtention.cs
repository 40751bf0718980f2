/*
 * Maps status values to device flags. Off-hook covers both Out and HookOn, ringing covers only In,
 * and HookOff counts as neither.
 */
namespace HeadSets
{
    public static class HeadSetStatusExtention
    {
        public static bool IsOffHook(this HeadSetPhoneStatus phoneStatus) => phoneStatus == HeadSetPhoneStatus.Out || phoneStatus == HeadSetPhoneStatus.HookOn;

        public static bool IsRinging(this HeadSetPhoneStatus phoneStatus) => phoneStatus == HeadSetPhoneStatus.In;

        public static bool IsMuteOn(this HeadSetMuteStatus muteStatus) => muteStatus == HeadSetMuteStatus.MuteOn;
    }
}
