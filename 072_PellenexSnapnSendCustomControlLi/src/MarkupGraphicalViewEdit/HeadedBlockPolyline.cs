/*
 * Declares HeadedBlockPolyline, a HeadedPolyline subclass that adds no members and so draws
 * exactly like its base.
 */
using System.Windows;
using Pellenex.SnapnSendCustomControlLib.TypeConverters;
using Pellenex.SnapnSendLib;

namespace Pellenex.SnapnSendCustomControlLib.MarkupGraphicalViewEdit
{
    public class HeadedBlockPolyline : HeadedPolyline
    {
        public HeadedBlockPolyline()
        {
        }
    }
}
