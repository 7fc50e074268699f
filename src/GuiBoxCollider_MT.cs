/*
 * Keeps one BoxCollider on this object for each Renderer under animDrawGui. The colliders are
 * refit every frame, so widgets drawn by the gui camera can be hit at the matching place in the
 * main camera's view.
 */
using UnityEngine;

public class GuiBoxCollider_MT : MonoBehaviour {
	Renderer[] rend;
	BoxCollider[] BC;
	public GameObject animDrawGui;
	public Camera main;
	public Camera gui;
	Vector3 pm;
	Vector3 pg;
	float sm;
	float sg;

	void Start () {
		rend = animDrawGui.GetComponentsInChildren<Renderer>();
		BC = new BoxCollider[rend.Length];
		for (int i = 0; i < rend.Length; i++) {
			BC[i] = gameObject.AddComponent<BoxCollider>();
		}
		Refresh();
	}

	void Update () {
		Refresh();
	}
	void reRefresh(){
		var BCs = gameObject.GetComponents<BoxCollider> ();
		foreach (var v in BCs) {
			UnityEngine.Object.DestroyObject(v);
		}
		rend = animDrawGui.GetComponentsInChildren<Renderer>();
		BC = new BoxCollider[rend.Length];
		for (int i = 0; i < rend.Length; i++) {
			BC[i] = gameObject.AddComponent<BoxCollider>();
		}
		Refresh();
	}
	void Refresh(){
		pm = main.transform.position;
		pg = gui.transform.position;
		sm = main.orthographicSize;
		sg = gui.orthographicSize;
		for (int i = 0; i < rend.Length; i++) {
			if (rend[i] != null) {
				// Bounds are mapped from gui to main camera space: with gui size 5 and main size
				// 10, an offset of 1 from the gui camera becomes 2 from the main camera.
				Vector3 pos = (rend[i].bounds.center - pg) / sg * sm + pm;
				pos.z = -1990;
				BC[i].center = pos;
				Vector3 size =  rend[i].bounds.size / sg * sm ;
				size.z = 1;
				BC[i].size = size;
				BC[i].enabled = rend[i].enabled && rend[i].gameObject.activeInHierarchy;
			} else {
				// A destroyed renderer causes every collider to be rebuilt.
				reRefresh();
			}
		}
	}
}
