/*
 * Call state kept by HeadSet. HookOff, the zero value, is what resets restore.
 */
namespace HeadSets
{
    public enum HeadSetPhoneStatus
    {
        HookOff,
        Out,
        In,
        HookOn,
    }
}
