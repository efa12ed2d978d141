/*
 * Defines the XML-serializable records that hold a parameter's saved state, with one subclass per
 * RapidParameter type. The base class holds the metadata shared by all types. Its Type has no
 * setter, so XmlSerializer neither writes nor reads it, and each subclass constructor sets it when
 * a record is loaded. The XmlInclude list on the base lets a List<ParameterSaveBase> be written
 * and read back with its concrete subclasses.
 */
using EvlaLin.Settings;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace EvlaLin.Parameter.SaveObjects
{
	/// <summary>
	/// Do not use paremeters in parameter classes, because those classes are saved to file!
	/// </summary>
	[Serializable]
	[XmlInclude(typeof(ParameterSaveDouble))]
	[XmlInclude(typeof(ParameterSaveInt32))]
	[XmlInclude(typeof(ParameterSaveInt64))]
	[XmlInclude(typeof(ParameterSaveEnum))]
	[XmlInclude(typeof(ParameterSaveBool))]
	[XmlInclude(typeof(ParameterSaveString))]
	[XmlInclude(typeof(ParameterSaveStringSet))]
	[XmlInclude(typeof(ParameterSaveButton))]
	public class ParameterSaveBase : IParameterSaveBase
	{
		/// <summary>
		/// Only subclass constructors assign this, so a plain ParameterSaveBase keeps the enum's
		/// default value.
		/// </summary>
		protected RapidParameter.Types type;
		public RapidParameter.Types Type { get { return type; } }

		public string DisplayName { get; set; }
		public bool IsSettable { get; set; }
		public string PropertyName { get; set; }
		public string Units { get; set; }
		public string Description { get; set; }
	}

	public class ParameterSaveBool : ParameterSaveBase
	{
		public ParameterSaveBool()
		{
			this.type = RapidParameter.Types.Bool;
		}
		public bool Value { get; set; }
	}

	public class ParameterSaveDouble : ParameterSaveBase
	{
		public ParameterSaveDouble()
		{
			this.type = RapidParameter.Types.Double;
		}
		public double Value { get; set; }
		public double ValueMin { get; set; }
		public double ValueMax { get; set; }
		/// <summary>
		/// XmlSerializer creates the object before setting the elements that are present, so a file
		/// without this element loads as 1.
		/// </summary>
		public int DoubleDisplayDecimalPlaces { get; set; } = 1;
	}

	public class ParameterSaveEnum : ParameterSaveBase
	{
		public ParameterSaveEnum()
		{
			this.type = RapidParameter.Types.Enum;
		}
		/// <summary>
		/// Held as the base Enum type, which the XML serializer refuses, so it is saved through
		/// ValueText instead.
		/// </summary>
		[XmlIgnore]
		public Enum Value { get; set; }

		/// <summary>
		/// Value as "assembly qualified enum type|member", so it reads back as the same enum type.
		/// </summary>
		[XmlElement("Value")]
		public string ValueText
		{
			// For a member Bar of enum Foo, this gives Foo's assembly qualified name, then "|",
			// then "Bar".
			get { return Value == null ? null : Value.GetType().AssemblyQualifiedName + "|" + Value; }
			set
			{
				// Expects that "type|member" form: parts[0] is loaded as a type, which throws if
				// the type cannot be found, and parts[1] is parsed as a member of that type.
				string[] parts = value.Split('|');
				Value = (Enum)Enum.Parse(System.Type.GetType(parts[0], true), parts[1]);
			}
		}
	}

	public class ParameterSaveInt32 : ParameterSaveBase
	{
		public ParameterSaveInt32()
		{
			this.type = RapidParameter.Types.Int32;
		}
		public int Value { get; set; }
		public int ValueMin { get; set; }
		public int ValueMax { get; set; }
	}

	public class ParameterSaveInt64 : ParameterSaveBase
	{
		public ParameterSaveInt64()
		{
			this.type = RapidParameter.Types.Int64;
		}
		public Int64 Value { get; set; }
		public Int64 ValueMin { get; set; }
		public Int64 ValueMax { get; set; }
	}

	public class ParameterSaveList
	{
		public string Name { get; set; }
		/// <summary>
		/// Declared as the base type, which is why the base class lists every subclass with
		/// XmlInclude.
		/// </summary>
		public List<ParameterSaveBase> Parameters { get; set; }
	}

	public class ParameterSaveButton : ParameterSaveBase
	{
		public ParameterSaveButton()
		{
			// A button stores only the base metadata.
			this.type = RapidParameter.Types.Button;
		}
	}

	public class ParameterSaveString : ParameterSaveBase
	{
		public ParameterSaveString()
		{
			this.type = RapidParameter.Types.String;
		}
		public string Value { get; set; }
	}

	public class ParameterSaveStringSet : ParameterSaveBase
	{
		public ParameterSaveStringSet()
		{
			this.type = RapidParameter.Types.StringSet;
		}
		/// <summary>
		/// Position of the selected entry in RangeStringSet, saved next to the choices so the
		/// selection can be restored with them.
		/// </summary>
		public int ValueStringSetIndex { get; set; }
		public List<string> RangeStringSet { get; set; }
	}
}
