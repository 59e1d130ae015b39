// Stand-in for the host's API (namespace PaintDotNet.PropertySystem): the image editor that loads the
// plug-in is not rebuilt; these are only the members that the plug-in, the example and the tests call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace PaintDotNet.PropertySystem
{
    public class Property
    {
        object value;

        public Property(object name, object defaultValue)
        {
            Name = name.ToString();
            value = defaultValue;
        }

        public string Name { get; }

        /// <summary>
        /// A value that the property does not take is refused and the old one kept.
        /// </summary>
        public object Value
        {
            get { return value; }
            set
            {
                Validate(value);
                this.value = value;
            }
        }

        protected virtual void Validate(object newValue)
        {
        }
    }

    public class ScalarProperty<T> : Property where T : IComparable<T>
    {
        readonly T minValue;
        readonly T maxValue;

        public ScalarProperty(object name, T defaultValue, T minValue, T maxValue)
            : base(name, defaultValue)
        {
            this.minValue = minValue;
            this.maxValue = maxValue;
        }

        public new T Value
        {
            get { return (T)base.Value; }
            set { base.Value = value; }
        }

        protected override void Validate(object newValue)
        {
            T v = (T)newValue;
            if (v.CompareTo(minValue) < 0 || v.CompareTo(maxValue) > 0)
                throw new ArgumentOutOfRangeException(Name, v, Name + " takes values from " + minValue + " to " + maxValue);
        }
    }

    public sealed class Int32Property : ScalarProperty<int>
    {
        public Int32Property(object name, int defaultValue, int minValue, int maxValue)
            : base(name, defaultValue, minValue, maxValue)
        {
        }
    }

    public sealed class DoubleProperty : ScalarProperty<double>
    {
        public DoubleProperty(object name, double defaultValue, double minValue, double maxValue)
            : base(name, defaultValue, minValue, maxValue)
        {
        }
    }

    public sealed class BooleanProperty : Property
    {
        public BooleanProperty(object name, bool defaultValue)
            : base(name, defaultValue)
        {
        }

        public new bool Value
        {
            get { return (bool)base.Value; }
            set { base.Value = value; }
        }
    }

    public sealed class StaticListChoiceProperty : Property
    {
        public StaticListChoiceProperty(object name, object[] valueChoices, object defaultValue)
            : base(name, defaultValue)
        {
            ValueChoices = valueChoices;
        }

        public object[] ValueChoices { get; }

        public static StaticListChoiceProperty CreateForEnum<TEnum>(object name, TEnum defaultValue) where TEnum : struct
        {
            return new StaticListChoiceProperty(name, Enum.GetValues(typeof(TEnum)).Cast<object>().ToArray(), defaultValue);
        }

        protected override void Validate(object newValue)
        {
            if (!ValueChoices.Contains(newValue))
                throw new ArgumentOutOfRangeException(Name, newValue, Name + " takes one of " + string.Join(", ", ValueChoices));
        }
    }

    public class PropertyCollection : IEnumerable<Property>
    {
        readonly List<Property> properties;

        public PropertyCollection(IEnumerable<Property> properties)
        {
            this.properties = new List<Property>(properties);
        }

        public Property this[object propertyName]
        {
            get
            {
                Property property = properties.Find(p => p.Name == propertyName.ToString());
                if (property == null)
                    throw new KeyNotFoundException("There is no property named " + propertyName);
                return property;
            }
        }

        public IEnumerator<Property> GetEnumerator()
        {
            return properties.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
