/*
 * Holds text lines in which fields are embedded as spans delimited by META_START and META_END,
 * next to serialized arrays of objects, curves, colors, toggles and percentages. The static
 * helpers build and recognize spans, split a span into tag and data, and cut a line into display
 * elements; the nested types hold per-element and per-line layout data.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;

[Serializable]
public class TextWithFields {

    [SerializeField]
    private float displayedLinesCount;

	[SerializeField]
	public string[] lines;

    [SerializeField]
    private int caret_L;

    [SerializeField]
    private int caret_E;

	[SerializeField]
	public UnityEngine.Object[] objects;

	[Serializable]
	public class CurveContainer {
		[SerializeField]
		public AnimationCurve curve;
		/// <summary>
		/// A null curve is replaced by an empty AnimationCurve, so curve is never null after
		/// construction.
		/// </summary>
		public CurveContainer(AnimationCurve curve = null) {
			this.curve = curve != null ? curve : new AnimationCurve();
		}
	}

	[SerializeField]
	public CurveContainer[] curves;
	[SerializeField]
	public Color[] colors;
	[SerializeField]
	public bool[] toggles;
	[SerializeField]
	public float[] percentages;


	public const string TAG_FOLD = "#fold=";

	public const string TAG_OBJECT = "&object=";
	public const string TAG_CURVE = "&curve=";
	public const string TAG_COLOR = "&color=";
	public const string TAG_TOGGLE = "&toggle=";
	public const string TAG_PERCENTAGE = "&percentage=";

	public const char META_START = (char)3;
	public const char META_END = (char)2;

	/// <summary>
	/// text must be non-empty, since text[0] is read.
	/// </summary>
	public static bool IsMeta(string text) {
		return text[0] == META_START && text[text.Length-1] == META_END;
	}

	public static string MakeMeta(string text) {
		return "" + META_START + text + META_END;
	}

	/// <summary>
	/// For example, IsTag(MakeMeta("&amp;color=3"), TAG_COLOR) is true; only the tag's length is
	/// compared, from index 1 on.
	/// </summary>
	public static bool IsTag(string text, string tag) {
		if (text[0] != META_START || text[text.Length-1] != META_END) {
			return false;
		}
		return string.Compare(text, 1, tag, 0, tag.Length, StringComparison.InvariantCulture) == 0;
	}
	/// <summary>
	/// Tracing MakeMeta("&amp;color=3"): eq is 7, the tag is "&amp;color=" including '=' (matching
	/// the TAG_ constants), and s becomes "3" with META_END removed. Returns null and leaves s
	/// unchanged when there is no '='.
	/// </summary>
	public static string TagAndData(ref string s) {
		int eq = s.IndexOf('=', 1); // skip META_START
		if (eq == -1) {
			return null;
		}
		string tag = s.Substring(1, eq);
		s = s.Substring(eq+1, s.Length-1-(eq+1));
		return tag;
	}
	public static string GetMetaData(string s) {
		int eq = s.IndexOf('=', 1); // skip META_START
		if (eq == -1) {
			return null;
		}
		return s.Substring(eq+1, s.Length-1-(eq+1));
	}
	// construct display elements out of text line
	// 
	//	> normal chars are their own elements
	//	> markup is its own element too


	public static IEnumerable<string> ParseElements(string line) {
		if (string.IsNullOrEmpty(line)) {
			yield break;
		}
		int[] indices = StringInfo.ParseCombiningCharacters(line);
		int indices_cnt = indices.Length;
		int iMax = indices_cnt-1;
		for (int i = 0; i < indices_cnt; i++) {
			int i0 = indices[i];
			int i1 = (i!=iMax) ? indices[i+1] : line.Length;
			// A span runs to the last META_END before the next META_START, so "a", span, "b" yield
			// three elements. An unclosed META_START is yielded alone.
			if (line[i0] == META_START) {
				int meta_chars = i1 - i0;
				for (int j = i+1; j < indices_cnt; j++) {
					int j0 = indices[j];
					int j1 = (j!=iMax) ? indices[j+1] : line.Length;
					char c = line[j0];
					if (c == META_END) {
						meta_chars = j1 - i0;
						i = j;
					}
					else if (c == META_START) {
						break;
					}
				}
				yield return line.Substring(i0, meta_chars);
			}
			else {
				yield return line.Substring(i0, i1 - i0);
			}
		}
	}


	public class SerializerState {


		public SerializerState() {
			this.styles = new Dictionary<object, GUIStyle>();
		}
		public DisplayLine dLine;
		public string line;
		public GUIStyle base_style;
		public Dictionary<object, GUIStyle> styles;
		public object state;
		public int iL0, iE0;
		public int iL1, iE1;
		public IList<string> lines;
		public IList<DisplayLine> dLines;
		public bool for_clipboard;

		public string newline;
		public string result;
	}

	public struct DisplayElement {
		public GUIStyle guiStyle;
		public string text;
		public Rect rect;
		public object state;

		public int yMinL;
		public int yMaxL;
		/// <summary>
		/// Horizontal extent of rect with yMinL and yMaxL as the vertical extent.
		/// </summary>
		public Rect rectL => Rect.MinMaxRect(rect.xMin, yMinL, rect.xMax, yMaxL);

		public override string ToString() => text;
		public bool IsMeta => text[0] == META_START && text[text.Length-1] == META_END;
	}
	public class DisplayLine
	{

		public DisplayLine() {}
		public List<DisplayElement> elements;
		public bool is_folded => (int)rect.height <= 0;
		/// <summary>
		/// Joins the first indentation elements, so elements must hold at least that many.
		/// </summary>
		public string indentation_text {
			get {
				StringBuilder sb = new StringBuilder();
				for (int i = 0; i < indentation; i++) {
					sb.Append(elements[i].text);
				}
				return sb.ToString();
			}
		}
		public Rect rect;
		public GUIStyle zero_style;
		public object zero_state;
		public bool can_fold;
		public int fold_level;
		public int fold_count;
		public int iL, iE;
		public int indentation;
		public bool isAllWhitespace;
	}

}
