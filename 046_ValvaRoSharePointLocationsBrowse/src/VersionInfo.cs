using System.Reflection;

[assembly: AssemblyVersion("1.0.9780.37897")]
[assembly: AssemblyFileVersion("1.0.9780.37897")]
[assembly: AssemblyDescription("Host Retail")]
[assembly: AssemblyProduct("Alchemy ValvaRo")]
[assembly: AssemblyCompany("PELLENEX")]
[assembly: AssemblyTrademark("PELLENEX")]
[assembly: AssemblyCulture("")]
