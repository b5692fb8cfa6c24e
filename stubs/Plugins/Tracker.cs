// Stand-in for the face-tracking SDK components (Tracker, VideoController): while tracking is on, each frame writes a fixed 340-vertex face grid into the registered face meshes and poses them and the registered head objects.
using System.Collections.Generic;
using UnityEngine;

public class Tracker : MonoBehaviour {
	// Host setting: how many faces the "camera" sees; faces beyond it are parked at x = 10000.
	public static int TrackedFaces = 1;

	const int Cols = 20, Rows = 17;   // 340 vertices
	const float Width = 0.16f, Height = 0.22f, Spacing = 0.25f;

	public bool fillEyesAndMouth;
	public bool cameraFeedEnabled, trackingEnabled, cameraInitialised, frontCamera = true;

	List<Renderer> trackedMeshes = new List<Renderer>();
	List<Mesh> faceMeshes = new List<Mesh>();
	List<GameObject> trackedObjects = new List<GameObject>();

	public void SetCameraFeedEnabled(bool on) { cameraFeedEnabled = on; }
	public void SetTrackingEnabled(bool on) { trackingEnabled = on; }
	public void InitCameraFirstTime() { cameraInitialised = true; cameraFeedEnabled = true; }
	public void SwitchCamera() { frontCamera = !frontCamera; }

	public void RegisterTrackedMeshes(List<Renderer> renderers) {
		trackedMeshes = new List<Renderer>(renderers);
		faceMeshes = new List<Mesh>();
		foreach (Renderer r in trackedMeshes) faceMeshes.Add(new Mesh());
	}

	public void Register3DObjects(List<GameObject> objects) { trackedObjects = new List<GameObject>(objects); }

	static Vector3 FacePosition(int face) {
		return face < TrackedFaces ? new Vector3(face * Spacing, 0f, 0f) : new Vector3(10000f, 0f, 0f);
	}

	void Update() {
		if (!trackingEnabled) return;
		for (int i = 0; i < trackedMeshes.Count; i++) {
			Renderer r = trackedMeshes[i];
			if (!r) continue;
			r.transform.position = FacePosition(i);
			MeshFilter mf = r.GetComponent<MeshFilter>();
			if (!mf) continue;
			WriteFace(faceMeshes[i]);
			if (mf.mesh != faceMeshes[i]) mf.mesh = faceMeshes[i];
		}
		for (int i = 0; i < trackedObjects.Count; i++) {
			GameObject go = trackedObjects[i];
			if (!go) continue;
			go.transform.position = FacePosition(i);
			if (go.activeSelf != i < TrackedFaces) go.SetActive(i < TrackedFaces);
		}
	}

	// A flat-ish grid facing the camera; the eye and mouth cells are left open unless fillEyesAndMouth.
	void WriteFace(Mesh mesh) {
		Vector3[] v = new Vector3[Cols * Rows];
		Vector2[] uv = new Vector2[Cols * Rows];
		for (int y = 0; y < Rows; y++)
			for (int x = 0; x < Cols; x++) {
				float u = x / (float)(Cols - 1), w = y / (float)(Rows - 1), cx = 2f * u - 1f;
				v[y * Cols + x] = new Vector3((u - 0.5f) * Width, (0.5f - w) * Height, -0.03f * (1f - cx * cx));
				uv[y * Cols + x] = new Vector2(u, 1f - w);
			}
		List<int> tris = new List<int>();
		for (int y = 0; y < Rows - 1; y++)
			for (int x = 0; x < Cols - 1; x++) {
				if (!fillEyesAndMouth && IsHole(x, y)) continue;
				int a = y * Cols + x;
				tris.AddRange(new[] { a, a + 1, a + Cols, a + 1, a + Cols + 1, a + Cols });
			}
		mesh.vertices = v;
		mesh.uv = uv;
		mesh.triangles = tris.ToArray();
	}

	static bool IsHole(int x, int y) {
		bool eyes = (y == 5 || y == 6) && (x == 5 || x == 6 || x == 12 || x == 13);
		bool mouth = (y == 11 || y == 12) && x >= 7 && x <= 11;
		return eyes || mouth;
	}
}

public class VideoController : MonoBehaviour {
	// xy scale and zw offset that fit the camera image to the screen ("aspect fill").
	public Vector4 CameraScaleOffset = new Vector4(1f, 1f, 0f, 0f);
}
