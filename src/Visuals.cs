/*
 * Draws the line-based effects and projectile outlines. Build registers a single pooled effect
 * template carrying VoidEffect. Emit spawns it from the server, storing the VisualKind in the low
 * four bits of genericUInt, the corrupted flag as value 16 and the lifetime in genericFloat.
 * VoidEffect unpacks these on each peer, lays out the points once per activation, fades the line
 * over its lifetime, then pools or destroys it. Other helpers load icons from PNG files beside the
 * assembly, choose sound strings from game states and attach static outlines to projectiles.
 */
using EntityStates;
using EntityStates.VoidSurvivor;
using EntityStates.VoidSurvivor.Weapon;
using RoR2;
using RoR2.ContentManagement;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

namespace VoidFiendAlternates
{
    public enum VisualKind { Puncture, Ring, Tendril, Sweep, Tear, Shell }

    public sealed class VoidEffect : MonoBehaviour
    {
        private LineRenderer line;
        private EffectComponent component;
        private float age;
        private bool initialized;

        /// <summary>
        /// The line is created with 49 points, the largest count Update uses.
        /// </summary>
        private void Awake() { component = GetComponent<EffectComponent>(); line = Visuals.Line(gameObject, 49, .07f, true); }
        /// <summary>
        /// Resetting here lets a pooled instance lay out and fade again each time it is reused.
        /// </summary>
        private void OnEnable() { age = 0f; initialized = false; }

        private void Update()
        {
            if (!component || component.effectData == null) return;
            EffectData data = component.effectData;
            age += Time.deltaTime;
            // Life has a floor of 0.06 s, so the fade never divides by zero.
            float life = Mathf.Max(.06f, data.genericFloat);
            bool corrupted = (data.genericUInt & 16u) != 0;
            VisualKind kind = (VisualKind)(data.genericUInt & 15u);
            float alpha = Mathf.Clamp01(1f - age / life);
            // ReducedFlash lowers peak alpha from 0.8 to 0.45.
            line.startColor = line.endColor = Visuals.Color(corrupted, alpha * (Plugin.ReducedFlash.Value ? .45f : .8f));
            if (!initialized)
            {
                initialized = true;
                // Ring and Shell effects play a cast sound once per activation on each peer.
                if (kind == VisualKind.Ring || kind == VisualKind.Shell) Visuals.CastSound(gameObject, Skill.Undertow, corrupted);
                // LowDensity halves the shape to 25 points; otherwise 49 are used.
                int count = Plugin.LowDensity.Value ? 25 : 49;
                line.positionCount = count;
                // When origin and start coincide, as Rings and Shells are emitted, forward falls
                // back to world forward. A vertical forward makes side fall back to world right.
                Vector3 forward = (data.start - data.origin).normalized;
                if (forward.sqrMagnitude < .1f) forward = Vector3.forward;
                Vector3 side = Vector3.Cross(Vector3.up, forward).normalized;
                if (side.sqrMagnitude < .1f) side = Vector3.right;
                // Dividing by count − 1 makes u run from 0 to 1 inclusive, so the last ring point
                // lands on the first and closes the circle.
                int usableCount = count - 1;
                for (int i = 0; i < count; i++)
                {
                    float u = (float)i / usableCount;
                    Vector3 point;
                    if (kind == VisualKind.Tendril || kind == VisualKind.Tear)
                        point = Vector3.Lerp(data.origin, data.start, u) + (kind == VisualKind.Tear ? side * Mathf.Sin(u * 36f) * .1f : Vector3.zero);
                    else if (kind == VisualKind.Sweep)
                    {
                        // Sweep draws an arc from −50° to +50° around forward at the scale radius.
                        float angle = Mathf.Lerp(-50f, 50f, u) * Mathf.Deg2Rad;
                        point = data.origin + (forward * Mathf.Cos(angle) + side * Mathf.Sin(angle)) * data.scale;
                    }
                    else
                    {
                        float angle = u * Mathf.PI * 2f;
                        // Rings lie flat in the world X–Z plane and Shells stand upright in the
                        // X–Y plane, whatever the aim direction.
                        Vector3 plane = kind == VisualKind.Shell ? Vector3.up : Vector3.forward;
                        point = data.origin + (Vector3.right * Mathf.Cos(angle) + plane * Mathf.Sin(angle)) * data.scale;
                    }
                    line.SetPosition(i, point);
                }
            }
            if (age >= life)
            {
                EffectManagerHelper pooled = GetComponent<EffectManagerHelper>();
                // Pooled instances go back to the pool; others are destroyed.
                if (pooled) pooled.ReturnToPool(); else Destroy(gameObject);
            }
        }
    }

