using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

// The product's details that AssemblyInfo reads; the Guid names the single-instance mutex.
[assembly: AssemblyTitle("GalneLio")]
[assembly: AssemblyProduct("GalneLio")]
[assembly: AssemblyCompany("Jalterio")]
[assembly: AssemblyCopyright("Copyright © Jalterio 2026")]
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: AssemblyFileVersion("1.0.0.0")]
[assembly: ComVisible(false)]
[assembly: Guid("5b0d6c52-4f0e-4d8a-9d3e-2f6f1c7a9b41")]
[assembly: InternalsVisibleTo("Tests")]
