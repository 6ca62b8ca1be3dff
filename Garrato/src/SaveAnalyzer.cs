/*
 * Builds a plain-text size report by serializing each part of a fresh world snapshot on its own
 * and recording its byte length. AnalyzeSaveGame pauses the game if needed, finds the generic
 * SerializeValue by reflection, and then walks the world scene, each map and its cells, and the
 * record states. AnalyzeScene and GetSerializedLength share one SerializerInfo, passed by ref,
 * that carries the method, format and context. The sizes are serialized lengths before any
 * compression.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using Sirenix.Serialization;
using Garrato;
using UnityEngine;
using Object = UnityEngine.Object;
using Garrato.RecordSystem;

namespace Garrato
{
	public static class SaveAnalyzer
	{
		/// <summary>
		/// Writes a plain-text size report of the live world state, not of a file on disk. The
		/// pause state is restored afterwards.
		/// </summary>
		public static void AnalyzeSaveGame(string savePath, bool json)
		{
			// A game that was already paused stays paused, because the end of the method only
			// unpauses when this call did the pausing.
			var wasPaused = GarratoGame.instance.isPaused;
			if (!wasPaused) GarratoGame.instance.PauseGame(true, true);

			SerializerInfo info;
			// Every field of the struct local must be assigned before info is passed by ref.
			// Starting method at null means a failed lookup leaves it null, and each later
			// measurement then reports -1.
			info.method = null;
			// Finds the generic SerializeValue<T>(T, DataFormat, SerializationContext) overload by
			// reflection, so that each value is serialized with its runtime type.
			foreach (MethodInfo m in typeof(SerializationUtility).GetMethods().Where(m => m.Name == "SerializeValue"))
			{
				// is SerializeValue<T>(T value, DataFormat format, SerializationContext context) { ... }
				if (m.IsGenericMethod && m.GetParameters().Length == 3)
				{
					ParameterInfo[] methodArgs = m.GetParameters();

					// The first parameter is the generic T, so only the second and third parameter
					// types identify the overload.
					if (methodArgs[1].ParameterType != typeof(DataFormat)) continue;
					if (methodArgs[2].ParameterType != typeof(SerializationContext)) continue;

					info.method = m;
					break;
				}
			}

			// This is a new snapshot taken from the running game, separate from any save already
			// written.
			WorldState state = GarratoGame.instance.worldData.SaveGameState();

			info.format = DataFormat.Binary;
			if (json) info.format = DataFormat.JSON;

			info.context = new SerializationContext();
			info.context.StringReferenceResolver = new LookupTableRefResolver();

			string txt = "";

			//	WORLD
			txt += "WORLD: " + state.world.id;
			txt += AnalyzeScene("\t", state.world, ref info);

			//	MAPS
			foreach (MapState map in state.maps)
			{
				txt += "\n\tMAP: " + map.id;
				txt += AnalyzeScene("\t\t", map.sceneState, ref info);

				//	CELLS
				foreach (SceneState cell in map.cells)
				{
					txt += "\n\t\tcell: " + cell.id;
					txt += AnalyzeScene("\t\t\t", cell, ref info);
				}
			}

			txt += "\n\nRECORDS:";
			// The total serializes the whole dictionary at once, so it need not equal the sum of
			// the lines below. Those lines also list only failures and entries over 1000 bytes.
			int totalBytes = GetSerializedLength(state.recordStates, ref info);
			txt += "\n\ttotal:" + totalBytes;

			foreach (var record in state.recordStates)
			{
				int length = GetSerializedLength(record.Value, ref info);

				if (length == -1)
				{
					txt += "\n\t\t" + record.Key + ": FAILED";
				}
				else if (length > 1000)
				{
					txt += "\n\t\t" + record.Key + ": " + length + " B";
				}

				// Only values of this nested dictionary type are broken down further. Their
				// individual records are listed when they fail or exceed 500 bytes.
				if (record.Value is Dictionary<string, Dictionary<string, RecordTableState>> dic)
				{
					foreach (var extensionType in dic)
					{
						foreach (KeyValuePair<string, RecordTableState> typeKey in extensionType.Value)
						{
							// A null table would throw when its records are enumerated, so it is
							// skipped.
							if (typeKey.Value == null) continue;

							foreach (var recordState in typeKey.Value.records)
							{
								length = GetSerializedLength(recordState, ref info);

								if (length == -1)
								{
									txt += "\n\t\t\t" + recordState.id + ": FAILED";
								}
								else if (length > 500)
								{
									txt += "\n\t\t\t" + recordState.id + ": " + length + " B";
								}
							}
						}
					}
				}
			}

			// ASCII encoding turns non-ASCII characters in IDs into '?'.
			byte[] data = System.Text.Encoding.ASCII.GetBytes(txt);

			File.WriteAllBytes(savePath, data);

			if (!wasPaused) GarratoGame.instance.PauseGame(false, true);
		}
		private static string AnalyzeScene(string prefix, SceneState sceneState, ref SerializerInfo info)
		{
			int bytes = GetSerializedLength(sceneState, ref info);
			// Each report line starts with a newline plus the indentation prefix. For example, a
			// cell passes "\t\t\t" and its object lines get two more tabs.
			prefix = "\n" + prefix;

			string text = prefix + "scene: " + FormatLength(bytes);

			text += prefix + "\tDynamic Object Count:" + sceneState.dynamicObjects.Count + ", size: " + FormatLength(GetSerializedLength(sceneState.dynamicObjects, ref info));
			text += prefix + "\tDynamic Objects (> 1 kb):";

			foreach (ObjectSave dynamicObj in sceneState.dynamicObjects)
			{
				// Objects of 1000 bytes or fewer count toward the size above but are not listed.
				// Failures are always listed.
				int length = GetSerializedLength(dynamicObj, ref info);

				if (length == -1)
				{
					text += prefix + "\t\t" + dynamicObj.id + ": FAILED";
				}
				else if (length > 1000)
				{
					text += prefix + "\t\t" + dynamicObj.id + ": " + length + " B";
				}
			}

			text += prefix + "\tStatic Object Count:" + sceneState.staticObjects.Count + ", size: " + FormatLength(GetSerializedLength(sceneState.staticObjects, ref info));
			text += prefix + "\tStatic Objects (> 1 kb):";

			foreach (ObjectSave staticObj in sceneState.staticObjects)
			{
				int length = GetSerializedLength(staticObj, ref info);

				if (length == -1)
				{
					text += prefix + "\t\t" + staticObj.id + ": FAILED";
				}
				else if (length > 1000)
				{
					text += prefix + "\t\t" + staticObj.id + ": " + length + " B";
				}
			}

			return text;
		}
		internal static string FormatLength(int length)
		{
			// -1 is the failure marker returned by GetSerializedLength.
			if (length == -1) return "FAILED";
			return length + " B";
		}
		/// <summary>
		/// Returns -1 if serialization throws, and also if no matching method was found and
		/// info.method is null.
		/// </summary>
		private static int GetSerializedLength(object value, ref SerializerInfo info)
		{
			try
			{
				// The method is closed over the runtime type of value, so an ObjectSave is
				// serialized as ObjectSave and not as object. A null value throws on GetType and
				// is counted as -1.
				byte[] data = (byte[])info.method.MakeGenericMethod(value.GetType()).Invoke(null, new object[] { value, info.format, info.context });
				return data.Length;
			}
			catch
			{
				return -1;
			}
		}

		[StructLayout(LayoutKind.Auto)]
		struct SerializerInfo
		{
			public MethodInfo method;

			public DataFormat format;
			public SerializationContext context;
		}
	}
}
