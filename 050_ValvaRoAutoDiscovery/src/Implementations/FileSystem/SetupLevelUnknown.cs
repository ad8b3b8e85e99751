/*
 * Marks a level whose type word was not recognised, keeping that word as its name.
 */
namespace ValvaRo.AutoDiscovery.Implementations.FileSystem
{
    internal class SetupLevelUnknown : SetupLevel
    {
        public SetupLevelUnknown(string unknownLevel)
        {
            Name = unknownLevel;
        }
    }
}
