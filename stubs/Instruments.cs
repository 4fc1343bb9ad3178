// Stand-in for the host application's instrument framework: instruments, their attributes, the attributes
// that instrument types carry, icons and the position helpers of instrument lists.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.Serialization;
using torneTec.Common.DataTypes;
using torneTec.Common.VariableAccessLib;
using torneTec.Visualization.Instruments;
using torneTec.Visualization.Layouter;
using torneTec.Visualization.Searching;

namespace torneTec.Visualization
{
    public interface IInstrumentAttributes
    {
        string DisplayName { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class HelpIDAttribute : Attribute
    {
        public HelpIDAttribute(int helpID)
        {
            HelpID = helpID;
        }

        public int HelpID { get; }
    }

    /// <summary>
    /// The attributes of an instrument type, read off the type by <see cref="Initialize"/>.
    /// </summary>
    public class InstrumentAttributes
    {
        public InstrumentAttributes(Type instrumentType)
        {
            InstrumentType = instrumentType;
            Initialize(instrumentType);
        }

        protected InstrumentAttributes(SerializationInfo info, StreamingContext context)
        {
        }

        public Type InstrumentType { get; set; }

        public string Name { get; set; }

        public string DisplayName { get; set; }

        public int DefaultWidth { get; set; }

        public int DefaultHeight { get; set; }

        public Size DefaultSize => new Size(DefaultWidth, DefaultHeight);

        public Point DefaultPosition { get; set; }

        public object Icon { get; set; }

        public VariableCharacteristicAttribute SupportedVariableCharacteristics { get; set; }

        public SupportedMainVariableAttribute SupportedMainVariable { get; set; }

        public SupportedDataTypeAttribute SupportedDataTypes { get; set; }

        public int MaxConnections { get; set; }

        public bool AttributesFilled { get; private set; }

        public SupportedSearchCriteriaAttribute SupportedSearchCriteria { get; private set; }

        public string RequiredArrayInstrument { get; set; }

        public virtual string UniqName => Name;

        /// <summary>
        /// Reads the attributes off an instrument type; they are filled for a type of instrument. A null type changes nothing.
        /// </summary>
        public void Initialize(Type instrumentType)
        {
            if (instrumentType != null)
            {
                Name = DisplayName = instrumentType.Name;
                SupportedSearchCriteria = (SupportedSearchCriteriaAttribute)Attribute.GetCustomAttribute(instrumentType, typeof(SupportedSearchCriteriaAttribute));
                AttributesFilled = typeof(InstrumentCore).IsAssignableFrom(instrumentType);
            }
        }
    }

    public interface IInstrumentCore
    {
        string Name { get; }

        Rectangle Position { get; }

        IInstrumentAttributes InstrumentAttributes { get; }

        IInstrumentList Childs { get; }
    }

    public interface IGroupInstrumentCore
    {
    }

    [Serializable]
    public class InstrumentCore : IInstrumentCore
    {
        public string Name { get; set; }

        public Rectangle Position { get; set; }

        public IInstrumentAttributes InstrumentAttributes { get; set; }

        public InstrumentCore Parent { get; set; }

        public InstrumentList Childs { get; } = new InstrumentList();

        IInstrumentList IInstrumentCore.Childs => Childs;

        public bool NeedNewNameBeforeEventCreation { get; set; }

        public void Invalidate()
        {
        }

        /// <summary>
        /// Writes (or with load reads) the instrument's own properties beyond its serialized state; the stand-in's instruments have none.
        /// </summary>
        public void DoPropExchange(ref MultiAccessStream stream, bool load)
        {
        }
    }

    [Serializable]
    public class GroupInstrumentCore : InstrumentCore, IGroupInstrumentCore
    {
    }

    public static class SerializationInfoExtensions
    {
        public static T GetValue<T>(this SerializationInfo info, string name)
        {
            return (T)info.GetValue(name, typeof(T));
        }

        public static bool TryGetValue(this SerializationInfo info, string name, Type type, out object value)
        {
            foreach (SerializationEntry entry in info)
            {
                if (entry.Name == name)
                {
                    value = info.GetValue(name, type);
                    return true;
                }
            }
            value = null;
            return false;
        }

        public static bool TryGetValue<T>(this SerializationInfo info, string name, out T value)
        {
            bool found = info.TryGetValue(name, typeof(T), out object entryValue);
            value = found ? (T)entryValue : default;
            return found;
        }
    }
}

namespace torneTec.Visualization.Instruments
{
    public static class IconHelper
    {
        public static Dictionary<Type, Icon> IconMap { get; } = new Dictionary<Type, Icon>();
    }

