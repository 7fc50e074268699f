/*
 * On screens at or above threshold_dpi, multiplies the particle renderer's minimum and maximum
 * particle size by the factor set for the app's current aspect ratio. When isFullParam is set, it
 * also shifts the local position by offsetPosition. _doResize latches after the first successful
 * Start or OnEnable run, and also when the DPI is below the threshold, so the change is applied at
 * most once.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using FullInspector;

[RequireComponent( typeof(ParticleSystem) )]
public class ParticelResize : BaseBehavior
{	
	[Serializable]
	public struct ResizeParams
	{
		public float scaleSize;

        
        // если true значит подставляем все оставшиеся парамеры, иначе пропускаем это присваивание
        public bool isFullParam;
        public float scaleEllipsoid;
        public Vector3 offsetPosition;
        public Vector3 scalePosition;
		        
	} 		 	
	
	[InspectorComment("умножать на scale только для  dpi > threshold")]
 	public float threshold_dpi = 250;
	
	public Dictionary<CyreDorAspectRatio, ResizeParams> resizeParam = new Dictionary<CyreDorAspectRatio, ResizeParams>();     
					
	ParticleSystemRenderer _pe;
	bool _doResize;
	
	void DoScale()
	{
		// The sizes are multiplied, so a second run would compound them: a scaleSize of 1.5 takes
		// a max size of 0.2 to 0.3, and a second run would take it to 0.45.
		if (_doResize) return;
		
		if ( Screen.dpi < threshold_dpi )
		{
			_doResize = true ;
			return;
		}
		
		if (_pe == null) _pe = GetComponent<ParticleSystemRenderer>();
		// If no renderer is found, the latch stays clear and the next Start or OnEnable tries
		// again.
		if (_pe)
		{
			var aspect = GlobalSingletonBehaviour<AppState>.instance.aspect;
			if ( resizeParam.ContainsKey( aspect ) )
			{
				var p = resizeParam[ aspect ];				
				_pe.minParticleSize = p.scaleSize*_pe.minParticleSize;
				_pe.maxParticleSize = p.scaleSize*_pe.maxParticleSize;	
				
				if (p.isFullParam)
				{					                			
                    transform.localPosition = transform.localPosition + p.offsetPosition;                
				}                					
			}					
			_doResize = true;
		}
	}
	
	void Start()
	{
		DoScale();		
	}	
	
	void OnEnable()
	{
		DoScale();
	}
}
