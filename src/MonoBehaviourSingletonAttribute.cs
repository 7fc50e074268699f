using System;

/// <summary>
/// How MonoBehaviourSingleton finds its instance: OnlyActive skips inactive objects, AutoCreate
/// makes an object with the component when the scene has none.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public class MonoBehaviourSingletonAttribute : Attribute {
    public bool OnlyActive { get; set; }
    public bool AutoCreate { get; set; }

    public MonoBehaviourSingletonAttribute() { }

    public MonoBehaviourSingletonAttribute(bool onlyActive, bool autoCreate, bool unused) {
        OnlyActive = onlyActive;
        AutoCreate = autoCreate;
    }
}
