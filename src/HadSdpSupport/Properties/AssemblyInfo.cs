using System.Reflection;
using System.Runtime.CompilerServices;

//
// General Information about an assembly is controlled through the following 
// set of attributes. Change these attribute values to modify the information
// associated with an assembly.
//
[assembly: AssemblyTitle("HadSdpSupport")]
[assembly: AssemblyDescription("DortaTor Inc.")]
[assembly: AssemblyCompany("DortaTor Inc.")]
[assembly: AssemblyProduct("HadSdpSupport")]
[assembly: AssemblyCopyright("Copyright © 2008-2020")]
[assembly: AssemblyTrademark("")]
[assembly: AssemblyCulture("")]

//
// Version information for an assembly consists of the following four values:
//
//      Major Version
//      Minor Version 
//      Build Number
//      Revision
//
[assembly: AssemblyVersion("1.3.120.58")]
[assembly: AssemblyFileVersion("1.3.120.58")]

[assembly: InternalsVisibleToAttribute("SdpSupport")]
