/*
 * Tests PinHelper against the stub IOFactory: each test builds pins from Script's parameters by
 * name, then finds the containers the factory recorded under that name. A plain parameter becomes
 * an input holding its default value, while out and ref parameters become outputs. An ISpread
 * parameter gets a second "Name Bin Size" container one order above it, and Key tells apart
 * overloads that differ only in type or direction.
 */
using System.Linq;
using VVVV.PluginInterfaces.V2;
using Xunit;

namespace VVVV.Nodes.Scripter.Tests
{
    public class PinHelperTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test starts with an empty factory.
        /// Container relies on this, because Single throws on a repeated name.
        /// </summary>
        private IOFactory FIOFactory = new IOFactory();

        public static void Script(out double Output, ref int Count, ISpread<double> Values, out ISpread<double> Results, double Input = 3)
        {
            Output = 0;
            Results = Values;
        }

        public static void Keys(double x) { }
        public static void Keys(out double x) { x = 0; }
        public static void Keys(int x) { }

        private PinHelper CreatePin(string name, int order)
        {
            var pin = new PinHelper(typeof(PinHelperTests).GetMethod("Script").GetParameters().Single(p => p.Name == name));
            pin.CreatePin(FIOFactory, order);
            return pin;
        }

        private IOContainer Container(string name)
        {
            return FIOFactory.Containers.Single(c => c.Attribute.Name == name);
        }

        [Fact]
        public void ParametersBecomeInputAndOutputPins()
        {
            CreatePin("Input", 0);
            CreatePin("Output", 2);
            CreatePin("Count", 4);

            Assert.IsType<InputAttribute>(Container("Input").Attribute);
            // The default 3 is converted to the double slice type, giving 3.0.
            Assert.Equal(3.0, ((ISpread<double>)Container("Input").RawIOObject)[0]);
            Assert.IsType<OutputAttribute>(Container("Output").Attribute);
            Assert.IsType<OutputAttribute>(Container("Count").Attribute);

            var keys = typeof(PinHelperTests).GetMethods().Where(m => m.Name == "Keys")
                .Select(m => new PinHelper(m.GetParameters()[0]).Key);
            // The three Keys overloads share the parameter name x and differ only in type or
            // direction, so three distinct keys show that Key includes both.
            Assert.Equal(3, keys.Distinct().Count());
        }

        [Fact]
        public void SpreadParametersGetBinSizePinsThatMoveAndDisposeWithThem()
        {
            var values = CreatePin("Values", 4);
            CreatePin("Results", 6);

            Assert.IsType<InputAttribute>(Container("Values Bin Size").Attribute);
            // A pin at order 4 puts its bin size pin at 5, and SetOrder(10) below moves it to 11.
            Assert.Equal(5, Container("Values Bin Size").Order);
            Assert.IsType<OutputAttribute>(Container("Results Bin Size").Attribute);
            Assert.Equal(7, Container("Results Bin Size").Order);

            values.SetOrder(10);
            Assert.Equal(10, Container("Values").Order);
            Assert.Equal(11, Container("Values Bin Size").Order);

            values.Dispose();
            Assert.True(Container("Values").IsDisposed);
            Assert.True(Container("Values Bin Size").IsDisposed);
        }
    }
}
