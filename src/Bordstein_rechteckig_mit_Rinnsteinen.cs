using System;
namespace Subassembly {
    internal class Bordstein_rechteckig_mit_Rinnsteinen {
        # region Create proxy class at runtime

        // the proxy class instance
        static object _subassemblyProxy = null;

        // methods in proxy class
        static System.Reflection.MethodInfo _DrawMethod = null;
        /// <summary>
        /// Each field stays null if InitializeMethods fails or the DLL is never loaded.
        /// </summary>
        static System.Reflection.MethodInfo _GetLogicalNamesMethod = null;
        static System.Reflection.MethodInfo _GetInputParametersMethod = null;
        static System.Reflection.MethodInfo _GetOutputParametersMethod = null;

        /// <summary>
        /// Runs once per AppDomain before first use; an exception here surfaces as
        /// TypeInitializationException and leaves the type unusable for the process.
        /// </summary>
        static Bordstein_rechteckig_mit_Rinnsteinen() {
            // The proxy DLL is looked for next to this assembly, but the template is looked for
            // next to the host executable, so the two paths can differ.
            string srcDLLLocation = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            string tplFileLocation = System.IO.Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath);

            string proxyDLLFile = System.IO.Path.Combine(srcDLLLocation, @"8e234ec821014bd885dd613a37dc1c97_Proxy.dll");
            string proxyDLLTpl = System.IO.Path.Combine(tplFileLocation, @"ProxyDllTemplate.tpl");

            bool proxyDLLInvalid = false;

            if (!System.IO.File.Exists(proxyDLLFile))   // if the output Dll doesn't exist
                proxyDLLInvalid = true;
            else {                                      // check if the template has been updated
                if (System.IO.File.Exists(proxyDLLTpl)) {
                    DateTime dllDate = System.IO.File.GetLastWriteTime(proxyDLLFile);
                    DateTime tplDate = System.IO.File.GetLastWriteTime(proxyDLLTpl);
                    // Strict comparison: equal timestamps keep the existing DLL.
                    if (dllDate < tplDate)              // the template has been updated since last proxy Dll generation time
                        proxyDLLInvalid = true;
                }
            }

            // Reached when the DLL is missing or older than the template; a missing DLL with a
            // missing template makes ReadAllText throw inside the static constructor.
            if (proxyDLLInvalid) {                      // need to regenerate proxy Dll
                // read in template file
                string tplFileContents = System.IO.File.ReadAllText(proxyDLLTpl);

                // replace constants in template
                string proxyDLLCode = tplFileContents.Replace(@"%SubassemblyClassName_Proxy%", "Bordstein_rechteckig_mit_Rinnsteinen");
                proxyDLLCode = proxyDLLCode.Replace(@"%XamlFileName_Proxy%", @"8e234ec821014bd885dd613a37dc1c97");
                proxyDLLCode = proxyDLLCode.Replace(@"%Version_Proxy%", @"10.5.604.0");
    
                //  Compile proxy dll
                string[] assembliesReferenced = { "System.Windows.Forms.dll", "Microsoft.CSharp.dll", "System.dll" };

                // generate proxy Dll
                if (System.IO.File.Exists(proxyDLLFile)) // if the output Dll existed, delete
                    System.IO.File.Delete(proxyDLLFile);
                // Throws ApplicationException on compile errors after the old DLL was already
                // deleted, so a failed build leaves no proxy file.
                CompileCodes(proxyDLLCode, assembliesReferenced, proxyDLLFile);
            }

            // Also runs when the DLL is present and up to date or has no template beside it,
            // loading the existing file unchanged.
            InitializeMethods(proxyDLLFile);
        }

        private static void InitializeMethods(string dllFile) {
            try {
                System.Reflection.Assembly curAssembly = System.Reflection.Assembly.LoadFrom(dllFile);
                // The proxy type is fetched by its full namespace name with throwOnError true, so
                // a renamed class in the template lands in the catch below.
                Type classType = curAssembly.GetType("Autodesk.SubassemblyComposer.CivilRuntime." + "Bordstein_rechteckig_mit_Rinnsteinen", true);

                _DrawMethod = classType.GetMethod("Draw");
                _GetLogicalNamesMethod = classType.GetMethod("GetLogicalNames");
                _GetInputParametersMethod = classType.GetMethod("GetInputParameters");
                _GetOutputParametersMethod = classType.GetMethod("GetOutputParameters");

                _subassemblyProxy = Activator.CreateInstance(classType);
            }
            catch (Exception ex) {
                // Failures are printed to debug output and passed on, so the static constructor
                // fails with their cause.
                System.Diagnostics.Debug.Print("Error getting subassembly proxy methods: " + ex.Message + ex.StackTrace);
                throw;
            }
        }

        // compile the given source code into a Dll
        static void CompileCodes(string sourceCodes, string[] assembliesReferenced, string outputDLLPath) {
            // The true argument includes debug information, so a symbol file is written beside
            // outputDLLPath.
            System.CodeDom.Compiler.CompilerParameters compilerParams = new System.CodeDom.Compiler.CompilerParameters(assembliesReferenced, outputDLLPath, true);
            compilerParams.GenerateExecutable = false;

            using (Microsoft.CSharp.CSharpCodeProvider compiler = new Microsoft.CSharp.CSharpCodeProvider()) {
                var compilerResult = compiler.CompileAssemblyFromSource(compilerParams, sourceCodes);
                if (compilerResult.Errors.HasErrors) {
                    throw new ApplicationException("Failed to compile assembly from source!" + string.Join(Environment.NewLine, System.Linq.Enumerable.Cast<System.CodeDom.Compiler.CompilerError>(compilerResult.Errors)));
                }
            }
        }

        #endregion

        #region subassembly methods on proxy instance

        /// <summary>
        /// The main draw method for the subassembly
        /// </summary>
        public void Draw() {
            // Every instance forwards to one shared static proxy object, so state inside it is
            // shared across all instances.
            _DrawMethod.Invoke(_subassemblyProxy, new object[] { });
        }

        /// <summary>
        /// Get all logical names in this subassembly
        /// </summary>
        public void GetLogicalNames() {
            _GetLogicalNamesMethod.Invoke(_subassemblyProxy, new object[] { });
        }

        /// <summary>
        /// Get the output parameters for this subassembly
        /// </summary>
        public void GetOutputParameters() {
            _GetOutputParametersMethod.Invoke(_subassemblyProxy, new object[] { });
        }

        /// <summary>
        /// Get the input parameters for this subassembly
        /// </summary>
        public void GetInputParameters() {
            _GetInputParametersMethod.Invoke(_subassemblyProxy, new object[] { });
        }

        #endregion
    }
}
