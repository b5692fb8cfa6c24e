/*
 * Keeps a local cache of template and music bundles in step with a content server, and passes the
 * app's video, city and account requests to a CMSRequests object. Server callbacks are not acted
 * on directly: each is wrapped as an action in MessageQueue and run from Update, one per frame, so
 * results reach callers and start coroutines from Unity's main loop. Downloaded bundles are
 * tracked in a text database file with one line per asset. GetDownloadedAssets reads that file,
 * and UpdateDownloadedAsset(s) and ClearAssetFromDownloadedList write it, while lock states are
 * also mirrored in PlayerPrefs under <id>IsLocked. DownloadMissingAssets fetches both remote
 * lists, then a chained coroutine syncs templates and then music, deleting stale files,
 * downloading new or changed ones and raising the progress and completion events.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.IO;
public class ContentDownload : MonoBehaviour
{
    #region Data & Events
    /// <summary>
    /// Raised at the end of a download routine run with fireComplete true; in the chain only the
    /// music pass uses true, so it fires once after both lists are synced.
    /// </summary>
    public event Action OnAllDownloadsComplete;
    /// <summary>
    /// Fraction from 0 to 1 of the current routine's download list, reported after each successful
    /// download; it starts over when the chain moves from templates to music.
    /// </summary>
    public event Action<float> OnOverallProgressChanged;
    /// <summary>
    /// Progress from 0 to 1 of the single file being fetched, sent every frame while WWW runs and
    /// once more as 1 when it ends, whether it failed or not.
    /// </summary>
    public event Action<float> OnCurrentDownloadProgressChanged;

    /// <summary>
    /// Backing field for Instance, set on first access.
    /// </summary>
    private static ContentDownload _instance;

    /// <summary>
    /// Location of the downloaded-assets database, set in Awake and again in ClearFiles; it is
    /// unset until Awake has run.
    /// </summary>
    private string DOWNLOADED_ASSETS_DB_PATH;

    private CMSRequests cms;

    /// <summary>
    /// Work handed back from server callbacks; Update runs at most one entry per frame, so several
    /// replies that arrive together are delivered over successive frames.
    /// </summary>
    Queue<Action> MessageQueue = new Queue<Action>();

    /// <summary>
    /// userId holds the token returned by the server and deviceToken the device identifier it was
    /// requested with; both are saved in PlayerPrefs and restored in Awake, and an empty value
    /// makes the Actions methods fetch them again first.
    /// </summary>
    string userId;
    string deviceToken;

    /// <summary>
    /// Treated as valid for one minute after deleteTokenTimestamp; RequestVideoDeletion fetches a
    /// new one once that time has passed or when it is empty.
    /// </summary>
    string deleteToken;
    DateTime deleteTokenTimestamp;

    /// <summary>
    /// Data container class for Downloaded assets. 
    /// Used by DownloadMissingAsset to cache wwwServerContent
    /// </summary>
    class DownloadabeAsset
    {
        /// <summary>
        /// Server id, used to match remote items, as the PlayerPrefs lock key prefix and as the
        /// first field of a database line; the file can hold several lines with one id until
        /// ClearAssetFromDownloadedList removes all of them.
        /// </summary>
        public string id;

        public string path;

        /// <summary>
        /// Local time recorded when the download finished; a remote lastModified later than this
        /// marks the asset for download again.
        /// </summary>
        public DateTime timeStamp;

        /// <summary>
        /// Lock state stored in the database; when the PlayerPrefs key &lt;id&gt;IsLocked exists,
        /// its value takes precedence over this field in every comparison.
        /// </summary>
        public bool isLocked;

        public DownloadabeAsset(string id, string path, DateTime timeStamp, bool locked)
        {
            this.id = id;
            this.path = path;
            this.timeStamp = timeStamp;
            this.isLocked = locked;
        }
    }
    #endregion

    /// <summary>
    /// Method to seek through the SinglleTon.
    /// It'll create a GameObject with the instance if one doesn't exist.
    /// </summary>
    public static ContentDownload Instance
    {
        // Creates a new GameObject carrying the component on first use; Unity runs Awake during
        // AddComponent, so cms and the stored tokens are ready before the instance is returned.
        get
        {
            if (_instance == null)
            {
                // Create GameObject and add ContentDownload component
                GameObject contentDownloadGO = new GameObject("ContentDownload(Singleton)");
                _instance = contentDownloadGO.AddComponent<ContentDownload>();
            }
            return _instance;
        }
    }

    #region Startup
    /// <summary>
    /// Restores the tokens saved by RequestUserToken, sets the database path and creates both
    /// bundle folders, because the download routines write into them and CacheLocalFiles lists them
    /// without checking that they exist.
    /// </summary>
    void Awake()
    {
        deviceToken = PlayerPrefs.GetString("DeviceToken", string.Empty);
        userId = PlayerPrefs.GetString("UserId", string.Empty);
        DOWNLOADED_ASSETS_DB_PATH = Application.persistentDataPath + "/DownloadedIDs.txt";

        cms = new CMSRequests();
        cms.OnError += Cms_OnError;

        if (!Directory.Exists(Application.persistentDataPath + "/MusicAssets"))
        {
            Directory.CreateDirectory(Application.persistentDataPath + "/MusicAssets");
        }
        if (!Directory.Exists(Application.persistentDataPath + "/TemplateAssets"))
        {
            Directory.CreateDirectory(Application.persistentDataPath + "/TemplateAssets");
        }
    }

    /// <summary>
    /// Forgets every recorded download by deleting the database file, leaving the bundle files in
    /// place, and recreates the folders in case they were removed. The next GetDownloadedAssets
    /// call creates an empty database, so every remote item then counts as missing.
    /// </summary>
    public void ClearFiles()
    {
        DOWNLOADED_ASSETS_DB_PATH = Application.persistentDataPath + "/DownloadedIDs.txt";

        if (File.Exists(DOWNLOADED_ASSETS_DB_PATH))
        {
            File.Delete(DOWNLOADED_ASSETS_DB_PATH);
        }

        if (!Directory.Exists(Application.persistentDataPath + "/MusicAssets"))
        {
            Directory.CreateDirectory(Application.persistentDataPath + "/MusicAssets");
        }
        if (!Directory.Exists(Application.persistentDataPath + "/TemplateAssets"))
        {
            Directory.CreateDirectory(Application.persistentDataPath + "/TemplateAssets");
        }
    }

    /// <summary>
    /// Removes only the database entries whose path lies under MusicAssets, one id at a time, with
    /// each removal rereading and rewriting the whole file; the bundle files stay on disk and are
    /// overwritten when downloaded again.
    /// </summary>
    public void ClearMusic()
    {
        var list = GetDownloadedAssets().Where(e => e.path.Contains("/MusicAssets")).ToList();

        foreach (var asset in list)
        {
            ClearAssetFromDownloadedList(asset.id);
        }

        if (!Directory.Exists(Application.persistentDataPath + "/MusicAssets"))
        {
            Directory.CreateDirectory(Application.persistentDataPath + "/MusicAssets");
        }
    }
    #endregion

    #region Error Handling
    void Cms_OnError(string message)
    {
        Debug.LogError("Error from CMSRequest: " + message);
    }
    #endregion

    #region Monobeh
    /// <summary>
    /// Runs one queued action per frame; checking Any first keeps Peek from throwing on an empty
    /// queue.
    /// </summary>
    void Update()
    {
        if (MessageQueue.Any() && MessageQueue.Peek() != null)
        {
            MessageQueue.Dequeue().Invoke();
        }
    }
    #endregion

    #region File Downloading
    /// <summary>
    /// Looks up an asset's recorded path by id from a fresh read of the database; the path is
    /// absolute and has spaces replaced by underscores, as GetDownloadedAssets builds it.
    /// </summary>
    public string GetFilepathForID(string id)
    {
        return GetDownloadedAssets().FirstOrDefault(e => e.id == id).path;
    }

    /// <summary>
    /// StopAllCoroutines ends every coroutine on this component, including a running download
    /// chain, DownloadAsset and thumbnail loads; then the pending server requests are cancelled and
    /// unreferenced assets are unloaded.
    /// </summary>
    public void CancelAllRequests()
    {
        StopAllCoroutines();
        cms.CancelAllCurrentRequests();
        
        Resources.UnloadUnusedAssets();
        Debug.Log("+++--- UNLOADING STUFF!");
    }

    /// <summary>
    /// Checks the server if there is a new app version.
    /// </summary>
    /// <param name="onComplete"></param>
    public void IsLatestVersion(Action<bool> onComplete)
    {
        // The reply must be null or parse as a long, otherwise long.Parse throws inside the queued
        // action. For example, "14" against the fixed 13 passes false, meaning a newer version
        // exists, while "13" or "12" pass true; a null reply also counts as up to date.
        cms.GetAppVersion((string latestVersion) =>
        {
            MessageQueue.Enqueue(() =>
            {
                if (latestVersion != null)
                {
                    long latestVersionNum = long.Parse(latestVersion);
                    long currentVersionNum = long.Parse("13");

                    if (latestVersionNum > currentVersionNum)
                    {
                        onComplete(false);
                    }
                    else
                        onComplete(true);
                }
                else
                    onComplete(true);

            });
        });
    }

    /// <summary>
    /// Checks the server if there are more assets than there are currently downloaded
    /// </summary>
    public void IsMissingAudio(Action<bool> onComplete)
    {
        print("Try Is Missing Audio");
        // Answers true when local music differs from the server in any way: an id on only one
        // side, a remote item newer than its download, or an item now unlocked on the server but
        // locked locally. A null list passes false, so a failed request is reported as nothing to
        // update.
        cms.GetAudioList((List<CMSRequests.MusicJSON> remoteList) =>
        {
            MessageQueue.Enqueue(() =>
            {

                if (remoteList == null)
                {
                    onComplete(false);
                    return;
                }

                bool hasNewItem = false;

                // Get the downloaded list of audio again, must refresh
                var downloadedAssets = GetDownloadedAssets().Where(e => e.path.Contains("/MusicAssets")).ToList();
                // HasNewItem also writes PlayerPrefs: every remote item that is locked and present
                // locally gets <id>IsLocked set to 1 before the lock comparison.
                hasNewItem = HasNewItem(downloadedAssets, remoteList);

                var localIDs = remoteList.Select(e => e.id);

                // get remote list of ids
                var remoteIDs = remoteList.Select(i => i.id);

                // Strip path for local list
                var strippedLocalIDs = downloadedAssets.Select(i => i.id).ToList();

                // determine if local list has inconsistent ids with remote list
                var difSourceFromLocal = remoteIDs.Except(strippedLocalIDs);

                // Example: local ids {A, B} and remote {B, C} give C in difSourceFromLocal and A
                // here, and either one alone sets the result to true.
                var localNotInRemote = downloadedAssets.Where(e => {
                    return !remoteIDs.Any(x => x == e.id);
                });

                // if remote has items that are not present in the local list. Fire callback.
                if (difSourceFromLocal.Any() || localNotInRemote.Any())
                {
                    hasNewItem = true;
                }


                // Maps each id to its recorded timestamps. An id with no local entry gives an
                // empty sequence, so remote-only items do not count in this check, and every
                // duplicate local entry is compared.
                var existingTimestamps = downloadedAssets.ToLookup(e => e.id, e => e.timeStamp);

                // True if any remote lastModified is later than a stored download time for the
                // same id.
                if (remoteList.Any((e) => existingTimestamps[e.id].Any((i) => e.lastModified > i)))
                {
                    hasNewItem = true;
                }

                onComplete(hasNewItem);
            });

        });
    }

    /// <summary>
    /// Returns true at the first remote item that is unlocked while its local counterpart is
    /// locked, reading the PlayerPrefs flag over the database field when the key exists; only the
    /// first local entry with the matching id is checked. A locked remote item first sets the flag
    /// to 1. Example: remote unlocked with flag 1 gives true, and remote locked sets the flag to 1
    /// and gives no match.
    /// </summary>
    private bool HasNewItem(List<DownloadabeAsset> downloadableAssets, List<CMSRequests.MusicJSON> jsonInfos)
    {
        foreach (var newItem in jsonInfos)
        {
            if (newItem != null)
            {
                foreach (var existingItem in downloadableAssets)
                {
                    if (existingItem.id == newItem.id)
                    {
                        //ONLY FOR INITIALIZATION
                        if (newItem.locked)
                        {
                            PlayerPrefs.SetInt(existingItem.id + "IsLocked", 1);
                        }
                        //END INITIALIZATION

                        bool isExistingItemLocked = existingItem.isLocked;
                        if (PlayerPrefs.HasKey( existingItem.id + "IsLocked") == true)
                        {
                            isExistingItemLocked = PlayerPrefs.GetInt(existingItem.id + "IsLocked") == 1;
                        }

                        if (!newItem.locked && isExistingItemLocked)
                        {
                            return true;
                        }

                        break;
                    }
                }
            }
        }

        return false;
    }
    /// <summary>
    /// Applies the same rules as the music overload to template entries; only the JSON type
    /// differs.
    /// </summary>
    private bool HasNewItem(List<DownloadabeAsset> downloadableAssets, List<CMSRequests.TemplateJSON> jsonInfos)
    {
        foreach (var newItem in jsonInfos)
        {
            if (newItem != null)
            {
                foreach (var existingItem in downloadableAssets)
                {
                    if (existingItem.id == newItem.id)
                    {
                        //ONLY FOR INITIALIZATION
                        if (newItem.locked)
                        {
                            PlayerPrefs.SetInt(existingItem.id + "IsLocked", 1);
                        }
                        //END INITIALIZATION

                        bool isExistingItemLocked = existingItem.isLocked;
                        if (PlayerPrefs.HasKey(existingItem.id + "IsLocked") == true)
                        {
                            isExistingItemLocked = PlayerPrefs.GetInt(existingItem.id + "IsLocked") == 1;
                        }

                        if (!newItem.locked &&  isExistingItemLocked)
                        {
                            return true;
                        }

                        break;
                    }
                }
            }
        }

        return false;
    }
    /// <summary>
    /// Checks the server if there are more assets than there are currently downloaded
    /// </summary>
    public void IsMissingTemplate(Action<bool> onComplete)
    {
        // Makes the same decision as IsMissingAudio, using entries under TemplateAssets and the
        // remote template list.
        cms.GetTemplateList((List<CMSRequests.TemplateJSON> remoteList) =>
        {
            MessageQueue.Enqueue(() =>
            {

                if (remoteList == null)
                {
                    onComplete(false);
                    return;
                }

                bool hasNewItem = false;

                // Get the downloaded list of templates again, must refresh
                var downloadedAssets = GetDownloadedAssets().Where(e => e.path.Contains("/TemplateAssets")).ToList();
                hasNewItem = HasNewItem(downloadedAssets, remoteList);

                // In case the local files are still the same but there are modified ids
                // get remote list of ids
                var remoteIDs = remoteList.Select(i => i.id);

                // Strip path for local list
                var strippedLocalIDs = downloadedAssets.Select(i => i.id);

                // determine if local list has inconsistent ids with remote list
                var difSourceFromLocal = remoteIDs.Except(strippedLocalIDs);

                var localNotInRemote = downloadedAssets.Where(e => {
                    return !remoteIDs.Any(x => x == e.id);
                });


                // if remote has items that are not present in the local list. Fire callback.
                if (difSourceFromLocal.Any() || localNotInRemote.Any())
                {
                    hasNewItem = true;
                }



                var existingTimestamps = downloadedAssets.ToLookup(e => e.id, e => e.timeStamp);

                if (remoteList.Any((e) => existingTimestamps[e.id].Any((i) => e.lastModified > i)))
                {
                    hasNewItem = true;
                }

                onComplete(hasNewItem);
            });

        });
    }

    /// <summary>
    /// Passes the template list to the onComplete callback
    /// </summary>
    /// <param name="onComplete"></param>
    public void GetTemplateList(Action<List<CMSRequests.TemplateJSON>> onComplete)
    {
        // Passes an empty list in place of a null reply, so callers never receive null; otherwise
        // the server list is passed on, and the callback runs from Update.
        cms.GetTemplateList((List<CMSRequests.TemplateJSON> remoteList) =>
        {
            MessageQueue.Enqueue(() =>
            {
                if (remoteList == null)
                {
                    onComplete(new List<CMSRequests.TemplateJSON>());
                }
                else
                {
                    onComplete(remoteList);
                }



            });
        });
    }

    /// <summary>
    /// Passes the music list to the onComplete callback
    /// </summary>
    /// <param name="onComplete"></param>
    public void GetMusicList(Action<List<CMSRequests.MusicJSON>> onComplete)
    {
        // Passes an empty list in place of a null reply, as GetTemplateList does for templates.
        cms.GetAudioList((List<CMSRequests.MusicJSON> remoteList) =>
        {
            MessageQueue.Enqueue(() =>
            {
                if (remoteList == null)
                {
                    onComplete(new List<CMSRequests.MusicJSON>());
                }
                else
                {
                    onComplete(remoteList);
                }



            });
        });
    }

    /// <summary>
    /// Deletes all downloaded and cached files.
    /// </summary>
    public void DeleteAllAsset()
    {
        // Deletes every file and subfolder directly under persistentDataPath, including both
        // bundle folders and the database; ClearFiles then recreates the empty folders.
        DirectoryInfo di = new DirectoryInfo(Application.persistentDataPath);

        foreach (FileInfo file in di.GetFiles())
            file.Delete();
        foreach (DirectoryInfo subDirectory in di.GetDirectories())
            subDirectory.Delete(true);

        if (File.Exists(DOWNLOADED_ASSETS_DB_PATH))
        {
            File.Delete(DOWNLOADED_ASSETS_DB_PATH);
        }

        ClearFiles();
    }

    /// <summary>
    /// Requests the hot video IDs
    /// </summary>
    /// <param name="onComplete"></param>
    public void GetVideoList(Action<List<string>> onComplete)
    {
        // Reduces each video reply to its id, keeping server order; a null reply gives an empty
        // list.
        cms.GetHotVideos((List<CMSRequests.VideoJSON> response) =>
        {
            MessageQueue.Enqueue(() =>
            {
                if(response == null)
                {
                    onComplete(new List<string>());
                    return;
                }

                var idList = response.Select(e => e.id).ToList();

                onComplete(idList);
            });

        });
    }


    /// <summary>
    /// The Video JSON is not enough to play a video. This request will return all the things required for the Video Player,
    /// including: Thumbnail and FileURL
    /// </summary>
    /// <param name="id"></param>
    /// <param name="onComplete"></param>
    public void GetVideo(string id, Action<VideoData> onComplete)
    {
        // A null reply starts nothing, so onComplete is not called in that case; otherwise
        // GetVideoRoutine loads the thumbnail before building the VideoData.
        cms.GetVideoByID(id, (CMSRequests.VideoJSON videoJson) =>
        {
            MessageQueue.Enqueue(() =>
            {
                if (videoJson != null)
                {
                    StartCoroutine(GetVideoRoutine(videoJson, onComplete));
                }

            });

        });
    }

    /// <summary>
    /// Gets the City List for Select Votes
    /// </summary>
    /// <param name="onComplete"></param>
    public void GetCityList(Action<List<CityData>> onComplete)
    {
        // Maps each address reply to CityData(id, address) in server order; a null reply gives an
        // empty list.
        cms.GetAddressList((List<CMSRequests.AddressJSON> response) =>
        {
            MessageQueue.Enqueue(() =>
            {

                if (response != null)
                {
                    onComplete(response.Select(e => new CityData(e.id, e.address)).ToList());
                }
                else
                {
                    onComplete(new List<CityData>());
                }

            });
        });
    }

    /// <summary>
    /// Hold the two remote lists between their separate replies; ChainDownloadsRoutine needs both
    /// and sets them back to null when it finishes.
    /// </summary>
    List<CMSRequests.TemplateJSON> templatesTemp;
    List<CMSRequests.MusicJSON> musicsTemp;

    
    /// <summary>
    /// Requests the server for the template list and intiates the
    /// download subroutine
    /// </summary>
    public void DownloadMissingAssets()
    {
        // Both requests start at once and may return in either order. Each non-null reply stores
        // its list and starts ChainDownloadsRoutine, which stops at once unless the other list is
        // already stored, so the chain runs only after the second reply; if either reply is null,
        // nothing is downloaded.
        cms.GetTemplateList((List<CMSRequests.TemplateJSON> remoteList) =>
        {
            if (remoteList != null)
            {
                MessageQueue.Enqueue(() =>
                {
                    templatesTemp = remoteList;
                    StartCoroutine(ChainDownloadsRoutine());
                });
            }
        });

        cms.GetAudioList((List<CMSRequests.MusicJSON> remoteList) =>
        {
            if (remoteList != null)
            {
                MessageQueue.Enqueue(() =>
                {
                    musicsTemp = remoteList;
                    StartCoroutine(ChainDownloadsRoutine());
                });
            }
        } );
    }

    /// <summary>
    /// Runs the template pass without the completion event and then the music pass with it, so
    /// OnAllDownloadsComplete fires once for the whole sync. Clearing afterwards empties the lists
    /// received from the server and resets the fields, so a later DownloadMissingAssets waits for
    /// two new replies.
    /// </summary>
    IEnumerator ChainDownloadsRoutine()
    {
        if (musicsTemp == null)
        {
            yield break;
        }

        if (templatesTemp == null)
        {
            yield break;
        }

        yield return StartCoroutine(DownloadMissingTemplatesRoutine(templatesTemp, false));
        yield return StartCoroutine(DownloadMissingAudiosRoutine(musicsTemp, true));

        musicsTemp.Clear();
        musicsTemp = null;

        templatesTemp.Clear();
        templatesTemp = null;
    }

    /// <summary>
    /// Overwrites the local template bundle with the server content
    /// </summary>
    /// <param name="remoteAssets">The assets to be comparedto the lsoal list and be downloaded.</param>
    /// <param name="fireComplete">Whether or not to fire the callback for complete</param>
    /// <returns></returns>
    IEnumerator DownloadMissingTemplatesRoutine(List<CMSRequests.TemplateJSON> remoteAssets, bool fireComplete = true)
    {
        print("<<<<<<<<<<<<<<<<<<<<<<< TEMPLATE ROUTINE STARTS >>>>>>>>>>>>>>>>>>>>>>>>");
        // List of files that are downloaded with their ids
        var downloadedFiles = GetDownloadedAssets().Where(e => e.path.Contains("/TemplateAssets")).ToList();

        //DownloadedIDs.txt - Get list of Ids for local assets
        var localIDs = downloadedFiles.Select(i => i.id);

        // get remote list of ids
        var remoteIDs = remoteAssets.Select(i => i.id);

        // determine if remote list has inconsistent ids compared to local list. 
        var difLocalFromSource = localIDs.Except(remoteIDs);

        // determine if local list has inconsistent ids compared to remote list.
        var difSourceFromLocal = remoteIDs.Except(localIDs);

        // Ids present only on the server; these are downloaded below.
        List<string> sourceOnlyIdNotDownloaded = difSourceFromLocal.ToList();

        // Ids present only in the database; their lines and files are deleted below.
        List<string> localOnly = difLocalFromSource.ToList();
        List<string> versionMismatchIDs = new List<string>();

        // Compares lock states for each pair with the same id. If local B is stored unlocked and
        // remote B is now locked, B's PlayerPrefs flag and its in-memory entry take the new state,
        // and B is added to versionMismatchIDs; a lock change alone never causes a download.
        foreach (var item in remoteAssets)
        {
            foreach (var downloadedItem in downloadedFiles)
            {
                bool isExistingItemLocked = downloadedItem.isLocked;
                
                if (PlayerPrefs.HasKey(downloadedItem.id + "IsLocked") == true)
                {
                    isExistingItemLocked = PlayerPrefs.GetInt(downloadedItem.id + "IsLocked") == 1;
                }

                if (downloadedItem.id == item.id && isExistingItemLocked != item.locked)
                {
                    downloadedItem.isLocked = item.locked;
                    localOnly.Remove(item.id);
                    sourceOnlyIdNotDownloaded.Remove(item.id);
                    versionMismatchIDs.Add(item.id);
                    PlayerPrefs.SetInt(downloadedItem.id + "IsLocked", item.locked ? 1 : 0);

                    Debug.Log("<<<<<<<<<<<<<<<< Remove from list: " + downloadedItem.id);
                }
            }
        }
        
        // Dropping mismatched ids from both lists keeps the lastModified check below from
        // downloading them again; removing from remoteAssets also changes the list the caller
        // passed in.
        foreach (var mismatchItem in versionMismatchIDs)
        {
            remoteAssets.RemoveAt(remoteAssets.FindIndex(x => x.id == mismatchItem));
            downloadedFiles.RemoveAt(downloadedFiles.FindIndex(x => x.id == mismatchItem));
        }

        // Each local-only id has its database lines removed and its file deleted; deleteItem is
        // found in downloadedFiles because localOnly was built from the same read.
        if (localOnly.Any())
        {
            foreach (var item in localOnly)
            {
                var deleteItem = downloadedFiles.FirstOrDefault(e => e.id == item);

                // DELETE ID from textfile
                ClearAssetFromDownloadedList(deleteItem.id);

                File.Delete(deleteItem.path);
            }
        }

        // Items changed on the server since their download are downloaded again.
        sourceOnlyIdNotDownloaded.AddRange(remoteAssets.Where(e => downloadedFiles.Any(d => d.id == e.id && e.lastModified > d.timeStamp)).Select(e => e.id));

        // DOWNLOAD TEMPLATES
        for (int i = 0; i < sourceOnlyIdNotDownloaded.Count(); i++)
        {
            // Every id in the list exists in remoteAssets: new ids came from it and changed ones
            // were selected from it.
            CMSRequests.TemplateJSON assetToDownload = remoteAssets.FirstOrDefault(e => e.id == sourceOnlyIdNotDownloaded[i]);
            // The file name is the id followed by the title; a title containing separators or ".."
            // can point outside the folder, which the next check catches.
            var templatePath = Application.persistentDataPath + "/TemplateAssets/" + assetToDownload.id + assetToDownload.title + ".unityBundle";

            if (!IsInsideFolder(templatePath, Application.persistentDataPath + "/TemplateAssets"))
            {
                Debug.LogError("Template file path is outside the template folder: " + assetToDownload.id);
                continue;
            }

            // download them.
            yield return StartCoroutine(DownloadAsset(assetToDownload.fileURL, templatePath, assetToDownload.id));
            // A failed download is not recorded and reports no overall progress, so the item still
            // counts as missing on the next check.
            if (downloadFailed)
                continue;

            // Marks the remote entry as newly downloaded for whoever reads this list.
            assetToDownload.SetIsNew(true);

            // Example: four items that all succeed report 0.25, 0.5, 0.75 and 1; a skipped item
            // leaves a gap in the sequence.
            FireOverallProgress((i + 1f) / sourceOnlyIdNotDownloaded.Count());

            // Update the DownloadedIDs.TXT database
            ClearAssetFromDownloadedList(assetToDownload.id);
            // Removing the id first keeps one line per id. The stored path still has its spaces,
            // and GetDownloadedAssets turns it into the same underscore form that DownloadAsset
            // wrote to.
            UpdateDownloadedAsset(new DownloadabeAsset(assetToDownload.id, templatePath, DateTime.Now, assetToDownload.locked));
        }

        if (fireComplete)
        {
            FireDownloadsComplete();
        }
    }

    /// <summary>
    /// Overwrites the local audio bundle with the server content
    /// </summary>
    /// <param name="remoteAssets">The assets to be comparedto the lsoal list and be downloaded.</param>
    /// <param name="fireComplete">Whether or not to fire the callback for complete</param>
    /// <returns></returns>
    IEnumerator DownloadMissingAudiosRoutine(List<CMSRequests.MusicJSON> remoteAssets, bool fireComplete = true)
    {
        // Follows the template routine step for step; in the lock pass a changed id is not removed
        // from localOnly, which makes no difference because such an id exists on both sides.
        List<DownloadabeAsset> downloadedFiles = GetDownloadedAssets().Where(e => e.path.Contains("/MusicAssets")).ToList();
        
        var localIDs  = downloadedFiles.Select(i => i.id);

        // get remote list of ids
        var remoteIDs = remoteAssets.Select(i => i.id);

        // determine if remote list has inconsistent ids compared to local list. 
        var difLocalFromSource = localIDs.Except(remoteIDs);

        // determine if local list has inconsistent ids compared to remote list.
        var difSourceFromLocal = remoteIDs.Except(localIDs);

        List<string> sourceOnlyIdNotDownloaded  = difSourceFromLocal.ToList();

        List<string> localOnly = difLocalFromSource.ToList();

        List<string> versionMismatchIDs = new List<string>();

        foreach (var item in remoteAssets)
        {
            foreach (var downloadedItem in downloadedFiles)
            {
                bool isExistingItemLocked = downloadedItem.isLocked;

                if (PlayerPrefs.HasKey(downloadedItem.id + "IsLocked") == true)
                {
                    isExistingItemLocked = PlayerPrefs.GetInt(downloadedItem.id + "IsLocked") == 1;
                }
                //For Migration to Locked music
                if (downloadedItem.id == item.id && isExistingItemLocked != item.locked)
                {
                    downloadedItem.isLocked = item.locked;
                    sourceOnlyIdNotDownloaded.Remove(item.id);
                    versionMismatchIDs.Add(item.id);
                    PlayerPrefs.SetInt(downloadedItem.id + "IsLocked", item.locked ? 1 : 0);
                }
            }
        }

        foreach (var mismatchItem in versionMismatchIDs)
        {
            remoteAssets.RemoveAt(remoteAssets.FindIndex(x => x.id == mismatchItem));
            downloadedFiles.RemoveAt(downloadedFiles.FindIndex(x => x.id == mismatchItem));
        }

        if (localOnly.Any())
        {
            foreach (var item in localOnly)
            {
                var deleteItem = downloadedFiles.FirstOrDefault(e => e.id == item);

                // DELETE ID from textfile
                ClearAssetFromDownloadedList(deleteItem.id);

                File.Delete(deleteItem.path);
            }
        }

        // Items changed on the server since their download are downloaded again.
        sourceOnlyIdNotDownloaded.AddRange(remoteAssets.Where(e => downloadedFiles.Any(d => d.id == e.id && e.lastModified > d.timeStamp)).Select(e => e.id));

        // DOWNLOAD AUDIO
        for (int i = 0; i < sourceOnlyIdNotDownloaded.Count(); i++)
        {
            CMSRequests.MusicJSON assetToDownload = remoteAssets.FirstOrDefault(e => e.id == sourceOnlyIdNotDownloaded[i]);
            // Built like the template path: the id plus the title, checked against the MusicAssets
            // folder before any download.
            var audioPath = Application.persistentDataPath + "/MusicAssets/" + assetToDownload.id + assetToDownload.title + ".unityBundle";

            if (!IsInsideFolder(audioPath, Application.persistentDataPath + "/MusicAssets"))
            {
                Debug.LogError("Audio file path is outside the music folder: " + assetToDownload.id);
                continue;
            }

            // download them.
            yield return StartCoroutine(DownloadAsset(assetToDownload.fileURL, audioPath, assetToDownload.id));
            // A failed download is not recorded, so the item counts as missing on the next check.
            if (downloadFailed)
                continue;

            // Reported before SetIsNew, unlike the template pass; only successful downloads
            // advance it.
            FireOverallProgress((i + 1f) / sourceOnlyIdNotDownloaded.Count());

            assetToDownload.SetIsNew(true);

            // Update the DownloadedIDs.TXT database
            ClearAssetFromDownloadedList(assetToDownload.id);
            // Clears any earlier line for the id before appending, so the database keeps one line
            // per downloaded track.
            UpdateDownloadedAsset(new DownloadabeAsset(assetToDownload.id, audioPath, DateTime.Now, assetToDownload.locked));

        }

        if (fireComplete)
        {
            FireDownloadsComplete();
        }
    }

    // Whether the last DownloadAsset failed, so the routines do not record it.
    bool downloadFailed;

    /// <summary>
    /// Routine to download an asset file from an external server. Writes the file to a local directory.
    /// </summary>
    /// <param name="url"></param>
    /// <param name="filePath"></param>
    /// <returns></returns>
    IEnumerator DownloadAsset(string url, string filePath, string fileID)
    {
        // Spaces become underscores here, matching the form GetDownloadedAssets returns for stored
        // paths.
        filePath = ParseFilepath(filePath);

        WWW www = new WWW(url);
        print("Downloading: " + fileID);
        // Progress is sent every frame until WWW finishes; the yield on www afterwards returns at
        // once because it is already done.
        while (!www.isDone)
        {
            float progress = www.progress;
            FireDownloadProgress(progress);
            yield return new WaitForEndOfFrame();
        }

        yield return www;

        // Set on every call so the calling routine reads the result of this download right after
        // its yield.
        downloadFailed = !string.IsNullOrEmpty(www.error);
        if (!string.IsNullOrEmpty(www.error))
        {
            Debug.LogError(www.error + ": " + www.url);
        }
        else
        {
            using (FileStream stream = File.Create(filePath))
            {
                stream.Write(www.bytes, 0, www.bytes.Length);
            }
        }

        print("FINISHED DOWNLOADING: " + fileID);
        FireDownloadProgress(1f);

        www.Dispose();
    }
    #endregion



    #region Getters

    /// <summary>
    /// Waits for the thumbnail, then copies the server video fields into a VideoData.VideoJSON. An
    /// error is only logged, and onComplete is called in either case.
    /// </summary>
    IEnumerator GetVideoRoutine(CMSRequests.VideoJSON videoJson, Action<VideoData> onComplete)
    {
        WWW www = new WWW(videoJson.thumbURL);

        while (!www.isDone)
        {
            yield return null;
        }

        yield return www;

        if (!string.IsNullOrEmpty(www.error))
        {
            Debug.LogError(www.error + ": " + www.url);
        }

        Texture2D thumb = www.texture;
        // Apply with makeNoLongerReadable true uploads the pixels and frees the CPU-side copy, so
        // the texture can no longer be read back with GetPixels.
        thumb.Apply(false, true);

        www.Dispose();
        www = null;

        VideoData.VideoJSON data = new VideoData.VideoJSON();
        // Set to true for every video built here, whatever the reply contains.
        data.appearOnTv         = true;
        data.id                 = videoJson.id;
        data.name               = videoJson.name;
        data.numberOfUsers      = videoJson.numUsers;
        data.shareUrl           = videoJson.shortUrl;
        data.videoUrl           = videoJson.fileURL;
        data.templateId         = videoJson.videoTemplateId;
        data.audioId            = videoJson.audioTemplateId;
        data.audioName          = videoJson.audioTemplateName;
        data.templateName       = videoJson.videoTemplateName;

        VideoData vidData       = new VideoData(thumb, data);

        onComplete(vidData);

        // Runs after the texture has been handed to the caller, so only assets nothing references
        // any longer are released.
        Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// Gets the list of cached files from the DownloadedIDs database
    /// </summary>
    /// <returns></returns>
    List<DownloadabeAsset> GetDownloadedAssets()
    {
        // A missing database is created empty, so later appends and reads find a file.
        if (File.Exists(DOWNLOADED_ASSETS_DB_PATH) == false)
        {
            File.CreateText(DOWNLOADED_ASSETS_DB_PATH).Dispose();
            return new List<DownloadabeAsset>();
        }
        else
        {
            var list = new List<DownloadabeAsset>();

            using (TextReader tr = File.OpenText(DOWNLOADED_ASSETS_DB_PATH))
            {
                string line = string.Empty;
                while ((line = tr.ReadLine()) != null)
                {
                    if (!string.IsNullOrEmpty(line))
                    {
                        // Line format is id||relativePath||<unix time>||lockFlag. For example,
                        // "X||/MusicAssets/X Song.unityBundle||<unix time>||1" gives id X,
                        // persistentDataPath plus "/MusicAssets/X_Song.unityBundle", and locked
                        // true; a line with fewer than four fields throws.
                        string[] splitID = line.Split(new string[] { "||" }, StringSplitOptions.RemoveEmptyEntries);

                        DateTime timestamp = DateTimeExt.FromUnixTime(Convert.ToInt64(splitID[2]));

                        var path = Application.persistentDataPath + splitID[1];
                        path = ParseFilepath(path);

                        list.Add(new DownloadabeAsset(splitID[0], path, timestamp, splitID[3] == "1"));
                    }

                }
            }
            return list;
        }

    }
    #endregion

    #region Downloaded Files Database
    /// <summary>
    /// Formats the path to support iOS filenames
    /// </summary>
    /// <param name="path"></param>
    /// <returns></returns>
    string ParseFilepath(string path)
    {
        // Only spaces change, so "/X Song.unityBundle" becomes "/X_Song.unityBundle"; the whole
        // path is affected, including persistentDataPath.
        path = path.Replace(" ", "_");

        return path;
    }

    /// <summary>
    /// Resolves both paths to absolute form and tests whether the file lies under the folder.
    /// Appending a separator to the folder makes ".../TemplateAssetsX/a" fail the prefix test, and
    /// GetFullPath collapses "..", so a title such as "/../x" resolves outside and is rejected. The
    /// file path is tested after ParseFilepath, in the form it will be written.
    /// </summary>
    private bool IsInsideFolder(string filePath, string folder)
    {
        string fullFolder = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
        string fullPath = Path.GetFullPath(ParseFilepath(filePath));
        return fullPath.StartsWith(fullFolder, StringComparison.Ordinal);
    }

    /// <summary>
    /// Writes a new line on the DownloadedIDs text document
    /// </summary>
    /// <param name="downloadedAsset"></param>
    void UpdateDownloadedAsset(DownloadabeAsset downloadedAsset)
    {
        // Appends one line for the asset without checking for an existing line with the same id;
        // callers remove that first.
        print("Updating asset id: " + downloadedAsset.id);
        if (File.Exists(DOWNLOADED_ASSETS_DB_PATH) == false)
        {
            File.CreateText(DOWNLOADED_ASSETS_DB_PATH).Dispose();
        }

        using (TextWriter tw = File.AppendText(DOWNLOADED_ASSETS_DB_PATH))
        {
            // Turns the passed object's path into the relative form as a side effect.
            downloadedAsset.path = downloadedAsset.path.Replace(Application.persistentDataPath, string.Empty);
            string line = string.Format("{0}||{1}||{2}||{3}", downloadedAsset.id, downloadedAsset.path, downloadedAsset.timeStamp.ToUnixTime(), downloadedAsset.isLocked ? "1" : "0");

            tw.WriteLine(line);
        }
    }

    /// <summary>
    /// Replaces the whole file with the given entries in list order, turning each entry's path into
    /// the relative form in place.
    /// </summary>
    void UpdateDownloadedAssets(List<DownloadabeAsset> downloadedAssets)
    {
        if (File.Exists(DOWNLOADED_ASSETS_DB_PATH) == false)
        {
            File.CreateText(DOWNLOADED_ASSETS_DB_PATH).Dispose();
        }

        File.WriteAllText(DOWNLOADED_ASSETS_DB_PATH, string.Empty);
        // write to text file
        using (TextWriter tw = File.AppendText(DOWNLOADED_ASSETS_DB_PATH))
        {
            for (int i = 0; i < downloadedAssets.Count; i++)
            {
                downloadedAssets[i].path = downloadedAssets[i].path.Replace(Application.persistentDataPath, string.Empty);
                string line = string.Format("{0}||{1}||{2}||{3}", downloadedAssets[i].id, downloadedAssets[i].path, downloadedAssets[i].timeStamp.ToUnixTime(), downloadedAssets[i].isLocked ? "1" : "0");


                tw.WriteLine(line);
            }
        }

    }

    /// <summary>
    /// Rereads the file, drops every entry with this id, duplicates included, and rewrites the
    /// rest; an unknown id rewrites the file unchanged.
    /// </summary>
    public void ClearAssetFromDownloadedList(string id)
    {
        var assets = GetDownloadedAssets();

        var result = assets.Where(e => e.id == id);

        List<int> removalIndexList = new List<int>(result.Count());

        Debug.Log("Removing id: " + id + " removing " + result.Count() + " Occurences");

        if (result != null && result.Any())
        {
            assets = assets.Except(result).ToList();
        }

        UpdateDownloadedAssets(assets);
    }

    // Records the bundles copied from StreamingAssets (named <id><title>.unityBundle) in the database.
    public IEnumerator CacheLocalFiles(Action onComplete)
    {
        // Appends a line for every bundle in both folders with the current time and unlocked,
        // without clearing existing lines, so each call adds another line per file. The id is the
        // first 24 characters of the file name, so a shorter name throws; all work is done before
        // the coroutine's first step ends.
        foreach (string folder in new[] { "/MusicAssets", "/TemplateAssets" })
            foreach (string file in Directory.GetFiles(Application.persistentDataPath + folder, "*.unityBundle"))
                UpdateDownloadedAsset(new DownloadabeAsset(Path.GetFileName(file).Substring(0, 24), file, DateTime.Now, false));
        onComplete();
        yield break;
    }

    #endregion  

    #region Events
    /// <summary>
    /// Each Fire method checks for subscribers first, because invoking an event that has none
    /// throws.
    /// </summary>
    private void FireDownloadsComplete()
    {
        if (OnAllDownloadsComplete != null)
        {
            OnAllDownloadsComplete();
        }
    }

    private void FireOverallProgress(float progress)
    {
        if (OnOverallProgressChanged != null)
        {
            OnOverallProgressChanged(progress);
        }
    }

    private void FireDownloadProgress(float progress)
    {
        if (OnCurrentDownloadProgressChanged != null)
        {
            OnCurrentDownloadProgressChanged(progress);
        }
    }
    #endregion

    #region Actions

    /// <summary>
    /// If either stored value is empty, a user token is requested first and the upload runs from
    /// that reply; otherwise it runs at once. DeleteVideo and EditOnTvStatus follow the same
    /// pattern.
    /// </summary>
    public void UploadVideo(MyVideoData videoData, Action<string, string> onComplete = null)
    {
        // if no user token, request user token again then do request. Else just do request.
        if (string.IsNullOrEmpty(deviceToken) || string.IsNullOrEmpty(userId))
        {
            RequestUserToken(() =>
            {
                RequestUploadVideo(videoData, onComplete);
            });
        }
        else
        {
            RequestUploadVideo(videoData, onComplete);
        }
    }

    public void DeleteVideo(MyVideoData videoData, Action onComplete = null)
    {
        if (string.IsNullOrEmpty(deviceToken) || string.IsNullOrEmpty(userId))
        {
            RequestUserToken(() =>
            {
                RequestVideoDeletion(videoData, onComplete);
            });
        }
        else
        {
            RequestVideoDeletion(videoData, onComplete);
        }
    }

    public void EditOnTvStatus(MyVideoData videoData, bool onTvStatus, Action onComplete = null)
    {
        if (string.IsNullOrEmpty(deviceToken) || string.IsNullOrEmpty(userId))
        {
            RequestUserToken(() =>
            {
                RequestEditTVStatus(videoData, onTvStatus, onComplete);
            });
        }
        else
        {
            RequestEditTVStatus(videoData, onTvStatus, onComplete);
        }
    }

    private void GetUserToken(Action onComplete = null)
    {
        RequestUserToken( onComplete);
    }
    #endregion

    #region Request
    void RequestEditTVStatus(MyVideoData videoData, bool onTvStatus, Action onComplete = null)
    {
        // onComplete is queued once the server call reports back; nothing is queued when it is
        // null.
        cms.EditOnTvStatus(deviceToken, userId, videoData.data.id, onTvStatus, videoData.data.userContact, () =>
        {
            if (onComplete != null)
            {
                MessageQueue.Enqueue(() =>
                {
                    onComplete();
                });
            }
        });
    }
    void RequestUserToken(Action onComplete)
    {
        // The device identifier becomes deviceToken and the server reply becomes userId; both are
        // saved to PlayerPrefs so Awake can restore them on the next launch.
        var unique = SystemInfo.deviceUniqueIdentifier;
        cms.GetUserToken(unique, (string token) =>
        {
            MessageQueue.Enqueue(() =>
            {
                userId      = token;
                deviceToken = unique;

                PlayerPrefs.SetString("DeviceToken", unique);
                PlayerPrefs.SetString("UserId", userId);

                if (onComplete != null)
                {
                    onComplete();
                }
            });
        });
    }

    void RequestDeletionToken(Action onComplete)
    {
        // The token and its timestamp are set in the server callback itself, before the queued
        // onComplete runs, so the token is in place when the deletion follows.
        cms.GetDeletionToken(deviceToken, userId, (string response) =>
        {
            deleteToken             = response;
            deleteTokenTimestamp    = DateTime.Now;

            MessageQueue.Enqueue(()=>
            {
                onComplete();
            });
        });
    }

    void RequestVideoDeletion(MyVideoData videoData, Action onComplete)
    {
        // A token fetched at time t is reused until t plus one minute; after that, or while it is
        // empty, a new token is requested before the deletion.
        if (string.IsNullOrEmpty(deleteToken) || DateTime.Now >= deleteTokenTimestamp.AddMinutes(1))
        {
            RequestDeletionToken(()=>
            {
                // cms.DeleteVideo takes no callback, so onComplete is queued as soon as the
                // request is issued, not when the server answers.
                cms.DeleteVideo(deviceToken, userId, videoData.data.id, deleteToken);

                if (onComplete != null)
                {
                    MessageQueue.Enqueue(() =>
                    {
                        onComplete();
                    });
                }

            });
        }
        else
        {
            cms.DeleteVideo(deviceToken, userId, videoData.data.id, deleteToken);

            if (onComplete != null)
            {
                MessageQueue.Enqueue(()=>
                {
                    onComplete();
                });
            }
        }
    }

    void RequestUploadVideo( MyVideoData videoData, Action<string, string> onComplete)
    {
        Debug.Log("Requesting video upload with city index: " + videoData.data.cityID);
        cms.UploadVideo(deviceToken, userId, videoData.videoPath.Replace("file://",string.Empty), videoData.thumbnailPath.Replace("file://", string.Empty), videoData.data.numberOfUsers, videoData.data.audioId, videoData.data.templateId, videoData.data.userContact, videoData.data.appearOnTv, videoData.data.cityID, (CMSRequests.VideoJSON response) =>
        {
            if (onComplete != null)
            {
                MessageQueue.Enqueue(()=>
                {
                    if (response != null)
                    {
                        onComplete(response.id, response.shortUrl);
                    }
                       
                });
            }

        });
    }
    #endregion
}
