/*
 * Lists the eight alternate skills; AlternateState compares their values, so member order matters.
 */
namespace VoidFiendAlternates
{
    public enum Skill { Impale, Lash, Undertow, Condense, Displace, Breach, Quarantine, Unleash }
}
