/*
 * Loads music and template asset bundles plus recorded-video folders from persistent storage into
 * three public lists, and orders the first two from a saved or freshly downloaded order. Loading
 * runs as a chain: Init starts music, and each stage registers for a named NotificationCenter
 * notification, posts it when its coroutines finish, and its handler sorts and starts the next
 * stage (music, then templates, then my videos), ending with OnAllAssetsLoaded. Within a stage,
 * one coroutine per bundle runs concurrently, and a shared counter tracks how many are still in
 * flight; a waiting coroutine polls it each frame until it reaches zero. A lazily created
 * singleton on a persistent GameObject owns all of this state.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Calromex;

public partial class AssetLoader : MonoBehaviour {

    /// <summary>
    /// One line of a saved order file: a content id and the position it should take when sorting.
    /// </summary>
    private class SavedOrderItem {
        public string id;
        public long position;
        public SavedOrderItem(string id, string position) {
            this.id = id;
            // Throws FormatException if the text is not an integer; the parsed int is widened to
            // long.
            this.position = int.Parse(position);
        }
    }

    /// <summary>
    /// Each list is replaced with a new, empty one when its stage starts loading, so it is only
    /// complete after that stage's notification.
    /// </summary>
    public List<TemplateData> templateDataList { get; private set; }
    public List<MusicData> musicDataList { get; private set; }
    public List<MyVideoData> myVideoDataList { get; private set; }

    /// <summary>
    /// In-flight counters: the bundle counters are raised by each prefab coroutine on entry and
    /// lowered on every exit path, and waiting loops poll them until zero.
    /// </summary>
    private int templateBundleLoads = 0;
    private int musicBundleLoads = 0;
    private int templateFileWrites = 0;
    private int musicFileWrites = 0;

    private static AssetLoader instance = null;

    /// <summary>
    /// Creates the loader on first use, on its own GameObject kept across scene loads.
    /// </summary>
    public static AssetLoader Instance {
        get {
            // Uses Unity's object truth test, so a destroyed instance also counts as missing and
            // is recreated.
            if (!instance) {
                GameObject go = new GameObject("AssetLoader");
                instance = go.AddComponent<AssetLoader>();
                DontDestroyOnLoad(instance);
            }
            return instance;
        }
    }

    /// <summary>
    /// Removes both bundle folders recursively and then has ContentDownload clear its own files;
    /// the in-memory lists are left as they are.
    /// </summary>
    public void ClearFiles() {
        string dbPath = Application.persistentDataPath;
        string pathMusic = dbPath + "/MusicAssets";
        string pathTemplate = dbPath + "/TemplateAssets";
        if (Directory.Exists(pathMusic)) {
            Directory.Delete(pathMusic, true);
        }
        if (Directory.Exists(pathTemplate)) {
            Directory.Delete(pathTemplate, true);
        }
        ContentDownload.Instance.ClearFiles();
    }

    /// <summary>
    /// Removes only the music bundle folder; musicDataList keeps its loaded entries until the next
    /// load.
    /// </summary>
    public void DeleteAllSongs() {
        string dbPath = Application.persistentDataPath;
        string pathMusic = dbPath + "/MusicAssets";
        if (Directory.Exists(pathMusic)) {
            Directory.Delete(pathMusic, true);
        }
    }

    #region initLocalFiles

    public void InitLocalFiles() {
        StartCoroutine(InitLocalFilesRoutine());
    }

    /// <summary>
    /// Copies local content, waits for the copies, then caches it and announces
    /// OnLocalFilesInitFinished.
    /// </summary>
    private IEnumerator InitLocalFilesRoutine() {
        // Waits two frames before starting the copies.
        yield return null;
        yield return null;
        // Both copy coroutines run side by side; the loop below polls once per frame until both
        // file-write counters are back to zero.
        StartCoroutine(CopyMusic());
        StartCoroutine(CopyTemplates());

        //wait for both copying to finish
        while (musicFileWrites > 0 || templateFileWrites > 0) {
            yield return null;
        }

        //AFTER COPY LOCAL FILES, CACHE LOCAL FILES
        StartCoroutine(ContentDownload.Instance.CacheLocalFiles(
            () => {
                // Posted only after ContentDownload has finished caching, so listeners can rely on
                // both the copy and the cache being done.
                NotificationCenter.DefaultCenter.PostNotification(this, "OnLocalFilesInitFinished");
            }
        ));
    }

    #endregion

    #region loadBundles

    /// <summary>
    /// Entry point of the load chain; everything else follows from notifications.
    /// </summary>
    public void Init() {
        LoadMusic();
    }

    /// <summary>
    /// With a connection, the remote list replaces the saved order file before sorting; offline, or
    /// when the remote list is empty, the order saved earlier is used.
    /// </summary>
    void OnMusicLoaded() {
        if (NetworkConnectivity.CheckStatus() != NetworkConnectivity.Status.NoConnection) {
            ContentDownload.Instance.GetMusicList(remoteList => {
                if (remoteList.Count > 0) {
                    SaveMusicOrder(remoteList);
                }
                SortMusic();
            });
        } else {
            SortMusic();
        }
    }

    /// <summary>
    /// Rewrites the order file as one "id||position" line per remote item, for example id "abc" at
    /// position 3 becomes "abc||3".
    /// </summary>
    void SaveMusicOrder(List<CMSRequests.MusicJSON> remoteList) {
        string filePath = Application.persistentDataPath + "/SavedMusicOrder.txt";

        if (!File.Exists(filePath)) {
            // Dispose closes the handle right away, so the writes below can open the file.
            File.CreateText(filePath).Dispose();
        }

        // Truncates any previous order so only the current remote list remains.
        File.WriteAllText(filePath, string.Empty);

        using (TextWriter tw = File.AppendText(filePath)) {
            foreach (CMSRequests.MusicJSON item in remoteList) {
                string contents = string.Format("{0}||{1}", item.id, item.position);
                tw.WriteLine(contents);
            }
        }
    }

    /// <summary>
    /// Reads the order written by SaveMusicOrder; a missing file is created empty and gives an
    /// empty list.
    /// </summary>
    List<SavedOrderItem> LoadSavedMusicOrder() {
        string filePath = Application.persistentDataPath + "/SavedMusicOrder.txt";

        if (!File.Exists(filePath)) {
            // Later calls then find an empty file and also return an empty list.
            File.CreateText(filePath).Dispose();
            return new List<SavedOrderItem>();
        }

        List<SavedOrderItem> orderList = new List<SavedOrderItem>();
        using (TextReader tr = File.OpenText(filePath)) {
            string line = string.Empty;
            while ((line = tr.ReadLine()) != null) {
                if (!string.IsNullOrEmpty(line)) {
                    // Each non-empty line must hold an id and an integer position separated by
                    // "||", e.g. "abc||3" splits into "abc" and "3".
                    string[] values = line.Split(new[] { "||" }, System.StringSplitOptions.RemoveEmptyEntries);
                    orderList.Add(new SavedOrderItem(values[0], values[1]));
                }
            }
        }
        return orderList;
    }

    /// <summary>
    /// Applies saved positions to loaded music, orders the list, and moves the chain on to
    /// templates.
    /// </summary>
    void SortMusic() {
        //First sort from saved file
        List<SavedOrderItem> savedList = LoadSavedMusicOrder();
        if (savedList.Count > 0) {
            Debug.Log("savedList.Count :" + savedList.Count);
            foreach (var savedItem in savedList) {
                try {
                    // First throws when no loaded track has the saved id; the catch logs that and
                    // moves on, so saved ids without a bundle are skipped.
                    MusicData md = musicDataList.First(music => music.data.id == savedItem.id);
                    if (md != null) {
                        md.data.position = savedItem.position;
                    }
                } catch {
                    Debug.Log("SortMusic item predicate had an issue");
                }
            }
        }

        //Second sort from positions
        if (musicDataList.Count > 0) {
            // List.Sort is not stable, so tracks with equal positions may end up in any order.
            musicDataList.Sort(delegate (MusicData x, MusicData y) {
                return x.data.position.CompareTo(y.data.position);
            });
            // Reversed into descending order; then the lowest position goes to the front. Example:
            // positions 1, 2, 3 sort to 1, 2, 3, reverse to 3, 2, 1, and end as 1, 3, 2.
            musicDataList.Reverse();

            //move the last item of the list to the start
            musicDataList.Insert(0, musicDataList[musicDataList.Count - 1]);
            musicDataList.RemoveAt(musicDataList.Count - 1);
        }

        // The music notification is no longer handled once sorting is done; templates start only
        // after the music list is final.
        NotificationCenter.DefaultCenter.RemoveObserver(this, "OnMusicLoaded");
        LoadTemplates();
    }

    /// <summary>
    /// Same flow as OnMusicLoaded, using the template list and its own order file.
    /// </summary>
    void OnTemplatesLoaded() {
        if (NetworkConnectivity.CheckStatus() != NetworkConnectivity.Status.NoConnection) {
            ContentDownload.Instance.GetTemplateList(remoteList => {
                if (remoteList.Count > 0) {
                    SaveTemplateOrder(remoteList);
                }
                SortTemplates();
            });
        } else {
            SortTemplates();
        }
    }

    /// <summary>
    /// Same file format and truncate-then-append steps as SaveMusicOrder, in a separate file.
    /// </summary>
    void SaveTemplateOrder(List<CMSRequests.TemplateJSON> remoteList) {
        string filePath = Application.persistentDataPath + "/SavedTemplateOrder.txt";

        if (!File.Exists(filePath)) {
            File.CreateText(filePath).Dispose();
        }

        File.WriteAllText(filePath, string.Empty);

        using (TextWriter tw = File.AppendText(filePath)) {
            foreach (CMSRequests.TemplateJSON item in remoteList) {
                string contents = string.Format("{0}||{1}", item.id, item.position);
                tw.WriteLine(contents);
            }
        }
    }

    /// <summary>
    /// Mirrors LoadSavedMusicOrder for the template order file.
    /// </summary>
    List<SavedOrderItem> LoadSavedTemplateOrder() {
        string filePath = Application.persistentDataPath + "/SavedTemplateOrder.txt";

        if (!File.Exists(filePath)) {
            File.CreateText(filePath).Dispose();
            return new List<SavedOrderItem>();
        }

        List<SavedOrderItem> orderList = new List<SavedOrderItem>();
        using (TextReader tr = File.OpenText(filePath)) {
            string line = string.Empty;
            while ((line = tr.ReadLine()) != null) {
                if (!string.IsNullOrEmpty(line)) {
                    string[] values = line.Split(new[] { "||" }, System.StringSplitOptions.RemoveEmptyEntries);
                    orderList.Add(new SavedOrderItem(values[0], values[1]));
                }
            }
        }
        return orderList;
    }

    void SortTemplates() {
        //First sort from saved file
        List<SavedOrderItem> savedList = LoadSavedTemplateOrder();
        if (savedList.Count > 0) {
            foreach (var savedItem in savedList) {
                try {
                    // Unknown ids throw and are logged, as in SortMusic.
                    TemplateData td = templateDataList.First(template => template.data.id == savedItem.id);
                    if (td != null) {
                        td.data.position = savedItem.position;
                    }
                } catch {
                    Debug.Log("SortTemplates item predicate had an issue");
                }
            }
        }

        // Second sort from positions
        templateDataList.Sort (delegate(TemplateData x, TemplateData y) {
            // Templates stay in plain ascending position order, with no reverse or move as music
            // has.
            return x.data.position.CompareTo (y.data.position);
        });

        NotificationCenter.DefaultCenter.RemoveObserver(this, "OnTemplatesLoaded");
        LoadMyVideos();
    }

    /// <summary>
    /// Final step of the chain: after my videos load, OnAllAssetsLoaded tells listeners all three
    /// lists are ready.
    /// </summary>
    void OnMyVideosLoaded() {
        NotificationCenter.DefaultCenter.RemoveObserver(this, "OnMyVideosLoaded");

        //All assets are now loaded and converted.
        NotificationCenter.DefaultCenter.PostNotification(this, "OnAllAssetsLoaded");
    }

    /// <summary>
    /// Relays the internal delete notification as the completion notice callers listen for.
    /// </summary>
    void OnMyVideoDeleted() {
        NotificationCenter.DefaultCenter.PostNotification(this, "OnMyVideoDeletedComplete");
    }

    /// <summary>
    /// Registers for OnMusicLoaded before any coroutine can post it.
    /// </summary>
    void LoadMusic() {
        NotificationCenter.DefaultCenter.AddObserver(this, "OnMusicLoaded");

        musicDataList = new List<MusicData>();

        string path = Application.persistentDataPath + "/MusicAssets";

        if (Directory.Exists(path)) {
            StartCoroutine(LoadMusicBunbles(path));
        } else {
            Debug.LogWarning("Directory does not exists! " + path);
            // Posts right away so the chain still reaches templates and my videos, with an empty
            // music list.
            NotificationCenter.DefaultCenter.PostNotification(this, "OnMusicLoaded");
        }
    }

    /// <summary>
    /// StartCoroutine runs each LoadMusicPrefabs up to its first yield at once, so each one has
    /// raised musicBundleLoads before the wait loop below checks it.
    /// </summary>
    IEnumerator LoadMusicBunbles(string path) {
        foreach (var file in Directory.GetFiles(path)) {
            string ext = Path.GetExtension(file);

            // The extension comparison is case-sensitive; other files in the folder are ignored.
            if (ext.Equals(".unityBundle")) {
                StartCoroutine(LoadMusicPrefabs(file));
            }
        }

        // Bundles finish in any order, so musicDataList holds them in completion order until
        // SortMusic runs.
        while (musicBundleLoads > 0) {
            yield return null;
        }

        NotificationCenter.DefaultCenter.PostNotification(this, "OnMusicLoaded");
    }

    /// <summary>
    /// Loads one bundle, takes its first prefab, and adds that prefab's MusicData after parsing its
    /// JSON and beat times.
    /// </summary>
    IEnumerator LoadMusicPrefabs(string path) {
        // Raised before any yield; each return path below lowers it again so the wait in
        // LoadMusicBunbles can end.
        musicBundleLoads++;

        // Waits until Unity's Caching system is ready.
        while (!Caching.ready) {
            yield return null;
        }

        string filePath = Path.Combine(@"file://", path);
        // Loads the bundle asynchronously; a null result means it could not be read.
        AssetBundleCreateRequest bundleLoadRequest = AssetBundle.LoadFromFileAsync(filePath);

        yield return bundleLoadRequest;
        AssetBundle bundle = bundleLoadRequest.assetBundle;
        if (bundle == null) {
            Debug.LogWarning("Failed to load AssetBundle of bundle: " + bundle);
            musicBundleLoads--;
            yield break;
        }

        string prefabName = null;

        // Only the first asset name ending in .prefab is used; any further prefabs in the bundle
        // are ignored.
        foreach (string n in bundle.GetAllAssetNames()) {
            string ext = Path.GetExtension(n);
            if (ext.Equals(".prefab")) {
                prefabName = Path.GetFileNameWithoutExtension(n);
                break;
            }
        }
        if (prefabName == null) {
            Debug.Log("No Prefab found in AssetBundle!");
            // Unload(false) releases the bundle itself but keeps objects already loaded from it.
            bundle.Unload(false);
            musicBundleLoads--;
            yield break;
        }

        // Loads the prefab as a GameObject; the component read below must be on it.
        AssetBundleRequest request = bundle.LoadAssetAsync(prefabName, typeof(GameObject));
        yield return request;
        GameObject go = request.asset as GameObject;

        // ParseJSON and ParseBeatTimes must run before the entry is added, so the sort and the
        // lookups can use data.id and data.position.
        MusicData musicData = go.GetComponent<MusicData>();
        musicData.ParseJSON();
        musicData.ParseBeatTimes();

        musicDataList.Add(musicData);

        // The loaded prefab and its MusicData stay valid after the bundle is unloaded.
        bundle.Unload(false);

        musicBundleLoads--;
    }

    /// <summary>
    /// Same pattern as LoadMusic: register, reset the list, then load or post at once if the folder
    /// is missing.
    /// </summary>
    void LoadTemplates() {
        NotificationCenter.DefaultCenter.AddObserver(this, "OnTemplatesLoaded");

        templateDataList = new List<TemplateData>();

        string path = Application.persistentDataPath + "/TemplateAssets";

        if (Directory.Exists(path)) {
            StartCoroutine(LoadTemplateBunbles(path));
        } else {
            Debug.LogWarning("Directory does not exists! " + path);
            NotificationCenter.DefaultCenter.PostNotification(this, "OnTemplatesLoaded");
        }

    }

    IEnumerator LoadTemplateBunbles(string path) {
        foreach (var file in Directory.GetFiles(path)) {
            string ext = Path.GetExtension(file);

            if (ext.Equals(".unityBundle")) {
                StartCoroutine(LoadTemplatePrefabs(file));
            }
        }

        while (templateBundleLoads > 0) {
            yield return null;
        }

        NotificationCenter.DefaultCenter.PostNotification(this, "OnTemplatesLoaded");
    }

    /// <summary>
    /// Like LoadMusicPrefabs but reads the bundle through WWW, which is disposed on every exit
    /// path, and only parses JSON.
    /// </summary>
    IEnumerator LoadTemplatePrefabs(string path) {
        templateBundleLoads++;

        while (!Caching.ready) {
            yield return null;
        }

        print(path);
        WWW www = new WWW("file:///" + path);
        yield return www;

        AssetBundle bundle = www.assetBundle;
        if (bundle == null) {
            Debug.LogWarning("Failed to load AssetBundle of path: " + path + ", with error: " + www.error);
            www.Dispose();
            templateBundleLoads--;
            yield break;
        }

        string prefabName = null;

        foreach (string n in bundle.GetAllAssetNames()) {
            string ext = Path.GetExtension(n);
            if (ext.Equals(".prefab")) {
                prefabName = Path.GetFileNameWithoutExtension(n);
                break;
            }
        }
        if (prefabName == null) {
            Debug.LogWarning("No Prefab found in AssetBundle!");
            bundle.Unload(false);
            www.Dispose();
            templateBundleLoads--;
            yield break;
        }

        AssetBundleRequest request = bundle.LoadAssetAsync(prefabName, typeof(GameObject));
        yield return request;
        GameObject go = request.asset as GameObject;

        TemplateData templateData = go.GetComponent<TemplateData>();
        templateData.ParseJSON();

        templateDataList.Add(templateData);

        bundle.Unload(false);
        // Destroys the bundle object as well after unloading it.
        Destroy(bundle);
        www.Dispose();

        templateBundleLoads--;
    }

    #endregion

    #region copyLocalFiles

    /// <summary>
    /// Copies a fixed set of five test videos, each with a video, a clip JSON and a cover image,
    /// from streaming assets into the persistent folder.
    /// </summary>
    IEnumerator CopyMyVideosTest() {
        string persistantPath = Application.persistentDataPath + "/MyVideoAssets";
        string streamingPath = Application.streamingAssetsPath + "/MyVideoAssets";
        // Each entry is a subfolder plus a file name, so files land in one folder per video.
        string[] fileNames = new string[] {
            "TestMyVideo1" + Path.DirectorySeparatorChar + "test_my_video_1.mp4",
            "TestMyVideo1" + Path.DirectorySeparatorChar + "Test_my_video_clip_1.json",
            "TestMyVideo1" + Path.DirectorySeparatorChar + "test_my_video_cover_1.png",

            "TestMyVideo2" + Path.DirectorySeparatorChar + "test_my_video_2.mp4",
            "TestMyVideo2" + Path.DirectorySeparatorChar + "Test_my_video_clip_2.json",
            "TestMyVideo2" + Path.DirectorySeparatorChar + "test_my_video_cover_2.png",

            "TestMyVideo3" + Path.DirectorySeparatorChar + "test_my_video_3.mp4",
            "TestMyVideo3" + Path.DirectorySeparatorChar + "Test_my_video_clip_3.json",
            "TestMyVideo3" + Path.DirectorySeparatorChar + "test_my_video_cover_3.png",

            "TestMyVideo4" + Path.DirectorySeparatorChar + "test_my_video_4.mp4",
            "TestMyVideo4" + Path.DirectorySeparatorChar + "Test_my_video_clip_4.json",
            "TestMyVideo4" + Path.DirectorySeparatorChar + "test_my_video_cover_4.png",

            "TestMyVideo5" + Path.DirectorySeparatorChar + "test_my_video_5.mp4",
            "TestMyVideo5" + Path.DirectorySeparatorChar + "Test_my_video_clip_5.json",
            "TestMyVideo5" + Path.DirectorySeparatorChar + "test_my_video_cover_5.png"
        };

        if (!Directory.Exists(persistantPath)) {
            Directory.CreateDirectory(persistantPath);
        }

        for (int i = 0; i < fileNames.Length; i++) {
            string peristantFilePath = persistantPath + Path.DirectorySeparatorChar + fileNames[i];
            // Files already present are kept, so repeat runs copy only what is missing.
            if (File.Exists(persistantPath + Path.DirectorySeparatorChar + fileNames[i])) {
                continue;
            }

            string fileName = streamingPath + Path.DirectorySeparatorChar + fileNames[i];

            // The streaming-assets file is read through a WWW request and written out from its
            // bytes.
            using (WWW www = new WWW(fileName)) {
                yield return www;
                // A failed read is logged and that file is skipped; the loop goes on with the
                // rest.
                if (!string.IsNullOrEmpty(www.error)) {
                    Debug.LogError("Error: " + www.error + " From: " + www.url);
                    continue;
                }

                string directory = Path.GetDirectoryName(peristantFilePath);

                if (!Directory.Exists(directory)) {
                    Directory.CreateDirectory(directory);
                }

                // Creates the target file or overwrites it with the downloaded bytes.
                File.WriteAllBytes(persistantPath + Path.DirectorySeparatorChar + fileNames[i], www.bytes);
            }
        }
    }
    #endregion

    #region directory management

    /// <summary>
    /// Creates the target folder if needed and copies into it; a missing source only logs a
    /// warning.
    /// </summary>
    void CopyDirectories(string from, string to, bool recursive = false) {
        if (Directory.Exists(from)) {
            if (!Directory.Exists(to)) {
                Directory.CreateDirectory(to);
            }
            CopyAllFiles(from, to, recursive);
        } else {
            Debug.LogWarning("Directory does not exists! Nothing to copy. " + from);
        }
    }

    /// <summary>
    /// With recursive set, each subfolder is copied first through CopyDirectories, which calls back
    /// here for its contents.
    /// </summary>
    void CopyAllFiles(string from, string to, bool recursive = false) {
        if (recursive) {
            string[] subDirs = Directory.GetDirectories(from);
            foreach (string dir in subDirs) {
                string targetPath = Path.Combine(to, Path.GetFileName(dir));
                CopyDirectories(dir, targetPath, true);
            }
        }

        string[] files = Directory.GetFiles(from);
        foreach (string file in files) {
            // Skips .DS_Store files.
            if (Path.GetExtension(file).Equals(".DS_Store")) {
                continue;
            }
            string targetPath = Path.Combine(to, Path.GetFileName(file));
            // Existing target files are never overwritten; they are logged and left as they are.
            if (!File.Exists(targetPath)) {
                File.Copy(file, targetPath);
            } else {
                Debug.LogWarning("File already exists! Nothing to copy. " + targetPath);
            }
        }
    }

    /// <summary>
    /// Deletes the folder holding the video file and drops the entry from the list, then posts a
    /// notification either way.
    /// </summary>
    public void DeleteMyVideo(MyVideoData myVideoData) {
        NotificationCenter.DefaultCenter.AddObserver(this, "OnMyVideoDeleted");
        if (myVideoDataList.Contains(myVideoData)) {
            // The stored path may be a file URL, so the scheme is removed to get a file-system
            // path.
            string path = myVideoData.videoPath.Replace("file://", string.Empty);
            string videoDir = Path.GetDirectoryName(path);
            StartCoroutine(DeleteAllFiles(videoDir));
            //remove from list too
            myVideoDataList.Remove(myVideoData);
            // Handled by OnMyVideoDeleted, which posts OnMyVideoDeletedComplete; the not-found
            // branch posts that completion directly.
            NotificationCenter.DefaultCenter.PostNotification(this, "OnMyVideoDeleted");
        } else {
            Debug.LogWarning("My Video not found! Nothing to delete." + myVideoData);
            NotificationCenter.DefaultCenter.PostNotification(this, "OnMyVideoDeletedComplete");
        }
    }

    /// <summary>
    /// Depth first: each subfolder is emptied and removed before this folder's files, so the final
    /// non-recursive Directory.Delete finds it empty.
    /// </summary>
    IEnumerator DeleteAllFiles(string path) {
        string[] dirs = Directory.GetDirectories(path);
        foreach (string dir in dirs) {
            yield return StartCoroutine(DeleteAllFiles(dir));
        }

        string[] files = Directory.GetFiles(path);
        foreach (string file in files) {
            File.Delete(file);
        }
        Directory.Delete(path);
    }

    /// <summary>
    /// Deletes .meta files from both bundle folders; Directory.GetFiles throws if either folder is
    /// missing.
    /// </summary>
    void TidyMovedFiles() {
        List<string> allFilesMoved = new List<string>(8);
        allFilesMoved.AddRange(Directory.GetFiles(Application.persistentDataPath + "/TemplateAssets"));
        allFilesMoved.AddRange(Directory.GetFiles(Application.persistentDataPath + "/MusicAssets"));

        foreach (var file in allFilesMoved) {
            if (Path.GetExtension(file) == ".meta") {
                File.Delete(file);
            }
        }
    }

    #endregion

    #region MyVideos

    /// <summary>
    /// Last loading stage; its notification leads to OnMyVideosLoaded and OnAllAssetsLoaded.
    /// </summary>
    public void LoadMyVideos() {
        NotificationCenter.DefaultCenter.AddObserver(this, "OnMyVideosLoaded");

        myVideoDataList = new List<MyVideoData>();

        string path = Application.persistentDataPath + "/MyVideoAssets";

        if (Directory.Exists(path)) {
            StartCoroutine(LoadMyVideoDirectory(path));
        } else {
            Debug.LogWarning("Directory does not exists! " + path);
            NotificationCenter.DefaultCenter.PostNotification(this, "OnMyVideosLoaded");
        }
    }

    /// <summary>
    /// Rebuilds the list without registering an observer and signals OnMyVideosReloaded, so the
    /// main load chain is not run again.
    /// </summary>
    public void ReloadMyVideos() {
        myVideoDataList = new List<MyVideoData>();
        string path = Application.persistentDataPath + "/MyVideoAssets";

        if (Directory.Exists(path)) {
            StartCoroutine(LoadMyVideoDirectory(path, true));
        } else {
            Debug.LogWarning("Directory does not exists! " + path);
            NotificationCenter.DefaultCenter.PostNotification(this, "OnMyVideosReloaded");
        }
    }

    /// <summary>
    /// An entry already in the list, by Equals, gets the new data; otherwise the video is appended.
    /// </summary>
    public void AddNewMyVideo(MyVideoData vid) {
        if (myVideoDataList.Contains(vid)) {
            int index = myVideoDataList.IndexOf(vid);
            myVideoDataList[index].data = vid.data;
        } else {
            myVideoDataList.Add(vid);
        }
    }

    /// <summary>
    /// Loads one subfolder at a time and posts the loaded or reloaded notification when all are
    /// done.
    /// </summary>
    IEnumerator LoadMyVideoDirectory(string path, bool reload = false) {
        DirectoryInfo info = new DirectoryInfo(path);
        // Folders are taken in descending name order, e.g. "TestMyVideo5" before "TestMyVideo1",
        // which becomes the list order.
        DirectoryInfo[] directories = info.GetDirectories()
            .OrderByDescending(p => p.Name).ToArray();

        foreach (DirectoryInfo directory in directories) {
            // Waiting on each nested coroutine keeps the list in that folder order.
            yield return StartCoroutine(LoadMyVideoFiles(directory.FullName));
        }

        if (reload) {
            NotificationCenter.DefaultCenter.PostNotification(this, "OnMyVideosReloaded");
        } else {
            NotificationCenter.DefaultCenter.PostNotification(this, "OnMyVideosLoaded");
        }
    }

    /// <summary>
    /// Builds one MyVideoData from a folder's video, JPEG thumbnail and JSON; if several files
    /// share a kind, the last one found is used.
    /// </summary>
    IEnumerator LoadMyVideoFiles(string path) {
        string videoPath = null;
        string thumbnailPath = null;
        string data = null;
        Texture2D texture = null;

        string[] files = Directory.GetFiles(path);
        foreach (var file in files) {
            string ext = Path.GetExtension(file);

            // Only the exact extensions .mov, .mp4, .jpeg and .json count; .jpg or .png files are
            // ignored.
            if (ext.Equals(".mov") || ext.Equals(".mp4")) {
                videoPath = file;
            } else if (ext.Equals(".jpeg")) {
                string finalPath = Path.Combine(@"file://", file);
                byte[] fileData = File.ReadAllBytes(finalPath);
                yield return fileData;
                // LoadImage resizes the texture to the image, so 2x2 is only the starting size.
                texture = new Texture2D(2, 2, TextureFormat.DXT5, false);
                // Yielding a plain value just waits one frame before the next file.
                yield return texture.LoadImage(fileData);
                thumbnailPath = file;
            } else if (ext.Equals(".json")) {
                string finalPath = Path.Combine(@"file://", file);
                data = File.ReadAllText(finalPath);
                yield return data;
            }
        }

        // All four parts are required; a folder missing any of them is logged and left out of the
        // list.
        if (videoPath != null && thumbnailPath != null && data != null && texture != null) {
            MyVideoData myVideoData = new MyVideoData(videoPath, thumbnailPath, data, texture);
            myVideoDataList.Add(myVideoData);
        } else {
            Debug.LogWarning("Invalid my video data! " + path);
        }
        yield break;
    }

    /// <summary>
    /// Returns an empty string for an unknown id; templateDataList must already have been set by
    /// LoadTemplates.
    /// </summary>
    public string GetNameForTemplateID(string templateID) {
        var td = templateDataList.FirstOrDefault(e => e.data.id == templateID);
        if (td == null) {
            return string.Empty;
        } else {
            return td.data.title;
        }
    }

    /// <summary>
    /// Returns the music title for an id, or an empty string when no loaded track matches.
    /// </summary>
    public string GetNameForAudioID(string audioID) {
        var md = musicDataList.FirstOrDefault(e => e.data.id == audioID);
        if (md == null) {
            return string.Empty;
        } else {
            return md.data.title;
        }
    }

    //Since we made changes to cache the video during record, we need to delete loose files
    public void TidyUpLooseVideos() {
        // Only the top level of the persistent folder is scanned; videos in subfolders such as
        // MyVideoAssets are kept.
        string[] files = Directory.GetFiles(Application.persistentDataPath);
        foreach (var file in files) {
            if (Path.GetExtension(file) == ".mp4" ||
                Path.GetExtension(file) == ".mov") {
                File.Delete(file);
            }
        }
    }

    #endregion
}
