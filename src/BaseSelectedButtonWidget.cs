/*
 * Tints a renderer's material while the pointer holds it. A press swaps the _Color property to
 * selectingColor, and a release over the object runs DoAction and restores the color read at init.
 * When waitFrameBeforeInit is positive, Init is delayed through MgCoroutineHelper, and presses
 * before then record state without tinting.
 */
using UnityEngine;
using System;

public class BaseSelectedButtonWidget : MonoBehaviour {

  public Color selectingColor = new Color(0.5f, 0.5f, 0.5f, 1.0f); // base change color for touch
  public Renderer renderObject;
  public int waitFrameBeforeInit = 0;

  private Color _baseColor = Color.white;
  private Material _mat = null;
  private bool _isPressed = false;

  protected void SetSelectedState(bool isPressed) {
    // The pressed flag is recorded before the material checks, so a widget without a material or a
    // _Color property still fires DoAction on release.
    _isPressed = isPressed;

    // material not found
    if (_mat == null) {
      return;
    }

    // _Color not found
    if (!_mat.HasProperty("_Color")) {
      return;
    }

    if (isPressed) {
      _mat.SetColor("_Color", selectingColor);
    } else {
      _mat.SetColor("_Color", _baseColor);
    }
  }

  protected virtual void DoAction() {}

  private void TouchAction() {
    MgAudioHelper.Click();
    DoAction();
    SetSelectedState(false);
  }

  private void Init() {
    // select render object
    if (renderObject == null) {
      renderObject = GetComponent<Renderer>();
    }

    if (renderObject != null) {
      _mat = renderObject.material;
    } else {
      _mat = null;
    }

    // _baseColor stays white when the material has no _Color property.
    if (_mat != null && _mat.HasProperty("_Color")) {
      _baseColor = _mat.GetColor("_Color");
    }
  }

  [System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0051:Удалите неиспользуемые закрытые члены", Justification = "<Ожидание>")]
  protected virtual void Awake() {
    // Init
    if (waitFrameBeforeInit <= 0) {
      Init();
    } else {
      StartCoroutine(MgCoroutineHelper.WaitThenCallback(waitFrameBeforeInit, new Action(() => {
        Init();
      })));
    }
  }

  // mouse down
  [System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0051:Удалите неиспользуемые закрытые члены", Justification = "<Ожидание>")]
  private void OnMouseDownMT() {
    SetSelectedState(true);
  }

  [System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0051:Удалите неиспользуемые закрытые члены", Justification = "<Ожидание>")]
  private void OnMouseExitMT() {
    SetSelectedState(false);
  }

  [System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0051:Удалите неиспользуемые закрытые члены", Justification = "<Ожидание>")]
  private void OnMouseUpAsButtonMT() {
    // Leaving the object clears _isPressed, so a release after dragging off does nothing.
    if (_isPressed) {
      TouchAction();
    }
  }
}
