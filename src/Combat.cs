/*
 * Shared server-side combat queries. Pooled overlap buffers feed area pulses, a radial pull and a
 * capsule sweep. Each of these filters colliders through Hostile, lets each HealthComponent count
 * once, and checks world line of sight. Damage goes through Hit, which applies the DamageInfo and
 * fires the global on-hit events. Every query that rents a buffer and a set hands both back
 * through Return. AimPoint and BlinkEndpoint are geometry helpers for targeting and movement.
 */
namespace VoidFiendAlternates;

using System.Collections.Generic;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

internal static partial class Combat
{
    internal static readonly Stack<Collider[]> Colliders=new();
    internal static readonly Stack<HashSet<HealthComponent>> Sets=new();
    /// <summary>
    /// Fresh buffers hold 256 colliders.
    /// </summary>
    internal static Collider[] Rent() => Colliders.Count>0?Colliders.Pop():new Collider[256];
    internal static HashSet<HealthComponent> RentSet() => Sets.Count>0?Sets.Pop():new();
    /// <summary>
    /// Clearing before pooling drops the collider and component references. Once 32 of a kind are
    /// pooled, further returns are discarded.
    /// </summary>
    internal static void Return(Collider[] b,HashSet<HealthComponent> h){System.Array.Clear(b,0,b.Length);h.Clear();if(Colliders.Count<32)Colliders.Push(b);if(Sets.Count<32)Sets.Push(h);}
    /// <summary>
    /// Rejects null or dead targets, targets without a team component, members of the owner's team,
    /// and the owner itself.
    /// </summary>
    internal static bool Hostile(CharacterBody owner,HealthComponent hc)=>owner&&hc&&hc.alive&&hc.body&&hc.body.teamComponent&&hc.body.teamComponent.teamIndex!=owner.teamComponent.teamIndex&&hc.gameObject!=owner.gameObject;
    internal static bool Visible(Vector3 origin,Vector3 point)=>!Physics.Linecast(origin,point,LayerIndex.world.mask,QueryTriggerInteraction.Ignore);
    internal static void Hit(CharacterBody owner,HealthComponent hc,Vector3 point,float damage,float proc,Skill s,bool c,bool crit,GameObject inflictor,ProcChainMask mask=default)
    {
        // Damage is applied only on the server; clients return without effect.
        if(!NetworkServer.active||!Hostile(owner,hc))return;
        var d=new DamageInfo{attacker=owner.gameObject,inflictor=inflictor,damage=damage,crit=crit,position=point,procCoefficient=proc,procChainMask=mask,damageType=Type(s,c),damageColorIndex=DamageColorIndex.Default};
        // Calling OnHitEnemy and OnHitAll after TakeDamage is what lets on-hit item effects
        // trigger from these direct hits.
        hc.TakeDamage(d);GlobalEventManager.instance.OnHitEnemy(d,hc.gameObject);GlobalEventManager.instance.OnHitAll(d,hc.gameObject);Telemetry.Hit(s,c,d);Visuals.Emit(point,point,.25f,VisualKind.Puncture,.12f,c);
    }
    internal static int Area(CharacterBody owner,Vector3 origin,float radius,float damage,float proc,Skill s,bool c,Vector3? forward=null)
    {
        if(!NetworkServer.active||!owner)return 0;
        // A full buffer may mean the non-alloc query was cut short, so the overlap is redone with
        // the allocating call to catch every collider.
        var b=Rent();int count=UnityEngine.Physics.OverlapSphereNonAlloc(origin,radius,b,LayerIndex.entityPrecise.mask,QueryTriggerInteraction.Collide);if(count==b.Length){b=UnityEngine.Physics.OverlapSphere(origin,radius,LayerIndex.entityPrecise.mask,QueryTriggerInteraction.Collide);count=b.Length;} var h=RentSet();int hits=0;
        // One entity can own several hurtboxes, so the set limits each HealthComponent to one hit.
        // With forward given, the nearest point must lie within 8 m and within 50 degrees of
        // forward (a dot of at least about 0.643). Each target rolls crit on its own.
        for(int i=0;i<count;i++){var hc=b[i]?b[i].GetComponent<HurtBox>()?.healthComponent:null;if(!Hostile(owner,hc)||h.Contains(hc))continue;var p=b[i].ClosestPoint(origin);var local=p-origin;if(forward.HasValue&&!Balance.InArc(Vector3.Dot(forward.Value,local.normalized),local.magnitude))continue;if(!Visible(origin,p))continue;h.Add(hc);Hit(owner,hc,p,damage,proc,s,c,owner.RollCrit(),owner.gameObject);hits++;}
        Return(b,h);Telemetry.Event(s,c,"pulse",hits);return hits;
    }
    /// <summary>
    /// On a world hit the point is lifted 0.1 along the surface normal so it sits off the surface;
    /// with no hit it is the ray's end at full range.
    /// </summary>
    internal static Vector3 AimPoint(Ray aim,float range)=>Physics.Raycast(aim,out var h,range,LayerIndex.world.mask,QueryTriggerInteraction.Ignore)?h.point+h.normal*.1f:aim.GetPoint(range);
    /// <summary>
    /// Skips bosses, champions, bodies without a motor or rigidbody, mass over 300, bodies out of
    /// sight, and bodies within 1 m. The target inward speed ramps from 0 at 1 m to 4 at 3 m. Only
    /// the shortfall against the current inward velocity is added, capped at 12*dt and scaled by
    /// min(1, 100/mass). Example: d=3, inward speed 1, dt=0.02, mass 200 gives a shortfall of 3, a
    /// cap of 0.24, and times 0.5 an add of 0.12, which is then multiplied by mass to form the
    /// force.
    /// </summary>
    internal static void Pull(CharacterBody owner,Vector3 center,float radius,float dt)
    {var b=Rent();int count=UnityEngine.Physics.OverlapSphereNonAlloc(center,radius,b,LayerIndex.entityPrecise.mask,QueryTriggerInteraction.Collide);var h=RentSet();for(int i=0;i<count;i++){var hc=b[i]?b[i].GetComponent<HurtBox>()?.healthComponent:null;if(!Hostile(owner,hc)||h.Contains(hc))continue;h.Add(hc);var body=hc.body;if(body.isBoss||body.isChampion||!body.characterMotor||!body.rigidbody||body.rigidbody.mass>300||!Visible(center,body.corePosition))continue;var delta=center-body.corePosition;float d=delta.magnitude;if(d<1)continue;float outward=Vector3.Dot(body.characterMotor.velocity,delta.normalized);float target=4*Mathf.Clamp01((d-1)/2f);float add=Mathf.Min(Mathf.Max(0,target-outward),12*dt)*Mathf.Clamp01(100/body.rigidbody.mass);hc.TakeDamageForce(delta.normalized*add*body.rigidbody.mass,true,false);}Return(b,h);}
    internal static Vector3 BlinkEndpoint(CharacterBody body,Vector3 direction,float range)
    {
        // Without a capsule collider the body stays where it is.
        var capsule=body.GetComponent<CapsuleCollider>();if(!capsule)return body.transform.position;
        // The radius uses the larger horizontal scale; half is the distance from the center to
        // each end-sphere center, floored at zero.
        var center=capsule.transform.TransformPoint(capsule.center);float radius=capsule.radius*Mathf.Max(Mathf.Abs(capsule.transform.lossyScale.x),Mathf.Abs(capsule.transform.lossyScale.z)),half=Mathf.Max(0,capsule.height*Mathf.Abs(capsule.transform.lossyScale.y)*.5f-radius);
        var up=center+Vector3.up*half;var down=center-Vector3.up*half;
        // Stops 0.08 short of the first wall; the loop then backs off in 0.1 steps while the
        // capsule still overlaps world geometry. Direction should be unit length, since it scales
        // these distances directly.
        float allowed=range;if(Physics.CapsuleCast(up,down,radius,direction,out var wall,range,LayerIndex.world.mask,QueryTriggerInteraction.Ignore))allowed=Mathf.Max(0,wall.distance-.08f);
        while(allowed>.01f&&Physics.CheckCapsule(up+direction*allowed,down+direction*allowed,radius,LayerIndex.world.mask,QueryTriggerInteraction.Ignore))allowed=Mathf.Max(0,allowed-.1f);
        // Gathers every collider along the path, triggers included, so map zones can be tested.
        var zones=Physics.OverlapCapsule(center,center+direction*allowed,radius+half,~0,QueryTriggerInteraction.Collide);int steps=Mathf.CeilToInt(allowed/.1f);
        // Walks the path in 0.1 steps. A point inside a TriggerEnter zone blocks, and so does a
        // point outside a TriggerExit zone that contains the start; either way the endpoint falls
        // back one step. The result offsets the transform position, not the capsule center.
        for(int i=1;i<=steps;i++){float d=Mathf.Min(allowed,i*.1f);var point=center+direction*d;bool blocked=false;foreach(var collider in zones){var zone=collider.GetComponent<MapZone>();if(!zone)continue;bool inside=zone.IsPointInsideMapZone(point);if(zone.triggerType==MapZone.TriggerType.TriggerEnter&&inside)blocked=true;if(zone.triggerType==MapZone.TriggerType.TriggerExit&&zone.IsPointInsideMapZone(center)&&!inside)blocked=true;}if(blocked){allowed=Mathf.Max(0,d-.1f);break;}}return body.transform.position+direction*allowed;
    }
    /// <summary>
    /// Each hostile in a 0.65-radius capsule from a to b takes one corrupted Displace hit for twice
    /// the owner's damage at proc 0.5. The hit point is the collider point nearest the hurtbox's
    /// projection onto the segment. Example: a=(0,0,0), b=(10,0,0) and a hurtbox at (4,1,0) give
    /// t=0.4 and the segment point (4,0,0).
    /// </summary>
    internal static void Path(CharacterBody owner,Vector3 a,Vector3 b)
    {var d=b-a;if(d.sqrMagnitude<.0001f)return;var c=Rent();int count=UnityEngine.Physics.OverlapCapsuleNonAlloc(a,b,.65f,c,LayerIndex.entityPrecise.mask,QueryTriggerInteraction.Collide);var h=RentSet();for(int i=0;i<count;i++){var hb=c[i]?c[i].GetComponent<HurtBox>():null;var hc=hb?hb.healthComponent:null;if(!Hostile(owner,hc)||h.Contains(hc))continue;var p=c[i].ClosestPoint(a+d*Mathf.Clamp01(Vector3.Dot(hb.transform.position-a,d)/d.sqrMagnitude));if(!Visible(a,p))continue;h.Add(hc);Hit(owner,hc,p,owner.damage*2,.5f,Skill.Displace,true,owner.RollCrit(),owner.gameObject);}Return(c,h);}
}
