/*
 * Holds one named value of a fixed kind, such as a double, int, long, enum, string, bool or index
 * into a string set, with optional range, units and settable flag, and reports changes through
 * INotifyPropertyChanged for UI data binding. Values arrive three ways: the property setters used
 * by bindings, the Change* methods that record and count incoming values, and the
 * RequestValueChange* methods that turn NotBusyRequestingValueChange off and back on around an
 * update. Every notification goes through SendPropertyChangedEvent, which posts it to the shared
 * Ctx instead of raising it on the caller's thread. ToString and ToStringNice render the value
 * selected by Type.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Xml.Serialization;
using EvlaLin.Parameter.SaveObjects;
using EvlaLin.Settings;

namespace EvlaLin.Parameter
{
	/// <summary>
	/// A parameter that can be displayed in a user interface.
	/// </summary>
	public class RapidParameter : INotifyPropertyChanged
	{
		/// <summary>
		/// Selects which value field, range and display case apply; Button has no value field here,
		/// and the parameter UI turns it into a button wired to ButtonClick.
		/// </summary>
		public enum Types
		{
			Double,
			Int32,
			Int64,
			Enum,
			String,
			Bool,
			StringSet,
			Button
		}

		/// <summary>
		/// Shared by every instance: the first constructor call that finds it null captures the
		/// caller's SynchronizationContext, and all notifications are posted to it. The
		/// parameterless constructor leaves it untouched.
		/// </summary>
		public static SynchronizationContext Ctx;
		private string _displayName;
		private bool _isSettable; // is the parameter settable, in a UI this boolean is mostly used to enable or disable a control.
		private readonly string _parameterName;
		public int DoubleDisplayDecimalPlaces = 1;
		private RapidParameter.Types _type;
		private string _description;
		private bool _showControl = true;
		private string _units = string.Empty;
		/// <summary>
		/// Incremented by each Change* call whether or not the value differed, so it counts
		/// received updates rather than changes.
		/// </summary>
		private int _numberOfValuesReceived = 0;
		private bool _notBusyRequestingValueChange = true;
		public object Tag;

		public const string PropertyNameIsSettable = "IsSettable";

        #region Constructor

		/// <summary>
		/// Sets nothing: ParameterName stays null and Type defaults to Double, the first enum
		/// member.
		/// </summary>
		public RapidParameter() { }

        public RapidParameter(string aParameterName, string aDisplayName, RapidParameter.Types aType)
		{
            if (Ctx == null)
                Ctx = SynchronizationContext.Current;

			_displayName = aDisplayName;
            _parameterName = aParameterName;
			_type = aType;
		}

		#endregion

		public string DisplayName
		{
			get { return _displayName; }
			set { _displayName = value; }
		}

		public string ParameterName
		{
			get { return _parameterName; }
		}

		public RapidParameter.Types Type
		{
			get { return _type; }
		}

		public bool IsSettable
		{
			get
			{
				return _isSettable;
			}
			set
			{
				// Also raises NotBusyRequestingValueChange because that getter folds in this flag,
				// and a control bound to it would otherwise keep a stale enabled state.
				if (_isSettable != value)
				{
					_isSettable = value;
					SendPropertyChangedEvent(PropertyNameIsSettable);
					SendPropertyChangedEvent("NotBusyRequestingValueChange");
				}
			}
		}

		public bool RequestValueChange
		{
			get { return _requestValueChange; }
			set { _requestValueChange = value; }
		}

		[Bindable(true)]
		public bool NotBusyRequestingValueChange
		{
			// True only when settable and no request is in progress; settable but mid-request
			// reads false.
			get { return _notBusyRequestingValueChange && _isSettable; }
			set
			{
				if (_notBusyRequestingValueChange != value)
				{
					_notBusyRequestingValueChange = value;
					SendPropertyChangedEvent("NotBusyRequestingValueChange");
				}
			}
		}

		public string Units
		{
			get { return _units; }
			set { _units = value; }
		}

		public bool ShowControl
		{
			get { return _showControl;}
			set { _showControl = value;}
		}

		public int NumberOfValuesReceived { get { return _numberOfValuesReceived; } }

		public string Description
		{
			get { return _description; }
			set { _description = value; }
		}

		/// <summary>
		/// One-line summary of name, key, the Type-selected value with its range or pending
		/// request, units and settable flag. A pending request is only non-null inside a
		/// RequestValueChange* call.
		/// </summary>
		public override string ToString()
		{
			string output = "";
			output += _displayName + " [" + _parameterName + "]: ";

			switch (_type)
			{
				case Types.Double:
					output += _valueDouble.ToString();
					if (_rangeDouble != null)
						output += " " + _rangeDouble.ToString();
					break;
				case Types.Int32:
					output += _valueInt32.ToString();
					if (_requestInt32.HasValue) output += " requestInt32: " + _requestInt32;
					break;
				case Types.Int64:
					output += _valueInt64.ToString();
					if (_rangeInt64 != null) output += " " + _rangeInt64.ToString();
					break;
				case Types.Enum:
					output += _valueEnum?.ToString();
					break;
				case Types.String:
					output += _valueString;
					if (_requestString != null) output += " requestString: " + _requestString;
					break;
				case Types.Bool:
					output += _valueBool.ToString();
					if (_requestBool.HasValue) output += " requestBool: " + _requestBool;
					break;
				case Types.StringSet:
					// Falls back to Unknown when there is no set or the index is at or past the
					// end of Values.
					if (_rangeStringSet != null && _rangeStringSet.Values.Length > _valueStringSetIndex)
						output += _rangeStringSet.Values[_valueStringSetIndex];
					else
						output += "Unknown";
					break;

			}

			if (!String.IsNullOrEmpty(_units))
				output += " [" + _units + "]";

			output += " isSettable: " + _isSettable.ToString();

			return output;
		}

		/// <summary>
		/// Multi-line form shown in the parameter UI's tool tips. Units follow the value with no
		/// separator, so 2.50000 with units mm renders as 2.5mm.
		/// </summary>
		public string ToStringNice()
		{
			string output = "";
			output += _displayName + " [" + _parameterName + "]: " + Environment.NewLine;

			string unitsPostFix = String.IsNullOrEmpty(_units) ? "" : _units;
			switch (_type)
			{
				case Types.Double:
					output += "Value: " + _valueDouble.ToString("0.###") + unitsPostFix;
					if (_rangeDouble != null)
						output += " [" + _rangeDouble.LowerBound.ToString("0.###")
						          + " - " + _rangeDouble.UpperBound.ToString("0.###") + "]";
					break;
				case Types.Int32:
					output += "Value: " + _valueInt32.ToString() + unitsPostFix;
					if (_requestInt32.HasValue) output += " requestInt32: " + _requestInt32;
					break;
				case Types.Int64:
					output += "Value: " + _valueInt64.ToString() + unitsPostFix;
					if (_rangeInt64 != null)
						output += " [" + _rangeInt64.LowerBound.ToString()
						          + " - " + _rangeInt64.UpperBound.ToString() + "]";
					break;
				case Types.Enum:
					// Prefers the text in _valueString when non-empty and falls back to the enum's
					// own name.
					output += "Value: " + (String.IsNullOrEmpty(_valueString) ? _valueEnum?.ToString() : _valueString) + unitsPostFix;
					break;
				case Types.String:
					output += "Value: " + _valueString + unitsPostFix;
					if (_requestString != null) output += " requestString: " + _requestString;
					break;
				case Types.Bool:
					output += "Value: " + _valueBool.ToString() + unitsPostFix;
					if (_requestBool.HasValue) output += " requestBool: " + _requestBool;
					break;
				case Types.StringSet:
					if (_rangeStringSet != null && _rangeStringSet.Values.Length > _valueStringSetIndex)
						output += _rangeStringSet.Values[_valueStringSetIndex];
					else
						output += "Unknown";
					break;

			}

			output += Environment.NewLine;

			output += "Settable: " + _isSettable.ToString();

			return output;
		}

		// Request an update of a value, this will not block the ui.
		public virtual void RequestValueChangeDouble(double? aValue, Sources aSource, bool force = false)
		{
			if (aValue != null && (force || aValue != _valueDouble))
			{
				NotBusyRequestingValueChange = false;
				_requestDouble = aValue;
				_valueDouble = _requestDouble.Value;
				SendPropertyChangedEvent("ValueDouble", aSource);
			}
			_requestDouble = null;
			NotBusyRequestingValueChange = true;
		}

		// Request an update of a value, this will not block the ui.
		public virtual void RequestValueChangeInt32(int? aValue, Sources aSource, bool force = false)
		{
			if (aValue != null && (force || aValue != _valueInt32))
			{
				NotBusyRequestingValueChange = false;
				_requestInt32 = aValue;
				_valueInt32 = _requestInt32.Value;
				SendPropertyChangedEvent("ValueInt32", aSource);
			}
			_requestInt32 = null;
			NotBusyRequestingValueChange = true;
		}

		// Request an update of a value, this will not block the ui.
		public virtual void RequestValueChangeBool(bool? aValue, Sources aSource, bool force = false)
		{
			if (aValue != null && (force || aValue != _valueBool))
			{
				NotBusyRequestingValueChange = false;
				_requestBool = aValue;
				_valueBool = _requestBool.Value;
				SendPropertyChangedEvent("ValueBool", aSource);
			}
			_requestBool = null;
			NotBusyRequestingValueChange = true;
		}

		// Request an update of a value, this will not block the ui.
		public virtual void RequestValueChangeString(string aValue, Sources aSource, bool force = false)
		{
			if (aValue != null && (force || aValue != _valueString))
			{
				NotBusyRequestingValueChange = false;
				_requestString = aValue;
				_valueString = _requestString;
				SendPropertyChangedEvent("ValueString", aSource);
			}
			_requestString = null;
			NotBusyRequestingValueChange = true;
		}

		/// <summary>
		/// Assigns and notifies only on a difference, logs a debug line otherwise, and counts the
		/// call either way. Having no force flag, an equal value never re-notifies.
		/// </summary>
		public void ChangeValueDouble(double aValue, Sources aSource)
		{
			if (aValue != _valueDouble)
			{
				_valueDouble = aValue;
				SendPropertyChangedEvent("ValueDouble", aSource);
			}
			else
			{
				RapidMessenger.Debug("ChangeValueDouble(" + aValue + "," + aSource + ") " + _parameterName + ": no change.");
			}
			_numberOfValuesReceived++;
		}

		/// <summary>
		/// Protected, so only this class and subclasses push Int32 values here; force re-sends the
		/// notification for an equal value.
		/// </summary>
		protected void ChangeValueInt32(int aValue, Sources aSource, bool force = false)
		{
			if (force || aValue != _valueInt32)
			{
				_valueInt32 = aValue;
				SendPropertyChangedEvent("ValueInt32", aSource);
			}
			else
			{
				RapidMessenger.Debug("ChangeValueInt32(" + aValue + "," + aSource + ") " + _parameterName + ": no change.");
			}
			_numberOfValuesReceived++;
		}

		public void ChangeValueBool(bool aValue, Sources aSource, bool force = false)
		{
			if (force || aValue != _valueBool)
			{
				_valueBool = aValue;
				SendPropertyChangedEvent("ValueBool", aSource);
			}
			else
			{
				RapidMessenger.Debug("ChangeValueBool(" + aValue + "," + aSource + ") " + _parameterName + ": no change.");
			}
			_numberOfValuesReceived++;
		}

		protected void ChangeValueString(string aValue, Sources aSource, bool force = false)
		{
			if (force || aValue != _valueString)
			{
				_valueString = aValue;
				SendPropertyChangedEvent("ValueString", aSource);
			}
			else
			{
				RapidMessenger.Debug("ChangeValueString(" + aValue + "," + aSource + ") " + _parameterName + ": no change.");
			}
			_numberOfValuesReceived++;
		}


		public void ChangeValueInt64(long aValue, Sources aSource)
		{
			if (aValue != _valueInt64)
			{
				_valueInt64 = aValue;
				SendPropertyChangedEvent("ValueInt64", aSource);
			}
			else
			{
				RapidMessenger.Debug("ChangeValueInt64(" + aValue + "," + aSource + ") " + _parameterName + ": no change.");
			}
			_numberOfValuesReceived++;
		}

		#region Variables

		private double _valueDouble;
		protected int _valueInt32;
		private long _valueInt64;
		private Enum _valueEnum;
		protected string _valueString;
		protected bool _valueBool;
		private int _valueStringSetIndex;

		/// <summary>
		/// When set, the ValueInt32 and ValueBool setters hand the new value to an asynchronous
		/// request instead of assigning it.
		/// </summary>
		private bool _requestValueChange;
		private double? _requestDouble;
		protected int? _requestInt32;
		private long _requestInt64;
		private Enum _requestEnum;
		protected bool? _requestBool;
		protected string _requestString = null;
		private int _requestStringSetIndex;

		private Range<double> _rangeDouble;
		private Range<int> _rangeInt32;
		private Range<long> _rangeInt64;
		private RangeArray<string> _rangeStringSet;

		/// <summary>
		/// Kept out of XML serialization; the parameter UI attaches it to the Click of a
		/// Button-type control when creating it.
		/// </summary>
		[XmlIgnore]
		public EventHandler ButtonClick = null;

		#endregion Variables

		#region PublicProperties

		/// <summary>
		/// Assigns and notifies with the default UI source only on a change, and does not count
		/// toward NumberOfValuesReceived.
		/// </summary>
		[Bindable(true)]
		public double ValueDouble
		{
			get { return _valueDouble; }
			set
			{
				if (_valueDouble != value)
				{
					_valueDouble = value;
					SendPropertyChangedEvent("ValueDouble");
				}
			}
		}

		[Bindable(true)]
		public long ValueInt64
		{
			get { return _valueInt64; }
			set
			{
				if (_valueInt64 != value)
				{
					_valueInt64 = value;
					SendPropertyChangedEvent("ValueInt64");
				}
			}
		}

		[Bindable(true)]
		public Enum ValueEnum
		{
			get { return _valueEnum; }
			set
			{
				// Enum is a reference type, so this compares references: two boxed values of the
				// same member count as different and notify again.
				if (_valueEnum != value)
				{
					_valueEnum = value;
					SendPropertyChangedEvent("ValueEnum");
				}
			}
		}

		[Bindable(true)]
		public int ValueInt32
		{
			get { return _valueInt32; }
			set
			{
				if (_valueInt32 != value)
				{
					// The field is not changed here; CodeToast.Async.Do is given a call to
					// RequestValueChangeInt32 with source UI, and the value changes only when that
					// call runs.
					if (_requestValueChange)
					{
						CodeToast.Async.Do(delegate { RequestValueChangeInt32(value, Sources.UI); });
					}
					else
					{
						_valueInt32 = value;
						SendPropertyChangedEvent("ValueInt32");
					}
				}
			}
		}

		[Bindable(true)]
		public bool ValueBool
		{
			get { return _valueBool; }
			set
			{
				if (_valueBool != value)
				{
					// Same routing as ValueInt32.
					if (_requestValueChange)
					{
						CodeToast.Async.Do(delegate { RequestValueChangeBool(value, Sources.UI); });
					}
					else
					{
						_valueBool = value;
						SendPropertyChangedEvent("ValueBool");
					}
				}
			}
		}

		[Bindable(true)]
		public string ValueString
		{
			get { return _valueString; }
			set
			{
				if (_valueString != value)
				{
					_valueString = value;
					SendPropertyChangedEvent("ValueString");
				}
			}
		}

		[Bindable(true)]
		public int ValueStringSetIndex
		{
			get { return _valueStringSetIndex; }
			set
			{
				if (_valueStringSetIndex != value)
				{
					_valueStringSetIndex = value;
					SendPropertyChangedEvent("ValueStringSetIndex");
				}
			}
		}

		[Bindable(true)]
		public Range<double> RangeDouble
		{
			get
			{
				// Read-only parameters report a range from 0 with the same upper bound, so a
				// stored 5..100 reads as 0..100; a new object is returned each read and the stored
				// range is unchanged.
				if (_isSettable || _rangeDouble == null)
					return _rangeDouble;
				else
					return new Range<double>(0.0, _rangeDouble.UpperBound);
			}
			set
			{
				if (_rangeDouble != value)
				{
					_rangeDouble = value;
					SendPropertyChangedEvent("RangeDouble");
				}
			}
		}

		[Bindable(true)]
		public Range<int> RangeInt32
		{
			get { return _rangeInt32; }
			set
			{
				if (_rangeInt32 != value)
				{
					_rangeInt32 = value;
					SendPropertyChangedEvent("RangeInt32");
				}
			}
		}

		[Bindable(true)]
		public Range<long> RangeInt64
		{
			get { return _rangeInt64; }
			set
			{
				if (_rangeInt64 != value)
				{
					_rangeInt64 = value;
					SendPropertyChangedEvent("RangeInt64");
				}
			}
		}

		[Bindable(true)]
		public RangeArray<string> RangeStringSet
		{
			get { return _rangeStringSet; }
			set
			{
				if (_rangeStringSet != value)
				{
					_rangeStringSet = value;
					SendPropertyChangedEvent("RangeStringSet");
				}
			}
		}

		#endregion PublicProperties

		#region INotifyPropertyChanged member

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// The handler list is read when the posted callback runs, not when the change happens.
		/// Each event carries the source, the parameter key and the property name; plain setters
		/// default the source to UI.
		/// </summary>
		protected void SendPropertyChangedEvent(string aPropertyName, Sources aSource = Sources.UI)
		{
			Ctx.Post((a) =>
			{
				var handler = PropertyChanged;
				if (handler != null)
				{
					handler(this, new PropertyChangedSourceEventArgs(aSource, _parameterName, aPropertyName));
				}
			}, null);
		}

		#endregion
	}
}
