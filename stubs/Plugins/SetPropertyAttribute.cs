// Stands in for the SetProperty inspector attribute plug-in: marks a serialized field with the property it feeds.
using UnityEngine;

public class SetPropertyAttribute : PropertyAttribute
{
	public string Name { get; private set; }

	public SetPropertyAttribute(string name)
	{
		Name = name;
	}
}
