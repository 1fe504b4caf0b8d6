/*
 * Holds actions for left and right clicks and runs the matching one when a click arrives. The
 * one-argument constructor uses the same action for both, and a null action makes that click do
 * nothing.
 */
namespace AlviVik.Magicka
{
	public class DefaultButtonActionModel : IButtonActionModel
	{
		public DefaultButtonActionModel(Func clickAction) : this(clickAction, clickAction) { }

		public DefaultButtonActionModel(Func leftClickAction, Func rightClickAction)
		{
			this.leftClickAction = leftClickAction;
			this.rightClickAction = rightClickAction;
		}

		#region IButtonActionModel Members

		public void LeftClick()
		{
			if (leftClickAction != null)
			{
				leftClickAction();
			}
		}

		public void RightClick()
		{
			if (rightClickAction != null)
			{
				rightClickAction();
			}
		}

		#endregion

		#region Private declarations

		private Func leftClickAction, rightClickAction;

		#endregion
	}
}
