/*
 * At Start, caps fontSizeMax of every listed TextMeshPro at the smallest current fontSize among
 * them, or at 500 if none is smaller, so no auto-sized text grows past the smallest.
 */
using UnityEngine;
using System.Collections.Generic;
using TMPro;

public class UniversalTMPAdaptiveSize : MonoBehaviour {

	// Use this for initialization
	public GameObject[] TMP_GameObjects_Array;

	void Start () {
		float fontSizeMax = 500f;
		List<TextMeshPro> tmps = new List<TextMeshPro>(TMP_GameObjects_Array.Length);
		foreach (GameObject item in TMP_GameObjects_Array) {
			if(item == null) continue;
			TextMeshPro tmp = item.GetComponent<TextMeshPro>();
			if (tmp != null) {
				tmps.Add(tmp);
				fontSizeMax = tmp.fontSize < fontSizeMax ? tmp.fontSize : fontSizeMax;
			}
		}

		foreach (TextMeshPro tmp in tmps) {
			tmp.fontSizeMax = fontSizeMax;
		}
	}
}
