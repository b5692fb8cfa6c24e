/*
 * Wraps native sharing in a singleton that creates itself on first use with its NativeShare ready
 * and survives scene loads. ShareVideo sends the message and URL and leaves the other two
 * arguments empty.
 */
using UnityEngine;
using UnityEngine.Networking;

public class ShareManager : MonoBehaviour
{
    private static ShareManager instance;
    public static ShareManager Instance
    {
        get
        {
            // Unity's null test also treats a destroyed instance as missing, so a new one is made.
            if (!instance)
            {
                GameObject shareManager = new GameObject("ShareManager");
                instance = shareManager.AddComponent<ShareManager>();
                instance.Init();
                DontDestroyOnLoad(instance);
            }
            return instance;
        }
    }

    NativeShare nativeShare;

    private void Init()
    {
        nativeShare = new NativeShare();
    }

    public void ShareVideo(string msg, string url)
    {
        nativeShare.Share(msg, string.Empty, url, string.Empty);
    }
}
