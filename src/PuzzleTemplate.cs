/*
 * Drops puzzle pieces one by one: every 2.4 seconds a coroutine picks a random waiting piece,
 * activates it and the black piece at the same index, textures it with the camera screen grab, and
 * moves it to the falling list. Update then pushes each falling piece along its own downward
 * direction, chosen in Start, speeding up with time since its fall began and spinning about z.
 * Start records every piece's local pose so Dispose can restore poses and materials. Pieces, black
 * pieces, materials, directions and fall times are all matched by array index.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PuzzleTemplate : TemplateCommon {
    #region Members

    public Material PlaneMaterial;
    public GameObject[] PuzzlePieces;
    public GameObject[] BlackPuzzlePieces;
    private float[] TimeStartedFall;
    public Material[] PuzzleMaterials;
    public Vector3[] SavedPositions;
    public Vector3[] SavedRotations;
    public Material DefaultMaterial;
    private List<GameObject> PuzzlePicesFalling = new List<GameObject>();
    private List<GameObject> PuzzlePicesWaitingToFall = new List<GameObject>();
    /// <summary>
    /// One direction per piece index, mostly down (y in -1.2..-1.0), with small x and a slight
    /// negative z drift.
    /// </summary>
    private Vector3[] PuzzlePiecesFallDirections;

    private float Timer;
    private PuzzleCameraScreenGrab ScreenGrabFromCamera;

    #endregion
    #region Unity Flow

    void OnDestroy()
    {
        Destroy(ScreenGrabFromCamera);
    }

    // Use this for initialization
    void Start()
    {
        PuzzlePicesWaitingToFall.AddRange(PuzzlePieces);
        SavedPositions = new Vector3[PuzzlePieces.Length];
        SavedRotations = new Vector3[PuzzlePieces.Length];
        TimeStartedFall = new float[PuzzlePieces.Length];
        PuzzlePiecesFallDirections = new Vector3[PuzzlePieces.Length];
        for (int i = 0; i < PuzzlePiecesFallDirections.Length; i++)
        {
            Vector3 fallDirection = Vector3.zero;
            fallDirection.x = Random.Range(-0.2f, 0.2f);
            fallDirection.y = Random.Range(-1.2f, -1.0f);
            fallDirection.z = Random.Range(-0.3f, -0.2f);
            PuzzlePiecesFallDirections[i] = fallDirection;
        }
        Camera camera = FindObjectOfType<Camera>();
        if(camera != null)
        {
            // The added component supplies the texture that BeginPuzzleFall puts on each dropped
            // piece's material.
            ScreenGrabFromCamera = camera.gameObject.AddComponent<PuzzleCameraScreenGrab>();
        }
        for (int i = 0; i < PuzzlePieces.Length; i++ )
        {
            // Saved before the coroutine starts, so these are the untouched poses Dispose
            // restores.
            SavedPositions[i] = PuzzlePieces[i].transform.localPosition;
            SavedRotations[i] = PuzzlePieces[i].transform.localRotation.eulerAngles;
        }
        StartCoroutine(BeginPuzzleFall());
    }

    public override void Dispose() {
        Debug.Log("DISPOSE CALLED!!!!!");
        StopAllCoroutines();
        // Falling pieces go back to the waiting list, so a restarted BeginPuzzleFall can drop
        // every piece again.
        PuzzlePicesWaitingToFall.AddRange(PuzzlePicesFalling);
        PuzzlePicesFalling.Clear();
        for (int i = 0; i < PuzzlePieces.Length; i++)
        {
            // Clears the per-piece material set when it fell, then restores the shared default.
            PuzzlePieces[i].GetComponent<MeshRenderer>().material = null;
            PuzzlePieces[i].GetComponent<MeshRenderer>().sharedMaterial = DefaultMaterial;
            PuzzlePieces[i].transform.localPosition = SavedPositions[i];
            PuzzlePieces[i].transform.localRotation = Quaternion.Euler(SavedRotations[i]);
        }
    }

    public override void Pause() {
    }

    public override void Prepare() {
    }

    public override void Play() {
    }

    public override void Preview() {
        Debug.Log("PREVIE CALLED!!!!!");
        StopAllCoroutines();
        StartCoroutine(BeginPuzzleFall());
    }

    public override void Resume() {
    }

    public override void Stop() {
    }

    // Update is called once per frame
    void Update()
    {
        float SPEED = 0.2f;
        float ROTATION_SPEED = 170f;
        for (int i = 0; i < PuzzlePicesFalling.Count; i++)
        {
            Vector3 rt = PuzzlePicesFalling[i].transform.localRotation.eulerAngles;
            rt.z += Time.deltaTime * ROTATION_SPEED;
            // The factor is 1 plus seconds since this piece began falling; two seconds in, it is
            // 3, so the step is 0.6·deltaTime times the direction.
            float Acceleration = 1f + (Time.time - TimeStartedFall[GetRealIndex(PuzzlePicesFalling[i])]);
            PuzzlePicesFalling[i].transform.localPosition += Time.deltaTime * SPEED * PuzzlePiecesFallDirections[GetRealIndex(PuzzlePicesFalling[i])] * Acceleration;
            PuzzlePicesFalling[i].transform.localRotation = Quaternion.Euler(rt);
        }
    }
    /// <summary>
    /// Linear search by reference; returns -1 when the object is not in PuzzlePieces.
    /// </summary>
    private int GetRealIndex(GameObject puzzlePiece)
    {
        for (int i = 0; i < PuzzlePieces.Length; i++)
        {
            if (PuzzlePieces[i] == puzzlePiece)
            {
                return i;
            }
        }
        return -1;
    }
    public IEnumerator BeginPuzzleFall()
    {
        while (PuzzlePicesWaitingToFall.Count > 0)
        {
            // The wait comes before the pick, so even the first piece drops 2.4 seconds after the
            // coroutine starts.
            yield return new WaitForSeconds(2.4f);
            GameObject NewPiece = PuzzlePicesWaitingToFall[Random.Range(0, PuzzlePicesWaitingToFall.Count)];
            PuzzlePicesWaitingToFall.Remove(NewPiece);
            for (int i = 0; i < PuzzlePieces.Length; i++)
            {
                if (PuzzlePieces[i] == NewPiece)
                {
                    BlackPuzzlePieces[i].SetActive(true);
                    NewPiece.SetActive(true);
                    TimeStartedFall[i] = Time.time;
                    NewPiece.GetComponent<MeshRenderer>().sharedMaterial = null;
                    NewPiece.GetComponent<MeshRenderer>().material = PuzzleMaterials[i];
                    // Each index has its own material, so changing its texture here affects only
                    // that piece.
                    PuzzleMaterials[i].mainTexture = ScreenGrabFromCamera.ScreenGrabTexture;
                    break;
                }
            }
            PuzzlePicesFalling.Add(NewPiece);
        }
    }
    #endregion
}
