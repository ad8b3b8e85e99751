/*
 * Location commands; MarkAsUsed is the only one, with value 0.
 */
namespace ValvaRo.ElectronSearch.Core.Models
{
  public enum LocationsCommandCode
  {
    MarkAsUsed
  }
}
