using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("ZaltaNix.Tests")]
