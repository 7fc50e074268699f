using UnityEngine;

/// <summary>
/// Toggles the mesh and material every `seconds` of real time.
/// </summary>
public class Rendania_BtnEffect : MonoBehaviour
{
	public Material changeMat;
	public Mesh changeMesh;
	Material _standMat;
	Mesh _standMesh;
	float _lastTime;
	public float seconds;
	bool _isChange = true;
		
	void Awake()
	{
		// Reading .material and .mesh gives per-object instances, which are kept to restore the
		// original look.
		_standMat = gameObject.GetComponent<MeshRenderer>().material;
		_standMesh = gameObject.GetComponent<MeshFilter>().mesh;
				
	}
	
	void Update()
	{

		Debug.Log ("Time.realtimeSinceStartup = "+Time.realtimeSinceStartup); 
		Debug.Log ("_lastTime = "+_lastTime);
		Debug.Log ("seconds = "+seconds);
		// _lastTime starts at 0, so the first swap happens once seconds of real time have passed
		// since startup.
		if(Time.realtimeSinceStartup - _lastTime >= seconds)
		{

			Debug.Log ("Change");
			_lastTime = Time.realtimeSinceStartup;
			
			if(_isChange)
			{
				// A new Material is created on every toggle.
				gameObject.GetComponent<MeshRenderer>().material = new Material(changeMat);
				gameObject.GetComponent<MeshFilter>().mesh = changeMesh;
				_isChange = false;
			}
			else
			{
				gameObject.GetComponent<MeshRenderer>().material = new Material(_standMat);
				gameObject.GetComponent<MeshFilter>().mesh =_standMesh;
				_isChange = true;
			}
		}	
	}
}
