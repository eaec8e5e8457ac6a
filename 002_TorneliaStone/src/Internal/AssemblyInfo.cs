using System.Runtime.CompilerServices;

// The test project checks the framework's internal services (remote data, lists, packs).
[assembly: InternalsVisibleTo("GameTests")]
