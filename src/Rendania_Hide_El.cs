/*
 * Holds objects to hide, timing settings and a shared static counter; Update has an empty body.
 */
using UnityEngine;

public class Rendania_Hide_El : MonoBehaviour
{
	public GameObject[] hideObjects;
	public float seconds;
	public int countLoop;
	float _lastTime;
	bool _isChange = true;
	public static int _counter=0;
	void Update()
	{
	}
}
