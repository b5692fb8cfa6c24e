/*
 * First-launch copy of the bundles shipped in StreamingAssets into the data folders that
 * LoadMusic and LoadTemplates read. StreamingAssets cannot be listed inside the apk, so the
 * shipped files are named here and read through WWW. Each counter drops as its files are written,
 * and InitLocalFilesRoutine waits for both to reach zero.
 */
using System.Collections;
using System.IO;
using UnityEngine;

public partial class AssetLoader {

    static readonly string[] shippedMusic = {
        "58a1c0de0000000000000001Sunrise", "58a1c0de0000000000000002Moonwalk"
    };

    static readonly string[] shippedTemplates = {
        "58b2c0de0000000000000001Alien", "58b2c0de0000000000000002AppleHead", "58b2c0de0000000000000003DayOfTheDead",
        "58b2c0de0000000000000004DiscoHead", "58b2c0de0000000000000005Diver", "58b2c0de0000000000000006FlowerPower",
        "58b2c0de0000000000000007Frozen", "58b2c0de0000000000000008FrozenV2", "58b2c0de0000000000000009FunnyGlasses",
        "58b2c0de0000000000000010GlamRock", "58b2c0de0000000000000011Gold", "58b2c0de0000000000000012Harajuku",
        "58b2c0de0000000000000013HeadBanger", "58b2c0de0000000000000014Octopus", "58b2c0de0000000000000015PartyPaint",
        "58b2c0de0000000000000016Pizza", "58b2c0de0000000000000017PopArt", "58b2c0de0000000000000018Puzzle",
        "58b2c0de0000000000000019PuzzleV2_Prototype", "58b2c0de0000000000000020Reindeer", "58b2c0de0000000000000021Seventies",
        "58b2c0de0000000000000022Snowman", "58b2c0de0000000000000023SolarSystem", "58b2c0de0000000000000024TeddyBoy",
        "58b2c0de0000000000000025Test"
    };

    IEnumerator CopyMusic() {
        musicFileWrites += shippedMusic.Length;
        foreach (string name in shippedMusic) {
            yield return StartCoroutine(CopyStreamingAsset("/MusicAssets/" + name + ".unityBundle"));
            musicFileWrites--;
        }
    }

    IEnumerator CopyTemplates() {
        templateFileWrites += shippedTemplates.Length;
        foreach (string name in shippedTemplates) {
            yield return StartCoroutine(CopyStreamingAsset("/TemplateAssets/" + name + ".unityBundle"));
            templateFileWrites--;
        }
    }

    IEnumerator CopyStreamingAsset(string path) {
        using (WWW www = new WWW(Application.streamingAssetsPath + path)) {
            yield return www;
            if (!string.IsNullOrEmpty(www.error)) {
                Debug.LogError("Error: " + www.error + " From: " + www.url);
                yield break;
            }
            Directory.CreateDirectory(Path.GetDirectoryName(Application.persistentDataPath + path));
            File.WriteAllBytes(Application.persistentDataPath + path, www.bytes);
        }
    }
}