    public interface IInstrumentIcon
    {
        Icon Icon { get; }
    }

    public interface IConnectableInstrument
    {
        bool IsConnectionAssignmentEnabled();

        IEnumerable<object> GetConnectionAssignments();
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class VariableCharacteristicAttribute : Attribute
    {
        public VariableCharacteristicAttribute(params VaVariableCharacteristicsConstants[] variableCharacteristics)
        {
            VariableCharacteristics = variableCharacteristics;
        }

        public VaVariableCharacteristicsConstants[] VariableCharacteristics { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class SupportedMainVariableAttribute : Attribute
    {
        public SupportedMainVariableAttribute(params VaVariableCharacteristicsConstants[] variableCharacteristics)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class SupportedDataTypeAttribute : Attribute
    {
        public SupportedDataTypeAttribute(params BaseType[] supportedTypes)
        {
            SupportedTypes = supportedTypes;
        }

        public BaseType[] SupportedTypes { get; }
    }

    public static class InstrumentListExtensions
    {
        /// <summary>
        /// Gets the rectangle that bounds all instruments of the list.
        /// </summary>
        public static Rectangle GetPosition(this IEnumerable<InstrumentCore> instruments)
        {
            Rectangle? bounds = null;
            foreach (var instrument in instruments)
            {
                bounds = bounds.HasValue ? Rectangle.Union(bounds.Value, instrument.Position) : instrument.Position;
            }
            return bounds ?? Rectangle.Empty;
        }

        /// <summary>
        /// Moves and scales the instruments of the list from the old bounding rectangle into the new one.
        /// </summary>
        public static void SetPosition(this IEnumerable<InstrumentCore> instruments, Rectangle oldPosition, Rectangle newPosition)
        {
            foreach (var instrument in instruments)
            {
                var position = instrument.Position;
                instrument.Position = new Rectangle(
                    newPosition.X + Scale(position.X - oldPosition.X, newPosition.Width, oldPosition.Width),
                    newPosition.Y + Scale(position.Y - oldPosition.Y, newPosition.Height, oldPosition.Height),
                    Scale(position.Width, newPosition.Width, oldPosition.Width),
                    Scale(position.Height, newPosition.Height, oldPosition.Height));
            }
        }

        private static int Scale(int value, int newSize, int oldSize)
        {
            return oldSize == 0 ? value : value * newSize / oldSize;
        }
    }
}

namespace torneTec.Visualization.Searching
{
    [System.Runtime.InteropServices.Guid("9C3A7E21-6B4D-4F0A-8E5C-1D2B3A4F5E60")]
    public interface ISearchCriteriaManager
    {
    }

    public interface IRegisterSearchCriterion
    {
        void RegisterSearchCriterion(Type searchCriterionType);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class SupportedSearchCriteriaAttribute : Attribute
    {
        public SupportedSearchCriteriaAttribute(params Type[] supportedSearchCriterionTypes)
        {
            SupportedSearchCriterionTypes = supportedSearchCriterionTypes;
        }

        public Type[] SupportedSearchCriterionTypes { get; }
    }
}

namespace torneTec.Common.DataTypes
{
    public enum BaseType
    {
        Boolean,
        Int32,
        Float64
    }
}

namespace torneTec.Common.VariableAccessLib
{
    public enum VaVariableCharacteristicsConstants
    {
        VA_VARIABLE_IS_READABLE,
        VA_VARIABLE_IS_WRITEABLE,
        VA_IDENTIFIER_CONTAINS_INDEX,
        VA_EXPLICIT_VARIABLE_INITIAL_VALUE_READ_ACCESS,
        VA_EXPLICIT_VARIABLE_STIMULUS_IN_VISIBLE,
        VA_EXPLICIT_VARIABLE_STIMULUS_OUT_VISIBLE
    }
}
