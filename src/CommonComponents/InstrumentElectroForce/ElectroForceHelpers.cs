/*
 * Formats ElectroForce variable values for display: ToDisplay and UnitsString look up a variable
 * by id and apply the app's variable preferences when available. AverageValueString combines both
 * to show the mean of a results column.
 */
using System;
using CalroVex.Utils;
using CalroVex.CommonComponents.Variables;
using CalroVex.CommonComponents.ResultsHandler;

namespace CalroVex.CommonComponents.InstrumentElectroForce
{
	public class ElectroForceHelpers
	{

		internal static string ToDisplay(double value, Guid variableId)
		{
			// use the variableId to get the variable object
			IVariableDisplay v = VariablesManager.Instance.FindVariable(variableId);
			if(v != null && MainApp.App is IVariablesApp)
			{
				IVariablePreferences vp = ((IVariablesApp)MainApp.App).VariablesHandler.VariablePreferences;
				return v.Format(value, vp, null);
			}
			else
			{
				// Without a known variable or a variables-aware app, the value falls back to plain
				// double ToString with no unit conversion.
				return value.ToString();
			}
		}

		internal static string UnitsString(Guid variableId)
		{
			// use the variableId to get the variable object
			IVariableDisplay v = VariablesManager.Instance.FindVariable(variableId);
			if(v != null && MainApp.App is IVariablesApp)
			{
				IVariablePreferences vp = ((IVariablesApp)MainApp.App).VariablesHandler.VariablePreferences;
				return v.GetCurrentUnits(vp);
			}
			else
			{
				return string.Empty;
			}
		}

		internal static string AverageValueString(Guid varId, ResultsMatrix rm)
		{
			if(rm.ContainsVariable(varId))
			{
				double[] values = rm.GetDoubles(varId, 0, rm.PointCount, true);
				if(values.Length > 0)
				{
					double avg = 0.0;
					int ct = 0;
					// NaN points are skipped and left out of the count, so [1, NaN, 3] averages to
					// 2; an all-NaN column returns empty.
					foreach(double d in values)
					{
						if(!double.IsNaN(d))
						{
							avg = avg + d;
							++ct;
						}
					}
					if(ct > 0)
					{
						avg = avg/ct;
						return string.Format(" {0} {1}", ToDisplay(avg, varId), UnitsString(varId));
					}
				}
			}
			return string.Empty;
		}
	}
}
