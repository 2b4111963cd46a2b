using System;

/// <summary>
/// A serialized method argument for an EventNode: the name of its type and its value as text.
/// </summary>
[Serializable]
public class MethodArgument
{
	public string type;
	public string value;

	public System.Type SerializedType
	{
		get
		{
			return EventNode.GetType(type);
		}
	}

	public object Get()
	{
		return Convert.ChangeType(value, SerializedType, System.Globalization.CultureInfo.InvariantCulture);
	}
}
