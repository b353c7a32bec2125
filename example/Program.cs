using System;

// Does the CAD host's part: creates the plug-in's class by its name and calls its four methods.
class Program {
    static void Main() {
        Type subassemblyType = Type.GetType("Subassembly.Bordstein_rechteckig_mit_Rinnsteinen, Subassembly", true);
        object subassembly = Activator.CreateInstance(subassemblyType);
        foreach (string method in new[] { "GetLogicalNames", "GetInputParameters", "GetOutputParameters", "Draw" })
            subassemblyType.GetMethod(method).Invoke(subassembly, null);
    }
}
