/*
 * Describes one setting change as a tree node: a name, a value, its MetaUI setting type and a
 * complex-type string, with nested changes in Children.
 */
using System;
using System.Reflection;

namespace SharedWebAPI.Models
{
	[Obfuscation( ApplyToMembers = true )]
	public class WebChanges
	{
		/// <summary>
		/// Stays null until set, because nothing here creates an empty array.
		/// </summary>
		WebChanges[] children;
		string name;
		object changeValue;
		string complexType;
		MetaUI.MetaSettingType type;
		public WebChanges[] Children { get { return children; } set { children = value; } }
		public string Name { get { return name; } set { name = value; } }
		public object Value { get { return changeValue; } set { changeValue = value; } }
		public string ComplexType {	get { return complexType;	} set { complexType = value;	} }
		public MetaUI.MetaSettingType Type { get { return type; } set { type = value; } }
	}
}
