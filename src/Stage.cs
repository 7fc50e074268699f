/*
 * Provides the base class for scenario commands and the built-in commands that run through it. A
 * Stage links to its player, thread, parent and source entry. Setup shares the parent's two
 * substitution dictionaries by reference, so child commands read and write the same scope. Init
 * runs once with the command name and arguments, and Update is then called until is_finished.
 * Helpers parse positional and key=value arguments (an "a:b" value picks a random number) and
 * resolve scene objects through substitutions and object groups. Stage_Nested runs the subentries
 * of its entry in order. For each line it substitutes variables, strips comments, handles goto
 * labels, assignments and exit symbols, and then creates a registered command or expands a macro.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;

using UnityEngine;
using Beldero.Utils;

//-------//
//CLASSIC//
//-------//
public static partial class ScenarioStages
{
    public class Stage
    {
        public ScenarioPlayer scenario_player;
        public ScenarioThread scenario_thread;
        public Stage parent_stage;
        public ScenarioEntry source;
        /// <summary>
        /// Text variables, keyed by the full bracketed name such as "[x]". The same dictionary
        /// instance is passed down to child stages, and a macro call gets a fresh one.
        /// </summary>
        public Dictionary<string, string> substitutes;
        /// <summary>
        /// Object variables, keyed with braces, such as "{hero}". Shared with children in the same
        /// way as substitutes.
        /// </summary>
        public Dictionary<string, Object> obj_substitutes;
        /// <summary>
        /// Starts as true, so a bare Stage acts as a command that is already done; ParseStage
        /// returns one for skipped lines. Setup then sets it false whenever there is a source
        /// entry.
        /// </summary>
        public bool is_finished = true;

        /// <summary>
        /// With add_brackets, the lookup key becomes "[name]", so GetVar("x", "", true) reads the
        /// value stored as "[x]".
        /// </summary>
        public string GetVar
            (string name, string dflt = "", bool add_brackets = false)
        {
            if (substitutes == null) return dflt;
            if (add_brackets) name = "[" + name + "]";
            string val;
            if (!substitutes.TryGetValue(name, out val))
                return dflt;
            return val;
        }
        /// <summary>
        /// Parsed with the invariant culture; a missing or non-integer value gives dflt.
        /// </summary>
        public int GetIntVar
            (string name, int dflt = 0, bool add_brackets = false)
        {
            if (substitutes == null) return dflt;
            if (add_brackets) name = "[" + name + "]";
            string val;
            if(!substitutes.TryGetValue(name, out val))
                return dflt;
            int res;
            if (!int.TryParse(val, NumberStyles.Integer, CultureInfo.InvariantCulture, out res))
                return dflt;
            return res;
        }
        public float GetFloatVar
            (string name, float dflt = 0.0f, bool add_brackets = false)
        {
            if (substitutes == null) return dflt;
            if (add_brackets) name = "[" + name + "]";
            string val;
            if (!substitutes.TryGetValue(name, out val))
                return dflt;
            float result;
            if (!float.TryParse(val, NumberStyles.Float, CultureInfo.InvariantCulture, out result))
                return dflt;
            return result;
        }
        /// <summary>
        /// Booleans are stored as integer text: "0" is false and any other integer is true. Text
        /// such as "true" is not an integer and gives dflt.
        /// </summary>
        public bool GetBoolVar
            (string name, bool dflt = false, bool add_brackets = false)
        {
            if(substitutes == null) return dflt;
            if (add_brackets) name = "[" + name + "]";
            string val;
            if (!substitutes.TryGetValue(name, out val))
                return dflt;
            int ires;
            if(!int.TryParse(val, NumberStyles.Integer, CultureInfo.InvariantCulture, out ires))
                return dflt;
            return ires != 0;
        }
        /// <summary>
        /// Object names use braces rather than square brackets when add_brackets is set.
        /// </summary>
        public Object GetObjVar
            (string name, Object dflt = null, bool add_brackets = false)
        {
            if (obj_substitutes == null) return dflt;
            if (add_brackets) name = "{" + name + "}";
            Object val;
            if (!obj_substitutes.TryGetValue(name, out val))
                return dflt;
            return val;
        }
        /// <summary>
        /// When the dictionary is created here, it belongs to this stage alone and is no longer
        /// shared with the parent.
        /// </summary>
        public void SetVar
            (string name, string v, bool add_brackets = false)
        {
            if (add_brackets) name = "[" + name + "]";
            if (substitutes == null)
                substitutes = new Dictionary<string, string>();
            substitutes[name] = v;
        }
        public void SetIntVar
            (string name, int v, bool add_brackets = false)
        {
            if (add_brackets) name = "[" + name + "]";
            if (substitutes == null)
                substitutes = new Dictionary<string, string>();
            substitutes[name] = v.ToString(CultureInfo.InvariantCulture);
        }
        public void SetFloatVar
            (string name, float v, bool add_brackets = false)
        {
            if (add_brackets) name = "[" + name + "]";
            if (substitutes == null)
                substitutes = new Dictionary<string, string>();
            // Invariant culture, as GetFloatVar parses it.
            substitutes[name] = v.ToString(CultureInfo.InvariantCulture);
        }
        public void SetBoolVar
            (string name, bool v, bool add_brackets = false)
        {
            if (add_brackets) name = "[" + name + "]";
            if (substitutes == null)
                substitutes = new Dictionary<string, string>();
            // Written as 1 or 0 so that GetBoolVar's integer parse reads it back.
            substitutes[name] = (v ? 1 : 0).ToString();
        }
        public void SetObjVar
            (string name, Object v, bool add_brackets = false)
        {
            if (add_brackets) name = "{" + name + "}";
            if (obj_substitutes == null)
                obj_substitutes = new Dictionary<string, Object>();
            obj_substitutes[name] = v;
        }
        /// <summary>
        /// Copies references, not contents, from the parent stage, so variable changes made by the
        /// new stage are seen by the parent scope. Returns this so that each Create can chain it.
        /// </summary>
        public Stage Setup(Stage stage, ScenarioEntry source)
        {
            parent_stage = stage;
            if (stage != null)
            {
                substitutes = stage.substitutes;
                obj_substitutes = stage.obj_substitutes;
                scenario_player = stage.scenario_player;
                scenario_thread = stage.scenario_thread;
            }
            this.source = source;
            is_finished = source == null;
            return this;
        }
        public virtual void Init(string cmd_name, string[] args) { }
        public virtual void Update() { }
        public virtual void OnGUI() { }

        //-------//
        // UTILS //
        //-------//
        public Object SubstituteObj(ScenarioEntry entry)
        {
            foreach (var pair in obj_substitutes)
                if (entry.val_data.Contains(pair.Key))
                    return pair.Value;

            foreach (var pair in ScenarioPlayer.global_obj_vars)
                if (entry.val_data.Contains(pair.Key))
                    return pair.Value;

            return entry.obj_data;
        }
        public T MainObject<T>() where T : class
        {
            return SubstituteObj(source) as T;
        }
        /// <summary>
        /// Lazy iterator: nothing is resolved until it is enumerated. It yields the source entry's
        /// object first, then the object of each subentry, each expanded through a GameObjectGroup
        /// when use_group is set.
        /// </summary>
        public IEnumerable<T> GatherObjects<T>(
            bool include_this = true,
            bool include_nested = true,
            bool use_group = true
            ) where T : class
        {
            if (source == null) yield break;
            if (include_this)
                foreach (var obj in IterateGroup<T>(
                    SubstituteObj(source),
                    use_group))
                    yield return obj;
            if (include_nested)
            {
                var subentries = source.subentries;
                for (var i = 0; i < subentries.Count; ++i)
                    foreach (var obj in IterateGroup<T>(
                        SubstituteObj(subentries[i]),
                        use_group))
                        yield return obj;
            }
        }
        /// <summary>
        /// Finds a Transform from a Transform, GameObject or Component. If that object carries a
        /// GameObjectGroup and grouping is on, it yields the group's filtered children instead of
        /// the object itself.
        /// </summary>
        public IEnumerable<T> IterateGroup<T>(Object obj, bool use_group = true) where T : class
        {
            if (obj == null) yield break;
            var t = obj as Transform;
            if (t == null)
            {
                var g = obj as GameObject;
                if (g != null) t = g.transform;
            }
            if (t == null)
            {
                var com = obj as Component;
                if (com != null) t = com.transform;
            }
            if (t != null && use_group)
            {
                var g = t.GetComponent<GameObjectGroup>();
                if (g != null)
                {
                    foreach (Transform child in g.FilteredChildren())
                        yield return ObjOrTfmTo<T>(null, child);
                    yield break;
                }
            }
            yield return ObjOrTfmTo<T>(obj, t);
        }
        /// <summary>
        /// Tries the object itself, then its transform, its GameObject, and finally a component of
        /// type T. The first match wins.
        /// </summary>
        private T ObjOrTfmTo<T>(Object obj, Transform tfm) where T : class
        {
            T res = obj as T;
            if (res != null) return res;
            res = tfm as T;
            if (res != null) return res;
            res = tfm.gameObject as T;
            if (res != null) return res;
            res = tfm.GetComponent(typeof(T)) as T;
            if (res != null) return res;
            return null;
        }
        /// <summary>
        /// Returns def_val when the index is past the end, so optional positional arguments need no
        /// length checks.
        /// </summary>
        protected string ArgAt(
            string[] args, int i, string def_val = "")
        {
            if (args == null) return def_val;
            if (args == null || i >= args.Length) return def_val;
            return args[i];
        }
        /// <summary>
        /// Goes through ParseIntDefault, so a positional "2:5" argument also gives a random value.
        /// </summary>
        protected int IntArgAt(
            string[] args, int i, int def_val = 0)
        {
            return ParseIntDefault(ArgAt(args, i), def_val);
        }
        protected float FloatArgAt(
            string[] args, int i, float def_val = 0.0f)
        {
            return ParseFloatDefault(ArgAt(args, i), def_val);
        }
        /// <summary>
        /// The first argument starting with "name=" wins, and the match is case-sensitive.
        /// FindArg(["L=3","S=2"], "S") gives "2". A relative form such as "R+=0.1" does not match
        /// "R", because its prefix is "R+=".
        /// </summary>
        protected string FindArg(
            string[] args, string name, string def_val = "")
        {
            if (args == null) return def_val;
            var needed_prefix = name + "=";
            for (int i = 0; i < args.Length; ++i)
            {
                var arg = args[i];
                if (arg.StartsWith(needed_prefix))
                {
                    return arg.Substring(needed_prefix.Length);
                }
            }
            return def_val;
        }
        protected int FindIntArg(
            string[] args, string name, int def_val = 0)
        {
            return ParseIntDefault(FindArg(args, name), def_val);
        }
        protected float FindFloatArg(
            string[] args, string name, float def_val = 0.0f)
        {
            return ParseFloatDefault(FindArg(args, name), def_val);
        }
        protected int ParseIntDefault(string ws, int def_val = 0)
        {
            int val;
            if (ParseInt(ws, out val))
                return val;
            return def_val;
        }
        /// <summary>
        /// A plain integer parses normally. "a:b" gives a random integer including both ends,
        /// whichever bound is larger: "5:2" gives min 2 and max 5, and Random.Range(2, 6) then
        /// returns 2 to 5. "3:x" gives 3, and "x:3" fails.
        /// </summary>
        protected bool ParseInt(string ws, out int result)
        {
            var ns = NumberStyles.Integer;
            var ci = CultureInfo.InvariantCulture;
            var ranges = ws.IndexOf(":");
            if (ranges == -1)
                return int.TryParse(ws, ns, ci, out result);
            var min_w = ws.Substring(0, ranges);
            var max_w = ws.Substring(ranges + 1);
            result = 0;
            int min;
            if (!int.TryParse(min_w, ns, ci, out min))
                return false;
            result = min;
            int max;
            if (!int.TryParse(max_w, ns, ci, out max))
                return true;
            min = Mathf.Min(min, max);
            max = Mathf.Max(result, max);
            result = Random.Range(min, max + 1);
            return true;
        }
        protected float ParseFloatDefault(string ws, float def_val = 0.0f)
        {
            float val;
            if (ParseFloat(ws, out val))
                return val;
            return def_val;
        }
        /// <summary>
        /// Same range syntax as ParseInt, using Unity's float Random.Range; if the upper bound does
        /// not parse, the lower bound is returned.
        /// </summary>
        protected bool ParseFloat(string ws, out float result)
        {
            var ns = NumberStyles.Float;
            var ci = CultureInfo.InvariantCulture;
            var ranges = ws.IndexOf(":");
            if (ranges == -1)
                return float.TryParse(ws, ns, ci, out result);
            var min_w = ws.Substring(0, ranges);
            var max_w = ws.Substring(ranges + 1);
            result = 0;
            float min;
            if (!float.TryParse(min_w, ns, ci, out min))
                return false;
            result = min;
            float max;
            if (!float.TryParse(max_w, ns, ci, out max))
                return true;
            result = Random.Range(min, max);
            return true;
        }
        /// <summary>
        /// Looks for an exact argument from index i0 onward. Callers pass 1 to skip the positional
        /// first argument; for example, "anim loop" plays an animation named "loop" rather than
        /// setting the loop flag.
        /// </summary>
        protected bool ArgsContain(string[] args, string key, int i0 = 0)
        {
            if (args == null) return false;
            if (i0 < 0 || i0 >= args.Length) return false;
            return System.Array.IndexOf(args, key, i0) != -1;
        }

        //--------------------//
        // VARIABLE ASSIGMENT //
        //--------------------//
        public void AssignVariable(string source_data, ScenarioEntry source)
        {
            AssignVariable(source_data, source.obj_data);
        }
        /// <summary>
        /// Syntax is "name := value". A trailing "$" on the name writes into this stage's scope
        /// instead of the global one. A braced name stores an object: the given object, or the
        /// child found by the value's path. A value beginning with "=" (written ":==") is stored as
        /// is. Any other value is tokenised by spaces: number tokens are normalised, and operators
        /// apply from left to right with no precedence.
        /// </summary>
        public void AssignVariable(string source_data, Object obj)
        {
            var assig_pos = source_data.IndexOf(":=");
            string var_name = source_data.Substring(0, assig_pos).Trim();
            string var_value = source_data.Substring(assig_pos + 2);
            var global_vars = ScenarioPlayer.global_vars;
            var global_obj_vars = ScenarioPlayer.global_obj_vars;

            // For a scoped name, the dictionaries this stage shares with its parent are used
            // instead of the globals.
            if (var_name.EndsWith("$"))
            {
                var_name = var_name.Substring(0, var_name.Length - 1).Trim();
                global_vars = substitutes;
                global_obj_vars = obj_substitutes;
            }

            if (var_name.StartsWith("{") && var_name.EndsWith("}"))
            {
                var go = obj as GameObject;
                if (go != null)
                {
                    // The path is wrapped in slashes before FindPartial, so "arm/hand" is searched
                    // as "/arm/hand/". An empty value stores the object itself, and a failed
                    // search stores null.
                    var_value = var_value.Trim();
                    if (!string.IsNullOrEmpty(var_value))
                    {
                        if (!var_value.StartsWith("/"))
                            var_value = "/" + var_value;
                        if (!var_value.EndsWith("/"))
                            var_value = var_value + "/";
                        var tfm = go.transform.FindPartial(var_value, false);
                        obj = tfm != null ? tfm.gameObject : null;
                    }
                }
                global_obj_vars[var_name] = obj;
                return;
            }

            if (var_value.StartsWith("="))
            {
                var_value = var_value.Substring(1);
            }
            else
            {
                var_value = var_value.Trim();

                //---[floatOperations]---
                bool has_any_ops = false;
                string curOp = "";
                double res_val = 0.0;
                double cur_val = 0.0;
                var parts = var_value.Split(' ');
                // Worked example: "2 + 3 * 4" gives 2, then 5, then 20, because each result feeds
                // the next operator. An empty token from a double space also counts as an
                // operator, since every string contains the empty string, and clears the pending
                // operator.
                for (int i = 0; i < parts.Length; ++i)
                {
                    var data = parts[i];
                    if ("+-*/".Contains(data))
                    {
                        curOp = data;
                        continue;
                    }
                    if (TryParseNumber(ref data, ref cur_val))
                    {
                        if (curOp == "+")
                        {
                            cur_val = res_val + cur_val;
                            has_any_ops = true;
                        }
                        else if (curOp == "-")
                        {
                            cur_val = res_val - cur_val;
                            has_any_ops = true;
                        }
                        else if (curOp == "*")
                        {
                            cur_val = res_val * cur_val;
                            has_any_ops = true;
                        }
                        else if (curOp == "/")
                        {
                            // Double division, so dividing by zero gives an infinite or NaN result
                            // rather than throwing.
                            cur_val = res_val / cur_val;
                            has_any_ops = true;
                        }
                        res_val = cur_val;
                    }
                    parts[i] = data;
                }
                // With no operator applied, the tokens are joined back with only number formatting
                // changed. "1.50 apples" becomes "1.5 apples", and "1:6" becomes one random number
                // from 1 to 6.
                if (has_any_ops)
                {
                    var_value = cur_val.ToString(CultureInfo.InvariantCulture);
                }
                else
                    var_value = string.Join(" ", parts);
                //-----------------------
            }

            global_vars[var_name] = var_value;
        }
        /// <summary>
        /// A token containing a dot is read as a float, and any other token as an integer. The
        /// token is rewritten in its canonical invariant form, so both forms go through the
        /// random-range syntax.
        /// </summary>
        private bool TryParseNumber(ref string var_value, ref double result)
        {
            if (var_value.Contains("."))
            {
                float fl;
                if (ParseFloat(var_value, out fl))
                {
                    var_value = fl.ToString(CultureInfo.InvariantCulture);
                    result = fl;
                    return true;
                }
            } else {
                int it;
                if (ParseInt(var_value, out it))
                {
                    var_value = it.ToString(CultureInfo.InvariantCulture);
                    result = it;
                    return true;
                }
            }
            return false;
        }
    }

    //---------------------//
    // Stage-Nested levels //
    //---------------------//
    [StageAttribute("nested", true)]
    [StageAttribute("if", true)]
    public class Stage_Nested : Stage
    {
        /// <summary>
        /// Index of the subentry being run. Setting it to subentries_count makes the next
        /// ParseStage return null, which ends the current pass.
        /// </summary>
        public int stage_id;
        private Stage stage;
        /// <summary>
        /// From argument 0, default 1. Each pass decrements it, and the block ends when it reaches
        /// 0. "nested 3" runs three passes, 0 runs one pass, and a negative count repeats until
        /// break, return or goto ends it.
        /// </summary>
        private int loop_count = 1;
        /// <summary>
        /// 0 means none, 1 continue and 2 break. It is set when a child line ends with "&lt;" or
        /// "&gt;".
        /// </summary>
        private int exit_mode = 0;
        private bool is_if;

        /// <summary>
        /// A line containing this symbol anywhere is skipped as a no-op.
        /// </summary>
        const string ignore_entry_symbol = "\"";
        const string continue_symbol = "<";
        const string break_symbol = ">";
        const string return_symbol = "^";

        internal static char[] delimiters = new char[] {
                        ' ', '\r', '\n', '\t' };

        /// <summary>
        /// After substitution, any remaining "{...}" token is replaced by a space so it does not
        /// reach the argument list.
        /// </summary>
        static System.Text.RegularExpressions.Regex obj_subs_regex =
            new System.Text.RegularExpressions.Regex(@"\{[^{}]*\}");
        /// <summary>
        /// Matches one innermost "(...)" group. A single Replace pass leaves the outer pair of
        /// nested parentheses in place.
        /// </summary>
        static System.Text.RegularExpressions.Regex comments_regex =
            new System.Text.RegularExpressions.Regex(@"\([^()]*\)");

        public static Stage Create(Stage stage, ScenarioEntry source)
        {
            return new Stage_Nested().Setup(stage, source);
        }
        /// <summary>
        /// "if" takes one argument, tested as a number against 0, or three arguments forming a
        /// comparison. "==" and "!=" compare text, and the other operators compare as floats, with
        /// unparseable values read as 0. "if 3 == 3.0" is false while "if 3 = 3.0" is true. A false
        /// result, an unknown operator or any other argument count finishes the block so its
        /// children are skipped.
        /// </summary>
        public override void Init(string cmd_name, string[] args)
        {
            if (cmd_name == "if")
            {
                is_if = true;
                var res = false;
                if (args.Length == 1)
                {
                    res = ParseFloatDefault(args[0]) != 0.0f;
                }
                else if (args.Length == 3)
                {
                    var a0 = args[0];
                    var op = args[1];
                    var a1 = args[2];
                    switch(op)
                    {
                    case "==" : res = a0 == a1; break;
                    case "!=" : res = a0 != a1; break;
                        case "=": res =
                    ParseFloatDefault(a0) == ParseFloatDefault(a1); break;
                        case "<>": res =
                    ParseFloatDefault(a0) != ParseFloatDefault(a1); break;
                        case "<": res =
                    ParseFloatDefault(a0) < ParseFloatDefault(a1); break;
                        case "<=": res =
                    ParseFloatDefault(a0) <= ParseFloatDefault(a1); break;
                        case ">": res =
                    ParseFloatDefault(a0) > ParseFloatDefault(a1); break;
                        case ">=": res =
                    ParseFloatDefault(a0) >= ParseFloatDefault(a1); break;
                    default: res = false; break;
                    }
                }
                is_finished = !res;
            }
            else
            {
                loop_count = IntArgAt(args, 0, 1);
                var thread = FindArg(args, "thread", "");
                // "thread=name" runs the block on a new ScenarioThread. Clearing parent_stage
                // makes it a root of that thread. Because its thread then differs, the enclosing
                // ParseStage hands the caller a no-op, and the caller moves on at once.
                if(!string.IsNullOrEmpty(thread))
                {
                    parent_stage = null;
                    scenario_thread = new ScenarioThread(thread, this);
                    scenario_player.threads.Add(scenario_thread);
                }
            }
        }
        /// <summary>
        /// Runs as many children per call as finish immediately. A chain of instant commands
        /// therefore completes within one Update, and the loop stops at the first child still
        /// running. Every child's Update runs at least once, even if its Init already finished it.
        /// </summary>
        public override void Update()
        {
            if (is_finished) return;
            if (source.subentries_count == 0) { is_finished = true; return; }

            // A return symbol is unwinding the thread. Each nested level jumps to its end, and the
            // root stage, which has no parent, clears the flag so the thread can run again.
            if (scenario_thread.stop_scenario)
            {
                if (parent_stage == null)
                    scenario_thread.stop_scenario = false;
                stage_id = source.subentries_count;
                is_finished = true;
                return;
            }
            if (stage == null)
                stage = ParseStage(source, stage_id);
            while(stage != null)
            {
                stage.Update();
                if (stage.is_finished)
                {
                    // The symbol was seen when this line was parsed. Once the child finishes, the
                    // pass ends: continue keeps loop_count so the next pass runs, while break and
                    // return zero it.
                    if (exit_mode > 0 || scenario_thread.stop_scenario)
                    {
                        stage_id = source.subentries_count;
                        if (exit_mode != 1)
                            loop_count = 0;
                        exit_mode = 0;
                    }
                    ++stage_id;
                    stage = ParseStage(source, stage_id);
                }
                else
                    break;
            }
            if (stage == null)
            {
                // A looped goto whose label was not found in this pass makes the root restart from
                // the first child without using up a loop.
                var needs_goto_scope = !string.IsNullOrEmpty(scenario_thread.goto_label);
                var in_loop = scenario_thread.goto_loop;
                var is_child = parent_stage != null;
                if (needs_goto_scope && !is_child && in_loop)
                {
                    stage_id = 0;
                    return;
                }

                if (loop_count > 0) --loop_count;
                if (loop_count == 0) is_finished = true;
                if (!is_finished)
                    stage_id = 0;
            }
        }
        public override void OnGUI()
        {
            if (is_finished) return;
            if (source.subentries_count == 0) return;
            if (stage != null)
                stage.OnGUI();
        }
        /// <summary>
        /// Replaces the text of this stage's variables and then the global ones. Where an object
        /// variable's key appears, the key becomes a space and the entry's obj_data is set to that
        /// object; a later match overwrites an earlier one. For example, with "[n]" set to 3, "wait
        /// [n]" becomes "wait 3". obj_data is changed on the entry itself, so the object stays set
        /// for later passes.
        /// </summary>
        private string PremodifyData(string source_data, ScenarioEntry source)
        {
            foreach (var pair in substitutes)
                source_data = source_data.Replace(pair.Key, pair.Value);

            foreach (var pair in ScenarioPlayer.global_vars)
                source_data = source_data.Replace(pair.Key, pair.Value);

            foreach (var pair in obj_substitutes)
            {
                if (source_data.Contains(pair.Key))
                {
                    source_data = source_data.Replace(pair.Key, " ");
                    source.obj_data = pair.Value;
                }
            }

            foreach (var pair in ScenarioPlayer.global_obj_vars)
            {
                if (source_data.Contains(pair.Key))
                {
                    source_data = source_data.Replace(pair.Key, " ");
                    source.obj_data = pair.Value;
                }
            }

            source_data = obj_subs_regex.Replace(source_data, " ");
            return source_data;
        }
        /// <summary>
        /// Bracket comments are removed only when the player enables them; text in parentheses
        /// becomes a space.
        /// </summary>
        private string RemoveComments(string source_data)
        {
            if (scenario_player.UseBracketComments)
                source_data = comments_regex.Replace(source_data, " ").Trim();
            return source_data;
        }
        /// <summary>
        /// Only an "if" block passes its exit mode up, and it continues while parents are also "if"
        /// blocks. A break inside several nested ifs therefore reaches the enclosing loop block.
        /// </summary>
        private void PropagateExitMode()
        {
            if (!is_if) return;
            var prev = parent_stage as Stage_Nested;
            if (prev == null) return;
            prev.exit_mode = exit_mode;
            prev.PropagateExitMode();
        }
        /// <summary>
        /// Checks the last token, or the command name when there are no arguments. A recognised
        /// symbol is removed: "wait 2 &gt;" runs wait with ["2"] and then breaks, while a bare
        /// "&gt;" leaves an empty command that becomes a no-op.
        /// </summary>
        private void DetectExitMode(ref string stage_type, ref string[] stage_args)
        {
            if (stage_args == null) return;
            string last = stage_type;
            if (stage_args.Length > 0)
                last = stage_args[stage_args.Length - 1];
            switch (last)
            {
                case continue_symbol:
                    exit_mode = 1;
                    PropagateExitMode();
                    break;
                case break_symbol:
                    exit_mode = 2;
                    PropagateExitMode();
                    break;
                case return_symbol:
                    scenario_thread.stop_scenario = true;
                    break;
            }
            if (exit_mode != 0 || scenario_thread.stop_scenario)
            {
                if (stage_args.Length > 0)
                    System.Array.Resize(ref stage_args,
                        stage_args.Length - 1);
                else
                    stage_type = "";
            }
        }
        /// <summary>
        /// Turns one subentry into a stage that has already been initialised. Returns null past the
        /// last subentry, which Update reads as the end of the pass.
        /// </summary>
        private Stage ParseStage(ScenarioEntry parent, int id)
        {
            if (id < 0 || id >= parent.subentries_count)
                return null;

            var source = parent.subentries[id];
            var source_data = source.val_data.Trim();
            if (source_data.Contains(ignore_entry_symbol))
                return new Stage();

            //---[VAR_ASSIGNEMENT]---
            var assig_pos = source_data.IndexOf(":=");
            // Only the right side of an assignment is substituted, so "[x] := [y] + 1" keeps the
            // name "[x]" while "[y]" is replaced.
            if (assig_pos != -1)
            {
                assig_pos += 2;
                string a0 = source_data.Substring(0, assig_pos);
                string a1 = source_data.Substring(assig_pos);
                source_data = a0 + PremodifyData(a1, source);
            } else
                source_data = PremodifyData(source_data, source);
            //-----------------------

            var pre_src_data = source_data;

            // The trace output shows the substituted text as it was before comment removal.
            source_data = RemoveComments(source_data);

            //---[GOTO_HANDLER]---
            if (!string.IsNullOrEmpty(scenario_thread.goto_label))
            {
                // While a goto label is pending, a line beginning with the label followed by a
                // space has the label removed and runs. A line equal to the label is used up as a
                // no-op. Every other line is skipped, except nested blocks, which are entered so
                // the label can be searched for inside them.
                if (source_data.StartsWith(scenario_thread.goto_label + " "))
                {
                    source_data =
                        source_data.Substring(scenario_thread.goto_label.Length + 1);
                    scenario_thread.goto_label = "";
                }
                else
                {
                    if (source_data == scenario_thread.goto_label)
                    {
                        scenario_thread.goto_label = "";
                        return new Stage();
                    }
                    else if (!source_data.StartsWith("nested ")
                        && source_data != "nested")
                        return new Stage();
                }
            }
            //-------------------

            if (scenario_player.PrintTrace)
            {
                DebugGUI.LogTag = scenario_thread.tag;
                if (Debug.isDebugBuild)
                    Debug.Log(pre_src_data.AddTime());
            }

            //---[VAR_ASSIGNEMENT]---
            if (assig_pos != -1)
            {
                // The assignment runs now, at parse time, and the caller gets a finished no-op.
                AssignVariable(source_data, source);
                return new Stage();
            }
            //-----------------------

            var args = source_data.Split(delimiters,
                        System.StringSplitOptions.RemoveEmptyEntries);
            var stage_type = "";
            string[] stage_args = null;
            if (args != null && args.Length > 0)
            {
                stage_type = args[0];
                stage_args = new string[args.Length - 1];
                System.Array.Copy(args, 1, stage_args, 0, args.Length - 1);

                DetectExitMode(ref stage_type, ref stage_args);

                //---[BUILT_IN]---
                StageInfo cur_stage_info = null;
                // Registered commands take precedence over macros with the same name. Creator
                // receives this stage as parent so the new stage shares its variables, and Init
                // runs immediately.
                if (ScenarioStages.StageInfos.TryGetValue(stage_type, out cur_stage_info))
                {
                    Stage new_stage = cur_stage_info.Creator(this, source);
                    new_stage.Init(stage_type, stage_args);
                    // A stage that moved itself to another thread (a "nested thread=..." block)
                    // keeps running there. This thread gets a finished no-op.
                    if (new_stage.scenario_thread != scenario_thread)
                        return new Stage();
                    return new_stage;
                }
                //---------------

                //---[MACRO]---
                ScenarioEntry macro = null;
                if (Stage_Macro.macros.TryGetValue(stage_type, out macro))
                {
                    // Create here is Stage_Nested.Create, so the macro body runs as a nested
                    // block. It gets fresh variables built from the call's arguments, plus objects
                    // taken from the calling entry.
                    Stage new_stage = Create(this, macro);
                    new_stage.substitutes = BuildSubstitutes(macro, stage_args);
                    new_stage.obj_substitutes = BuildObjSubstitutes(source);
                    return new_stage;
                }
                //-------------
            }
            return new Stage();
        }
        /// <summary>
        /// The macro header is "macro name p1 p2=default"; the first two tokens are skipped. Call
        /// arguments fill parameters by position, and a missing one takes its default or "". With
        /// header "macro greet [who]=world", "greet bob" gives {"[who]":"bob"} and "greet" gives
        /// "world". Keys are later replaced as plain text in the body.
        /// </summary>
        private static Dictionary<string, string> BuildSubstitutes(
            ScenarioEntry source,
            string[] stage_args
            )
        {
            var macro_params = source.val_data.Split(delimiters,
                        System.StringSplitOptions.RemoveEmptyEntries);
            var macro_params_names = new string[macro_params.Length - 2];
            System.Array.Copy(
                macro_params, 2,
                macro_params_names, 0, macro_params.Length - 2);
            var subs = new Dictionary<string, string>();
            for (int i = 0; i < macro_params_names.Length; ++i)
            {
                var split = macro_params_names[i].Split('=');
                var key = split[0].Trim();
                var dflt = "";
                if (i < stage_args.Length)
                    dflt = stage_args[i];
                else if (split.Length > 1)
                    dflt = split[1];
                subs.Add(key, dflt);
            }
            return subs;
        }
        /// <summary>
        /// "{}" maps to the calling entry's object, and each child entry's trimmed text maps to
        /// that child's object. Two children with the same text make Add throw.
        /// </summary>
        private static Dictionary<string, Object> BuildObjSubstitutes(
            ScenarioEntry source)
        {
            var subs = new Dictionary<string, Object>();
            subs.Add("{}", source.obj_data);
            var children = source.subentries;
            for(int i = 0; i < children.Count; ++i)
            {
                var entry = children[i];
                subs.Add(entry.val_data.Trim(), entry.obj_data);
            }
            return subs;
        }
    }

    //-------------//
    // Stage-macro //
    //-------------//
    [StageAttribute("macro", true)]
    public class Stage_Macro : Stage
    {
        /// <summary>
        /// Static and keyed by name, so every thread shares the definitions. A later definition
        /// with the same name replaces the earlier one.
        /// </summary>
        public static Dictionary<string, ScenarioEntry> macros =
            new Dictionary<string, ScenarioEntry>();
        public static Stage Create(Stage stage, ScenarioEntry source)
        {
            return new Stage_Macro().Setup(stage, source);
        }
        /// <summary>
        /// Registers its own entry and does not run the body, which runs only when the macro is
        /// called. An empty or missing name registers nothing.
        /// </summary>
        public override void Init(string cmd_name, string[] args)
        {
            if(args != null && args.Length > 0)
            {
                var macro_name = args[0];
                if(!string.IsNullOrEmpty(macro_name))
                {
                    if(macros.ContainsKey(macro_name))
                        macros.Remove(macro_name);
                    macros.Add(macro_name, source);
                }
            }
            is_finished = true;
        }
    }

    //---------------------//
    // Stage-print message //
    //---------------------//
    [StageAttribute("print", false)]
    public class Stage_Print : Stage
    {
        public static Stage Create(Stage stage, ScenarioEntry source)
        {
            return new Stage_Print().Setup(stage, source);
        }
        /// <summary>
        /// Joins the arguments and appends the main object's hierarchy path, or its ToString for
        /// non-GameObjects. Output appears only in debug builds.
        /// </summary>
        public override void Init(string cmd_name, string[] args)
        {
            var message = string.Join(" ", args);
            var obj = MainObject<Object>();
            if (obj != null)
            {
                if(message.Length != 0) message += " ";
                var go = obj as GameObject;
                if(go != null) message += go.transform.HierarchyPath();
                else message += obj.ToString();
            }
            DebugGUI.LogTag = scenario_thread.tag;
            if(Debug.isDebugBuild) Debug.Log(message);
            is_finished = true;
        }
    }

    //------------//
    // Stage-goto //
    //------------//
    [StageAttribute("goto", false)]
    public class Stage_Goto : Stage
    {
        public static Stage Create(Stage stage, ScenarioEntry source)
        {
            return new Stage_Goto().Setup(stage, source);
        }
        /// <summary>
        /// Argument 0 is the label. A numeric range in the middle is resolved first: "step1:3"
        /// splits into "step", "1:3" and "", giving "step2" or another value from 1 to 3. A "loop"
        /// flag after the label is passed to the thread's goto.
        /// </summary>
        public override void Init(string cmd_name, string[] args)
        {
            if (args.Length > 0)
            {
                var goto_data = args[0];
                var looped = ArgsContain(args, "loop", 1);

                var reg = System.Text.RegularExpressions.Regex.Match(goto_data,
                    "^([^0-9]*)([0-9]+:[0-9]+)([^0-9]*)$");
                if (reg.Success)
                    goto_data = reg.Groups[1].Value +
                        ParseIntDefault(reg.Groups[2].Value)+
                        reg.Groups[3].Value;

                scenario_thread.SetGoto(goto_data, looped);
            }
            is_finished = true;
        }
    }

    //------------//
    // Stage-wait //
    //------------//
    [StageAttribute("wait", false)]
    public class Stage_Wait : Stage
    {
        float start_time;
        float delay;
        public static Stage Create(Stage stage, ScenarioEntry source)
        {
            return new Stage_Wait().Setup(stage, source);
        }
        /// <summary>
        /// Waits the given seconds of game time. Update finishes only when Time.time has gone
        /// strictly past the end, so even a zero delay lasts until a later frame.
        /// </summary>
        public override void Init(string cmd_name, string[] args)
        {
            delay = FloatArgAt(args, 0);
            start_time = Time.time;
        }
        public override void Update()
        {
            if (Time.time > start_time + delay)
                is_finished = true;
        }
    }

    //------------//
    // Stage-send //
    //------------//
    [StageAttribute("send", false)]
    public class Stage_Send : Stage
    {
        public static Stage Create(Stage stage, ScenarioEntry source)
        {
            return new Stage_Send().Setup(stage, source);
        }
        /// <summary>
        /// Sends the message to each gathered GameObject with arg 1 as its parameter, or an empty
        /// string when none is given. An empty message name does nothing.
        /// </summary>
        public override void Init(string cmd_name, string[] args)
        {
            string message = ArgAt(args, 0);
            if (!string.IsNullOrEmpty(message))
            {
                var param = ArgAt(args, 1);
                foreach (var obj in GatherObjects<GameObject>())
                    obj.SendMessage(message, param);

            }
            is_finished = true;
        }
    }

    //----------------//
    // Stage-send MSG //
    //----------------//
    [StageAttribute("broadcast", false)]
    [StageAttribute("!!", false)]
    [StageAttribute("!", false)]
    public class Stage_Broadcast : Stage
    {
        public static Stage Create(Stage stage, ScenarioEntry source)
        {
            return new Stage_Broadcast().Setup(stage, source);
        }
        /// <summary>
        /// Broadcasts only when the event already has a listener in the event table. The argument
        /// count picks the generic overload, and "!!" appends the main object as the last
        /// parameter. Arguments beyond the largest overload are dropped: the default case passes
        /// five strings for "broadcast" and "!", or four strings and the object for "!!".
        /// </summary>
        public override void Init(string cmd_name, string[] args)
        {
            string message = ArgAt(args, 0);
            if (!string.IsNullOrEmpty(message))
            {
                if (Messenger.eventTable.ContainsKey(message))
                {
                    if (cmd_name != "!!")
                    {
                        switch (args.Length)
                        {
                            case 1:
                                Messenger.Broadcast(message);
                                break;
                            case 2:
                                Messenger.Broadcast<string>
                                    (message
                                    , ArgAt(args, 1)
                                    );
                                break;
                            case 3:
                                Messenger.Broadcast<string, string>
                                    (message
                                    , ArgAt(args, 1)
                                    , ArgAt(args, 2)
                                    );
                                break;
                            case 4:
                                Messenger.Broadcast<string, string, string>
                                    (message
                                    , ArgAt(args, 1)
                                    , ArgAt(args, 2)
                                    , ArgAt(args, 3)
                                    );
                                break;
                            case 5:
                                Messenger.Broadcast<string, string, string, string>
                                    (message
                                    , ArgAt(args, 1)
                                    , ArgAt(args, 2)
                                    , ArgAt(args, 3)
                                    , ArgAt(args, 4)
                                    );
                                break;
                            default:
                                Messenger.Broadcast<string, string, string, string, string>
                                    (message
                                    , ArgAt(args, 1)
                                    , ArgAt(args, 2)
                                    , ArgAt(args, 3)
                                    , ArgAt(args, 4)
                                    , ArgAt(args, 5)
                                    );
                                break;
                        }
                    }
                    else
                    {
                        var obj = MainObject<Object>();
                        switch (args.Length)
                        {
                            case 1:
                                Messenger.Broadcast<Object>
                                    (message
                                    , obj
                                    );
                                break;
                            case 2:
                                Messenger.Broadcast<string, Object>
                                    (message
                                    , ArgAt(args, 1)
                                    , obj
                                    );
                                break;
                            case 3:
                                Messenger.Broadcast<string, string, Object>
                                    (message
                                    , ArgAt(args, 1)
                                    , ArgAt(args, 2)
                                    , obj
                                    );
                                break;
                            case 4:
                                Messenger.Broadcast<string, string, string, Object>
                                    (message
                                    , ArgAt(args, 1)
                                    , ArgAt(args, 2)
                                    , ArgAt(args, 3)
                                    , obj
                                    );
                                break;
                            default:
                                Messenger.Broadcast<string, string, string, string, Object>
                                    (message
                                    , ArgAt(args, 1)
                                    , ArgAt(args, 2)
                                    , ArgAt(args, 3)
                                    , ArgAt(args, 4)
                                    , obj
                                    );
                                break;
                        }
                    }
                }
            }
            is_finished = true;
        }
    }

    //-----------//
    // Stage-End //
    //-----------//
    [StageAttribute("End", false)]
    [StageAttribute("end", false)]
    public class Stage_End : Stage
    {
        /// <summary>
        /// Init marks it finished, and Update then broadcasts the event once. Because the enclosing
        /// Stage_Nested calls Update on every new stage, the broadcast happens in the same frame as
        /// the parse.
        /// </summary>
        public readonly static string EventName = "Scenario_End";
        private bool _isBroadcast;
        public static Stage Create(Stage stage, ScenarioEntry source)
        {
            return new Stage_End().Setup(stage, source);
        }
        public override void Init(string cmd_name, string[] args)
        {
            _isBroadcast = false;
            is_finished = true;
        }
        public override void Update()
        {
            if (is_finished && !_isBroadcast)
            {
                _isBroadcast = true;
                if(Messenger.eventTable.ContainsKey(EventName))
                    Messenger.Broadcast(EventName);
            }
        }
    }

    //-------------------//
    // Stage-GABAGE COLLECT //
    //-------------------//
    [StageAttribute("gccollect", false)]
    public class Stage_GCCollect : Stage
    {
        public static Stage Create(Stage stage, ScenarioEntry source)
        {
            return new Stage_GCCollect().Setup(stage, source);
        }
        /// <summary>
        /// Unloads runtime assets, runs a full collection and releases unused Unity assets, in that
        /// order, then finishes.
        /// </summary>
        public override void Init(string cmd_name, string[] args)
        {
            RuntimeAssets.GCCollect();
            System.GC.Collect();
            Resources.UnloadUnusedAssets();
            is_finished = true;
        }
    }

    //---------------------//
    // Stage-PRESS-HIT//
    //---------------------//
    [StageAttribute("pressbtn", false)]
    public class Stage_PressBtn : Stage
    {
        bool prev_UserInput;
        public static Stage Create(Stage stage, ScenarioEntry source)
        {
            return new Stage_PressBtn().Setup(stage, source);
        }
        int update_counter;
        /// <summary>
        /// Emulates a press on the main object's SpriteGUIWidget and holds the button while user
        /// input is off. When the object or widget is missing, it finishes with no effect.
        /// </summary>
        public override void Init(string cmd_name, string[] args)
        {
            is_finished = true;
            
            var go = MainObject<GameObject>();
            if (go == null) return;
            var widg = go.GetComponent<SpriteGUIWidget>();
            if (widg == null) return;
            SpriteGUIController.Instance.EmulateMouseCollision(widg, 1);
            
            var emu = MouseEmulator.Instance;
            emu.SetButton(0, true);
            emu.SetButtonDelta(0, 1);
            prev_UserInput = emu.UserInput;
            emu.UserInput = false;
            is_finished = false;
        }
        public override void Update()
        {
            if (is_finished) return;
            ++update_counter;
            // The first Update runs in the parse frame and the second one in the next call. The
            // press therefore lasts into a second Update before user input is restored.
            if(update_counter > 1)
            {
                MouseEmulator.Instance.UserInput = prev_UserInput;
                is_finished = true;
            }
        }
    }

    //---------------------//
    // Stage-Show-Hide//
    //---------------------//
    [StageAttribute("show", false)]
    [StageAttribute("hide", false)]
    public class Stage_ShowHide : Stage
    {
        public static Stage Create(Stage stage, ScenarioEntry source)
        {
            return new Stage_ShowHide().Setup(stage, source);
        }
        /// <summary>
        /// "show" enables and "hide" disables. "NB" and "B" default to 1 and pick which kinds of
        /// components are included, and "all" is passed through to EnableAllComponents.
        /// </summary>
        public override void Init(string cmd_name, string[] args)
        {
            bool all = ArgsContain(args, "all");
            bool include_non_behaviour = FindIntArg(args, "NB", 1) != 0;
            bool include_behaviours = FindIntArg(args, "B", 1) != 0;
            bool visible = cmd_name == "show";
            foreach (var obj in GatherObjects<GameObject>())
                obj.EnableAllComponents(visible, all, include_non_behaviour, include_behaviours);
            is_finished = true;
        }
    }

    //--------------------//
    // Stage-SetActive //
    //--------------------//
    [StageAttribute("setactive", false)]
    public class Stage_SetActive : Stage
    {
        public static Stage Create(Stage stage, ScenarioEntry source)
        {
            return new Stage_SetActive().Setup(stage, source);
        }
        public override void Init(string cmd_name, string[] args)
        {
            // Defaults to active when no argument is given; "setactive 0" deactivates.
            bool visible = IntArgAt(args, 0, 1) != 0;
            foreach (var obj in GatherObjects<GameObject>())
                obj.SetActive(visible);
            is_finished = true;
        }
    }

    //-----------------//
    // Stage-Sync //
    //-----------------//
    [StageAttribute("syncto", false)]
    public class Stage_SyncTo : Stage
    {
        public static Stage Create(Stage stage, ScenarioEntry source)
        {
            return new Stage_SyncTo().Setup(stage, source);
        }
        /// <summary>
        /// "gametime" or "realtime" selects the clock, and "sound=name" looks for that child of the
        /// main camera, first by its plain name and then as "Audio:"+name. The current sync time is
        /// then published as the global "[Time.time]" variable.
        /// </summary>
        public override void Init(string cmd_name, string[] args)
        {
            bool is_gametime = ArgsContain(args, "gametime");
            bool is_realtime = ArgsContain(args, "realtime");
            string sound_name = FindArg(args, "sound", "");
            bool have_sound = !string.IsNullOrEmpty(sound_name);

            if (is_gametime) ScenarioPlayer.SyncTimeRealtime = false;
            else if (is_realtime) ScenarioPlayer.SyncTimeRealtime = true;
            if (have_sound)
            {
                var cam = Camera.main;
                if (cam != null)
                {
                    var t = cam.transform.Find(sound_name);
                    if (t == null)
                        t = cam.transform.Find("Audio:" + sound_name);
                    if (t != null)
                        ScenarioPlayer.SyncTimeSound = t.GetComponent<AudioSource>();
                }
            }

            ScenarioPlayer.SetFloatVar("[Time.time]",
                ScenarioPlayer.SyncTime);
            is_finished = true;
        }
        public static void OnScenarioInit()
        {
        }
    }

    //-----------------//
    // Stage-timescale //
    //-----------------//
    [StageAttribute("timescale", false)]
    public class Stage_TimeScale : Stage
    {
        public static Stage Create(Stage stage, ScenarioEntry source)
        {
            return new Stage_TimeScale().Setup(stage, source);
        }
        public override void Init(string cmd_name, string[] args)
        {
            // With no argument the default is 0, so a bare "timescale" pauses game time. The hooks
            // reset it to 1 on scenario start and on level load.
            Time.timeScale = FloatArgAt(args, 0);
            is_finished = true;
        }
        public static void OnScenarioInit()
        {
            Time.timeScale = 1;
        }
        public static void OnLevelWasLoaded()
        {
            Time.timeScale = 1;
        }
    }

    //-----------------//
    // Stage-animspeed //
    //-----------------//
    [StageAttribute("animspeed", false)]
    public class Stage_Animspeed : Stage
    {
        public static Stage Create(Stage stage, ScenarioEntry source)
        {
            return new Stage_Animspeed().Setup(stage, source);
        }
        public override void Init(string cmd_name, string[] args)
        {
            // A missing argument gives 0. The hooks reset it to 1 on scenario start and on level
            // load.
            ScenarioUtils.AnimSpeed = FloatArgAt(args, 0);
            is_finished = true;
        }
        public static void OnScenarioInit()
        {
            ScenarioUtils.AnimSpeed = 1;
        }
        public static void OnLevelWasLoaded()
        {
            ScenarioUtils.AnimSpeed = 1;
        }
    }

    //----------------------//
    // Stage-SOUND-VOLUME //
    //----------------------//
    [StageAttribute("musicvolume", false)]
    [StageAttribute("soundvolume", false)]
    [StageAttribute("voicevolume", false)]
    [StageAttribute("mastervolume", false)]
    public class Stage_Soundvolume : Stage
    {
        public static Stage Create(Stage stage, ScenarioEntry source)
        {
            return new Stage_Soundvolume().Setup(stage, source);
        }
        public override void Init(string cmd_name, string[] args)
        {
            // The registered names not tested here, such as "mastervolume", fall through to the
            // global AudioListener volume.
            if (cmd_name == "soundvolume")
                Audio.SoundVolume = FloatArgAt(args, 0);
            else if (cmd_name == "voicevolume")
                Audio.VoiceVolume = FloatArgAt(args, 0);
            else if (cmd_name == "musicvolume")
                Audio.MusicVolume = FloatArgAt(args, 0);
            else
                AudioListener.volume = FloatArgAt(args, 0);
            is_finished = true;
        }
    }

    //-------------//
    // Stage-anim //
    //-------------//
    [StageAttribute("anim", false)]
    [StageAttribute("anim0" , false)]
    [StageAttribute("anim0p", false)]
    [StageAttribute("anim0r", false)]
    [StageAttribute("anim0s", false)]
    [StageAttribute("anim0pr", false)]
    [StageAttribute("anim0ps", false)]
    [StageAttribute("anim0rs", false)]
    public class Stage_Anim : Stage
    {
        /// <summary>
        /// The animations started by this command; Update polls them.
        /// </summary>
        List<AnimBasic> anims = new List<AnimBasic>();

        string anim_name = "";
        int loops = 1;
        string speed_arg = "";
        string time_arg = "";
        string pause_arg = "";
        string time_start_arg = "";
        float endtime = -1.0f;
        string sound_volume_arg = "";
        bool align_sound = true;

        bool all_anims_finished;
        float interloop_time;

        string sound_group;

        bool reset_position;
        bool reset_rotation;
        bool reset_scale;

        public static Stage Create(Stage stage, ScenarioEntry source)
        {
            return new Stage_Anim().Setup(stage, source);
        }
        /// <summary>
        /// "anim0" resets position, rotation and scale between loops, while "anim0p", "anim0rs" and
        /// the like reset only the listed parts. Named arguments: L loops, S speed, T duration, P
        /// pause between loops, From start time, V sound volume, group and align_sound. T0 and T1
        /// give an end time on the sync clock.
        /// </summary>
        public override void Init(string cmd_name, string[] args)
        {
            if (cmd_name == "anim0")
            {
                reset_position = true;
                reset_rotation = true;
                reset_scale = true;
            }
            else if (cmd_name.StartsWith("anim0"))
            {
                var flags = cmd_name.Substring("anim0".Length);
                reset_position = flags.Contains("p");
                reset_rotation = flags.Contains("r");
                reset_scale = flags.Contains("s");
            }

            anim_name = ArgAt(args, 0);
            loops = Mathf.Max(FindIntArg(args, "L", 1), 0);
            speed_arg = FindArg(args, "S", "");
            time_arg = FindArg(args, "T", "");
            pause_arg = FindArg(args, "P", "");
            time_start_arg = FindArg(args, "From", "");
            var t0 = FindArg(args, "T0", "");
            var t0m = FindFloatArg(args, "T0_scale", 1.0f);
            var t1 = FindArg(args, "T1", "");
            var t1m = FindFloatArg(args, "T1_scale", 1.0f);
            // A missing T0 defaults to the current sync time. With T0=10 and T1=2 the end time is
            // 12, and PlayWithSpeed fits the loops into the time left.
            if (!string.IsNullOrEmpty(t1))
            {
                var st = ScenarioPlayer.SyncTime;
                var t0v = ParseFloatDefault(t0, st / t0m) * t0m;
                var t1v = ParseFloatDefault(t1, (st - t0v)/ t1m) * t1m;
                endtime = t0v + t1v;
            }
            sound_volume_arg = FindArg(args, "V", "");
            align_sound = FindIntArg(args, "align_sound", 1) != 0;
            sound_group = FindArg(args, "group", "");

            bool silent = ArgsContain(args, "silent", 1);
            bool is_async = ArgsContain(args, "async", 1);
            bool is_stop = ArgsContain(args, "stop", 1);

            bool overrideWrap = true;
            var wrap = WrapMode.Default;
            // Loop, pingpong and clampforever never end by themselves, so the stage finishes at
            // once and lets them run.
            if (ArgsContain(args, "loop", 1))
            {
                wrap = WrapMode.Loop;
                is_async = true;
            }
            else if (ArgsContain(args, "pingpong", 1))
            {
                wrap = WrapMode.PingPong;
                is_async = true;
            }
            else if (ArgsContain(args, "clamp", 1) || ArgsContain(args, "once", 1))
                wrap = WrapMode.Once;
            else if (ArgsContain(args, "clampforever", 1))
            {
                wrap = WrapMode.ClampForever;
                is_async = true;
            }
            else if (ArgsContain(args, "default", 1))
                wrap = WrapMode.Default;
            else
            {
                overrideWrap = false;
                wrap = WrapMode.Default;
            }

            foreach (var obj in GatherObjects<GameObject>())
            {
                var anim = AnimBasic.Create(obj, anim_name);
                if (anim != null)
                {
                    if (silent)
                        anim.enabled = true;
                    else
                        obj.EnableAllComponents();

                    // "stop" with no wrap flag stops the animations. With a wrap flag, the
                    // animations only get the new wrap mode, and the stage finishes without
                    // playing.
                    if (is_stop && !overrideWrap)
                        anim.Stop();
                    else
                    {
                        anim.wrapMode = wrap;
                        anims.Add(anim);
                    }
                }
            }

            ResetController();

            if (!is_stop) PlayWithSpeed();
            if (is_async || is_stop)
                is_finished = true;
        }
        /// <summary>
        /// Speed comes from the end time (loops divided by the seconds left), or from T (1/T), or
        /// from S times the global anim speed. For example, T=2 gives 0.5 with forceTime. The speed
        /// is clamped to plus or minus 1000, and the longest resulting lifetime sets the length of
        /// the matching sound named like the animation.
        /// </summary>
        private void PlayWithSpeed()
        {
            bool forceTime = false;
            float speed = 1.0f;
            if(endtime >= 0.0f)
            {
                var t = ScenarioPlayer.SyncTime;
                speed = Mathf.Max(loops, 1) / Mathf.Max(endtime - t, 1.4e-43f);
                forceTime = true;
            } else if (!string.IsNullOrEmpty(time_arg))
            {
                speed = 1.0f / ParseFloatDefault(time_arg, 1);
                forceTime = true;
            }
            else
                speed = ParseFloatDefault(speed_arg, 1) * ScenarioUtils.AnimSpeed;
            if (Mathf.Abs(speed) > 1000.0f)
                speed = 1000.0f * Mathf.Sign(speed);
            float? time_start = null;
            if (!string.IsNullOrEmpty(time_start_arg))
                time_start = ParseFloatDefault(time_start_arg, 1);

            float maxLifeTime = 0.0f;
            for (var i = 0; i < anims.Count; ++i)
            {
                var anim = anims[i];
                anim.Play(speed, forceTime);
                if(time_start != null)
                    anim.time = (float)time_start;

                if (forceTime)
                    maxLifeTime = Mathf.Max(maxLifeTime, Mathf.Abs(1.0f / speed));
                else
                    maxLifeTime = Mathf.Max(maxLifeTime, anim.length / Mathf.Abs(speed));
            }
            maxLifeTime *= Mathf.Sign(speed);

            var snd_vol = ParseFloatDefault(sound_volume_arg, 1.0f);
            if (align_sound)
                Audio.PlaySound(anim_name, snd_vol, maxLifeTime, true, false, null, sound_group);
            else
                Audio.PlaySound(anim_name, snd_vol, 1.0f, false, false, null, sound_group);
        }
        /// <summary>
        /// Moves each animated object's parent onto the pose the child reached and zeroes the
        /// child's local values. The world pose is kept, and the next loop starts from where the
        /// last one ended.
        /// </summary>
        private void ResetController()
        {
            if (!reset_position && !reset_rotation && !reset_scale) return;
            for (var i = 0; i < anims.Count; ++i)
            {
                var t = anims[i].transform;
                var p = t.parent;
                if (p == null) continue;
                if (reset_position) { p.position = t.position; t.localPosition = Vector3.zero; }
                if (reset_rotation) { p.rotation = t.rotation; t.localRotation = Quaternion.identity; }
                if (reset_scale) { p.localScale = t.localScale; t.localScale = Vector3.one; }
            }
        }
        /// <summary>
        /// When no animation is still active and playing, the pause is scheduled. After it, the
        /// pose is reset and a loop used up. L=0 and L=1 both end after one play.
        /// </summary>
        public override void Update()
        {
            if (is_finished) return;
            if (!all_anims_finished)
            {
                bool one_is_playing = false;
                for (var i = 0; i < anims.Count; ++i)
                {
                    var anim = anims[i];
                    one_is_playing |= anim.isActive && anim.isPlaying;
                }
                if (!one_is_playing)
                {
                    all_anims_finished = true;
                    interloop_time = Time.time + ParseFloatDefault(pause_arg);
                }
            }

            if (all_anims_finished)
            {
                if (Time.time >= interloop_time)
                {
                    ResetController();
                    if (loops > 0) --loops;
                    if (loops == 0)
                        is_finished = true;
                    else
                    {
                        PlayWithSpeed();
                        all_anims_finished = false;
                    }
                }
            }
        }
    }

    //-------------//
    // Stage-sound //
    //-------------//
    [StageAttribute("sound", false)]
    [StageAttribute("voice", false)]
    public class Stage_Sound : Stage
    {
        /// <summary>
        /// sync_time is measured in clip loops, and -1 means the stage does not wait. prev_time and
        /// loop_counter detect when playback wraps around.
        /// </summary>
        float sync_time = -1.0f;
        AudioController.Sound sound;
        float prev_time = 0.0f;
        float loop_time = 0.0f;
        int loop_counter = 0;
        public static Stage Create(Stage stage, ScenarioEntry source)
        {
            return new Stage_Sound().Setup(stage, source);
        }
        /// <summary>
        /// "voice" looks up name under the current language folder in the voice group, and first
        /// fades the voices already playing when VoiceFadeTime is not negative. Otherwise the main
        /// object's AudioClip is used if present. The stage stays running only when "sync=" is
        /// given and a sound started.
        /// </summary>
        public override void Init(string cmd_name, string[] args)
        {
            var clip = MainObject<AudioClip>();
            var name = ArgAt(args, 0, "");
            string group_name = FindArg(args, "group", "");
            if(cmd_name == "voice")
            {
                group_name = Audio.GroupName_Voice;
                var fadeTime = ScenarioUtils.VoiceFadeTime;
                if(fadeTime >= 0.0f)
                    AudioController.GetGroup(group_name).FadeAll(fadeTime, -1.0f);
                clip = null;
                name = GlobalSingletonBehaviour<AppState>.instance
                    .currentLangStr + "/" + name;
            }
            
            var volume = FindFloatArg(args, "V", 1.0f);
            var speed_arg = FindArg(args, "S", "");
            var time_arg = FindArg(args, "T", "");
            var from_arg = FindArg(args, "From", "");
            var sync_arg = FindArg(args, "sync", "");
            sync_time = ParseFloatDefault(sync_arg, -1.0f);

            var loop = ArgsContain(args, "loop", 1);

            bool forceTime = false;
            var speed = 1.0f;
            if (!string.IsNullOrEmpty(time_arg))
            {
                speed = 1.0f / ParseFloatDefault(time_arg, 1);
                forceTime = true;
            }
            else
            {
                speed = ParseFloatDefault(speed_arg, 1);
                speed *= ScenarioUtils.AnimSpeed;
            }
            float? time_start = null;
            if (!string.IsNullOrEmpty(from_arg))
                time_start = ParseFloatDefault(from_arg, 1);

            if (!clip)
                sound = Audio.PlaySound(name, volume, speed, forceTime, loop, time_start, group_name);
            else
                sound = Audio.PlaySound(clip, volume, speed, forceTime, loop, time_start, group_name);

            is_finished = sync_time < 0.0f || sound == null;
        }
        public override void Update()
        {
            if (is_finished) return;

            if (!sound) { is_finished = true; return; }
            if (!sound.isPlaying) is_finished = true;

            float cur_time = sound.time / sound.clip.length;

            if (!sound.loop && cur_time == 1.0f) is_finished = true;

            // A drop in normalised time means the clip wrapped, so one full loop is added. With
            // sync=1.5 the stage ends halfway through the second loop.
            if (cur_time < prev_time)
                ++loop_counter;
            prev_time = cur_time;

            loop_time = loop_counter + cur_time;
            // Written to the root stage's variables in seconds, so any line on this thread can
            // read "[SoundSyncTime]".
            scenario_thread.root_stage.SetFloatVar("[SoundSyncTime]",
                loop_time * sound.clip.length);

            if (loop_time > sync_time)
                is_finished = true;
        }
    }
    //-----------------//
    // Stage-soundfade //
    //-----------------//
    [StageAttribute("soundfade", false)]
    public class Stage_SoundFade : Stage
    {
        public static Stage Create(Stage stage, ScenarioEntry source)
        {
            return new Stage_SoundFade().Setup(stage, source);
        }
        /// <summary>
        /// With no third argument, the sign of the time picks the direction: "soundfade music 2"
        /// fades to 1 over 2 seconds, and "soundfade music -2" fades to 0 over 2 seconds. A sound
        /// that cannot be found is ignored.
        /// </summary>
        public override void Init(string cmd_name, string[] args)
        {
            var name = ArgAt(args, 0);
            var time = FloatArgAt(args, 1);
            float target_volume = 0.0f;
            if (string.IsNullOrEmpty(ArgAt(args, 2)))
            {
                target_volume = time <= 0.0f ? 0.0f : 1.0f;
                time = Mathf.Abs(time);
            }
            else
                target_volume = FloatArgAt(args, 2);
            var sound = Audio.FindSound(name);
            if (sound != null)
                sound.Fade(time, target_volume);
            is_finished = true;
        }
    }
    //-----------------//
    // Stage-soundstop //
    //-----------------//
    [StageAttribute("soundstop", false)]
    public class Stage_SoundStop : Stage
    {
        public static Stage Create(Stage stage, ScenarioEntry source)
        {
            return new Stage_SoundStop().Setup(stage, source);
        }
        public override void Init(string cmd_name, string[] args)
        {
            Audio.AbortSound(ArgAt(args, 0));
            is_finished = true;
        }
    }

    //----------------//
    // Stage-destroy //
    //----------------//
    [StageAttribute("destroy", false)]
    public class Stage_Destroy : Stage
    {
        public static Stage Create(Stage stage, ScenarioEntry source)
        {
            return new Stage_Destroy().Setup(stage, source);
        }
        /// <summary>
        /// Without an argument, every gathered object is destroyed, whatever its type. With a child
        /// path, only that child of each gathered GameObject is destroyed, found by Transform.Find.
        /// </summary>
        public override void Init(string cmd_name, string[] args)
        {
            var child = ArgAt(args, 0, "");
            if(string.IsNullOrEmpty(child))
            {
                foreach (var obj in GatherObjects<Object>())
                    if(obj != null) Object.Destroy(obj);
            } else
                foreach (var obj in GatherObjects<GameObject>())
                {
                    var t = obj.transform.Find(child);
                    if (t != null)
                        Object.Destroy(t.gameObject);
                }
            is_finished = true;
        }
    }

    //---------------//
    // Stage-parent //
    //---------------//
    [StageAttribute("parent", true)]
    public class Stage_Parent : Stage
    {
        public static Stage Create(Stage stage, ScenarioEntry source)
        {
            return new Stage_Parent().Setup(stage, source);
        }
        /// <summary>
        /// The main object becomes the parent of the subentries' objects, and the main object
        /// itself is excluded. Without a main object they are moved to the scene root.
        /// </summary>
        public override void Init(string cmd_name, string[] args)
        {
            var par_go = MainObject<GameObject>();
            Transform par = null;
            if (par_go != null) par = par_go.transform;
            foreach (var obj in GatherObjects<GameObject>(false))
                obj.transform.parent = par;
            is_finished = true;
        }
    }

    //---------------//
    // Stage-getparent //
    //---------------//
    [StageAttribute("getparent", true)]
    public class Stage_GetParent : Stage
    {
        public static Stage Create(Stage stage, ScenarioEntry source)
        {
            return new Stage_GetParent().Setup(stage, source);
        }
        /// <summary>
        /// Stores the main object's parent as "{name}". When permanent (the default) it goes to the
        /// global variables, and otherwise to the enclosing stage's scope. A missing object or
        /// parent stores null.
        /// </summary>
        public override void Init(string cmd_name, string[] args)
        {
            var go = MainObject<GameObject>();
            var varname = ArgAt(args, 0, "");
            var permanent = IntArgAt(args, 1, 1) != 0;
            Transform cur = null;
            if (go != null) cur = go.transform;
            Transform par = null;
            if (cur != null) par = cur.parent;
            GameObject parGO = null;
            if (par != null) parGO = par.gameObject;
            if (permanent)
                ScenarioPlayer.SetObjVar(varname, parGO, true);
            else
                parent_stage.SetObjVar(varname, parGO, true);
            is_finished = true;
        }
    }

    //-------------------//
    // Stage-getscenario //
    //-------------------//
    [StageAttribute("getscenario", true)]
    public class Stage_GetScenario : Stage
    {
        public static Stage Create(Stage stage, ScenarioEntry source)
        {
            return new Stage_GetScenario().Setup(stage, source);
        }
        /// <summary>
        /// Stores the scenario player's GameObject under "{name}", globally by default or in the
        /// enclosing scope.
        /// </summary>
        public override void Init(string cmd_name, string[] args)
        {
            var varname = ArgAt(args, 0, "");
            var permanent = IntArgAt(args, 1, 1) != 0;
            var parGO = scenario_player.gameObject;
            if (permanent)
                ScenarioPlayer.SetObjVar(varname, parGO, true);
            else
                parent_stage.SetObjVar(varname, parGO, true);
            is_finished = true;
        }
    }

    //--------------//
    // Stage-clone //
    //--------------//
    [StageAttribute("clone", true)]
    public class Stage_Clone : Stage
    {
        public static Stage Create(Stage stage, ScenarioEntry source)
        {
            return new Stage_Clone().Setup(stage, source);
        }
        /// <summary>
        /// Each subentry object, expanded through groups, is replaced by a clone of the main
        /// object. Flags P, R and S copy the local pose, N, T and L copy the name, tag and layer,
        /// and A copies animation components. With "children" the clone is placed under the target
        /// and the target is kept. A subentry written as an assignment stores its clone in that
        /// variable.
        /// </summary>
        public override void Init(string cmd_name, string[] args)
        {
            var flags = ArgAt(args, 0, "");
            bool pos = flags.Contains("P");
            bool rot = flags.Contains("R");
            bool scl = flags.Contains("S");
            bool nam = flags.Contains("N");
            bool tag = flags.Contains("T");
            bool lay = flags.Contains("L");
            bool anim = flags.Contains("A");
            bool with_children = ArgsContain(args, "children");
            var src = new List<GameObject>();
            var childrenVarNames = new List<string>();
            for (var i = 0; i < source.subentries.Count; ++i)
            {
                var sub = source.subentries[i];
                var obj = sub.obj_data;
                var varname = sub.val_data.Trim();
                // An assignment subentry uses its raw attached object, so text such as "{c} :=" is
                // not resolved as a variable.
                if (!varname.Contains(":="))
                    obj = SubstituteObj(sub);
                var prev = src.Count;
                foreach (var child in IterateGroup<GameObject>(obj))
                    src.Add(child);
                prev = src.Count - prev;
                for (var j = 0; j < prev; ++j)
                    childrenVarNames.Add(varname);
            }
            var cur = MainObject<GameObject>();
            for (var i = 0; i < src.Count; ++i)
            {
                var child = src[i];
                var varname = childrenVarNames[i];
                var clone = Object.Instantiate(cur);
                if (nam) clone.name = child.name;
                else clone.name = cur.name;
                if (tag) clone.tag = child.tag;
                if (lay) clone.layer = child.layer;
                if (anim)
                {
                    var animation = clone.GetComponent<Animation>();
                    var animationSrc = child.GetComponent<Animation>();
                    if (animationSrc != null)
                    {
                        if (animation == null)
                        {
                            animation = clone.AddComponent<Animation>();
                            animation.animatePhysics = animationSrc.animatePhysics;
                            animation.cullingType = animationSrc.cullingType;
                            animation.playAutomatically = animationSrc.playAutomatically;
                            animation.wrapMode = animationSrc.wrapMode;
                        }
                        foreach (AnimationState state in animationSrc)
                            animation.AddClip(animationSrc[state.name].clip, state.name);
                    }

                    var animator = clone.GetComponent<Animator>();
                    var animatorSrc = child.GetComponent<Animator>();
                    if(animatorSrc != null && animator == null)
                    {
                        animator = clone.AddComponent<Animator>();
                        animator.updateMode = animatorSrc.updateMode;
                        animator.applyRootMotion = animatorSrc.applyRootMotion;
                        animator.avatar = animatorSrc.avatar;
                        animator.bodyPosition = animatorSrc.bodyPosition;
                        animator.bodyRotation = animatorSrc.bodyRotation;
                        animator.cullingMode = animatorSrc.cullingMode;
                        animator.fireEvents = animatorSrc.fireEvents;
                        animator.rootPosition = animatorSrc.rootPosition;
                        animator.rootRotation = animatorSrc.rootRotation;
                        animator.speed = animatorSrc.speed;
                    }
                }

                var t0 = clone.transform;
                var t1 = child.transform;

                if (with_children)
                {
                    t0.parent = t1;
                    if (pos) t0.localPosition = Vector3.zero;
                    if (rot) t0.localRotation = Quaternion.identity;
                    if (scl) t0.localScale = Vector3.one;
                }
                else
                {
                    t0.parent = t1.parent;
                    if (pos) t0.localPosition = t1.localPosition;
                    if (rot) t0.localRotation = t1.localRotation;
                    if (scl) t0.localScale = t1.localScale;
                    // The target is destroyed and the clone takes its place. Unity destroys it at
                    // the end of the frame.
                    Object.Destroy(child);
                }

                if (varname.Contains(":="))
                    AssignVariable(varname, clone);
            }
            is_finished = true;
        }
    }

    //----------------//
    // Stage-filter //
    //----------------//
    [StageAttribute("filter", false)]
    public class Stage_Filter : Stage
    {
        public static Stage Create(Stage stage, ScenarioEntry source)
        {
            return new Stage_Filter().Setup(stage, source);
        }
        /// <summary>
        /// Sets filter properties on GameObjectGroup components directly. Grouping is off while
        /// gathering, so the groups themselves are found rather than their children, and options
        /// that are not given keep their current values.
        /// </summary>
        public override void Init(string cmd_name, string[] args)
        {
            string name = null;
            string tag = null;
            LayerMask? layers = null;
            bool? children = null;
            bool? inverse = null;
            bool? regex = null;
            bool? path = null;

            for (var i = 0; i < args.Length; ++i)
            {
                var arg = args[i];
                if (arg.StartsWith("name=")) name = arg.Substring(5);
                else if (arg.StartsWith("tag=")) tag = arg.Substring(4);
                else if (arg.StartsWith("layers="))
                {
                    // 1<<LayerMask.NameToLayer("Layer Name")

                    var lys = arg.Substring(7).Split('+');
                    // "layers=A+B" combines the bit of each named layer into one mask.
                    for (var j = 0; j < lys.Length; ++j)
                        layers = (layers ?? 0) | 1 << LayerMask.NameToLayer(lys[j]);
                }
                else if (arg.StartsWith("children="))
                {
                    var sh_chld = arg.Substring(9);
                    children = ParseIntDefault(sh_chld) != 0;
                }
                else if (arg.StartsWith("inverse="))
                {
                    var inv = arg.Substring(8);
                    inverse = ParseIntDefault(inv) != 0;
                }
                else if (arg.StartsWith("regex="))
                {
                    var reg = arg.Substring(6);
                    regex = ParseIntDefault(reg) != 0;
                }
                else if (arg.StartsWith("path="))
                {
                    var pth = arg.Substring(5);
                    path = ParseIntDefault(pth) != 0;
                }
            }

            foreach (var group in GatherObjects<GameObjectGroup>(true, true, false))
            {
                if (name != null) group.FilterName = name;
                if (tag != null) group.FilterTag = tag;
                if (layers != null) group.FilterLayers = layers.Value;
                if (children != null) group.FilterChildren = children.Value;
                if (inverse != null) group.FilterInverse = inverse.Value;
                if (regex != null) group.FilterRegex = regex.Value;
                if (path != null) group.FilterPath = path.Value;
            }

            is_finished = true;
        }
    }

    //-------------------//
    // Stage-throw_error //
    //-------------------//
    [StageAttribute("throw_error", false)]
    public class Stage_Throw_Error : Stage
    {
        public static Stage Create(Stage stage, ScenarioEntry source)
        {
            return new Stage_Throw_Error().Setup(stage, source);
        }
        public override void Init(string cmd_name, string[] args)
        {
            // Stops the scenario with an exception whose message is argument 0, or "throw_error"
            // when none is given.
            throw new System.Exception(ArgAt(args, 0, "throw_error"));
        }
    }

    //---------------//
    // Stage-animdev //
    //---------------//
    [StageAttribute("animdev", false)]
    public class Stage_AnimDev : Stage
    {
        private Stage_Anim anim;
        private static int _devIs4_3 = -1;
        /// <summary>
        /// Computed once and cached; portrait screens use the inverse threshold. 1024x768 (1.33)
        /// counts as 4:3 and 1920x1080 (1.78) does not.
        /// </summary>
        public static int devIs4_3
        {
            get
            {
                if (_devIs4_3 >= 0) return _devIs4_3;
                float aspect = (float)Screen.width / Screen.height;
                if (Screen.height > Screen.width)
                    _devIs4_3 = aspect > 0.74f ? 1 : 0;
                else
                    _devIs4_3 = aspect < 1.48f ? 1 : 0;
                return _devIs4_3;
            }
        }
        public static Stage Create(Stage stage, ScenarioEntry source)
        {
            return new Stage_AnimDev().Setup(stage, source);
        }
        /// <summary>
        /// Adds "_ipad" to the animation name on 4:3 screens and passes everything else to an inner
        /// Stage_Anim, created with the same parent and source so it shares their variables.
        /// </summary>
        public override void Init(string cmd_name, string[] args)
        {
            if (args == null) return;
            if (devIs4_3 == 1 && args.Length > 0)
                args[0] += "_ipad";
            anim = Stage_Anim.Create(parent_stage, source) as Stage_Anim;
            anim.Init("anim", args);
        }
        public override void OnGUI()
        {
        }
        public override void Update()
        {
            anim.Update();
            is_finished = anim.is_finished;
        }
    }

    //-----------------//
    // COMPONENTS_ADD //
    //-----------------//
    [StageAttribute("components_add", false)]
    public class Stage_Components_Add : Stage
    {
        public static Stage Create(Stage stage, ScenarioEntry source)
        {
            return new Stage_Components_Add().Setup(stage, source);
        }
        /// <summary>
        /// Adds each named component type that the object does not already have. Names are resolved
        /// with System.Type.GetType, and a name that does not resolve is skipped.
        /// </summary>
        public override void Init(string cmd_name, string[] args)
        {
            foreach (var obj in GatherObjects<GameObject>())
                for(int i = 0; i < args.Length; ++i)
                {
                    var comp_name = args[i];
                    if (obj.GetComponent(comp_name) != null)
                        continue;
                    var comp_type = System.Type.GetType(comp_name);
                    if (comp_type == null) continue;
                    obj.AddComponent(comp_type);
                }
            is_finished = true;
        }
    }
    //--------------------//
    // COMPONENTS_REMOVE //
    //--------------------//
    [StageAttribute("components_remove", false)]
    public class Stage_Components_Remove : Stage
    {
        public static Stage Create(Stage stage, ScenarioEntry source)
        {
            return new Stage_Components_Remove().Setup(stage, source);
        }
        public override void Init(string cmd_name, string[] args)
        {
            foreach (var obj in GatherObjects<GameObject>())
                for (int i = 0; i < args.Length; ++i)
                {
                    var comp_name = args[i];
                    var comp = obj.GetComponent(comp_name);
                    if (comp == null) continue;
                    Object.Destroy(comp);
                }
            is_finished = true;
        }
    }
    //--------------------//
    // COMPONENTS_DISABLE //
    // COMPONENTS_ENABLE //
    //--------------------//
    [StageAttribute("components_disable", false)]
    [StageAttribute("components_enable", false)]
    public class Stage_Components_Enable : Stage
    {
        public static Stage Create(Stage stage, ScenarioEntry source)
        {
            return new Stage_Components_Enable().Setup(stage, source);
        }
        /// <summary>
        /// Names ending in "enable" turn on the components listed in the arguments;
        /// "components_disable" turns them off.
        /// </summary>
        public override void Init(string cmd_name, string[] args)
        {
            var state = cmd_name.EndsWith("enable");
            foreach (var obj in GatherObjects<GameObject>())
                for (int i = 0; i < args.Length; ++i)
                {
                    var comp_name = args[i];
                    var comp = obj.GetComponent(comp_name);
                    if (comp == null) continue;
                    comp.SetComponentEnabled(state);
                }
            is_finished = true;
        }
    }

    //---------------//
    // Stage-touch //
    //---------------//
    [StageAttribute("touch", true)]
    public class Stage_Touch : Stage
    {
        static Bounds dummy_bounds;
        public static Stage Create(Stage stage, ScenarioEntry source)
        {
            return new Stage_Touch().Setup(stage, source);
        }
        /// <summary>
        /// Tests a press under the pointer against the main object and against each subentry. The
        /// "cam=" variable is looked up globally first, and a stage-scope value of the same name
        /// wins. Each variable is reset to false once and then set true on a hit. Subentries may
        /// give their own "var", "all" and "alpha".
        /// </summary>
        public override void Init(string cmd_name, string[] args)
        {
            var camera = Camera.main;
            var cam_link = FindArg(args, "cam");
            if (!string.IsNullOrEmpty(cam_link))
            {
                GameObject cam_obj = ScenarioPlayer.GetObjVar(cam_link, null, true) as GameObject;
                cam_obj = GetObjVar(cam_link, cam_obj, true) as GameObject;

                if (cam_obj != null)
                {
                    var cam = cam_obj.GetComponent<Camera>();
                    if (cam != null)
                        camera = cam;
                }
            }

            var ray = camera.ScreenPointToRay(InputMT.mousePosition);
            var distance = camera.farClipPlane - camera.nearClipPlane;

            var checked_names = new HashSet<string>();
            var initial_vname = FindArg(args, "var", "touch");
            var all = ArgsContain(args, "all");
            var alpha = FindFloatArg(args, "alpha", -1.0f);
            ScenarioPlayer.SetBoolVar(initial_vname, false, true);
            checked_names.Add(initial_vname);
            DetectTouch_Entry(source, alpha, ray, distance, initial_vname, all);

            for (int i = 0; i < source.subentries.Count; ++i)
            {
                var sub = source.subentries[i];
                args = sub.val_data.Split(Stage_Nested.delimiters,
                        System.StringSplitOptions.RemoveEmptyEntries);
                var vname = FindArg(args, "var", initial_vname);
                var recursive = ArgsContain(args, "all");
                var subAlpha = FindFloatArg(args, "alpha", -1.0f);
                if (!checked_names.Contains(vname))
                {
                    ScenarioPlayer.SetBoolVar(vname, false, true);
                    checked_names.Add(vname);
                }
                DetectTouch_Entry(sub, subAlpha, ray, distance, vname, recursive);
            }
            is_finished = true;
        }
        /// <summary>
        /// Acts only in a frame in which button 0 went down. An entry without an object counts a
        /// press anywhere as a touch.
        /// </summary>
        private void DetectTouch_Entry(
            ScenarioEntry entry,
            float alpha,
            Ray ray, float distance,
            string var_name,
            bool recursive)
        {
            if (!InputMT.GetMouseButtonDown(0))
                return;
            var obj = SubstituteObj(entry) as GameObject;
            if (obj == null)
            {
                ScenarioPlayer.SetBoolVar(var_name, true, true);
                return;
            }
            foreach (var child in IterateGroup<GameObject>(obj))
                DetectTouch(child, alpha, ray, distance, var_name, recursive);
        }
        public static void DetectTouch(GameObject obj, float alpha, string var_name, bool recursive)
        {
            if (obj == null) return;
            if (DetectTouch(obj.transform, alpha, recursive))
                ScenarioPlayer.SetBoolVar(var_name, true, true);
        }
        /// <summary>
        /// Searches depth-first and returns at the first hit. Children are searched only when
        /// recursive is set.
        /// </summary>
        public static bool DetectTouch(Transform tfm, float alpha, bool recursive)
        {
            if (tfm.DetectSpriteCollision(alpha))
                return true;
            if (recursive)
                for (int i = 0; i < tfm.childCount; ++i)
                {
                    if (DetectTouch(tfm.GetChild(i), alpha, recursive))
                        return true;
                }
            return false;
        }
        public static void DetectTouch(GameObject obj, float alpha, Ray ray, float distance, string var_name, bool recursive)
        {
            if (obj == null) return;
            if (DetectTouch(obj.transform, alpha, ray, distance, recursive))
                ScenarioPlayer.SetBoolVar(var_name, true, true);
        }
        public static bool DetectTouch(Transform tfm, float alpha, Ray ray, float distance, bool recursive)
        {
            if (tfm.DetectSpriteCollision(alpha, ray, distance, dummy_bounds))
                return true;
            if (recursive)
                for (int i = 0; i < tfm.childCount; ++i)
                {
                    if (DetectTouch(tfm.GetChild(i), alpha, ray, distance, recursive))
                        return true;
                }
            return false;
        }
    }
}
