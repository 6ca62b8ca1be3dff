/*
 * Records the steps of a calculation in static lists while debug tools are enabled. PrintLog
 * formats them, reports the last value as the result to the Unity console and OnLog, and then
 * clears both lists.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Garrato
{
	public class RPGConsole
	{
		static List<float> values = new List<float>();
		static List<string> stepnames = new List<string>();
		public static System.Action<string> OnLog;
		public static void StepLog(float value, string stepname)
		{
			if (!MonoBehaviourSingleton<GarratoMaster>.Instance.buildSettings.enableDebugTools) return;
			// Rounds to two decimals: 3.14159 becomes 3.14.
			values.Add(Mathf.Round(value * 100f) / 100f);
			stepnames.Add(stepname);
		}

		public static void StepLog(string stepname)
		{
			if (!MonoBehaviourSingleton<GarratoMaster>.Instance.buildSettings.enableDebugTools) return;
			// NaN marks a step that has a name only; PrintLog prints just that name.
			values.Add(float.NaN);
			stepnames.Add(stepname);
		}
		

		public static void ClearLog()
		{
			if (!MonoBehaviourSingleton<GarratoMaster>.Instance.buildSettings.enableDebugTools) return;
			values = new List<float>();
			stepnames = new List<string>();
		}

		public static void PrintLog(string info)
		{
			if (!MonoBehaviourSingleton<GarratoMaster>.Instance.buildSettings.enableDebugTools) return;
			string stepLines = "";
			for (int i = 0; i < values.Count; i++)
			{
				if (float.IsNaN(values[i]))
				{
					stepLines = stepLines + stepnames[i] + "\n";
				}
				else
				{

					stepLines = stepLines + values[i] + ": " + stepnames[i] + "\n";
				}
			}

			if(RPGBalance.Instance.enableRPGConsoleLogging) Debug.Log(string.Format("<color=green>RPG:</color> {0} = {1} \n\n", info, values[values.Count - 1]) + stepLines);

			OnLog?.Invoke(string.Format("<color=green>{0} = {1} </color>\n\n", info, values[values.Count - 1]) + stepLines);
			
			values = new List<float>();
			stepnames = new List<string>();
		}
	}
}
