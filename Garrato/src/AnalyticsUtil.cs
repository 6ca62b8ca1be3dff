/*
 * Builds GameAnalytics design event IDs by appending up to four parameters to the event ID, each
 * after a colon, and submits them with an optional value. Nothing is sent until Initialize has
 * run. A null or empty parameter becomes NULL, so ("Quest", "Start", null) yields
 * Quest:Start:NULL.
 */
using System;
using GameAnalyticsSDK;
using UnityEngine;
using UnityEngine.Serialization;

public static class AnalyticsUtil
{

	private static bool IsInitialized;
	
	public static void Initialize()
	{
		IsInitialized = true;
	}

	public static void SubmitDesignEvent(string eventID, params string[] parameters)
	{
		// Passes a null value, so the event is sent without one.
		SubmitDesignEvent(eventID, null, parameters);
	}

	public static void SubmitDesignEvent(string eventID, float? floatValue, params string[] parameters)
	{
		if (!IsInitialized)
			return;
		// These checks throw to the caller; only the GameAnalytics call itself is caught and
		// logged.
		if (parameters.Length > 4)
			throw new Exception("Analytics :: Cannot SubmitEvent with more than 4 parameters");

		string finalEventID = eventID;

		foreach (string parameter in parameters)
		{
			string parameterString = parameter;
			if (parameter != null && parameter.Length > 64)
				throw new Exception("Analytics :: Parameter " + parameter + " is more than 64 characters");
			if (string.IsNullOrEmpty(parameterString))
				parameterString = "NULL";

			finalEventID += ":" + parameterString;
		}

		try
		{
			if (floatValue != null)
				GameAnalytics.NewDesignEvent(finalEventID, (float) floatValue);
			else
				GameAnalytics.NewDesignEvent(finalEventID);
		}
		catch (Exception e)
		{
			Debug.LogError("Failed to Submit Design Event " + e.Message);
		}
	}

	/// <summary>
	/// Builds the ID the same way as the nullable overload, but always sends a value.
	/// </summary>
	public static void SubmitDesignEvent(string eventID, float floatValue, params string[] parameters)
	{
		if (!IsInitialized)
			return;
		if (parameters.Length > 4)
			throw new Exception("Analytics :: Cannot SubmitEvent with more than 4 parameters");

		string finalEventID = eventID;

		foreach (string parameter in parameters)
		{
			string parameterString = parameter;
			if (parameter != null && parameter.Length > 64)
				throw new Exception("Analytics :: Parameter " + parameter + " is more than 64 characters");
			if (string.IsNullOrEmpty(parameterString))
				parameterString = "NULL";

			finalEventID += ":" + parameterString;
		}

		try
		{
			GameAnalytics.NewDesignEvent(finalEventID, floatValue);
		}
		catch (Exception e)
		{
			Debug.LogError("Failed to Submit Design Event " + e.Message);
		}
	}

	public static void SubmitGoldEconomyEvent(GAResourceFlowType flowType, float delta)
	{
		if (!IsInitialized)
			return;

		// Reports gold as the currency and as both the item type and id, with delta as the amount.
		GameAnalytics.NewResourceEvent(flowType, "Gold", delta, "Gold", "Gold");
	}
}
