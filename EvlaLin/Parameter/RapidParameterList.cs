/*
 * Keeps an ordered, named list of RapidParameter objects and converts it to and from
 * ParameterSaveList through ParameterHelper for saving and loading.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using EvlaLin.Parameter.SaveObjects;

namespace EvlaLin.Parameter
{
	// Container for parameters, to make easy save and load possible.
	public class RapidParameterList
	{
		private readonly List<RapidParameter> parameters = new List<RapidParameter>();
		private string name = "Unknon";

		public RapidParameterList(string name)
		{
			this.name = name;
		}

		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		/// <summary>
		/// Excluded from XML serialization; persistence goes through ToParameterSaveList.
		/// </summary>
		[XmlIgnore]
		public List<RapidParameter> Parameters
		{
			get { return parameters; }
		}


		public void AddParamter(RapidParameter aRapidParameter)
		{
			parameters.Add(aRapidParameter);
		}

		public void AddRange(List<RapidParameter> tempModelParameters)
		{
			parameters.AddRange(tempModelParameters);
		}

		public ParameterSaveList ToParameterSaveList()
		{
			return new ParameterSaveList
			{
				Name = name,
				Parameters = ParameterHelper.ParameterListToParameterSaveList(this)
			};
		}

		public void SetValueFromParameterSaveList(ParameterSaveList aParameterSaveList)
		{
			ParameterHelper.FillRapidParameterFromParameterSave(this, aParameterSaveList.Parameters);
		}

		/// <summary>
		/// Appends a new parameter built from each saved entry and replaces none;
		/// SetValueFromParameterSaveList instead passes this list itself to ParameterHelper.
		/// </summary>
		public void AddParameterSaveList(ParameterSaveList aParameterSaveList)
		{
			foreach (IParameterSaveBase parameterSaveBase in aParameterSaveList.Parameters)
			{
				AddParamter(ParameterHelper.ParameterSaveToRapidParameter(parameterSaveBase));
			}
		}

		/// <summary>
		/// Linear scan returning the first parameter with that ParameterName, or null; the add
		/// methods don't check for duplicate names.
		/// </summary>
		public RapidParameter GetParameterByName(string aPropertyName)
		{
			RapidParameter rp = null;
			foreach (RapidParameter parameter in parameters)
			{
				if (parameter.ParameterName == aPropertyName)
				{
					rp = parameter;
					break;
				}
			}

			return rp;
		}
	}
}
