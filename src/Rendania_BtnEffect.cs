/*
 * Every `seconds` of real time, swaps the object's material and mesh between the
 * changeMat/changeMesh pair and the pair it had at Awake, starting with the change pair.
 */
using UnityEngine;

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
		_standMat = gameObject.GetComponent<MeshRenderer>().material;
		_standMesh = gameObject.GetComponent<MeshFilter>().mesh;
				
	}
	
	void Update()
	{

		Debug.Log ("Time.realtimeSinceStartup = "+Time.realtimeSinceStartup); 
		Debug.Log ("_lastTime = "+_lastTime);
		Debug.Log ("seconds = "+seconds);
		// With _lastTime starting at 0, the first swap happens once real time since startup
		// reaches seconds; a seconds value of 0 swaps on every frame.
		if(Time.realtimeSinceStartup - _lastTime >= seconds)
		{

			Debug.Log ("Change");
			_lastTime = Time.realtimeSinceStartup;
			
			if(_isChange)
			{
				// The two materials are swapped in, so no toggle makes a new one.
				gameObject.GetComponent<MeshRenderer>().material = changeMat;
				gameObject.GetComponent<MeshFilter>().mesh = changeMesh;
				_isChange = false;
			}
			else
			{
				gameObject.GetComponent<MeshRenderer>().material = _standMat;
				gameObject.GetComponent<MeshFilter>().mesh =_standMesh;
				_isChange = true;
			}
		}	
	}
}
