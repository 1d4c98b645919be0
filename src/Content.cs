/*
 * Supplies content to the game's loader. The static step stamps the pack identifier, loads the
 * base survivor prefab, waits for visual materials and has Registry fill the pack; a missing
 * prefab aborts loading with an exception. The generate step copies that pack into the output.
 */
namespace VoidFiendAlternates;

using System;
using System.Collections;
using RoR2.ContentManagement;
using UnityEngine;
using UnityEngine.AddressableAssets;

/// <summary>Content pack provider.</summary>
public sealed class Content : IContentPackProvider
{
    /// <summary>
    /// Filled once during static loading and copied out on each generate call.
    /// </summary>
    private readonly ContentPack pack=new();
    /// <summary>Pack identifier.</summary>
    public string identifier=> Plugin.Guid;
    /// <summary>Static content build.</summary>
    public IEnumerator LoadStaticContentAsync(LoadStaticContentAsyncArgs args){typeof(ContentPack).GetProperty("identifier").SetValue(pack,identifier,null);var prefab=Addressables.LoadAssetAsync<GameObject>("RoR2/DLC1/VoidSurvivor/VoidSurvivorBody.prefab");yield return prefab;if(!prefab.Result)throw new InvalidOperationException("VoidSurvivorBody missing: unsupported game content.");yield return Visuals.LoadMaterialAsync();Registry.Build(pack,prefab.Result);args.ReportProgress(1);}
    /// <summary>Copy static content.</summary>
    public IEnumerator GenerateContentPackAsync(GetContentPackAsyncArgs args){ContentPack.Copy(pack,args.output);args.ReportProgress(1);yield break;}
    /// <summary>Finalize content.</summary>
    public IEnumerator FinalizeAsync(FinalizeAsyncArgs args){args.ReportProgress(1);yield break;}
    /// <summary>
    /// Called from Plugin once the game has finished loading.
    /// </summary>
    internal static void Audit(){Registry.Audit();}
}
