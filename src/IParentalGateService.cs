using System;
using UnityEngine;

/// <summary>
/// Shows the parental gate before a grown-up action; false when no gate could be shown.
/// </summary>
public interface IParentalGateService {

    /// <summary>
    /// The gate in front of the camera (Camera.main when null); parentalGateSuccess runs when it
    /// is passed.
    /// </summary>
    bool CreateUIView(Action<MonoBehaviour> parentalGateSuccess, Camera camera);

    /// <summary>
    /// parentalGateSuccess runs when the gate is passed, parentalGateReject when it is failed.
    /// </summary>
    bool CreateUIView(Action<MonoBehaviour> parentalGateSuccess, Action<MonoBehaviour> parentalGateReject);

    /// <summary>
    /// As above; parentalGateClose runs when the gate is closed with Back.
    /// </summary>
    bool CreateUIView(Action<MonoBehaviour> parentalGateSuccess, Action<MonoBehaviour> parentalGateReject, Action<MonoBehaviour> parentalGateClose);
}
