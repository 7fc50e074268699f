/*
 * Resets a Transform's local position, rotation and scale from a text command such as
 * "Arm:p=1,2,3;r=0,0,0,1;s=2,2,2;". MakeParameters builds that text from a controller's current
 * local values, and ParseParameters reads it back into values plus flags for which parts are
 * present. ResetController applies only the flagged parts, and FindResetEvent finds a time-zero
 * animation event carrying such a command. A command is matched to a controller by its name
 * prefix, so text meant for one controller leaves any other untouched.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine.Events;

public class ControllerReseter : MonoBehaviour {

    /// <summary>
    /// Matches the "ResetController" function name that FindResetEvent looks for, and acts on the
    /// parent, so this component sits on a child of the controller it resets.
    /// </summary>
    public void ResetController(string parameters) {
        ResetController(parameters, this.transform.parent);
    }
    public static void ResetController(string parameters, Transform controller) {
        if (controller == null) { return; }

        bool p_apply = false;
        Vector3 p = Vector3.zero;
        bool r_apply = false;
        Quaternion r = Quaternion.identity;
        bool s_apply = false;
        Vector3 s = Vector3.one;

        // Parts that are absent keep their flag false and are not written, so the Transform keeps
        // its current value for them.
        ParseParameters(parameters, controller, out p_apply, out p, out r_apply, out r, out s_apply, out s);

        if (p_apply) { controller.localPosition = p; }
        if (r_apply) { controller.localRotation = r; }
        if (s_apply) { controller.localScale = s; }
    }

    public static void ParseParameters(string parameters, Transform controller, out bool p_apply, out Vector3 p, out bool r_apply, out Quaternion r, out bool s_apply, out Vector3 s) {
        p_apply = false;
        p = Vector3.zero;

        r_apply = false;
        r = Quaternion.identity;

        s_apply = false;
        s = Vector3.one;

        if (controller == null) return;

        // A command whose name prefix differs returns with every flag false, so nothing is
        // applied.
        string prefix = controller.name + ":";
        if (!parameters.StartsWith(prefix)) return;

        parameters = parameters.Substring(prefix.Length);

        // Trailing ';' from MakeParameters yields an empty last option, which has no '=' and is
        // skipped.
        string[] options = parameters.Split(';');

        foreach (string option in options) {
            int separator = option.IndexOf('=');
            if (separator != -1) {
                string key = option.Substring(0, separator).Trim();
                string[] v = option.Substring(separator+1).Split(',');
                // Unknown keys are ignored and a repeated key overwrites the earlier values; fewer
                // comma values than the key needs throws from the index access. Example:
                // "Arm:p=1,2,3;s=2,2,2;" sets p=(1,2,3) and s=(2,2,2) and leaves rotation
                // unapplied.
                switch (key) {
                    case "p": {
                            p_apply = true;
                            p.x = float.Parse(v[0].Trim(), CultureInfo.InvariantCulture);
                            p.y = float.Parse(v[1].Trim(), CultureInfo.InvariantCulture);
                            p.z = float.Parse(v[2].Trim(), CultureInfo.InvariantCulture);
                        }
                        break;
                    case "r": {
                            r_apply = true;
                            r.x = float.Parse(v[0].Trim(), CultureInfo.InvariantCulture);
                            r.y = float.Parse(v[1].Trim(), CultureInfo.InvariantCulture);
                            r.z = float.Parse(v[2].Trim(), CultureInfo.InvariantCulture);
                            r.w = float.Parse(v[3].Trim(), CultureInfo.InvariantCulture);
                        }
                        break;
                    case "s": {
                            s_apply = true;
                            s.x = float.Parse(v[0].Trim(), CultureInfo.InvariantCulture);
                            s.y = float.Parse(v[1].Trim(), CultureInfo.InvariantCulture);
                            s.z = float.Parse(v[2].Trim(), CultureInfo.InvariantCulture);
                        }
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Only events at time 0 qualify, and the first match in enumeration order is returned.
    /// </summary>
    public static AnimationEvent FindResetEvent(IEnumerable<AnimationEvent> events, Transform controller) {
        if (controller == null) { return null; }

        string prefix = controller.name+":";
        foreach (AnimationEvent evt in events) {
            if (0 == evt.time &&
                "ResetController" == evt.functionName &&
                evt.stringParameter.StartsWith(prefix))
            {
                return evt;
            }
        }
        return null;
    }

    public static string MakeParameters(Transform controller, bool p_apply, bool r_apply, bool s_apply) {
        if (controller == null) { return ""; }

        string prefix = controller.name+":";

        Vector3 p = controller.localPosition;
        // Invariant culture keeps '.' as the decimal point so ParseParameters, which also uses
        // invariant culture, can read the text back on any locale.
        string parameter_p = string.Format(CultureInfo.InvariantCulture, "p={0},{1},{2}", p.x, p.y, p.z);
        Quaternion r = controller.localRotation;
        string parameter_r = string.Format(CultureInfo.InvariantCulture, "r={0},{1},{2},{3}", r.x, r.y, r.z, r.w);
        Vector3 s = controller.localScale;
        string parameter_s = string.Format(CultureInfo.InvariantCulture, "s={0},{1},{2}", s.x, s.y, s.z);

        string parameters = prefix;
        if (p_apply) { parameters += parameter_p + ";"; }
        if (r_apply) { parameters += parameter_r + ";"; }
        if (s_apply) { parameters += parameter_s + ";"; }

        return parameters;
    }

}
