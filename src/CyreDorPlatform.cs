/// <summary>
/// MgUnityHelper.platform yields these; ios and tvos choose Apple store addresses.
/// </summary>
public enum CyreDorPlatform {
    unityeditor, android, ios, tvos, wsa
}
