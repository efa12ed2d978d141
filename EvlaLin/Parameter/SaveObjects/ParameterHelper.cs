/*
 * Converts between live RapidParameter objects and XML-serializable ParameterSave records, in both
 * directions. Saving maps each parameter through RapidParameterToParameterSave, which picks the
 * record subclass from the parameter's Type and copies its value, range and shared metadata.
 * Loading either builds a new RapidParameter or updates parameters already in a list. When
 * updating a list, saved records are matched by type and name before each pair is passed to
 * FillRapidParameterFromParameterSaveTo. Both loading paths cast the record according to its Type,
 * so the Type and the runtime class must agree.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace EvlaLin.Parameter.SaveObjects
{
	public static class ParameterHelper
	{
		/// <summary>
		/// Keeps the list order and yields one record per parameter, so an empty list gives an
		/// empty result.
		/// </summary>
		public static List<ParameterSaveBase> ParameterListToParameterSaveList(RapidParameterList aParameterList)
		{
			var ret = new List<ParameterSaveBase>();
			foreach (var x in aParameterList.Parameters)
				ret.Add(RapidParameterToParameterSave(x));
			return ret;
		}

		/// <summary>
		/// Only parameters already in the list are updated: saved records with no match are
		/// ignored, and a parameter with no matching record keeps its current values.
		/// </summary>
		public static void FillRapidParameterFromParameterSave(RapidParameterList aParameterList, List<ParameterSaveBase> aParameterSaveList)
		{
			foreach (var x in aParameterList.Parameters)
			{
				foreach (var y in aParameterSaveList)
					if ((y.Type == x.Type) && (y.PropertyName == x.ParameterName))
					{
						FillRapidParameterFromParameterSaveTo(x, y);
						// Stops at the first match, so if the save list holds duplicates, the
						// earliest one wins.
						break;
					}
			}
		}

		public static ParameterSaveBase RapidParameterToParameterSave(RapidParameter aRapidParameter)
		{
			ParameterSaveBase ret = null;
			// Each case creates the subclass whose constructor sets the matching Type, so the
			// record reports the same Type as the parameter it came from.
			switch (aRapidParameter.Type)
			{
				case RapidParameter.Types.Double:
					ret = new ParameterSaveDouble()
					{
						Value = aRapidParameter.ValueDouble,
						DoubleDisplayDecimalPlaces = aRapidParameter.DoubleDisplayDecimalPlaces,
						ValueMin = aRapidParameter.RangeDouble.LowerBound,
						ValueMax = aRapidParameter.RangeDouble.UpperBound
					};
					break;
				case RapidParameter.Types.Int32:
					ret = new ParameterSaveInt32()
					{
						Value = aRapidParameter.ValueInt32,
						ValueMin = aRapidParameter.RangeInt32.LowerBound,
						ValueMax = aRapidParameter.RangeInt32.UpperBound
					};
					break;
				case RapidParameter.Types.Int64:
					ret = new ParameterSaveInt64()
					{
						Value = aRapidParameter.ValueInt64,
						ValueMin = aRapidParameter.RangeInt64.LowerBound,
						ValueMax = aRapidParameter.RangeInt64.UpperBound
					};
					break;
				case RapidParameter.Types.Enum:
					ret = new ParameterSaveEnum()
					{
						Value = aRapidParameter.ValueEnum
					};
					break;
				case RapidParameter.Types.String:
					ret = new ParameterSaveString()
					{
						Value = aRapidParameter.ValueString
					};
					break;
				case RapidParameter.Types.Bool:
					ret = new ParameterSaveBool()
					{
						Value = aRapidParameter.ValueBool
					};
					break;
				case RapidParameter.Types.StringSet:
					ret = new ParameterSaveStringSet()
					{
						ValueStringSetIndex = aRapidParameter.ValueStringSetIndex,
						RangeStringSet = new List<string>(aRapidParameter.RangeStringSet.Values)
					};
					break;
				case RapidParameter.Types.Button:
					// A button has no value; only the common fields set below are saved for it.
					ret = new ParameterSaveButton();
					break;
			}
			// The fields shared by every type are filled after the switch, and ParameterName
			// becomes PropertyName, the key used when matching on load.
			ret.DisplayName = aRapidParameter.DisplayName;
			ret.PropertyName = aRapidParameter.ParameterName;
			ret.IsSettable = aRapidParameter.IsSettable;
			ret.Units = aRapidParameter.Units;

			return ret;
		}

		/// <summary>
		/// Overwrites the settable flag, units, value and range of an existing parameter, but
		/// leaves its name and display name unchanged.
		/// </summary>
		public static void FillRapidParameterFromParameterSaveTo(RapidParameter aRapidParameter, IParameterSaveBase aParameterSave)
		{
			aRapidParameter.IsSettable = aParameterSave.IsSettable;
			aRapidParameter.Units = aParameterSave.Units;
			// A record whose runtime class does not match its Type makes the cast in that case
			// throw InvalidCastException.
			switch (aParameterSave.Type)
			{
				case RapidParameter.Types.Double:
					var ret = (ParameterSaveDouble)aParameterSave;
					aRapidParameter.ValueDouble = ret.Value;
					aRapidParameter.RangeDouble = new Settings.Range<double>(ret.ValueMin, ret.ValueMax);
					aRapidParameter.DoubleDisplayDecimalPlaces = ret.DoubleDisplayDecimalPlaces;
					break;
				case RapidParameter.Types.Int32:
					var ret2 = (ParameterSaveInt32)aParameterSave;
					aRapidParameter.ValueInt32 = ret2.Value;
					aRapidParameter.RangeInt32 = new Settings.Range<int>(ret2.ValueMin, ret2.ValueMax);
					break;
				case RapidParameter.Types.Int64:
					var ret3 = (ParameterSaveInt64)aParameterSave;
					aRapidParameter.ValueInt64 = ret3.Value;
					aRapidParameter.RangeInt64 = new Settings.Range<long>(ret3.ValueMin, ret3.ValueMax);
					break;
				case RapidParameter.Types.Enum:
					var ret4 = (ParameterSaveEnum)aParameterSave;
					aRapidParameter.ValueEnum = ret4.Value;
					break;
				case RapidParameter.Types.String:
					var ret5 = (ParameterSaveString)aParameterSave;
					aRapidParameter.ValueString = ret5.Value;
					break;
				case RapidParameter.Types.Bool:
					var ret6 = (ParameterSaveBool)aParameterSave;
					aRapidParameter.ValueBool = ret6.Value;
					break;
				case RapidParameter.Types.StringSet:
					var ret7 = (ParameterSaveStringSet)aParameterSave;
					aRapidParameter.ValueStringSetIndex = ret7.ValueStringSetIndex;
					// The index is set before the choices are replaced, and the choices are
					// rebuilt from the saved strings in their saved order.
					aRapidParameter.RangeStringSet = new Settings.RangeArray<string>(0, ret7.RangeStringSet.ToArray());
					break;
				case RapidParameter.Types.Button:
					// A button only goes through the cast, because there is no value to restore.
					var ret8 = (ParameterSaveButton)aParameterSave;
					break;
			}
		}

		/// <summary>
		/// Builds a fresh parameter instead of updating one, taking its name, display name and type
		/// from the record, then copies the values per type in the same way as
		/// FillRapidParameterFromParameterSaveTo.
		/// </summary>
		public static RapidParameter ParameterSaveToRapidParameter(IParameterSaveBase aParameterSave)
		{
			RapidParameter ret = new RapidParameter(aParameterSave.PropertyName, aParameterSave.DisplayName, aParameterSave.Type)
			{
				IsSettable = aParameterSave.IsSettable,
				Units = aParameterSave.Units
			};

			switch (aParameterSave.Type)
			{
				case RapidParameter.Types.Double:
					var ret2 = (ParameterSaveDouble)aParameterSave;
					ret.ValueDouble = ret2.Value;
					ret.RangeDouble = new Settings.Range<double>(ret2.ValueMin, ret2.ValueMax);
					ret.DoubleDisplayDecimalPlaces = ret2.DoubleDisplayDecimalPlaces;
					break;
				case RapidParameter.Types.Int32:
					var ret3 = (ParameterSaveInt32)aParameterSave;
					ret.ValueInt32 = ret3.Value;
					ret.RangeInt32 = new Settings.Range<int>(ret3.ValueMin, ret3.ValueMax);
					break;
				case RapidParameter.Types.Int64:
					var ret4 = (ParameterSaveInt64)aParameterSave;
					ret.ValueInt64 = ret4.Value;
					ret.RangeInt64 = new Settings.Range<long>(ret4.ValueMin, ret4.ValueMax);
					break;
				case RapidParameter.Types.Enum:
					var ret5 = (ParameterSaveEnum)aParameterSave;
					ret.ValueEnum = ret5.Value;
					break;
				case RapidParameter.Types.String:
					var ret6 = (ParameterSaveString)aParameterSave;
					ret.ValueString = ret6.Value;
					break;
				case RapidParameter.Types.Bool:
					var ret7 = (ParameterSaveBool)aParameterSave;
					ret.ValueBool = ret7.Value;
					break;
				case RapidParameter.Types.StringSet:
					var ret8 = (ParameterSaveStringSet)aParameterSave;
					ret.ValueStringSetIndex = ret8.ValueStringSetIndex;
					ret.RangeStringSet = new Settings.RangeArray<string>(0, ret8.RangeStringSet.ToArray());
					break;
				case RapidParameter.Types.Button:
					var ret9 = (ParameterSaveButton)aParameterSave;
					break;
			}
			return ret;
		}
	}
}
