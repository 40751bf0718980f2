/*
 * Mute state kept by HeadSet. MuteOff is the zero value.
 */
namespace HeadSets
{
    public enum HeadSetMuteStatus
    {
        MuteOff,
        MuteOn,
    }
}
