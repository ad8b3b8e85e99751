/*
 * Wraps one NamingPatternFabricatorModel built for the PatternPage given to the constructor.
 * PreferencesViewModel creates one per page kind, such as Review or Attachments, each with its own
 * model.
 */
using Pellenex.ValvaRo.Preferences.Enums;
using Pellenex.ValvaRo.Preferences.Model;

namespace Pellenex.ValvaRo.Preferences.ViewModels
{
    public class NamingPatternFabricatorViewModel
    {
        private NamingPatternFabricatorModel namingPatternFabricatorModel;

        public NamingPatternFabricatorViewModel(PatternPage page)
        {
            namingPatternFabricatorModel = new NamingPatternFabricatorModel(page);
        }
        
        public NamingPatternFabricatorModel NamingPatternFabricatorModel
        {
            get { return namingPatternFabricatorModel; }
        }
    }
}
