using System;
using System.CodeDom.Compiler;
using System.IO;
using System.Linq;
using VVVV.PluginInterfaces.V2;
using VVVV.PluginInterfaces.V2.NonGeneric;

namespace VVVV.Nodes.Scripter.Example
{
    /// <summary>
    /// Does the host's part for one Scripter node: hands its "Source" a method, sets the input
    /// slices, calls Evaluate and prints the output slices. Needs WPF, as the node holds the editor.
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main()
        {
            // The host's folder: a script is compiled against the libraries in its lib\core; the
            // stand-in gives VVVV.PluginInterfaces, the others are left empty.
            string exePath = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\', '/');
            string core = Path.Combine(exePath, "lib", "core");
            Directory.CreateDirectory(core);
            File.Copy(typeof(Host).Assembly.Location, Path.Combine(core, "VVVV.PluginInterfaces.dll"), true);
            foreach (var name in new[] { "VVVV.Utils", "VVVV.Utils3rdParty", "SlimDX", "VVVV.Core", "VVVV.Hosting", "System.ComponentModel.Composition.CodePlex" })
                CodeDomProvider.CreateProvider("C#").CompileAssemblyFromSource(new CompilerParameters { OutputAssembly = Path.Combine(core, name + ".dll") }, "");

            var host = new Host("/1/2", exePath);
            var node = new ScripterNode(host, host.IOFactory, host, host, host);

            Pin(host, "Source")[0] = "public static void Evaluate(double Input, out double Output, double Gain = 10)" + Environment.NewLine +
                "{" + Environment.NewLine + "\tOutput = Input * Gain;" + Environment.NewLine + "}";
            node.Evaluate(1);

            var input = Pin(host, "Input");
            input.SliceCount = 3;
            for (int i = 0; i < 3; i++)
                input[i] = (double)i;
            node.Evaluate(3);

            var output = Pin(host, "Output");
            for (int i = 0; i < output.SliceCount; i++)
                Console.WriteLine("Output[" + i + "] = " + output[i]);
        }

        static ISpread Pin(Host host, string name)
        {
            return (ISpread)host.IOFactory.Containers.Last(c => c.Attribute.Name == name && !c.IsDisposed).RawIOObject;
        }
    }
}
