/*
 * Holds a delegate's method strongly but its target only through a WeakReference, so invoking it
 * does not keep the target alive. Static delegates have no target and always invoke.
 */
using System;
using System.Reflection;

namespace Halfling.Weak
{
	public abstract class WeakDelegate
	{
		private readonly WeakReference _target;
		private readonly MethodInfo _method;

		public bool IsAlive
		{
			get
			{
				return _target != null && _target.IsAlive;
			}
		}

		protected WeakDelegate(Delegate d)
		{
			if(d == null)
			{
				throw new ArgumentNullException("d");
			}

			if(d.Target != null)
			{
				_target = new WeakReference(d.Target);
			}
			_method = d.Method;
		}

		protected object Invoke(params object[] args)
		{
			if(_target != null)
			{
				object target = _target.Target;
				if(target != null)
				{
					return _method.Invoke(target, args);
				}
				// The target was collected, so the call is skipped and null is returned.
				return null;
			}
			return _method.Invoke(null, args);
		}
	}
}
