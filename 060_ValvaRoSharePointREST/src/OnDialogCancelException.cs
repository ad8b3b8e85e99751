/*
 * Exception with the fixed message "Dialog Cancelled" and no other state.
 */
using System;

namespace ValvaRo.SharePoint.REST
{
    public class OnDialogCancelException : Exception
    {
        public OnDialogCancelException()
            : base("Dialog Cancelled")
        {
        }
    }
}
