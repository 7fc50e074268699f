using System;
using UnityEngine;

/// <summary>
/// Utility class used for determining whether a texture needs refreshing
/// </summary>
[Serializable]
public class TextureAssetInfo
{
	/// <summary> texture reference </summary>
	[SerializeField]
	AssetWeakref _tex;
	/// <summary> ID of the texture to which _tex must currently correspond. If this doesn't match when _tex changes, that means _tex corresponds to another asset! </summary>
	[SerializeField]
	string _texID;
	/// <summary> If the width/height change, then the actual texture changed. </summary>
	[SerializeField]
	Vector2 _size;
	/// <summary> If the date changes, then the actual texture changed. </summary>
	[SerializeField]
	string _last_modified;
	/// <summary>
	/// Lazily creates the weak reference so a deserialized instance with a missing field never
	/// throws here.
	/// </summary>
	public Texture tex { get { if (_tex == null) _tex = new AssetWeakref(); return _tex.Asset as Texture; } set { if (_tex == null) _tex = new AssetWeakref(); _tex.Asset = value; } }
	string texID { get { if (_tex == null) return null; return _tex.GUID; } }
	public Vector2 size { get { if (tex == null) return Vector2.zero; return new Vector2(tex.width, tex.height); } }

	/// <summary>
	/// True when the live texture's GUID or size no longer matches the recorded ID and size.
	/// </summary>
	public bool HasChanged { get { return !Equals(tex); } }

	public TextureAssetInfo(Texture tex = null)
	{
		if (tex == null) return;

		this.tex = tex;
		// Record the GUID and size at construction; later comparisons measure drift against these
		// snapshots.
		_texID = texID;
		_size = size;
	}

	public static implicit operator TextureAssetInfo(Texture tex)
	{
		return new TextureAssetInfo(tex);
	}

	// Comparison goes through the tex!
	public bool Equals(TextureAssetInfo other)
	{
		return this == other;
	}

	// Comparison goes through the tex!
	public override bool Equals(object other)
	{
		return this == other as TextureAssetInfo;
	}

	public static bool operator ==(TextureAssetInfo a, TextureAssetInfo b)
	{
		if (ReferenceEquals(a, b)) return true;
		if (ReferenceEquals(a, null) || ReferenceEquals(b, null)) return false; // at this point, one of them is null.
		// Compares the live GUID, the recorded GUID and the recorded size. Passing a Texture
		// converts it to a fresh snapshot, so a changed asset or size makes it unequal.
		return a.texID == b.texID && a._texID == b._texID && a._size == b._size;
	}

	public static bool operator !=(TextureAssetInfo a, TextureAssetInfo b)
	{
		return !(a == b);
	}

	public override int GetHashCode()
	{
		// Null GUIDs hash to a fixed placeholder so a null and a missing ID hash alike.
		var hash = (texID ?? "~~null~~").GetHashCode();
		var h2 = (_texID ?? "~~null~~").GetHashCode();
		// Mixes with hash*33 xor next, so field order changes the result.
		hash = ((hash << 5) + hash) ^ h2;
		h2 = _size.GetHashCode();
		return ((hash << 5) + hash) ^ h2;
	}
}
