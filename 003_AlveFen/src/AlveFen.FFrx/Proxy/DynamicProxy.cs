/*
 * Lets code using `dynamic` read and write members on a derived proxy. GetMetaObject gives the
 * runtime a meta object that turns each member read into a GetValue(name) call and each assignment
 * into SetValue(name, value), with the value boxed to object. Each binding carries a type
 * restriction, so a cached call site reuses it only for the same runtime type.
 */
using AlveFen.FFrx.Common.Objects;
using System;
using System.Dynamic;
using System.Linq.Expressions;
using System.Reflection;

namespace AlveFen.FFrx.Proxy
{
    public abstract class DynamicProxy : DisposableObject, IDynamicMetaObjectProvider
	{
		private class BindableMetaObject : DynamicMetaObject
		{
			public BindableMetaObject(Expression expression, DynamicProxy proxy)
				: base(expression, BindingRestrictions.Empty, proxy)
			{
			}

			public override DynamicMetaObject BindGetMember(GetMemberBinder binder)
			{
				var restrictions = BindingRestrictions.GetTypeRestriction(this.Expression, this.LimitType);
				return new DynamicMetaObject(
					Expression.Call(Expression.Convert(this.Expression, LimitType),
					typeof(DynamicProxy).GetMethod("GetValue", BindingFlags.NonPublic | BindingFlags.Instance),
					Expression.Constant(binder.Name)),
					restrictions);
			}
			public override DynamicMetaObject BindSetMember(SetMemberBinder binder, DynamicMetaObject value)
			{
				var restrictions = BindingRestrictions.GetTypeRestriction(this.Expression, this.LimitType);
				return new DynamicMetaObject(
					Expression.Call(Expression.Convert(this.Expression, LimitType),
					typeof(DynamicProxy).GetMethod("SetValue", BindingFlags.NonPublic | BindingFlags.Instance),
					Expression.Constant(binder.Name),
					Expression.Convert(value.Expression, typeof(object))),
					restrictions);
			}
		}

		DynamicMetaObject IDynamicMetaObjectProvider.GetMetaObject(Expression parameter)
		{
			return new BindableMetaObject(parameter, this);
		}

		/// <summary>
		/// Gets the member name exactly as written at the call site and returns the result of the
		/// dynamic read.
		/// </summary>
		protected abstract object GetValue(string name);
		/// <summary>
		/// Gets the assigned value as object even when the caller passed a value type.
		/// </summary>
		protected abstract object SetValue(string name, object value);
	}
}
