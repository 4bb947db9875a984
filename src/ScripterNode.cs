/*
 * Makes a node of the method typed in the editor: the constructor wires the editor, compiler,
 * Source config pin and editor commands, then compiles once. Each successful Compile rebuilds
 * FPins as one pin per parameter, in parameter order, which is how Evaluate maps pins to argument
 * indexes. Evaluate compiles a Source that differs from the editor's method, then invokes the
 * method once per slice.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using System.Windows.Input;
using VVVV.Core.Logging;
using VVVV.PluginInterfaces.V2;

namespace VVVV.Nodes.Scripter
{
    /// <summary>
    /// The node: holds the editor, compiles the user's method on save, makes a pin of each of its
    /// parameters and calls it once a slice.
    /// </summary>
    [PluginInfo(Name = "Scripter", Category = "CSharp")]
    public class ScripterNode : UserControl, IPluginEvaluate
    {
        #region fields

        private IIOFactory FIOFactory;
        private IHDEHost FHDEHost;
        private INode2 FNode;
        private ILogger FLogger;

        private string FClassName;
        private ScripterEditor FEditor;
        private ScripterCompiler FCompiler;
        private IDiffSpread<string> FSource;
        private List<PinHelper> FPins = new List<PinHelper>();

        #endregion fields

        #region constructor

        [ImportingConstructor]
        public ScripterNode(IPluginHost2 pluginHost, IIOFactory ioFactory, IHDEHost hdeHost, INode2 node, ILogger logger)
        {
            FIOFactory = ioFactory;
            FHDEHost = hdeHost;
            FNode = node;
            FLogger = logger;

            string nodePath;
            pluginHost.GetNodePath(false, out nodePath);
            // \W turns every non-word character into an underscore, and the leading underscore
            // keeps the name a valid identifier when the path starts with a digit: "/1/2" gives
            // "__1_2".
            FClassName = "_" + Regex.Replace(nodePath, @"\W", "_");

            FEditor = new ScripterEditor(FClassName);
            FCompiler = new ScripterCompiler(nodePath);
            FCompiler.AddVVVVAssemblies(hdeHost.ExePath);
            // A new node's Source is its default method, so nothing is restored over it.
            var source = new ConfigAttribute("Source") { DefaultString = FEditor.MethodSource };
            FSource = (IDiffSpread<string>)ioFactory.CreateIOContainer(typeof(IDiffSpread<string>), source, true).RawIOObject;

            // Source is written before compiling, so Evaluate then finds Source equal to the
            // editor's method and does not load and compile it a second time.
            Bind("Save", delegate { FSource[0] = FEditor.MethodSource; Compile(); });
            Bind("InAWindow", delegate { FHDEHost.SetComponentMode(FNode, ComponentMode.InAWindow); });
            Bind("InABox", delegate { FHDEHost.SetComponentMode(FNode, ComponentMode.InABox); });
            Bind("Hidden", delegate { FHDEHost.SetComponentMode(FNode, ComponentMode.Hidden); });

            Controls.Add(new ElementHost { Dock = DockStyle.Fill, Child = FEditor.Editor });
            Compile();
        }

        private void Bind(string command, ExecutedRoutedEventHandler handler)
        {
            FEditor.CommandBindings.Add(new CommandBinding(FEditor.Commands[command], handler));
        }

        #endregion constructor

        /// <summary>
        /// On success the pins follow the method's parameters: a pin whose Key is there already is
        /// kept and reordered, a new one is created, and those left over are disposed. Orders step
        /// by two, so a bin size pin fits at order + 1.
        /// </summary>
        private void Compile()
        {
            FEditor.ClearErrors();
            if (!FCompiler.Compile(FEditor.Text, FClassName))
            {
                FEditor.SetErrors(FCompiler.Errors);
                FLogger.Log(LogType.Error, FCompiler.ErrorText);
                return;
            }

            var pins = new List<PinHelper>();
            // For Evaluate(double Input, out double Output, double Gain), the orders come out as
            // 0, 2 and 4.
            int order = 0;
            foreach (var parameter in FCompiler.Method.GetParameters())
            {
                var pin = new PinHelper(parameter);
                // A matched pin is removed from FPins, so the loop below disposes only the pins
                // that no parameter claimed. If two parameters had the same Key, the second would
                // get a new pin.
                var existing = FPins.FirstOrDefault(p => p.Key == pin.Key);
                if (existing != null)
                {
                    FPins.Remove(existing);
                    existing.SetOrder(order);
                    pin = existing;
                }
                else
                    pin.CreatePin(FIOFactory, order);
                pins.Add(pin);
                order += 2;
            }
            foreach (var pin in FPins)
                pin.Dispose();
            FPins = pins;
        }

        public void Evaluate(int SpreadMax)
        {
            if (FSource.IsChanged && FSource[0] != FEditor.MethodSource)
            {
                FEditor.MethodSource = FSource[0];
                Compile();
            }
            if (FCompiler.Method == null)
                return;

            // Only outputs are sized. A one-slice input, such as a defaulted Gain, is still read
            // at every slice index, and the spread's index wrapping gives its one value each time.
            foreach (var pin in FPins.Where(p => p.IsOut))
                pin.Spread.SliceCount = SpreadMax;

            var arguments = new object[FPins.Count];
            for (int slice = 0; slice < SpreadMax; slice++)
            {
                // Output slots are filled from the output spreads too, so a ref parameter starts
                // from the value its slice held after the previous Evaluate.
                for (int i = 0; i < arguments.Length; i++)
                    arguments[i] = FPins[i].Spread[slice];
                // Invoke writes out and ref values back into arguments, and the null target works
                // only for a static method. With inputs 0, 1, 2 and Gain 10, Output becomes 0, 10,
                // 20.
                FCompiler.Method.Invoke(null, arguments);
                for (int i = 0; i < arguments.Length; i++)
                    if (FPins[i].IsOut)
                        FPins[i].Spread[slice] = arguments[i];
            }
        }
    }
}
