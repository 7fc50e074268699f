/// <summary>
/// An answer button of the exit form: a release over it hands its answer to the form.
/// </summary>
public class ExitFormSelectAnswer : BaseSelectedButtonWidget {

    public enum ExitFormAnswerType {
        ExitGame,
        ReturnToGame
    }

    public ExitFormAnswerType answer = ExitFormAnswerType.ReturnToGame;

    /// <summary>
    /// The form; when empty, the one above this button.
    /// </summary>
    public ExitFormControllerUni exitFormController;

    protected override void DoAction() {
        if (exitFormController == null) {
            exitFormController = GetComponentInParent<ExitFormControllerUni>();
        }
        if (exitFormController != null) {
            exitFormController.SelectAnswer(answer);
        }
    }
}
