/*
 * Code-behind for a XAML resource dictionary of list box resources for the graphical markup view,
 * holding only an empty constructor.
 */
namespace Pellenex.SnapnSend.Modules.Editor.Resources;

/// <summary>
    /// MarkupGraphicalViewListBoxResourcesEx.xaml 的交互逻辑
    /// </summary>

    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Media.Animation;

    public partial class MarkupGraphicalViewListBoxResourcesEx : ResourceDictionary
    {
        public MarkupGraphicalViewListBoxResourcesEx()
        {
        }
    }
