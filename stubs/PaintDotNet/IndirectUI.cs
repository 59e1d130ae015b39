// Stand-in for the host's API (namespace PaintDotNet.IndirectUI): the image editor that loads the
// plug-in is not rebuilt, and no dialog is drawn; the control info only holds what the plug-in sets.
using System.Collections.Generic;
using PaintDotNet.PropertySystem;

namespace PaintDotNet.IndirectUI
{
    public enum ControlInfoPropertyNames
    {
        DisplayName,
        Description,
        WindowHelpContentType,
        SubtitleText,
        WindowHelpContent
    }

    /// <summary>
    /// Only two of the host's control types exist in this stub; Paint.NET has many more, such as
    /// sliders and checkboxes.
    /// </summary>
    public enum PropertyControlType
    {
        RadioButton,
        ColorWheel
    }

    public enum WindowHelpContentType
    {
        PlainText
    }

    public class PropertyControlInfo
    {
        readonly Dictionary<object, string> valueDisplayNames = new Dictionary<object, string>();

        public PropertyControlInfo()
        {
            ControlProperties = new Dictionary<ControlInfoPropertyNames, object>();
        }

        /// <summary>
        /// Null while the host's default control is used.
        /// </summary>
        public PropertyControlType? ControlType { get; set; }

        public Dictionary<ControlInfoPropertyNames, object> ControlProperties { get; }

        public void SetValueDisplayName(object value, string displayName)
        {
            valueDisplayNames[value] = displayName;
        }

        public string GetValueDisplayName(object value)
        {
            string displayName;
            return valueDisplayNames.TryGetValue(value, out displayName) ? displayName : value.ToString();
        }
    }

    public class ControlInfo
    {
        readonly Dictionary<string, PropertyControlInfo> controls = new Dictionary<string, PropertyControlInfo>();

        public ControlInfo(PropertyCollection props)
        {
            foreach (Property property in props)
                controls[property.Name] = new PropertyControlInfo();
        }

        public PropertyControlInfo FindControlForPropertyName(object propertyName)
        {
            return controls[propertyName.ToString()];
        }

        public void SetPropertyControlValue(object propertyName, ControlInfoPropertyNames controlPropertyName, object value)
        {
            FindControlForPropertyName(propertyName).ControlProperties[controlPropertyName] = value;
        }

        public void SetPropertyControlType(object propertyName, PropertyControlType controlType)
        {
            FindControlForPropertyName(propertyName).ControlType = controlType;
        }
    }
}
