using System;
using System.Linq;

namespace EvlaLin.ResultAndError
{
	public class ResultsWithValue<T> : Results
	{
		public ResultsWithValue(ProcessOutcome outcome, T value ) : base(outcome)
		{
			this.Value = value;
		}

		public T Value { get; set; }

		public override string ToString()
		{
			string returnValue = base.ToString();
			returnValue += Environment.NewLine + " Value: " + ((Value != null) ? Value.ToString() : " NULL");

			return returnValue;
		}

		public void AddWithoutValue(Results b)
		{
			if (b != null)
			{
				// A null b leaves this result unchanged.
				this.Outcome = (this.Outcome == ProcessOutcome.Succeeded && b.Outcome == ProcessOutcome.Succeeded) ? ProcessOutcome.Succeeded : ProcessOutcome.Failed;
				for (int i = 0; i < b.Errors.Count; i++)
				{
					this.Errors.Add(b.Errors[i]);
				}
			}
		}

		public void AddWithValueB(ResultsWithValue<T> b)
		{
			if (b != null)
			{
				this.Outcome = (this.Outcome == ProcessOutcome.Succeeded && b.Outcome == ProcessOutcome.Succeeded) ? ProcessOutcome.Succeeded : ProcessOutcome.Failed;
				for (int i = 0; i < b.Errors.Count; i++)
				{
					this.Errors.Add(b.Errors[i]);
				}
				// b.Value replaces the current value rather than being added to it.
				this.Value = b.Value;
			}
		}

		/// <summary>
		/// Add two results with value, to create a result with value of type of a.Value
		/// Errors are concatenated and Outcome is succceed if both a and b Outcome is Succeeded
		/// </summary>
		/// <param name="a"></param>
		/// <param name="b"></param>
		/// <returns></returns>
		public static ResultsWithValue<T> operator + (ResultsWithValue<T> a, ResultsWithValue<T> b)
		{
			// a and b must not be null, because both are read without a check. The result is
			// Succeeded only if both inputs succeeded.
			ProcessOutcome outcome =  (a.Outcome == ProcessOutcome.Succeeded  && b.Outcome == ProcessOutcome.Succeeded) ? ProcessOutcome.Succeeded : ProcessOutcome.Failed;

			dynamic aValue = a.Value;
			dynamic bValue = b.Value;

			dynamic resultValue;
			Error addError = null;

			// check: if one dynamic type is null, then set resultValue as the other typed value
			if (aValue == null && bValue != null)
			{
				// Only one value is null here, so the other is returned unchanged instead of
				// adding. When both are null, the sum is taken below.
				resultValue = (T)bValue;
			}
			else
			{
				if (aValue != null && bValue == null)
				{
					resultValue = (T)aValue;
				}
				else
				{
					// Otherwise add them
					try
					{
						// Uses dynamic binding, so '+' resolves at run time on the actual types: 2
						// + 3 gives 5 for int, "a" + "b" gives "ab" for string. If T has no '+',
						// the binder throws and the value falls back to default(T) with an input
						// error.
						resultValue = (T)(aValue + bValue);
					}
					catch (System.Exception e)
					{
						resultValue = default(T);
						addError = new Error(ErrorCategory.InvalidInput, 2, "Unable to add ResultsWithValue<T> value types.", e);
					}
				}
			}

			ResultsWithValue<T> result = new ResultsWithValue<T>( outcome, value: (T)resultValue );

			// Copy errors from both
			// 1
			for (int i = 0; i < a.Errors.Count; i++)
			{
				result.Errors.Add(a.Errors[i]);
			}
			// 2
			for (int i = 0; i < b.Errors.Count; i++)
			{
				result.Errors.Add(b.Errors[i]);
			}
			// 3
			if (addError != null)
			{
				// The add error goes last, after the errors of a and b, and it does not change the
				// outcome computed from a and b.
				result.Errors.Add(addError);
			}

			return result;
		}

		public static ResultsWithValue<T> operator +(ResultsWithValue<T> a, Results b)
		{
			ProcessOutcome outcome = (a.Outcome == ProcessOutcome.Succeeded && b.Outcome == ProcessOutcome.Succeeded) ? ProcessOutcome.Succeeded : ProcessOutcome.Failed;

			dynamic aValue = a.Value;

			// The value of a is kept as it is, because b carries no value.
			T resultValue = (T)aValue;			

			ResultsWithValue<T> result = new ResultsWithValue<T>(outcome, value: resultValue );

			// Copy errors from both
			// 1
			for (int i = 0; i < a.Errors.Count; i++)
			{
				result.Errors.Add(a.Errors[i]);
			}
			// 2
			for (int i = 0; i < b.Errors.Count; i++)
			{
				result.Errors.Add(b.Errors[i]);
			}
			
			return result;
		}

	}
}
