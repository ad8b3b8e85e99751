/*
 * Wraps a SharedConfigModel, created in the constructor and exposed as a settable property, for
 * binding. Unlike the other preference view models, it carries no Help object.
 */
using Pellenex.ValvaRo.Preferences.Model;
using System.Diagnostics.CodeAnalysis;

namespace Pellenex.ValvaRo.Preferences.ViewModels
{
    [ExcludeFromCodeCoverage]
    public class SharedConfigViewModel
    {
        #region Private Variables
        private SharedConfigModel sharedConfigModel;
        #endregion

        #region Constructor
        public SharedConfigViewModel()
        {
            // Created when the view model is built. Replacing it later raises no change
            // notification.
            sharedConfigModel = new SharedConfigModel();
        }
        #endregion

        #region Public Properties

        public SharedConfigModel SharedConfigModel
        {
            get
            {
                return sharedConfigModel;
            }
            set
            {
                sharedConfigModel = value;
            }
        }
        #endregion
    }

}
