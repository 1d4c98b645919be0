/*
 * Plugin entry point. Awake binds configuration, registers the content provider, installs the
 * corruption and save hooks, and defers auditing to game load. OnDestroy undoes each of these
 * registrations.
 */
namespace VoidFiendAlternates;

using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using RoR2;
using RoR2.ContentManagement;
using R2API.Utils;

/// <summary>
/// Three R2API modules are required and the save plugin is optional; every player must run the same
/// mod version.
/// </summary>
[BepInPlugin(Guid,"Void Fiend Alternates",Version)][BepInDependency("com.bepis.r2api.language",BepInDependency.DependencyFlags.HardDependency)][BepInDependency("com.bepis.r2api.prefab",BepInDependency.DependencyFlags.HardDependency)][BepInDependency("com.bepis.r2api.damagetype",BepInDependency.DependencyFlags.HardDependency)][BepInDependency("com.KingEnderBrine.ProperSave",BepInDependency.DependencyFlags.SoftDependency)][NetworkCompatibility(CompatibilityLevel.EveryoneMustHaveMod,VersionStrictness.EveryoneNeedSameModVersion)]
public sealed class Plugin : BaseUnityPlugin
{
    /// <summary>Plugin identifier.</summary>
    public const string Guid="com.valnetix.voidfiendalternates"; public const string Version="0.1.0";
    /// <summary>
    /// saveEnabled records whether the save bridge was installed, so OnDestroy removes only what
    /// was added.
    /// </summary>
    internal static Plugin Instance; private bool saveEnabled;
    internal static ConfigEntry<bool> ReducedFlash,LowDensity,Diagnostics;
    /// <summary>
    /// Defaults: reduced flashing on, low effect density off, telemetry off.
    /// </summary>
    private void Awake(){Instance=this;ReducedFlash=Config.Bind("Accessibility","ReducedFlashing",true,"Dim short hit flashes. No screen shake is added.");LowDensity=Config.Bind("Accessibility","LowEffectDensity",false,"Reduce decorative segments; preserve attack boundaries.");Diagnostics=Config.Bind("Diagnostics","Telemetry",false,"Write aggregate combat samples every 30 seconds; no player names or inventory changes.");ContentManager.collectContentPackProviders+=Collect;Pairing.Install();SaveWire.Install();RoR2Application.onLoad+=Audit;Logger.LogInfo($"Void Fiend Alternates {Version}; immutable balance {Balance.Revision}; Windows runtime acceptance pending.");}
    private void Collect(ContentManager.AddContentPackProviderDelegate add)=>add(new Content());
    /// <summary>
    /// The save bridge is installed only when the optional save plugin is present at load time.
    /// </summary>
    private void Audit(){Content.Audit();if(Chainloader.PluginInfos.ContainsKey("com.KingEnderBrine.ProperSave")){SaveBridge.Install();saveEnabled=true;}}
    private void OnDestroy(){ContentManager.collectContentPackProviders-=Collect;RoR2Application.onLoad-=Audit;Pairing.Uninstall();SaveWire.Uninstall();if(saveEnabled)SaveBridge.Uninstall();}
    /// <summary>
    /// Both helpers depend on Instance, which Awake sets.
    /// </summary>
    internal static void Log(string s)=>Instance.Logger.LogInfo(s);internal static void Warn(string s)=>Instance.Logger.LogWarning(s);
}
