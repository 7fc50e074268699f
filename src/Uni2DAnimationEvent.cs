/*
 * Payload classes for sprite animation events: one identifies an animation and clip, and a derived
 * one adds a frame and its index.
 */
using UnityEngine;



public class Uni2DAnimationEvent
{
	public Uni2DSpriteAnimation		spriteAnimation;
	public int						clipIndex;
	public Uni2DAnimationClip		clip;

	/// <summary>
	/// Leaves every field at its default, null or zero.
	/// </summary>
	public Uni2DAnimationEvent() {}
	public Uni2DAnimationEvent( Uni2DSpriteAnimation a_rSpriteAnimation, int a_iClipIndex, Uni2DAnimationClip a_rClip )
	{
		spriteAnimation = a_rSpriteAnimation;
		clipIndex = a_iClipIndex;
		clip = a_rClip;
	}
}

public class Uni2DAnimationFrameEvent: Uni2DAnimationEvent
{
	public int						frameIndex;
	public Uni2DAnimationFrame		frame;

	public Uni2DAnimationFrameEvent() {}
	/// <summary>
	/// Assigns the inherited fields directly; the result matches what the base constructor would
	/// set.
	/// </summary>
	public Uni2DAnimationFrameEvent( Uni2DSpriteAnimation a_rSpriteAnimation, int a_iClipIndex, Uni2DAnimationClip a_rClip, int a_iFrameIndex, Uni2DAnimationFrame a_rFrame )
	{
		spriteAnimation = a_rSpriteAnimation;
		clipIndex = a_iClipIndex;
		clip = a_rClip;
		frameIndex = a_iFrameIndex;
		frame = a_rFrame;
	}
}
