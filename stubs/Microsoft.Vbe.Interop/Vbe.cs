// Stands in for Microsoft.Vbe.Interop, the COM interop of the VBA editor (VBE), which needs an
// installed Office. There is no VBA engine here: a workbook's VBA project only keeps the modules and
// code lines it is given, so that the callers run up to the point where a macro would be run.
using System;
using System.Collections.Generic;

namespace Microsoft.Vbe.Interop
{
    public enum vbext_ComponentType
    {
        vbext_ct_StdModule = 1
    }

    /// <summary>The VBA project of one workbook.</summary>
    public class VBProject
    {
        public VBComponents VBComponents { get; } = new VBComponents();
    }

    public class VBComponents
    {
        private readonly List<VBComponent> components = new List<VBComponent>();

        /// <summary>Adds a standard module named Module1, Module2, … in order of creation.</summary>
        public VBComponent Add(vbext_ComponentType ComponentType)
        {
            VBComponent component = new VBComponent { Name = "Module" + (components.Count + 1) };
            components.Add(component);
            return component;
        }
    }

    public class VBComponent
    {
        public string Name { get; set; }
        public CodeModule CodeModule { get; } = new CodeModule();
    }

    /// <summary>The code lines of one module.</summary>
    public class CodeModule
    {
        private readonly List<string> lines = new List<string>();

        public int CountOfLines => lines.Count;

        /// <summary>Inserts the code's lines before line Line (1-based); past the end they are appended.</summary>
        public void InsertLines(int Line, string Code)
        {
            string[] newLines = Code.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n');
            lines.InsertRange(Math.Max(0, Math.Min(Line - 1, lines.Count)), newLines);
        }
    }
}
