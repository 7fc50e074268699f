/*
 * Tuning values for touch reactions. Each method takes normalized progress t, changes the passed
 * vector in place and returns false once t reaches 1.
 */
using System;
using UnityEngine;

[Serializable]
public class TouchEffectParameters {
  public float duration = 0.3f;

  public int cycles = 1;

  public float powerDecay = 1;

  public float amplitude = 0.05f;

  public Vector3 extraScale = Vector3.one;

  public float speed = 1;

  public Vector3 selectedScale = new Vector3(1.01f, 1.01f, 1);

  public Vector3 initialScale = Vector3.zero;

  public bool WobbleReaction(float t, ref Vector3 scale) {
    if (t < 1f) {
      // The phase starts at π/2, so sin is 1 at t=0. With amplitude 0.05, x is multiplied by 1.05
      // and y by 0.95, and the swing fades as t rises.
      float angle = (.5f + t * (cycles + .5f)) * Mathf.PI;
      float d = Mathf.Pow(t, this.powerDecay);
      float tmp = this.amplitude * (1 - d) * Mathf.Sin(angle);
      scale.x *= 1 + tmp;
      scale.y *= 1 - tmp;
      return true;
    }
    return false;
  }

  public bool SwirlReaction(float t, ref Vector3 eulerAngles) {
    if (t < 1.0f) {
      float d = Mathf.Pow(t, powerDecay);
      // The added rotation scales with smoothDeltaTime, so it depends on frame time and shrinks
      // toward zero as t approaches 1.
      float angle = speed * (1F - d) * Time.smoothDeltaTime;
      eulerAngles.z += angle;
      return true;
    }
    return false;
  }
}
