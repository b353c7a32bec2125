// Stand-in for the CAD host's proxy template: the plug-in fills in the three values and compiles
// this into its proxy DLL. Each method only prints its name and those values; nothing is drawn.
using System;

namespace Autodesk.SubassemblyComposer.CivilRuntime {
    public class %SubassemblyClassName_Proxy% {
        const string Values = " %SubassemblyClassName_Proxy% %XamlFileName_Proxy% %Version_Proxy%";

        public void Draw() { Console.WriteLine("Draw" + Values); }
        public void GetLogicalNames() { Console.WriteLine("GetLogicalNames" + Values); }
        public void GetInputParameters() { Console.WriteLine("GetInputParameters" + Values); }
        public void GetOutputParameters() { Console.WriteLine("GetOutputParameters" + Values); }
    }
}
