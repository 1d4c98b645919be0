/*
 * Builds nine network-registered projectile templates at content load, one per mode, and spawns
 * them from the server through the game's projectile manager.
 */
namespace VoidFiendAlternates;

using R2API;
using RoR2; using RoR2.ContentManagement; using RoR2.Projectile;
using UnityEngine; using UnityEngine.Networking;

internal static class Projectiles
{
    internal static readonly GameObject[] Prefabs=new GameObject[9];
    internal static void Build(ContentPack pack)
    {
        // Parenting under an inactive, persistent container keeps the templates dormant and alive
        // across scene loads.
        var container=new GameObject("VFA Prefabs");container.SetActive(false);Object.DontDestroyOnLoad(container);
        for(int i=0;i<Prefabs.Length;i++)
        {
            var p=new GameObject("VoidFiendAltProjectile"+i);p.transform.SetParent(container.transform);p.AddComponent<NetworkIdentity>();
            var body=p.AddComponent<Rigidbody>();body.isKinematic=true;body.useGravity=false;p.AddComponent<TeamFilter>();
            // Prediction and impact on collision are off. Mode 1 procs at 0.55, mode 3 at 0.5, and
            // every other mode at 1.
            var controller=p.AddComponent<ProjectileController>();controller.allowPrediction=false;controller.doNotPerformImpactOnCollision=true;controller.procCoefficient=i switch{1=>.55f,3=>.5f,_=>1};
            // Clients do not resolve collisions; the position syncs about every 0.033 s.
            p.AddComponent<ProjectileDamage>();var network=p.AddComponent<ProjectileNetworkTransform>();network.allowClientsideCollision=false;network.positionTransmitInterval=.033f;
            p.AddComponent<VoidProjectile>().mode=i;Visuals.ProjectileShape(p,i);PrefabAPI.RegisterNetworkPrefab(p);Prefabs[i]=p;
        }
        pack.projectilePrefabs.Add(Prefabs);
    }
    /// <summary>
    /// Runs on the server only. Modes below 6 refuse to spawn when the origin is within 0.05 of
    /// world geometry, so they cannot start inside it. Force is always zero.
    /// </summary>
    internal static void Fire(CharacterBody body,int mode,Ray aim,float damage,bool crit,ProcChainMask mask=default)
    {if(!NetworkServer.active)return;if(mode<6&&Physics.CheckSphere(aim.origin,.05f,LayerIndex.world.mask,QueryTriggerInteraction.Ignore))return;ProjectileManager.instance.FireProjectile(new FireProjectileInfo{projectilePrefab=Prefabs[mode],position=aim.origin,rotation=Util.QuaternionSafeLookRotation(aim.direction),owner=body.gameObject,damage=damage,crit=crit,force=0,procChainMask=mask});}
}
