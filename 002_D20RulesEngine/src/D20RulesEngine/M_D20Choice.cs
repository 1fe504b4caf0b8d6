/*
 * Wraps a native D20Choice pointer and forwards each operation to a Module1 function. Its rule,
 * parent, lost element and flags are exposed as properties. A choice can be made by text, by
 * element, by index, or by creating a custom element. Validation, legality checks and removal are
 * delegated in the same way. ChosenLost is the only member that checks the wrapped pointer for
 * null.
 */
using System.Runtime.InteropServices;

namespace D20RulesEngine
{
	public unsafe partial class M_D20Choice
	{
		public D20Choice * wrapped;

		public M_D20Choice(D20Choice * _wrapped)
		{
			wrapped = _wrapped;
		}

		public InternalRule * rule => wrapped->rule;

		public string comment
		{
			get
			{
				string result;
				// A null comment becomes an empty string. The text is looked up a second time when
				// it is copied.
				if (Module1.GetStringTableText(&rule->comment) == null)
				{
					result = "";
				}
				else
				{
					result = new string(Module1.GetStringTableText(&rule->comment));
				}
				return result;
			}
		}

		public uint lose_count => (uint)wrapped->lose_count;

		public CharElement * ChosenLost()
		{
			CharElement* result2;
			if (wrapped == null)
			{
				result2 = null;
			}
			else
			{
				result2 = wrapped->lose;
			}
			return result2;
		}

		public void ChooseToLose(RulesElement * elem)
		{
			Module1.SetChoiceLostElement(wrapped, elem);
		}

		public bool optional => wrapped->optional;

		public bool existing => wrapped->existing != 0;

		public CharElement * parent => wrapped->parent;

		public string type_english
		{
			get
			{
				string result;
				// A null type gives an empty string; otherwise the type's name is copied into a
				// managed string.
				if (type == null)
				{
					result = "";
				}
				else
				{
					result = new string(type->name);
				}
				return result;
			}
		}

		public void Choose(D20Workspace ws, string m_str)
		{
			Module1.SetChoiceText(wrapped, ws, m_str);
		}

		public void Choose(RulesElement * elem)
		{
			Module1.SetChoiceElement(wrapped, elem);
		}

		public void Choose(int index)
		{
			Module1.SetChoiceIndex(wrapped, index);
		}

		public RulesElement * ChooseCustom(D20Workspace ws, string name, string url)
		{
			// Returns the element created for the given name and url as the custom choice.
			return Module1.CreateCustomChoice(wrapped, ws, name, url);
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public bool AutoComplete(D20Workspace ws)
		{
			// Uses the non-strict ValidateChoice; PerPageAutoComplete calls the strict variant
			// instead.
			return Module1.ValidateChoice(wrapped, ws);
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public bool PerPageAutoComplete(D20Workspace ws)
		{
			return Module1.ValidateChoiceStrict(wrapped, ws);
		}

		public RulesElement * ChosenElement()
		{
			return Module1.GetChosenElement(wrapped);
		}

		public CharLevel * Level()
		{
			return Module1.GetChoiceLevel(wrapped);
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public bool Selected(uint index)
		{
			return Module1.IsChoiceSelected(wrapped, index);
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public bool Legal(uint index)
		{
			return Module1.IsChoiceLegal(wrapped, index);
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public bool IsLegalChoice()
		{
			return Module1.IsLegalChoice(wrapped);
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public bool IsChoiceMade(D20Workspace ws)
		{
			// Checks against the workspace's current character; the overload below takes a
			// character directly.
			return Module1.IsChoiceMade(wrapped, ws.character);
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public bool IsChoiceMade(D20Character * character)
		{
			return Module1.IsChoiceMade(wrapped, character);
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public bool IsUserEdit()
		{
			return Module1.IsUserEditChoice(wrapped);
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public bool Remove(D20Workspace ws)
		{
			return Module1.RemoveChoice(wrapped, ws);
		}

		public string Category()
		{
			// Copies the category text from the string table into a managed string.
			return new string(Module1.GetStringTableText(&wrapped->category));
		}

		public CharElement * chelem()
		{
			return wrapped->chelem;
		}
	}
}
