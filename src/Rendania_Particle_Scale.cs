/*
 * Sets the particle start size to scalevalue while the parent's X scale is above 1, and back to
 * the size read at Awake otherwise.
 */
using UnityEngine;

public class Rendania_Particle_Scale : MonoBehaviour 
{
	public int scalevalue;
	float _currentParticleScale;
	
	ParticleSystem _goParticleSystem;
	
	void Awake()
	{
		_goParticleSystem = gameObject.GetComponent<ParticleSystem>();
		_currentParticleScale = _goParticleSystem.startSize;
	}
	
	void Update()
	{
		if(transform.parent.gameObject.transform.localScale.x > 1.0f)
		{	_goParticleSystem.startSize = scalevalue;} 
		else 
		{_goParticleSystem.startSize = _currentParticleScale;}
	}
}
