using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[assembly: AssemblyTitle("Rallevex.Utils")]
[assembly: AssemblyCompany("Sample Vendor")]
[assembly: AssemblyCopyright("Copyright 2008-2010, Sample Vendor")]
[assembly: AssemblyProduct("Rallevex.Utils")]
[assembly: CLSCompliant(true)]

[assembly: ComVisible(false)]

[assembly: AssemblyVersion("4.0.0.0")]
