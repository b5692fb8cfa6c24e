// Stand-in for the iOS iVidCapPro capture plug-in: its two components exist only so RecordController can find and remove them.
using UnityEngine;

public class iVidCapPro : MonoBehaviour {
}

public class iVidCapProVideo : MonoBehaviour {
}
