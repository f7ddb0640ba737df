// Stand-in for Basler's pylon .NET SDK (Basler.Pylon); not the vendor's code.
// Camera parameters held in memory, addressed by the typed names of PLCamera, PLStream and PLChunkData.
namespace Basler.Pylon
{
    public enum IntegerValueCorrection { Nearest }

    public enum FloatValueCorrection { Nearest }

    public class ParameterName
    {
        public ParameterName(string name) => Name = name;

        public string Name { get; }
    }

    public class IntegerName(string name) : ParameterName(name);
    public class FloatName(string name) : ParameterName(name);
    public class BooleanName(string name) : ParameterName(name);
    public class EnumName(string name) : ParameterName(name);
    public class StringName(string name) : ParameterName(name);
    public class CommandName(string name) : ParameterName(name);

    public interface IParameter
    {
    }

    public interface IRawParameter : IParameter
    {
        void ReadRaw(long address, ref byte[] buffer, int offset, int length);
    }

    public class Parameter<T> : IParameter
    {
        protected readonly Dictionary<string, object> Values;
        protected readonly string Name;

        internal Parameter(Dictionary<string, object> values, string name)
        {
            Values = values;
            Name = name;
        }

        public bool IsReadable => Values.ContainsKey(Name);

        public T GetValue() => (T)Values[Name];

        public void SetValue(T value) => Values[Name] = value;

        /// <summary>
        /// Always stores the value and returns true, and the correction overloads ignore their
        /// argument; the real pylon method returns false when the parameter cannot be written.
        /// </summary>
        public bool TrySetValue(T value)
        {
            SetValue(value);
            return true;
        }
    }

    public sealed class IntegerParameter : Parameter<long>
    {
        internal IntegerParameter(Dictionary<string, object> values, string name) : base(values, name) { }

        public bool TrySetValue(long value, IntegerValueCorrection correction) => TrySetValue(value);

        /// <summary>
        /// Gives long.MaxValue unless a value is stored under the name plus "Max", unlike pylon,
        /// which reads the maximum from the device.
        /// </summary>
        public long GetMaximum() => Values.TryGetValue(Name + "Max", out var max) ? (long)max : long.MaxValue;
    }

    public sealed class FloatParameter : Parameter<double>
    {
        internal FloatParameter(Dictionary<string, object> values, string name) : base(values, name) { }

        public bool TrySetValue(double value, FloatValueCorrection correction) => TrySetValue(value);
    }

    public sealed class CommandParameter : IParameter
    {
        /// <summary>
        /// Does nothing, while a real command parameter sends the command to the camera.
        /// </summary>
        public void Execute() { }
    }

    /// <summary>
    /// The device's register port; reads from the camera's file at the current FileAccessOffset.
    /// </summary>
    internal sealed class RawParameter(Camera camera) : IRawParameter
    {
        public void ReadRaw(long address, ref byte[] buffer, int offset, int length)
        {
            var fileOffset = (int)camera.Parameters[PLCamera.FileAccessOffset].GetValue();
            Array.Copy(camera.UserData, fileOffset, buffer, offset, length);
        }
    }

    public sealed class ParameterCollection
    {
        private readonly Dictionary<string, object> _values;
        private readonly Camera _camera;

        internal ParameterCollection(Dictionary<string, object> values, Camera camera)
        {
            _values = values;
            _camera = camera;
        }

        public IntegerParameter this[IntegerName name] => new(_values, name.Name);
        public FloatParameter this[FloatName name] => new(_values, name.Name);
        public Parameter<bool> this[BooleanName name] => new(_values, name.Name);
        public Parameter<string> this[EnumName name] => new(_values, name.Name);
        public Parameter<string> this[StringName name] => new(_values, name.Name);
        public CommandParameter this[CommandName name] => new();
        public IParameter this[string name] => new RawParameter(_camera);
    }
}
