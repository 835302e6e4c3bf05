namespace Tests;

/// <summary>
/// Tests that use the fixed UDP ports 2006 and 6234 run one at a time.
/// </summary>
[CollectionDefinition(Name, DisableParallelization = true)]
public class StandInPorts
{
    public const string Name = "Stand-in device ports";
}
