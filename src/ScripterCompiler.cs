/*
 * Compiles C# source in memory and picks the method a scripter node runs. The constructor sets up
 * compiler parameters with a few framework references and creates a CodeDom C# provider. It also
 * creates a Roslyn-based provider when that provider's assembly is already loaded in the
 * AppDomain. AddVVVVAssemblies and AddAssembly add references, which take effect only if called
 * before Compile. Compile prefers the Roslyn provider; on success it sets Method, otherwise it
 * fills ErrorText.
 */
using System;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System.Reflection;
using Microsoft.CSharp;

namespace VVVV.Nodes.Scripter
{
    public class ScripterCompiler
    {
        /// <summary>
        /// Stays null unless the DotNetCompilerPlatform assembly is found among the loaded
        /// assemblies.
        /// </summary>
        private CSharpCodeProvider FRoslynCompiler;
        private CodeDomProvider FCompiler;
        private CompilerParameters FCompilerParams;
        /// <summary>
        /// Errors reads this field, so the field is null until Compile has run once.
        /// </summary>
        private CompilerResults FCompilerResults;
        
        private string FErrorText;
        private MethodInfo FMethod;
        private string FNodePath;
        
        
        #region properties
        
        internal CompilerErrorCollection Errors
        {
            get {return FCompilerResults.Errors;}
        }
        
        public string ErrorText
        {
            get {return FErrorText;}
        }
        
        public MethodInfo Method
        {
            get {return FMethod;}
        }
        
        #endregion
        
        #region constructor
        
        public ScripterCompiler(string nodePath)
        {
            FNodePath = nodePath;
            
            FErrorText = string.Empty;
            FMethod = null;
            
            FCompilerParams = new CompilerParameters();
            FCompilerParams.GenerateExecutable = false;
            // The result is a library built in memory, which Compile reads back through
            // CompiledAssembly.
            FCompilerParams.GenerateInMemory = true;
            FCompilerParams.ReferencedAssemblies.Add("System.Drawing.dll");
            FCompilerParams.ReferencedAssemblies.Add("System.Core.dll");
            FCompilerParams.ReferencedAssemblies.Add("System.Xml.dll");
            FCompilerParams.ReferencedAssemblies.Add("System.Xml.Linq.dll");
            
            FCompiler = CodeDomProvider.CreateProvider("C#", new Dictionary<string, string>() { { "CompilerVersion", "v4.0" } });

            // Only assemblies already loaded are scanned; nothing is loaded here. The first match
            // ends the search.
            foreach (Assembly assem in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (assem.FullName.Contains("Microsoft.CodeDom.Providers.DotNetCompilerPlatform"))
                {
                    Type type = assem.GetType("Microsoft.CodeDom.Providers.DotNetCompilerPlatform.CSharpCodeProvider", false, false);
                    FRoslynCompiler = (CSharpCodeProvider)Activator.CreateInstance(type);
                    break;
                }
            }
        }
        
        #endregion
        
        public void AddVVVVAssemblies(string VVVVExePath)
        {
            // Each path is VVVVExePath joined with a backslash. For example, "dir" gives
            // "dir\lib\core\VVVV.Utils.dll".
            FCompilerParams.ReferencedAssemblies.Add(VVVVExePath + "\\lib\\core\\VVVV.PluginInterfaces.dll");
            FCompilerParams.ReferencedAssemblies.Add(VVVVExePath + "\\lib\\core\\VVVV.Utils.dll");
            FCompilerParams.ReferencedAssemblies.Add(VVVVExePath + "\\lib\\core\\VVVV.Utils3rdParty.dll");
            FCompilerParams.ReferencedAssemblies.Add(VVVVExePath + "\\lib\\core\\SlimDX.dll");
            FCompilerParams.ReferencedAssemblies.Add(VVVVExePath + "\\lib\\core\\VVVV.Core.dll");
            FCompilerParams.ReferencedAssemblies.Add(VVVVExePath + "\\lib\\core\\VVVV.Hosting.dll");
            FCompilerParams.ReferencedAssemblies.Add(VVVVExePath + "\\lib\\core\\System.ComponentModel.Composition.CodePlex.dll");
        }
        
        public void AddAssembly(string filename)
        {
            FCompilerParams.ReferencedAssemblies.Add(filename);
        }

        public bool Compile(string source, string className)
        {
            // compile assembly
            if (FRoslynCompiler != null)
                FCompilerResults = FRoslynCompiler.CompileAssemblyFromSource(FCompilerParams, source);
            else
                FCompilerResults = FCompiler.CompileAssemblyFromSource(FCompilerParams, source);
 
            // ErrorText is reset on every call so text from an earlier compile does not carry
            // over.
            FErrorText = string.Empty;
            // error detection
            if (FCompilerResults.Errors.HasErrors)
            {
                // Builds a heading such as "2 compile errors on scripter X:", counting errors but
                // not warnings, followed by one line for each error and warning.
                int errorCount = 0;
                foreach (CompilerError compileError in FCompilerResults.Errors)
                    if (!compileError.IsWarning)
                        errorCount++;
                // For example, one error and one warning give the heading "1 compile error on
                // scripter X:" with no "s", followed by two detail lines.
                FErrorText = string.Format("{0} compile error{1} on scripter {2}:", errorCount, (errorCount > 1) ? "s" : "", FNodePath);
                FErrorText += Environment.NewLine;
                foreach (CompilerError compileError in FCompilerResults.Errors)
                {
                    // Each line has the form "<ErrorNumber> on line <Line>: <ErrorText>", with
                    // warnings listed alongside errors.
                    FErrorText += string.Format("{0} on line {1}: {2}", compileError.ErrorNumber, compileError.Line, compileError.ErrorText) + Environment.NewLine;
                }
                return false;
            }

            // get the class object and find the method
            Type compiledClass = FCompilerResults.CompiledAssembly.GetType(className);
            // find method typed as expected
            MethodInfo method = null;
            // The first public static void method that reflection returns is taken; when
            // several qualify, which one wins depends on reflection order. With no class of
            // that name there is no method either.
            if (compiledClass != null)
                foreach (var curMethod in compiledClass.GetMethods())
                {
                    if (curMethod.IsPublic && curMethod.IsStatic && curMethod.ReturnType == typeof(void))
                    {
                        method = curMethod;
                        break;
                    }
                }
            
            // Method is only assigned on success; on failure it keeps whatever value it had
            // before.
            if (method != null)
            {
                FMethod = method;
                return true;
            }
            else
            {
                // Reached both when className is not found in the assembly and when the class has
                // no public static void method.
                FErrorText = string.Format("Compile error on node {0}: not public static method found", FNodePath);
                return false;
            }
        }
    }
}
