// Stand-in for the ProperSave plug-in: saving gathers every OnGatherSaveData handler's data into a
// JSON file; loading reads one and raises Loading.OnLoadingEnded with the loaded SaveFile.
using System;
using System.Collections.Generic;
using System.IO;
using BepInEx;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ProperSave
{
    [BepInPlugin("com.KingEnderBrine.ProperSave", "ProperSave", "2.0.0")]
    public sealed class ProperSavePlugin : BaseUnityPlugin
    {
        public static void Save(string path)
        {
            var data = SaveFile.Gather();
            var file = new SaveFile();
            foreach (var pair in data) file.ModdedData[pair.Key] = JToken.FromObject(pair.Value);
            File.WriteAllText(path, JsonConvert.SerializeObject(file, Formatting.Indented));
        }
        /// <summary>
        /// This stub loading only deserializes the file and raises OnLoadingEnded at once;
        /// ProperSave itself restores a saved run before that event.
        /// </summary>
        public static void Load(string path) => Loading.Loaded(JsonConvert.DeserializeObject<SaveFile>(File.ReadAllText(path)));
    }

    public sealed class SaveFile
    {
        public static event Action<Dictionary<string, object>> OnGatherSaveData;
        internal static Dictionary<string, object> Gather() { var data = new Dictionary<string, object>(); OnGatherSaveData?.Invoke(data); return data; }
        public Dictionary<string, JToken> ModdedData { get; set; } = new Dictionary<string, JToken>();
        public T TryGetModdedData<T>(string key) => ModdedData.TryGetValue(key, out var token) ? token.ToObject<T>() : default;
    }

    public static class Loading
    {
        public static event Action<SaveFile> OnLoadingEnded;
        internal static void Loaded(SaveFile file) => OnLoadingEnded?.Invoke(file);
    }
}
