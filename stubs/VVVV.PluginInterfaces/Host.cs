// The host's side of the stand-in (the host program is not rebuilt): the node path, the host's
// folder, the component mode last set, a log on the console, and an IIOFactory whose pins are
// list-backed spreads.
using System;
using System.Collections.Generic;
using VVVV.Core.Logging;
using VVVV.PluginInterfaces.V2.NonGeneric;
using VVVV.Utils.Streams;

namespace VVVV.PluginInterfaces.V2
{
    public class Host : IPluginHost2, IHDEHost, INode2, ILogger
    {
        public Host(string nodePath, string exePath)
        {
            NodePath = nodePath;
            ExePath = exePath;
            IOFactory = new IOFactory();
        }

        public string NodePath { get; private set; }
        public string ExePath { get; private set; }
        public ComponentMode ComponentMode { get; private set; }
        public IOFactory IOFactory { get; private set; }

        public void GetNodePath(bool useDescriptiveNames, out string path)
        {
            path = NodePath;
        }

        /// <summary>
        /// This stub only records the mode and ignores the node, whereas the host moves the node's
        /// window into that mode.
        /// </summary>
        public void SetComponentMode(INode2 node, ComponentMode componentMode)
        {
            ComponentMode = componentMode;
        }

        public void Log(LogType logType, string message)
        {
            Console.WriteLine(logType + ": " + message);
        }
    }

    /// <summary>
    /// Makes every pin a spread of the type's first generic argument, with one slice holding the
    /// attribute's default; keeps each container it made.
    /// </summary>
    public class IOFactory : IIOFactory
    {
        public IOFactory()
        {
            Containers = new List<IOContainer>();
        }

        public List<IOContainer> Containers { get; private set; }

        public IIOContainer CreateIOContainer(IOBuildContext context)
        {
            return CreateIOContainer(context.IOType, context.IOAttribute, true);
        }

        public IIOContainer CreateIOContainer(Type ioType, IOAttribute attribute, bool subscribe)
        {
            var container = new IOContainer(attribute, CreateSpread(ioType.GetGenericArguments()[0], attribute));
            Containers.Add(container);
            return container;
        }

        private static ISpread CreateSpread(Type sliceType, IOAttribute attribute)
        {
            Func<object> createSlice = () => CreateSlice(sliceType, attribute);
            var spread = (ISpread)Activator.CreateInstance(typeof(Spread<>).MakeGenericType(sliceType), createSlice);
            spread.SliceCount = 1;
            return spread;
        }

        private static object CreateSlice(Type sliceType, IOAttribute attribute)
        {
            if (sliceType == typeof(string))
                return attribute.DefaultString;
            if (sliceType == typeof(bool))
                return attribute.DefaultBoolean;
            if (sliceType.IsPrimitive)
                return Convert.ChangeType(attribute.DefaultValue, sliceType);
            if (sliceType.IsGenericType && sliceType.GetGenericTypeDefinition() == typeof(ISpread<>))
                return CreateSpread(sliceType.GetGenericArguments()[0], attribute);
            return sliceType.IsValueType ? Activator.CreateInstance(sliceType) : null;
        }
    }

    public class IOContainer : IIOContainer, IPluginIO
    {
        public IOContainer(IOAttribute attribute, object rawIOObject)
        {
            Attribute = attribute;
            Order = attribute.Order;
            RawIOObject = rawIOObject;
        }

        public IOAttribute Attribute { get; private set; }
        public object RawIOObject { get; private set; }
        public int Order { get; set; }
        public bool IsDisposed { get; private set; }

        public IPluginIO GetPluginIO()
        {
            return this;
        }

        public void Dispose()
        {
            IsDisposed = true;
        }
    }

    /// <summary>
    /// A list of slices; an index wraps around the slice count, as the host's spreads do.
    /// </summary>
    public class Spread<T> : IDiffSpread<T>, ISpread, IInStream<T>, IOutStream<T>
    {
        private List<T> FSlices = new List<T>();
        private Func<object> FCreateSlice;

        public Spread(Func<object> createSlice)
        {
            FCreateSlice = createSlice;
        }

        /// <summary>
        /// This turns true on the first slice write and is never reset in this stub, whereas the
        /// host's diff spreads report only changes since the last frame.
        /// </summary>
        public bool IsChanged { get; private set; }

        public int SliceCount
        {
            get { return FSlices.Count; }
            set
            {
                while (FSlices.Count < value)
                    FSlices.Add((T)FCreateSlice());
                FSlices.RemoveRange(value, FSlices.Count - value);
            }
        }

        public T this[int index]
        {
            get { return FSlices[Wrap(index)]; }
            set
            {
                FSlices[Wrap(index)] = value;
                IsChanged = true;
            }
        }

        object ISpread.this[int index]
        {
            get { return this[index]; }
            set { this[index] = (T)value; }
        }

        private int Wrap(int index)
        {
            return (index % FSlices.Count + FSlices.Count) % FSlices.Count;
        }
    }
}
