/*
 * Reverses and re-applies one property change by storing the target object, the property name and
 * the values before and after. Undo sets the property to the old value by reflection, and Redo
 * sets it to the new one. It starts able to undo, and the flags make the two calls alternate.
 */
using System.Reflection;

namespace Pellenex.SnapnSend.Infrastructure.UndoRedo
{
    public class UndoRedoPropertyItem
        : IUndoRedo
    {
        public UndoRedoPropertyItem(object obj, string propertyName, object oldValue, object newValue)
        {
            _obj = obj;
            _propertyName = propertyName;
            _oldValue = oldValue;
            _newValue = newValue;

            CanUndo = true;
            CanRedo = false;
        }

        #region IUndoRedo Members

        public bool CanRedo { get; private set; }

        public bool CanUndo { get; private set; }

        public void Redo()
        {
            if (CanRedo)
            {
                // The property is looked up on the object's runtime type, so a property declared
                // on a derived type is found. Setting it may raise change notifications that lead
                // back to the undo manager.
                PropertyInfo propertyInfo = _obj.GetType().GetProperty(_propertyName);
                propertyInfo.SetValue(_obj, _newValue, null);
                CanUndo = true;
                CanRedo = false;
            }
        }

        public void Undo()
        {
            if (CanUndo)
            {
                PropertyInfo propertyInfo = _obj.GetType().GetProperty(_propertyName);
                propertyInfo.SetValue(_obj, _oldValue, null);
                CanUndo = false;
                CanRedo = true;
            }
        }

        #endregion

        private readonly object _newValue;
        private readonly object _obj;
        private readonly object _oldValue;
        private readonly string _propertyName;
    }
}
