// Plain stand-in for the host's plugin interfaces (the host program is not rebuilt), built as the
// assembly VVVV.PluginInterfaces so that a compiled script and the node share its types. It holds
// the members the node's files call; Host.cs is the host's side.
using System;

namespace VVVV.PluginInterfaces.V2
{
    public class PluginInfoAttribute : Attribute
    {
        public string Name { get; set; }
        public string Category { get; set; }
    }

    public interface IPluginEvaluate
    {
        void Evaluate(int SpreadMax);
    }

    public interface IPluginHost2
    {
        void GetNodePath(bool useDescriptiveNames, out string path);
    }

    public interface INode2 { }

    public enum ComponentMode { Hidden, InABox, InAWindow }

    public interface IHDEHost
    {
        string ExePath { get; }
        void SetComponentMode(INode2 node, ComponentMode componentMode);
    }

    public abstract class IOAttribute : Attribute
    {
        protected IOAttribute(string name)
        {
            Name = name;
            DefaultString = string.Empty;
        }

        public string Name { get; private set; }
        public int Order { get; set; }
        public double DefaultValue { get; set; }
        public string DefaultString { get; set; }
        public bool DefaultBoolean { get; set; }
    }

    public class InputAttribute : IOAttribute
    {
        public InputAttribute(string name) : base(name) { }
    }

    public class OutputAttribute : IOAttribute
    {
        public OutputAttribute(string name) : base(name) { }
    }

    public class ConfigAttribute : IOAttribute
    {
        public ConfigAttribute(string name) : base(name) { }
    }

    public interface ISpread<T>
    {
        T this[int index] { get; set; }
        int SliceCount { get; set; }
    }

    public interface IDiffSpread<T> : ISpread<T>
    {
        bool IsChanged { get; }
    }

    public interface IPluginIO
    {
        int Order { get; set; }
    }

    public interface IIOContainer : IDisposable
    {
        object RawIOObject { get; }
        IPluginIO GetPluginIO();
    }

    public class IOBuildContext
    {
        /// <summary>
        /// The subscribe flag is dropped in this stub; the host's IOBuildContext keeps it as
        /// SubscribeToIOEvents.
        /// </summary>
        public static IOBuildContext Create(Type ioType, IOAttribute ioAttribute, bool subscribe)
        {
            return new IOBuildContext { IOType = ioType, IOAttribute = ioAttribute };
        }

        public Type IOType { get; private set; }
        public IOAttribute IOAttribute { get; private set; }
        public IIOContainer BinSizeIOContainer { get; set; }
    }

    public interface IIOFactory
    {
        IIOContainer CreateIOContainer(IOBuildContext context);
        IIOContainer CreateIOContainer(Type ioType, IOAttribute attribute, bool subscribe);
    }
}

namespace VVVV.PluginInterfaces.V2.NonGeneric
{
    public interface ISpread
    {
        object this[int index] { get; set; }
        int SliceCount { get; set; }
    }
}

namespace VVVV.Utils.Streams
{
    public interface IInStream<T> { }

    public interface IOutStream<T> { }
}

namespace VVVV.Core.Logging
{
    public enum LogType { Debug, Message, Warning, Error }

    public interface ILogger
    {
        void Log(LogType logType, string message);
    }
}
