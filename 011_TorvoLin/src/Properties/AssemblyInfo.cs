using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo( "TorvoLin.Tests" )]
