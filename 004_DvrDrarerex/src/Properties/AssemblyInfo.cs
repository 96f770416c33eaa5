using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("DvrDrivers.Tests")]
