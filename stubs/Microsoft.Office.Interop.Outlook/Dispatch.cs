// Stands in for the late binding of Outlook's objects: callers that hold an Outlook object as dynamic
// reach it through IDispatch, whose member names are not case-sensitive. Exact names bind as usual;
// a name in other case is looked up here.
using System;
using System.Dynamic;
using System.Linq;
using System.Reflection;

namespace Microsoft.Office.Interop.Outlook
{
    public abstract class DispatchObject : DynamicObject
    {
        private const BindingFlags Public = BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase;

        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            var property = GetType().GetProperty(binder.Name, Public);
            result = property?.GetValue(this);
            return property != null;
        }

        public override bool TrySetMember(SetMemberBinder binder, object value)
        {
            var property = GetType().GetProperty(binder.Name, Public);
            if (property == null || !property.CanWrite)
            {
                return false;
            }
            property.SetValue(this, value);
            return true;
        }

        public override bool TryInvokeMember(InvokeMemberBinder binder, object[] args, out object result)
        {
            var method = GetType().GetMethods(Public)
                .FirstOrDefault(m => string.Equals(m.Name, binder.Name, StringComparison.OrdinalIgnoreCase) && m.GetParameters().Length == args.Length);
            result = method?.Invoke(this, args);
            return method != null;
        }
    }
}
