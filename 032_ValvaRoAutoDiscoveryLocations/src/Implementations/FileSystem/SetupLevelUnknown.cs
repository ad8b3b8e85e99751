/*
 * Keeps an unrecognised level word as Name so ValidateSetup can report it.
 */
namespace ValvaRo.AutoDiscoveryLocations.Implementations.FileSystem
{
   internal class SetupLevelUnknown : SetupLevel
   {
      public SetupLevelUnknown(string unknownLevel) : base()
      {
         Name = unknownLevel;
      }
   }
}
