/*
 * Why authentication starts; values begin at one, leaving zero undefined.
 */
namespace QUALAREN.StateMachine
{
    public enum AuthenticationReason
    {
        VPNConnectionAuto = 1,

        VPNConnectionManual,

        SpeedGuideTest
    }
}
