using System;
using System.Collections.Generic;

namespace EvlaLin.ResultAndError
{
	/// <summary>
	/// Outcome of an operation together with the errors it collected.
	/// </summary>
	public class Results
	{
		private readonly List<Error> errors = new List<Error>();

		public Results(ProcessOutcome outcome)
		{
			this.Outcome = outcome;
		}

		public ProcessOutcome Outcome { get; set; }

		public List<Error> Errors => errors;

		/// <summary>
		/// Gives the outcome, then one line per error.
		/// </summary>
		public override string ToString()
		{
			string returnValue = "Outcome: " + Outcome;
			foreach (Error error in errors)
				returnValue += Environment.NewLine + " " + error;
			return returnValue;
		}
	}
}
