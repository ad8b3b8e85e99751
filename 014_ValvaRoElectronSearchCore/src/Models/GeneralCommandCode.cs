/*
 * General commands; Help is the only one, with value 0.
 */
namespace ValvaRo.ElectronSearch.Core.Models
{
  public enum GeneralCommandCode
  {
    Help
  }
}
