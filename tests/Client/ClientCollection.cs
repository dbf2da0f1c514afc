using Xunit;

namespace Tests.Client;

// The engine stand-in's scene, frame loop, input and preferences are process-wide.
[CollectionDefinition(Name, DisableParallelization = true)]
public class ClientCollection { public const string Name = "Client under the engine stand-in"; }
