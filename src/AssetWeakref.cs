using System;

/// <summary>
/// A serializable reference to an asset, such as the source mesh of a drawing.
/// </summary>
[Serializable]
public class AssetWeakref
{
    [UnityEngine.SerializeField]
    private UnityEngine.Object _asset;
    [UnityEngine.SerializeField]
    private string _guid;

    public UnityEngine.Object Asset
    {
        get { return _asset; }
        set
        {
            _asset = value;
            _guid = value == null ? null : value.GetInstanceID().ToString();
        }
    }

    /// <summary>
    /// Identifies the asset that was assigned: a new asset gives a new GUID.
    /// </summary>
    public string GUID
    {
        get { return _guid; }
    }
}
