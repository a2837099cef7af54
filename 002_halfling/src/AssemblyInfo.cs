using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("ZennoVik.Tests")]
