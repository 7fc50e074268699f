/*
 * Pauses the scenario for a draw-or-dance choice and stores the pick in the scenario's globals.
 * When the scenario sets "[choose]" to 1, Update disables the ScenarioPlayer, opens the "Choose"
 * buttons once, and waits for other code to set the static TapDrawing or TapDancing. A tap writes
 * "[toplay]" as 0 for drawing or 1 for dancing, clears "[choose]" and starts Pause.
 */
using System;
using System.Collections;
using Beldero.Utils;
using UnityEngine;

public class ChooseScriptMini : MonoBehaviour
{
    private const string VarToDance = "[toplay]";
    private const string VarChoose = "[choose]";

    public static bool TapDrawing;
    public static bool TapDancing;

    private GameObject Buttons;
    private GameObject ScenROOT;

    /// <summary>
    /// True while the buttons are closed, so the open animation plays only once per choice.
    /// </summary>
    private bool ButtonOff = true;

    private float myTime;
    private ScenarioPlayer scene_scenar;

    /// <summary>
    /// Missing keys read as 0, so an unset "[choose]" never opens the choice.
    /// </summary>
    private int GetValue(string NameVar)
    {
        if (!ScenarioPlayer.global_vars.ContainsKey(NameVar))
        {
            return 0;
        }
        return Convert.ToInt32(ScenarioPlayer.global_vars[NameVar]);
    }

    void SetValue(string NameVar, int VarValue)
    {
        ScenarioPlayer.global_vars [NameVar] = Convert.ToString (VarValue); 
    }

    void Start()
    {
        Buttons = GameObject.Find("AnimDrawGUI_New");
        ScenROOT = GameObject.Find("ScenROOT");
        TapDrawing = false;
        TapDancing = false;
        SetValue(VarChoose, 0);
        SetValue(VarToDance, 0);
    }

    /// <summary>
    /// After 0.5 s plays "Choose" backwards to close the buttons, then 0.05 s later clears both
    /// taps and re-enables the ScenarioPlayer that Update disabled.
    /// </summary>
    IEnumerator Pause()
    {
        yield return new WaitForSeconds(0.5f);
        ScenarioUtils.PlayWithSound(Buttons, "Choose", -1.0f);
        ButtonOff = true;
        yield return new WaitForSeconds(0.05f);
        TapDancing = false;
        TapDrawing = false;
        SceneObjects.FirstComponent<ScenarioPlayer>().enabled = true;
    }

    void Update()
    {
        myTime += Time.deltaTime;
        if (GetValue(VarChoose) == 1)
        {
            SceneObjects.FirstComponent<ScenarioPlayer>().enabled = false;
            if (ButtonOff)
            {
                ScenarioUtils.PlayWithSound(Buttons, "Choose", 1.0f);
                ButtonOff = false;
            }

            if (TapDrawing)
            {
                TapDrawing = false;
                TapDancing = false;
                SetValue(VarToDance, 0);
                // Clearing "[choose]" here keeps later frames out of this block, so Pause starts
                // once per tap.
                SetValue(VarChoose, 0);
                StartCoroutine(Pause());
            }

            if (TapDancing)
            {
                TapDrawing = false;
                TapDancing = false;
                SetValue(VarToDance, 1);
                SetValue(VarChoose, 0);
                StartCoroutine(Pause());
            }
        }
    }

}
