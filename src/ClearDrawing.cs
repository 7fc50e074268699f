/*
 * On touch, if the saved-textures folder exists, it deletes the folder, broadcasts DoClearMenu,
 * lets the base view close and reloads scene 1, then clears both the Rate and RollingAcorns mode
 * flags. Otherwise it clears only RollingAcorns and destroys the view.
 */
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// DoTouch и создание логики снятия Истории.
/// </summary>
public class ClearDrawing : CloseUIView {
    protected override void DoTouch() {
        void RemoveStates() {
            // The &= ~ form clears one flag bit and leaves the other mode bits set.
            GlobalSingletonBehaviour<AppState>.instance.uiViewMode &= ~CyreDorUIViewMode.Rate;
            GlobalSingletonBehaviour<AppState>.instance.uiViewMode &= ~CyreDorUIViewMode.RollingAcorns;
        }

        if (Directory.Exists(Application.persistentDataPath + "/SavedTextures")) {
            // Passing true deletes the files inside as well, so a non-empty folder does not throw.
            Directory.Delete(Application.persistentDataPath + "/SavedTextures", true);
            Messenger.Broadcast("DoClearMenu");
            base.DoTouch();
            SceneManager.LoadScene(1);
            // LoadScene finishes on a later frame, so this line still runs after the call.
            RemoveStates();
        } else {
            GlobalSingletonBehaviour<AppState>.instance.uiViewMode &= ~CyreDorUIViewMode.RollingAcorns;
            Destroy(UIView);
        }
    }
}
