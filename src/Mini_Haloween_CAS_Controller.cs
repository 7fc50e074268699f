/*
 * When go gets an object whose parent's tag parses to 5, it switches the contour settings to the
 * fill and zone materials, turns the main camera's background black, and gives the pen the white
 * textures and a new name.
 */
using UnityEngine;

public class Mini_Haloween_CAS_Controller : MonoBehaviour
{
	private string penName = "01_button:color=255,255,255";
	public ContourAnalyzisSettings cas;
	public Material fill;
	public Material zone;
	public GameObject pen;
	public Texture whitePen;
	public Texture whitePen_Alpha;
	
	void Awake(){}
	void go(GameObject g)
	{
		// int.Parse throws if the parent's tag is not numeric.
		if(int.Parse(g.transform.parent.tag)==5)
		{
			cas.FillingAndDrawingMaterial = fill;
			cas.DrawingZoneMaterial = zone;
			Camera.main.backgroundColor = Color.black;
			pen.GetComponent<Renderer> ().material.mainTexture=whitePen;
			pen.GetComponent<Renderer> ().material.SetTexture ("_AlphaMap", whitePen_Alpha);
			pen.name = penName;		
		}
	}
	
	void OnDestroy()
	{
	}
}
