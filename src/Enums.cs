/*
 * Names the eight skills and six visual effect kinds.
 */
namespace VoidFiendAlternates
{
    public enum Skill { Impale, Lash, Undertow, Condense, Displace, Breach, Quarantine, Unleash }
    public enum VisualKind { Puncture, Ring, Tendril, Sweep, Tear, Shell }
}
