using System.Runtime.CompilerServices;

// The licence checks are internal; the hub parts that make them use this one assembly.
[assembly: InternalsVisibleTo("ClickController")]
[assembly: InternalsVisibleTo("SatelliteConnectionManager")]
