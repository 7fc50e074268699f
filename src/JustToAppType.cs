/*
 * Deactivates and destroys its object on Awake unless the running app type matches the chosen one.
 */
using UnityEngine;

public class JustToAppType : MonoBehaviour
{
	public CyreDorType appType = CyreDorType.free;
	void Awake()
	{
		if(AppSettings.instance.appInfo.activeAppType != appType)
		{
			gameObject.SetActive(false);
			UnityEngine.Object.Destroy(gameObject);
		}
	}
}
