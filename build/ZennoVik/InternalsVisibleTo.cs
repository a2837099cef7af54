// Lets the test assembly (tests/Tests.csproj, assembly ZennoVik.Tests) reach the game's internal classes.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("ZennoVik.Tests")]
