using System.Runtime.CompilerServices;

// The programmer core's RPC layer is internal; the tests drive it over its own local transports.
[assembly: InternalsVisibleTo("ProFit.Tests")]
