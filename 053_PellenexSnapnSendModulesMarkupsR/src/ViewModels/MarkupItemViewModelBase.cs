/*
 * Base for list item view models, holding the wrapped markup in a field that derived classes read
 * and set.
 */
using Pellenex.SnapnSend.Infrastructure.Models;
using Pellenex.SnapnSendLib.ViewModel;
namespace Pellenex.SnapnSend.Modules.MarkupsRepository.ViewModels
{

    public abstract class MarkupItemViewModelBase : ViewModelBase
    {
        protected Markup  _markup;

        protected MarkupItemViewModelBase(Markup markup)
        {
            _markup = markup;
        }
    }
}
