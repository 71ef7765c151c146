/*
 * Declares no members of its own, so it carries only what EndpointPresenceNormalFrame defines.
 */
namespace Sellano.vAnalytics.RealTime.Presence
{
    internal sealed class EndpointPresenceDeltaFrame : EndpointPresenceNormalFrame
    {
    }
}
