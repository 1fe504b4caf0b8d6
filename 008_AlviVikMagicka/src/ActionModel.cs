/*
 * Calls the supplied action with the new value whenever ValueChanged is raised.
 */
using System;

namespace AlviVik.Magicka
{
	public class ActionModel<T> : ValueModel<T>
	{
		public ActionModel(Action<T> action)
		{
			ValueChanged += delegate(T oldValue, T newValue)
			{
				action(newValue);
			};
		}
	}
}
