using UnityEngine;

/// <summary>
/// Виджет закрывает приложение.
/// </summary>
[DisallowMultipleComponent]
public class QuitAppBtn : ButtonWidget {

    /// <summary>
    /// Application.Quit has no effect in the editor.
    /// </summary>
    protected override void DoTouch()
    {
        Application.Quit();
    }
}
