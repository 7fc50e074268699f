/*
 * Swaps a renderer's main texture, and an alpha texture where the shader has one, to match the
 * current UI language. DoInitAwake builds the Resources path prefix from rootLocation and the
 * object name, adding platform and app store folders in front when splitPlatform is set.
 * OnChangeLangUI appends the language name and falls back to the default language when that
 * texture is missing.
 */
using UnityEngine;
using System;

/// <summary>
/// 贴图多语支持；
/// 挂载此脚本，则说明其材质贴图可根据语言改变；
/// 一般材质贴图将Mesh与材质和Texture存放在一起即可；
/// 特殊情况将贴图Resource资源路径写入脚本即可；
/// </summary>
[DisallowMultipleComponent]
public class TextureLangSwitcher : BaseLangSwitcher {
    /// <summary>
    /// 贴图资源路径的前缀
    /// </summary>
	[SerializeField]
    public string rootLocation = "UI/Textures";
    public bool splitPlatform = false;

    private Renderer _renderer = null;
    private string _suffixTextureUri = string.Empty;
    public string suffixTextureUri {
        get { return _suffixTextureUri; }
        set { _suffixTextureUri = value; }
    }

    protected override void DoInitAwake(){
        _renderer = GetComponent<Renderer>();

        _suffixTextureUri = splitPlatform ? MgUnityHelper.platform.ConvertToString() + "/" + PrjSettings.instance.activePlatformSettings.appStore.ConvertToString() + "/" + rootLocation + "/" + name + "_" : rootLocation + "/" + name + "_";
    }

    protected override void OnChangeLangUI(CyreDorUILang newLang) {
        if (String.IsNullOrEmpty(rootLocation))
            return;
        
        // Example: an object named logo with rootLocation UI/Textures loads UI/Textures/logo_
        // followed by the language's enum name, or by the default language string when the
        // language is none.
        var langStr = newLang == CyreDorUILang.none ? AppSettings.instance.ui.defaultLangStr : Enum.GetName(newLang.GetType(), newLang);
        var newTexture = Resources.Load<Texture2D>(_suffixTextureUri + langStr);

        if (newTexture == null) {
            if (langStr != AppSettings.instance.ui.defaultLangStr) {
                langStr = AppSettings.instance.ui.defaultLangStr;
                newTexture = Resources.Load<Texture2D>(_suffixTextureUri + langStr);
            }
        }

        if (newTexture != null) {
            if (_renderer == null) {
                _renderer = GetComponent<Renderer>();
            }

            if (_renderer != null) {
                var mat = _renderer.material;
                mat.mainTexture = newTexture;
                var alphaTextureProp = string.Empty;
                // The first property in AppConfig.propAlphaTextureInShader that the material has
                // receives the texture at the same path plus _Alpha.
                for (int i = 0; i < AppConfig.propAlphaTextureInShader.Length; i++) {
                    if (mat.HasProperty(AppConfig.propAlphaTextureInShader[i])) {
                        alphaTextureProp = AppConfig.propAlphaTextureInShader[i];
                        break;
                    }
                }

                if (!String.IsNullOrEmpty(alphaTextureProp)) {
                    newTexture = Resources.Load<Texture2D>(_suffixTextureUri + langStr + "_Alpha");
                    mat.SetTexture(alphaTextureProp, newTexture);
                }
            }
        }
    }
}
