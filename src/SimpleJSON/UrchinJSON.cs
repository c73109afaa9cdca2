using System;

// Note on code style: Since this is an imported library, I'm not bothering to change the naming convention on it to our naming conventions.
namespace SimpleJSON
{
	public enum JSONNodeType
	{
		Array = 1,
		Object = 2,
		String = 3,
		Number = 4,
		NullValue = 5,
		Boolean = 6,
		None = 7,
		/// <summary>
		/// Custom sits apart at 0xFF so it stays clear of the numbered built-in kinds.
		/// </summary>
		Custom = 0xFF,
	}
	public enum JSONTextMode
	{
		Compact,
		Indent
	}
}
