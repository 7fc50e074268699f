/*
 * Fades the particle systems under controlGo step by step on each "CircleComplete" message, then
 * hides them and shows them again after a delay. Awake records each system's starting alpha, and
 * every message lowers the alpha by that starting value divided by circlesBeforeHide. When the
 * count reaches circlesBeforeHide, the objects are deactivated and their alphas restored. Update
 * then starts WaitBeforeShow, which reactivates them after timeBeforeShow and resets the count.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Rendania_Part_Alpha : MonoBehaviour {
	public float timeBeforeShow;
	public float circlesBeforeHide;
	public GameObject[] controlGo;
	bool _isHide;
	List<ParticleSystem> _goPartSyst = new List<ParticleSystem>();
	/// <summary>
	/// Starting alphas, kept parallel to _goPartSyst by index.
	/// </summary>
	List<float> _goAlphaStand = new List<float>();
	int _countRound = 0;
	
	void AlphaMinus()
	{
		_countRound = _countRound + 1;
		
		// Example: a starting alpha of 1 with circlesBeforeHide of 4 drops by 0.25 per message, to
		// 0.75, 0.5, 0.25 and then 0.
		for(int i = 0; i < _goPartSyst.Count; i++)		
			_goPartSyst[i].startColor = new Color(_goPartSyst[i].startColor.r, _goPartSyst[i].startColor.g, _goPartSyst[i].startColor.b, _goPartSyst[i].startColor.a - _goAlphaStand[i]/circlesBeforeHide);	
		
		// The hide comes with the event that takes the alpha to zero.
		if(_countRound == circlesBeforeHide)
		{
			for(int i = 0; i < controlGo.Length; i++)		
				controlGo[i].SetActive(false);
			
			for(int i = 0; i < _goPartSyst.Count; i++)		
				_goPartSyst[i].startColor = new Color(_goPartSyst[i].startColor.r, _goPartSyst[i].startColor.g, _goPartSyst[i].startColor.b,_goAlphaStand[i]);
			
			_isHide = true;
		}
	}			
	void Awake()
	{
		Messenger.AddListener("CircleComplete", AlphaMinus);
		
		// Формируем список GameObject и присваиваем частицы и дочерние к ним
		for(int i = 0; i < controlGo.Length; i++)
		{			
			foreach(ParticleSystem m in controlGo[i].GetComponentsInChildren<ParticleSystem>())
			    _goPartSyst.Add(m);						
		}
	
		foreach(ParticleSystem k in _goPartSyst)
			_goAlphaStand.Add(k.startColor.a);
	}
	IEnumerator WaitBeforeShow()
	{
		yield return new WaitForSeconds(timeBeforeShow);
		
		for(int i = 0; i < controlGo.Length; i++)
			if (!controlGo[i].activeSelf)
				controlGo[i].SetActive(true);	
		
		_countRound = 0;
	}
		
	void Update()
	{
		// The hide is handed from the message handler to Update, which starts the coroutine once
		// and clears the flag.
		if (_isHide)
		{
			_isHide = false;
			StartCoroutine(WaitBeforeShow());
		}
	}
	
	void OnDestroy()
	{
	    if (Messenger.eventTable.ContainsKey("CircleComplete")) Messenger.RemoveListener("CircleComplete", AlphaMinus);	
	}
	
}
