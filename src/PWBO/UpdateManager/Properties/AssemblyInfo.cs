using System.Reflection;
using System.Runtime.CompilerServices;
using QuaneVel;

[assembly: AssemblyTitle("PWBO.UpdateManager")]
[assembly: AssemblyCompany(PWVersion.CCOMPANY)]
[assembly: AssemblyProduct(PWVersion.CPRODUCT)]
[assembly: AssemblyCopyright(PWVersion.CCOPYRIGHT)]
[assembly: AssemblyVersion(PWVersion.CVERSION)]
[assembly: AssemblyFileVersion(PWVersion.CVERSION)]
[assembly: InternalsVisibleTo("PWUpdateInstaller")]
[assembly: InternalsVisibleTo("QuaneVel.Tests")]
