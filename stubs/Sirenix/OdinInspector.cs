// Stand-in for the Odin Inspector attributes (Sirenix.OdinInspector): inert, for the inspector only.
using System;

namespace Sirenix.OdinInspector
{
    /// <summary>
    /// These enums have fewer members than Odin's, which also have Error and the Centered, Right
    /// and Split alignments.
    /// </summary>
    public enum InfoMessageType { None, Info, Warning }
    public enum TitleAlignments { Left }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public sealed class ShowInInspectorAttribute : Attribute { }

    /// <summary>
    /// The condition is ignored in this stub, while Odin hides the member unless the condition
    /// holds.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public sealed class ShowIfAttribute : Attribute
    {
        public ShowIfAttribute(string condition) { }
        public ShowIfAttribute(string condition, object value) { }
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public sealed class PropertyOrderAttribute : Attribute
    {
        public PropertyOrderAttribute(int order) { }
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public sealed class PropertySpaceAttribute : Attribute
    {
        public PropertySpaceAttribute(float spaceBefore, float spaceAfter = 0f) { }
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public sealed class PropertyTooltipAttribute : Attribute
    {
        public PropertyTooltipAttribute(string tooltip) { }
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public sealed class InfoBoxAttribute : Attribute
    {
        public InfoBoxAttribute(string message, InfoMessageType messageType = InfoMessageType.Info, string visibleIf = null) { }
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public sealed class TabGroupAttribute : Attribute
    {
        public TabGroupAttribute(string tab) { }
        public TabGroupAttribute(string group, string tab) { }
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public sealed class BoxGroupAttribute : Attribute
    {
        public BoxGroupAttribute(string group) { }
        public int Order { get; set; }
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public sealed class TitleAttribute : Attribute
    {
        /// <summary>
        /// Only the line flag is kept here, while Odin draws the title, subtitle and alignment
        /// given.
        /// </summary>
        public TitleAttribute(string title, string subtitle = null, TitleAlignments alignment = TitleAlignments.Left,
            bool horizontalLine = true, bool bold = true) { HorizontalLine = horizontalLine; }
        public bool HorizontalLine { get; set; }
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public sealed class LabelTextAttribute : Attribute
    {
        public LabelTextAttribute(string text) { }
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public sealed class HideLabelAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public sealed class DisplayAsStringAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public sealed class HideReferenceObjectPickerAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public sealed class DisableInPlayModeAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public sealed class DisableInEditorModeAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public sealed class DictionaryDrawerSettingsAttribute : Attribute
    {
        public bool IsReadOnly { get; set; }
    }
}
