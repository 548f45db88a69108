using Xunit;

namespace ApServerProvider.Tests
{
    /// <summary>
    /// The tests that share the stand-in, one at a time.
    /// </summary>
    [CollectionDefinition("server")]
    public class ServerCollection : ICollectionFixture<Server>
    {
    }
}
