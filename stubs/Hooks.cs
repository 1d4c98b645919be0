// Stand-in for the hook events (namespace On.…): each event wraps the game method it is named for,
// so every hook runs around the original, the last one added outermost.
namespace On.EntityStates.VoidSurvivor.CorruptMode
{
    using State = global::EntityStates.VoidSurvivor.CorruptMode.CorruptMode;

    public static class CorruptMode
    {
        public delegate void orig_OnEnter(State self);
        public delegate void hook_OnEnter(orig_OnEnter orig, State self);
        public delegate void orig_OnExit(State self);
        public delegate void hook_OnExit(orig_OnExit orig, State self);
        public static event hook_OnEnter OnEnter;
        public static event hook_OnExit OnExit;

        internal static void RunOnEnter(State self)
        {
            orig_OnEnter call = s => s.OrigOnEnter();
            if (OnEnter != null) foreach (hook_OnEnter hook in OnEnter.GetInvocationList()) { var inner = call; call = s => hook(inner, s); }
            call(self);
        }
        internal static void RunOnExit(State self)
        {
            orig_OnExit call = s => s.OrigOnExit();
            if (OnExit != null) foreach (hook_OnExit hook in OnExit.GetInvocationList()) { var inner = call; call = s => hook(inner, s); }
            call(self);
        }
    }
}
