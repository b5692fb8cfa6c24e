using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PuzzleTemplateV2_Prototype : TemplateCommon {
	#region Inspector Members
    private enum QualityLevel
    {
        NoBake,
        BakeUvOnly,
        FullBake
    }
    private Vector3 o_movementDirection;
    //front facing video
    [SerializeField, Header("Live Feed Setup")]
    private Material m_videoMaterial;
    private Renderer m_videoRenderer;

	// The face details
	[SerializeField, Header("Face Setup")]
	private Material m_faceMeshMaterial;
    [SerializeField]
    private Texture[] faceMasks; //the relevant face masks
    [SerializeField]
    private MeshFilter m_fallenPiecesOverlayMeshFilter;
    private Renderer m_fallenPiecesOverlayRenderer;

    // The puzzle pieces, shader and textures
    [Header("Puzzle Piece General Setup"), SerializeField]
    private PuzzlePiece m_puzzlePiece;
    [SerializeField]
    private MeshFilter m_puzzlePieceMeshFilter;
    private Renderer m_puzzlePieceRenderer;
    [SerializeField]
    private MeshFilter m_puzzlePieceGlowVFXMeshFilter;
    private Renderer m_puzzlePieceGlowVFXRenderer;
    [SerializeField]
    private Transform[] m_puzzleSpawnPoints;
    [SerializeField]
    private Transform m_centerOfHead;
    [Header("Puzzle Piece Textures Setup"), SerializeField]
    private Texture[] puzzlePieceMasks; //the alphamasks placed into the _SecondaryAlphaMaskMask shader field
    [SerializeField]
    private Texture[] puzzlePieceGlowVFX; //the glow puzzle effects
    [Header("Livefeed Capture Setup"), SerializeField]
    private Renderer m_videoGrabPlaneRenderer; // the plane renderer to which the livefeed is applied
    [SerializeField]
    private Camera m_videoGrabCamera; //the grab camera that bakes the livefeed
    [SerializeField]
    private int m_BakedUVChannel; //the UV channel where on which the puzzle piece shall be baked.

    [SerializeField]
    private QualityLevel qualityLevel;
    // can be set in inspector
	[SerializeField]
	private bool bindSpawnPointsToVerticies = true;
    [SerializeField]
    private float m_puzzlePieceForce = 10.0f;
    [SerializeField]
    private float m_velocity = 0.75f;

    #endregion

    #region Memeber variables
    // Details of the tracker we are associated with
    private Tracker m_tracker;
	private MeshFilter[] m_trackedMeshFilters;
	// Have we setup yet?
	private bool m_initalized = false;
    
	#endregion
	#region Template Interface Implementations
	public override void Init(Camera videoCamera, Camera objectsCamera, Renderer videoRenderer, Tracker tracker)
	{
        CommonInit(videoCamera, objectsCamera, videoRenderer);

        m_videoRenderer = videoRenderer;

        // Cache the tracker reference
        m_tracker = tracker;
        if (m_tracker != null)
        {
            m_tracker.fillEyesAndMouth = false;
        }
		
		// Apply the live feed ready for it to get the camera aspect ratio options if not otherwise defined
        Vector4 _videoMaterialScaleAndOffset = new Vector4(1.0f, 1.0f, 0, 0);
        VideoController _videocontroller = videoRenderer.GetComponentInParent<VideoController>();
        if (_videocontroller != null) {
            _videoMaterialScaleAndOffset = _videocontroller.CameraScaleOffset;
        }

        //Apply the VideoTexture only. The facemesh shall be baked with its own uvs onto the "mesh"
        m_videoMaterial.SetTexture("_MainTex", VideoTexture);
        m_videoMaterial.SetVector("_MainTexScaleOffset", _videoMaterialScaleAndOffset);
        videoRenderer.material = m_videoMaterial;
        
		//Init and Apply the meshes
		m_trackedMeshFilters = new MeshFilter[trackedMeshes.Length];
		for(int i = 0; i < trackedMeshes.Length; i++)
		{
			trackedMeshes[i].enabled = false;
			m_trackedMeshFilters[i] = trackedMeshes[i].GetComponent<MeshFilter>();
            trackedMeshes[i].material = m_faceMeshMaterial;
            
            if (VideoTexture != null)
            {
				
                trackedMeshes[i].material.SetTexture("_CameraTex", VideoTexture);
				trackedMeshes[i].material.SetVector("_CameraTexScaleOffset", _videoMaterialScaleAndOffset);
            }

		}
		
        if (!bindSpawnPointsToVerticies)
        {
			
			m_puzzleSpawnPoints[0].parent.localScale = new Vector3(-1,1,1);
			
        }
		
        m_puzzlePieceMeshFilter.mesh.uv2 = m_puzzlePieceMeshFilter.mesh.uv;
        m_puzzlePieceRenderer = m_puzzlePieceMeshFilter.GetComponent<Renderer>();
        m_puzzlePieceGlowVFXRenderer = m_puzzlePieceGlowVFXMeshFilter.GetComponent<Renderer>();
        m_fallenPiecesOverlayRenderer = m_fallenPiecesOverlayMeshFilter.GetComponent<Renderer>();
        m_fallenPiecesOverlayRenderer.enabled = false;

        //init (for bake sequence)
        m_videoGrabCamera.enabled = false;
        m_videoGrabPlaneRenderer.transform.position = VideoRenderer.transform.position;
        m_videoGrabPlaneRenderer.material = m_videoMaterial;

        //move grabplane in front of camera
        m_videoGrabPlaneRenderer.transform.position = VideoRenderer.transform.position;
        m_videoGrabPlaneRenderer.transform.localScale = VideoRenderer.transform.localScale;
        m_videoGrabCamera.transform.position = Camera.main.transform.position;
        m_videoGrabPlaneRenderer.material.mainTexture = VideoTexture;



        m_puzzlePieceMeshFilter.gameObject.SetActive(false);
       
		//Setup the puzzle items
        m_initalized = true;

     
        PlayPuzzleSequence();
	}

    private void PlayPuzzleSequence()
    {
        switch (qualityLevel)
        {
            case QualityLevel.NoBake:
                StartCoroutine(_NoBakePuzzlePieceSequence());
                break;

            case QualityLevel.BakeUvOnly:
                //Tweak the local scale to solve the issue of irregularly 
                BakeUVOnlySequence();
                break;

            case QualityLevel.FullBake:
                StartCoroutine(_BakePuzzlePieceSequence());
                break;
        }


    }

    /// <summary>
    /// this init is being seperated from Init(...) due to being dependent on a detected tracker. Without it detected, no vertex count is gettable
    /// </summary>
    private void InitNonTrackerDependentItems()
    {
        m_trackedMeshFilters = new MeshFilter[trackedMeshes.Length];
        for (int i = 0; i < trackedMeshes.Length; i++)
        {
            trackedMeshes[i].enabled = false;
            m_trackedMeshFilters[i] = trackedMeshes[i].GetComponent<MeshFilter>();
            trackedMeshes[i].material = m_faceMeshMaterial;
        }


        m_puzzlePieceRenderer = m_puzzlePieceMeshFilter.GetComponent<Renderer>();
        m_fallenPiecesOverlayRenderer = m_fallenPiecesOverlayMeshFilter.GetComponent<Renderer>();
        m_fallenPiecesOverlayRenderer.enabled = false;

        m_puzzlePieceMeshFilter.gameObject.SetActive(false);
    }

    private void BakeUVOnlySequence()
    {
        Vector3 _scale = m_puzzlePieceMeshFilter.transform.localScale;
        _scale.x = -1;
        m_puzzlePieceMeshFilter.transform.localScale = _scale;

        StartCoroutine(_BakePuzzlePieceSequence());
    }

    #region No Bake
    /// <summary>
    /// just swap the main-texture on the piece to the current cam and deacivate the sampling cam 
    /// </summary>
    /// <returns></returns>
    IEnumerator _NoBakePuzzlePieceSequence()
    {
        int _sequenceNr = 0;

        PuzzlePiece _puzzlePiece = m_puzzlePieceMeshFilter.GetComponent<PuzzlePiece>();
        Renderer _puzzlePieceRenderer = m_puzzlePieceMeshFilter.GetComponent<Renderer>();
        Renderer _fallenPieceFaceOverlayRenderer = m_fallenPiecesOverlayMeshFilter.GetComponent<Renderer>();
        _puzzlePiece.gameObject.SetActive(false);

        foreach (Transform _spawnPoint in m_puzzleSpawnPoints)
        {
            yield return new WaitForSeconds(1.0f);
            Vector3 _tweenDirection = _spawnPoint.transform.position - m_centerOfHead.transform.position;


            //apply masks and mesh (for this mode, the mesh remains unchanged)
            _fallenPieceFaceOverlayRenderer.enabled = true;
            _puzzlePieceRenderer.material.SetTexture("_MainTex", puzzlePieceMasks[_sequenceNr]);
            _puzzlePieceRenderer.material.SetTexture("_SecondaryAlphaMask", puzzlePieceMasks[_sequenceNr]);
            m_puzzlePieceGlowVFXRenderer.material.SetTexture("_MainTex", puzzlePieceGlowVFX[_sequenceNr]);
            _fallenPieceFaceOverlayRenderer.material.mainTexture = faceMasks[_sequenceNr];




            //spawn puzzlepiece
            _puzzlePiece.gameObject.SetActive(true);
            _puzzlePiece.InitPuzzlePiece(this.transform.position, _spawnPoint.transform.position, _tweenDirection);


            _sequenceNr++;
            yield return new WaitForSeconds(3.0f);
            yield return null;
        }
    }

    #endregion
    #region Bake

    IEnumerator _BakePuzzlePieceSequence()
    {
        if (m_videoGrabCamera != null)
        {
            m_videoGrabCamera.enabled = true;
        }
        m_fallenPiecesOverlayRenderer.enabled = false;
        m_puzzlePiece.gameObject.SetActive(false);

        yield return new WaitForSeconds(5.0f);

        //init1
        yield return _CaptureLiveFeedSnapShot();
        ExecutePuzzleSeuenceStep(0);

        //init2
        yield return new WaitForSeconds(2.0f);
        yield return _CaptureLiveFeedSnapShot();
        ExecutePuzzleSeuenceStep(1);
        //init3
        yield return new WaitForSeconds(2.0f);
        yield return _CaptureLiveFeedSnapShot();
        ExecutePuzzleSeuenceStep(2);
        //init4
        yield return new WaitForSeconds(2.0f);
        yield return _CaptureLiveFeedSnapShot();
        ExecutePuzzleSeuenceStep(3);
    }

    private void ResetPuzzleSequenceToBeginning()
    {
        StopAllCoroutines();
        m_fallenPiecesOverlayRenderer.enabled = false;
        m_puzzlePiece.gameObject.SetActive(false);
        m_videoGrabPlaneRenderer.material.mainTexture = VideoTexture;
        if (m_videoGrabCamera != null)
        {
            m_videoGrabCamera.enabled = false;
        }
    }

    private void ExecutePuzzleSeuenceStep(int sequenceNr)
    {
        if (bindSpawnPointsToVerticies)
        {
            m_puzzleSpawnPoints[0].transform.localPosition = m_trackedMeshFilters[0].mesh.vertices[303];
            m_puzzleSpawnPoints[1].transform.localPosition = m_trackedMeshFilters[0].mesh.vertices[45];
            m_puzzleSpawnPoints[2].transform.localPosition = m_trackedMeshFilters[0].mesh.vertices[21];
            m_puzzleSpawnPoints[3].transform.localPosition = m_trackedMeshFilters[0].mesh.vertices[31];
        }


        SpawnPuzzlePiece(m_puzzleSpawnPoints[sequenceNr], puzzlePieceMasks[sequenceNr], puzzlePieceGlowVFX[sequenceNr]); 
        Vector3 _tweenDirection = m_puzzleSpawnPoints[sequenceNr].transform.position - m_centerOfHead.transform.position;
        m_puzzlePiece.InitPuzzlePiece(m_trackedMeshFilters[0].transform.position, m_puzzleSpawnPoints[sequenceNr].transform.position, _tweenDirection);
        m_puzzlePiece.StartTween(m_trackedMeshFilters[0].transform.position, _tweenDirection, m_velocity);
        m_fallenPiecesOverlayRenderer.enabled = true;
        m_fallenPiecesOverlayRenderer.material.SetTexture("_MainTex", faceMasks[sequenceNr]);
    }

    IEnumerator _CaptureLiveFeedSnapShot()
    {

        m_videoGrabCamera.enabled = true;
        yield return new WaitForEndOfFrame();

        m_videoGrabCamera.enabled = false;
    }

    private void SpawnPuzzlePiece(Transform spawnpoint, Texture maskTexture, Texture vfxGlowTexture)
    {

        Rigidbody _puzzlePieceRigidBody = m_puzzlePieceMeshFilter.GetComponent<Rigidbody>();
        _puzzlePieceRigidBody.isKinematic = true;
        m_puzzlePieceMeshFilter.gameObject.SetActive(false);

        m_puzzlePieceMeshFilter.GetComponent<Renderer>().material.SetTexture("_SecondaryAlphaMask", maskTexture);
        if (vfxGlowTexture != null)
        {
            m_puzzlePieceGlowVFXRenderer.material.SetTexture("_MainTex", vfxGlowTexture);
        }
        Vector3 _distInDirection = 0.01f * (spawnpoint.position - m_centerOfHead.position); //create distance between face and puzzlepiece to prevent z-fighting
        m_puzzlePieceMeshFilter.transform.position = trackedObjects[0].transform.position + _distInDirection;
        m_puzzlePieceMeshFilter.transform.rotation = trackedObjects[0].transform.rotation;

        if (qualityLevel == QualityLevel.FullBake)
        {
            // Create a copy of our mesh that contains the bake and apply to the puzzle piece, destroying the previous copy
            Destroy(m_puzzlePieceMeshFilter.mesh);
            m_puzzlePieceMeshFilter.mesh = CopyAndBakeMesh(m_trackedMeshFilters[0], m_BakedUVChannel);
        }
        else
        {
            BakeUVIntoMesh(m_puzzlePieceMeshFilter, m_BakedUVChannel);
        }



        m_puzzlePieceMeshFilter.gameObject.SetActive(true);

    }

    private void DropPiece(Transform spawnpoint)
    {
        Vector3 _dropDir = spawnpoint.position - m_centerOfHead.position;
        _dropDir = _dropDir.normalized;

        Rigidbody _puzzlePieceRigidBody = m_puzzlePieceMeshFilter.GetComponent<Rigidbody>();
        _puzzlePieceRigidBody.isKinematic = false;
        _puzzlePieceRigidBody.AddForce(m_puzzlePieceForce * _dropDir);
    }
    #endregion
    #region Update Method

    // Update the overlay meshes only if we are initialized
    void Update()
    {
        // Only update meshes if we are initialized
        if (m_initalized)
        {
            for (int i = 0; i < trackedMeshes.Length; i++)
            {
                // Scan the trackables
                bool visible = Mathf.Abs(trackedMeshes[i].transform.position.x) < 9999;

                // If visible hide the clip else show it
                trackedMeshes[i].enabled = visible;

                //update texture in case itr visible again (face mask not detected initially)
                if (trackedMeshes[i].material.GetTexture("_CameraTex") == null || trackedMeshes[i].material.mainTexture != VideoRenderer.material.GetTexture("_MainTex"))
                {
                    trackedMeshes[i].material.SetTexture("_CameraTex", VideoRenderer.material.GetTexture("_MainTex"));
                }

                if (i == 0 && visible)
                {
                    //create a "cached copy" for the "fallen pieces overlap" to be visible at the same location as the puzzle piece upon spawn

                    m_fallenPiecesOverlayMeshFilter.mesh = m_trackedMeshFilters[i].mesh;
                }
            }
        }
    }

    #endregion

    #region Unused Interface Methods

    public override void MusicBeat()
    {
    }

    public override void KeyEvent()
    {
    }

    public override void Prepare()
    {
        ResetPuzzleSequenceToBeginning();
      
    }

    public override void Play()
    {
        PlayPuzzleSequence();
    }

    public override void Stop()
    {
        ResetPuzzleSequenceToBeginning();
    }

    public override void Pause()
    {
    }

    public override void Resume()
    {
    }

    public override void Preview()
    {
    }

    public override void Dispose()
    {
        // Disable all meshes
        for (int i = 0; i < trackedMeshes.Length; i++)
        {
            trackedMeshes[i].enabled = false;
        }
        // If tracker set
        if (m_tracker != null)
        {
            // Put it back to it's original state
            m_tracker.fillEyesAndMouth = false;
        }
        // Common dispose
        Destroy(m_puzzlePieceMeshFilter.mesh);
        CommonDispose();
    }
    #endregion Unused Interface Methods
    #region Mesh Bake Methods

    /// <summary>
    /// Create a copy of the mesh and assign to the provided mesh filter.  Also bakes the UVs of the spped into the provided target UV Channel of the mesh - this is so that we can conver from the cameras UVs to the screen space UVs.  This is required as UV0 
    /// WILL get clobbered by the mesh generation process but is requried for the clip texture.
    /// </summary>
    private Mesh CopyAndBakeMesh(MeshFilter meshfilter, int targetUVChannel)
    {
        // Copy
        Mesh copiedMesh = Instantiate(meshfilter.mesh);
        copiedMesh.uv2 = copiedMesh.uv; //set uvs as second set, to ensure they are communicated to the vertex shader and thus preserved

        // Get the uvs we want to bake as a list
        List<Vector2> uvsAsList = CalculateBakeUVs(meshfilter);
        //Bake
        copiedMesh.SetUVs(0, uvsAsList);

        // Reassign the mesh
        return copiedMesh;
    }

    private void BakeUVsAndVerticiesIntoMesh(MeshFilter meshfilter, int targetUVChannel, Vector3[] sourceVerts)
    {
        // Get the uvs we want to bake as a list
        List<Vector2> uvsAsList = CalculateBakeUVs(meshfilter);
        meshfilter.mesh.vertices = sourceVerts;

        //Bake the uvs used as the basis for the vertex localization into the given uv channel (defaults to  uv2)
        meshfilter.mesh.SetUVs(0, uvsAsList);
    }

    private void BakeUVIntoMesh(MeshFilter meshfilter, int targetUVChannel)
    {
        // Get the uvs we want to bake as a list
        List<Vector2> uvsAsList = CalculateBakeUVs(meshfilter);

        //Bake the uvs used as the basis for the vertex localization into the given uv channel (defaults to  uv2)
        meshfilter.mesh.SetUVs(0, uvsAsList);
    }


    public Texture CloneTexture(Texture sourceTexture)
    {
        Texture clonedTexture = null;

        //check that the source isn't null
        if (sourceTexture != null)
        {
            //clone the source
            clonedTexture = Instantiate(sourceTexture) as Texture;
        }
        else
        {
            Debug.Log("CopyTexture Failed sourceTexture is null");
        }

        return clonedTexture;
    }

    /// <summary>
    /// Calculates the UVs to bake into the given UV Channel in the mesh.  It first maps the vertices into world space and then projects that from the main camera into viewport space. This translates the mesh into screen space, which maps the camera points into the texture.
    /// </summary>
    private List<Vector2> CalculateBakeUVs(MeshFilter meshfilter)
    {
        List<Vector2> uvsAsList = new List<Vector2>();

        // Get the UVs that we are going to modify
        // Calculate screenspace uvs
        for (int i = 0; i < meshfilter.mesh.vertexCount; i++)
        {
            // Project this vertex back into view port space which maps the live feed, extract the xy and assign
            // Get the vertex in world space, by multiplying the our position with the mesh vertex.
            Vector3 worldVector = meshfilter.transform.TransformPoint(meshfilter.mesh.vertices[i]);

            // Project this vertex back into viewPort space which maps the texture
            Vector3 ViewPortPos = Camera.main.WorldToViewportPoint(worldVector);

            // Extract the xy and apply at our UV
            Vector2 ReIndexedUV = new Vector2(ViewPortPos.x, ViewPortPos.y);

            //Add to our list
            uvsAsList.Add(ReIndexedUV);
        }
        return uvsAsList;
    }
    #endregion Mesh Bake Methods
    #endregion
}
