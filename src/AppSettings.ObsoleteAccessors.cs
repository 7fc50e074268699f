/*
 * Keeps the older capitalized names working as read-only aliases for the scene, ui and effect
 * fields, with compiler warnings that name the fields to use instead.
 */
using Mage;
using Mage.Effects;
using Sirenix.OdinInspector;
using System;
using UnityEngine;

public partial class AppSettings : ScriptableObject
{
    [System.Obsolete("use field: scene")]
    public SceneSettings Scene { get { return this.scene; } }

    [System.Obsolete("use field: ui")]
    public UISettings UI { get { return this.ui; } }

    [System.Obsolete("use field: effect")]
    public EffectSettings Effect { get { return this.effect; } }
}
