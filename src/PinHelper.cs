/*
 * Turns one parameter of a compiled method into a vvvv pin. The constructor reads the direction,
 * element type, name and optional default from the ParameterInfo and forms Key. CreatePin has to
 * run before Spread, SetOrder or Dispose use the containers. It builds an ISpread<T> input or
 * output through the IIOFactory, plus an int bin size pin when T is itself an ISpread<>. Dispose
 * releases the containers CreatePin made.
 */
using System;
using System.Reflection;
using VVVV.PluginInterfaces.V2;
using VVVV.PluginInterfaces.V2.NonGeneric;
using VVVV.Utils.Streams;

namespace VVVV.Nodes.Scripter
{
    internal class PinHelper : IDisposable
    {
        #region fields

        IIOFactory FIOFactory;
        
        private string name;
        private Type dataType;
        private object defaultValue;

        private IOBuildContext context;
        private IIOContainer container;
        private IIOContainer binContainer;
        private bool isBinSized;

        #endregion fields
        
        #region properties

        internal bool IsOut 
        {
            get; private set;
        }

        internal string Key
        {
            get; private set;
        }

        internal ISpread Spread
        {
            get {return container.RawIOObject as ISpread;}
        }
        
        #endregion properties

        #region constructor

        internal PinHelper(ParameterInfo parameterInfo)
        {
            // Both out and ref parameters become outputs, because the type of a ref parameter is a
            // by-ref type.
            IsOut = parameterInfo.IsOut || parameterInfo.ParameterType.IsByRef;

            name = parameterInfo.Name;

            dataType = parameterInfo.ParameterType;
            // A by-ref type such as Double& is reduced to Double, so the pin carries
            // ISpread<double>.
            if (dataType.HasElementType)
                dataType = dataType.GetElementType();

            if (parameterInfo.IsOptional)
                defaultValue = parameterInfo.RawDefaultValue;
            
            // For example, an out double named x gives "OutSystem.Doublex".
            Key = ((IsOut) ? "Out" : "In") + dataType.ToString() + name;
            isBinSized = false;
        }
        
        #endregion constructor
        
        internal void CreatePin(IIOFactory ioFactory, int order)
        {
            FIOFactory = ioFactory;
            
            IOAttribute attribute;
            if (IsOut)
            {
                attribute = new OutputAttribute(name);
            }
            else
            {
                attribute = new InputAttribute(name);
                attribute = TrySetDefault(attribute as InputAttribute);
            }

            attribute.Order = order;

            Type spreadType = typeof(ISpread<>).MakeGenericType(new Type[] { dataType });
            
            context = IOBuildContext.Create(spreadType, attribute, true);

            // A parameter of type ISpread<float> gives a data pin of ISpread<ISpread<float>>. A
            // bin size pin is created first so the data container can be built with it.
            if (dataType.IsGenericType &&
                dataType.GetGenericTypeDefinition() == typeof(ISpread<>))
            {
                isBinSized = true;
                binContainer = CreateBinSizePin(attribute);
                context.BinSizeIOContainer = binContainer;
            }
            
            container = FIOFactory.CreateIOContainer(context);
        }

        private IIOContainer CreateBinSizePin(IOAttribute pinAttribute)
        {
            IOAttribute attribute;
            Type streamType;

            if (pinAttribute is InputAttribute)
            {
                attribute = new InputAttribute(pinAttribute.Name + " Bin Size");
                streamType = typeof(IInStream<int>);
            }
            else
            {
                attribute = new OutputAttribute(pinAttribute.Name + " Bin Size");
                streamType = typeof(IOutStream<int>);
            }

            // The bin size pin defaults to -1 and sits directly after its data pin. For example, a
            // data pin at order 3 gives a bin size pin at order 4.
            attribute.DefaultValue = -1;
            attribute.Order = pinAttribute.Order + 1;

            return FIOFactory.CreateIOContainer(streamType, attribute, true);
        }
        
        public void Dispose()
        {
            if (container != null)
                container.Dispose();

            // binContainer exists only for bin-sized pins, so the flag guards its disposal.
            if (isBinSized)
                binContainer.Dispose();
        }

        public void SetOrder(int order)
        {
            // The data pin moves to order; for a bin-sized pin its bin size pin follows at order + 1.
            container.GetPluginIO().Order = order;
            if (isBinSized)
                binContainer.GetPluginIO().Order = order + 1;
        }
        
        private InputAttribute TrySetDefault(InputAttribute attr)
        {
            // Defaults are set only for string, bool, int, uint, float and double. Every numeric
            // type goes to DefaultValue as a double, so an optional int 5 becomes 5.0. A null
            // default or any other type leaves the attribute unchanged.
            if (defaultValue != null)
            {
                if (dataType == typeof(string))     {attr.DefaultString  = defaultValue.ToString();                      return attr;}
                if (dataType == typeof(bool))       {attr.DefaultBoolean = Convert.ToBoolean(defaultValue);              return attr;}
                if (dataType == typeof(int))        {attr.DefaultValue   = Convert.ToDouble(defaultValue);               return attr;}
                if (dataType == typeof(uint))       {attr.DefaultValue   = Convert.ToDouble(defaultValue);               return attr;}
                if (dataType == typeof(float))      {attr.DefaultValue   = Convert.ToDouble(defaultValue);               return attr;}
                if (dataType == typeof(double))     {attr.DefaultValue   = Convert.ToDouble(defaultValue);               return attr;}
            }
            return attr;
        }
    }
}
