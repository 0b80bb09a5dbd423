using System;

/// <summary>
/// A yes, no or not-set value. The numbers match TriBool.FromState: 0 is False, 1 is True and 2 is
/// Default (not set).
/// </summary>
internal enum TriState
{
	/// <summary>No.</summary>
	False = 0,
	/// <summary>Yes.</summary>
	True = 1,
	/// <summary>Not set; the caller's default applies.</summary>
	Default = 2
}

/// <summary>
/// A boolean that can also be not set (see TriState).
/// </summary>
[System.ComponentModel.TypeConverter(typeof(TriBoolConverter))]
internal struct TriBool : IFormattable
{
	private readonly TriState _state;

	/// <summary>
	/// The not-set value.
	/// </summary>
	public static readonly TriBool NotSet = new TriBool(TriState.Default);

	/// <summary>
	/// Creates the value for a state.
	/// </summary>
	public TriBool(TriState state)
	{
		_state = state;
	}

	/// <summary>
	/// Creates True or False.
	/// </summary>
	public TriBool(bool value)
	{
		_state = value ? TriState.True : TriState.False;
	}

	/// <summary>
	/// True or False for a boolean.
	/// </summary>
	public static TriBool True(bool value)
	{
		return new TriBool(value);
	}

	/// <summary>
	/// The value for a state number: 0 False, 1 True, 2 not set.
	/// </summary>
	public static TriBool FromState(int state)
	{
		return new TriBool((TriState)state);
	}

	/// <summary>
	/// The value as a boolean; not set counts as false.
	/// </summary>
	public static bool IsTrue(TriBool value)
	{
		return value._state == TriState.True;
	}

	/// <summary>
	/// The state.
	/// </summary>
	public TriState GetState()
	{
		return _state;
	}

	/// <summary>
	/// The value as a boolean, with defaultValue when not set.
	/// </summary>
	public bool IsTrueish(bool defaultValue)
	{
		if(_state == TriState.Default) return defaultValue;
		return _state == TriState.True;
	}

	/// <summary>
	/// True when both have the same state.
	/// </summary>
	public static bool operator ==(TriBool left, TriBool right)
	{
		return left._state == right._state;
	}

	/// <summary>
	/// True when the states differ.
	/// </summary>
	public static bool operator !=(TriBool left, TriBool right)
	{
		return left._state != right._state;
	}

	/// <summary>
	/// True for a TriBool with the same state.
	/// </summary>
	public override bool Equals(object obj)
	{
		return obj is TriBool && ((TriBool)obj)._state == _state;
	}

	/// <summary>
	/// The state's number.
	/// </summary>
	public override int GetHashCode()
	{
		return (int)_state;
	}

	/// <summary>
	/// The state's name.
	/// </summary>
	public string ToString(string format, IFormatProvider formatProvider)
	{
		return _state.ToString();
	}

	/// <summary>
	/// The state's name.
	/// </summary>
	public override string ToString()
	{
		return _state.ToString();
	}
}
