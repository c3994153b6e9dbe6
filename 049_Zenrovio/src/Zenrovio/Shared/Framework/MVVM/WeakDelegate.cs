/*
 * Declares a delegate that takes an argument array, and an interface that reports a delegate's
 * type and parameters and invokes it with an argument array.
 */
using System;
using System.Reflection;

namespace Zenrovio.Shared.Framework.MVVM
{
	internal delegate void DynamicInvoker(Object[] args);

	public interface IWeakDelegate
	{
		Type GetDelegateType();
		ParameterInfo[] GetParameters();
		void DynamicInvoke(Object[] args);
	}
}
