using System.Reflection;
using ClickController;

// Receiver licence files name the hub version they cover (ReceiverFileLicense compares this assembly's major).
[assembly: AssemblyVersion(ClickHubVersion.Version)]
