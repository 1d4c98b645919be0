namespace VoidFiendAlternates;

using System;

/// <summary>Locked 1.0 constants; no conditional value may be interpolated.</summary>
public static class Balance
{
    /// <summary>Current constant revision.</summary>
    public const string Revision = "spec-1.0-r1";
    /// <summary>Cooldown seconds indexed by vanilla skill ordinal.</summary>
    public static readonly float[] Cooldowns = {0f,0f,7f,6f,7f,8f,10f,12f};
    /// <summary>Controlled damage.</summary>
    public static readonly float[] ControlledDamage = {4.2f,2.8f,1.2f,9f,0f,4f,0f,0f};
    /// <summary>Corrupted damage.</summary>
    public static readonly float[] CorruptedDamage = {2.2f,7f,10f,6f,2f,8f,6f,24f};
    /// <summary>Controlled proc coefficient.</summary>
    public static readonly float[] ControlledProc = {1f,1f,.2f,1f,0f,1f,0f,0f};
    /// <summary>Corrupted proc coefficient.</summary>
    public static readonly float[] CorruptedProc = {.55f,.6f,1f,.5f,.5f,1f,.5f,1f};
    /// <summary>Skill slot.</summary>
    public static int Slot(Skill s) => (int)s / 2;
    /// <summary>Damage coefficient.</summary>
    public static float Damage(Skill s, bool c) => (c ? CorruptedDamage : ControlledDamage)[(int)s];
    /// <summary>Proc coefficient.</summary>
    public static float Proc(Skill s, bool c) => (c ? CorruptedProc : ControlledProc)[(int)s];
    /// <summary>Authoritative cycle time.</summary>
    public static float Cycle(Skill s, bool c) => s switch {
        Skill.Unleash => c ? .5f : .6f,
        Skill.Lash => c ? .4f : .5f,
        Skill.Impale => c ? .5f : .8f,
        Skill.Displace => .18f,
        _ => .25f
    };
    /// <summary>Effective skill time under attack speed.</summary>
    public static float Scaled(float time, float speed) => time / Math.Max(.01f, speed);
    /// <summary>Repeated target decay.</summary>
    public static float Pierce(int hit) => (float)Math.Pow(.7, hit);
    /// <summary>Clamp meter.</summary>
    public static float Meter(float current, float delta, float min, float max) => Math.Max(min,Math.Min(max,current+delta));
    /// <summary>Clamp stock.</summary>
    public static int ClampStock(int stock,int max) => Math.Max(0,Math.Min(stock,max));
    /// <summary>Launch scale.</summary>
    public static float LaunchScale(float speed,float baseSpeed) => Math.Max(.75f,Math.Min(1.5f,speed/Math.Max(.01f,baseSpeed)));
    /// <summary>40 degree, eight-meter sector.</summary>
    public static bool InArc(float dot,float distance) => distance <= 8f && dot >= (float)Math.Cos(Math.PI/180*50);
    /// <summary>Pulse offset.</summary>
    public static float PulseTime(Skill s,bool c,int index) => s!=Skill.Undertow?.25f*index:c?.35f:.15f+.5f*(index+1);
    /// <summary>Pulse count.</summary>
    public static int Pulses(Skill s,bool c) => s!=Skill.Undertow?3:c?1:6;
}
