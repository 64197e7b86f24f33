using System.Reflection;

[assembly: AssemblyVersion("2.5.1.2")]