    internal static class Visuals
    {
        internal static Material Material;
        private static GameObject effect;

        internal static Sprite Icon(Skill s, bool c)
        {
            // LoadImage replaces the 2×2 placeholder with the PNG's size. A file that fails to
            // decode throws InvalidDataException with its path.
            Texture2D atlas = new Texture2D(2, 2, TextureFormat.RGBA32, false);
            string path = Path.Combine(Path.GetDirectoryName(typeof(Plugin).Assembly.Location), "icons", s + (c ? "-Corrupted" : "") + ".png");
            if (!ImageConversion.LoadImage(atlas, File.ReadAllBytes(path))) throw new InvalidDataException(path);
            return Sprite.Create(atlas, new Rect(0, 0, atlas.width, atlas.height), new Vector2(.5f, .5f));
        }

        internal static void Build(ContentPack pack)
        {
            Material = new Material(Shader.Find("Sprites/Default")); Material.name = "VFA Original Void Lines";
            // The template's parent is inactive and persists across scenes, so the template itself
            // never runs Update.
            GameObject pool = new GameObject("VFA Effect Templates"); pool.SetActive(false); Object.DontDestroyOnLoad(pool);
            effect = new GameObject("VoidFiendAltEvent"); effect.transform.SetParent(pool.transform);
            effect.AddComponent<EffectComponent>().applyScale = false; effect.AddComponent<VFXAttributes>();
            effect.AddComponent<VoidEffect>();
            pack.effectDefs.Add(new[] { new EffectDef(effect) { shouldPool = true } });
        }

        internal static LineRenderer Line(GameObject go, int count, float width, bool world = true)
        {
            LineRenderer lr = go.AddComponent<LineRenderer>(); lr.sharedMaterial = Material; lr.positionCount = count;
            lr.startWidth = width; lr.endWidth = width * .4f; lr.useWorldSpace = world; lr.numCapVertices = 0;
            lr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off; lr.receiveShadows = false; return lr;
        }

        internal static Color Color(bool c, float alpha = 1f) { return new Color(c ? 1f : .7f, c ? .18f : .35f, c ? .65f : 1f, alpha); }

        internal static void Emit(Vector3 a, Vector3 b, float radius, VisualKind kind, float lifetime, bool c)
        {
            // Emit does nothing on clients or before Build has created the template.
            if (!NetworkServer.active || !effect) return;
            EffectManager.SpawnEffect(effect, new EffectData { origin = a, start = b, scale = radius,
                genericUInt = (uint)kind + (c ? 16u : 0u), genericFloat = lifetime }, true);
        }

        internal static void CastSound(GameObject body, Skill s, bool c)
        {
            // Displace takes VoidBlinkUp's begin sound and every other skill takes FireHandBeam's
            // attack sound. No sound plays if neither string is set.
            EntityState state = EntityStateCatalog.InstantiateState(s == Skill.Displace ? typeof(VoidBlinkBase.VoidBlinkUp) : typeof(FireHandBeam));
            string sound = (state as FireHandBeam)?.attackSoundString;
            if (string.IsNullOrEmpty(sound)) sound = (state as VoidBlinkBase)?.beginSoundString;
            if (!string.IsNullOrEmpty(sound)) Util.PlaySound(sound, body);
        }

        internal static void ProjectileShape(GameObject p, int mode)
        {
            GameObject geometry = new GameObject("OriginalVoidGeometry"); geometry.transform.SetParent(p.transform, false);
            // Modes 6 and up draw a faint 49-point ring; lower modes draw a 5-point dart in local
            // space. Odd modes get the corrupted colour.
            LineRenderer line = Line(geometry, mode >= 6 ? 49 : 5, mode >= 6 ? .035f : .08f, false);
            line.startColor = line.endColor = Color(mode % 2 == 1, mode >= 6 ? .28f : .9f);
            if (mode >= 6)
            {
                int lastVertex = line.positionCount - 1;
                // The step is 2π/48, so vertex 48 closes the circle on vertex 0.
                float step = Mathf.PI * 2f / lastVertex;
                // Ring radius is 8 for mode 6, 10 for mode 7 and 3 for any higher mode.
                float radius = mode == 6 ? 8f : mode == 7 ? 10f : 3f;
                for (int i = 0; i < line.positionCount; i++)
                {
                    float angle = i * step;
                    line.SetPosition(i, new Vector3(Mathf.Cos(angle) * radius, 0f, Mathf.Sin(angle) * radius));
                }
            }
            else line.SetPositions(new[] { new Vector3(0, 0, 1), new Vector3(.12f, 0, -.4f),
                new Vector3(0, 0, -.8f), new Vector3(-.12f, 0, -.4f), new Vector3(0, 0, 1) });
        }
    }
}
