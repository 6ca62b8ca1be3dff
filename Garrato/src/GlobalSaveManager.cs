/*
 * Saves and loads game sessions as files under the persistent data folder's Saves directory. A
 * save writes a header chunk (name, character, time, version, screenshot) followed by the world
 * state, which is Odin-serialized and then gzip-compressed. The JSON debug save skips both the
 * header and the compression. Loading reads the header to find where the body starts, decompresses
 * and deserializes it, patches older versions up to the current one, and hands the state to
 * GarratoMaster. Quicksave and autosave rotate numbered backups by renaming files before starting
 * an asynchronous save that runs as a coroutine spread over several frames.
 */
using GPUInstancer;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Garrato.Utility;
using Garrato.UI;
using Sirenix.Serialization;
using UnityEngine.Experimental.Rendering;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Debug = UnityEngine.Debug;
using RG.ImGui;

namespace Garrato
{
	[ScanClassForReload]
	public class GlobalSaveManager : MonoBehaviourSingleton<GlobalSaveManager>
	{
		/// <summary>
		/// In the save file name patterns, {0} is the character name and {1} is the backup index.
		/// </summary>
		static string quicksaveFile = "quicksave_{0}";
		static string quicksaveBackupFile = "quicksave_{0}_backup_{1}";
		static string autosaveFile = "autosave_{0}";
		static string autosaveBackupFile = "autosave_{0}_backup_{1}";
		static string quicksaveName = "Quicksave";
		static string autosaveName = "Autosave";
		static string jsonDebugFile = "debug_json";
		static string analyzeFile = "analyze";
		static int quickSaveBackupCount = 3;
		static int autoSaveBackupCount = 3;

		/// <summary>
		/// GetSaveHead marks a header below the minimum as an error and below the warning level as
		/// a warning. LoadGame patches any version below the current one.
		/// </summary>
		static int minimumSaveVersion = 3;
		static int warningSaveVersion = 3;
		static int currentSaveVersion = 4;

		/// <summary>
		/// Target screenshot width in pixels; the height follows the screen's aspect ratio.
		/// </summary>
		static int screenshotWidth = 300;

		/// <summary>
		/// LoadPreparedState reads this field; when it is null, the save cache is cleared first and
		/// LoadGameState receives null.
		/// </summary>
		[NonSerialized]
		public GarratoState statePreparedToLoad;

		#region SAVE/LOAD

		public void LoadPreparedState()
		{
			if (statePreparedToLoad == null) GarratoGame.instance.worldData.ClearSaveCache();
			WorldManager.instance.loadedCells = new List<CellData>();
			GarratoGame.instance.worldData.LoadGameState(statePreparedToLoad?.worldSave);
		}

		/// <summary>
		/// The string resolver stores Unity object references as lookup-table ids, and ReadSaveFile
		/// uses the same resolver so those ids map back to objects.
		/// </summary>
		byte[] SerializeSave(WorldState worldState, bool json = false)
		{
			GarratoState state = new GarratoState();
			state.worldSave = worldState;

			DataFormat format = json ? DataFormat.JSON : DataFormat.Binary;

			var context = new SerializationContext();
			context.Config = new SerializationConfig();
			context.StringReferenceResolver = new LookupTableRefResolver();

			return SerializationUtility.SerializeValue(state, format, context);
		}
		byte[] CompressSave(byte[] serializedWorldState)
		{
			serializedWorldState = Compress(serializedWorldState);
			return serializedWorldState;
		}
		void WriteSave(SaveHead head, byte[] serializedWorldState, bool json)
		{
			DataFormat format = json ? DataFormat.JSON : DataFormat.Binary;
			if (json)
			{
				Debug.Log("Writing " + serializedWorldState.Length + " bytes in " + format + " format to " + GetSavePath(head.fileName));
				File.WriteAllBytes(GetSavePath(head.fileName), serializedWorldState);
				return;
			}
			// The header goes first so that GetSaveHead can parse it and ReadSaveFile can skip
			// exactly head.length bytes to reach the body.
			byte[] combinedData = SaveHead.CombineChunks(new byte[][] { head.Serialize(), serializedWorldState });
			Debug.Log("Writing " + combinedData.Length + " bytes in " + format + " format to " + GetSavePath(head.fileName));
			File.WriteAllBytes(GetSavePath(head.fileName), combinedData);
		}
		public SaveHead GetSaveHead(string filename)
		{
			SaveHead head = new SaveHead();

			try
			{
				byte[] bytes = File.ReadAllBytes(GetSavePath(filename));
				head.Deserialize(bytes);
				head.fileName = filename;

				// With both thresholds at 3, a version-2 save gets error, oldVersion and
				// versionWarning, while a version-3 save gets no flag and is patched later in
				// LoadGame.
				if (head.saveVersion < minimumSaveVersion)
				{
					head.error = true;
					head.oldVersion = true;
				}
				if (head.saveVersion < warningSaveVersion)
				{
					head.versionWarning = true;
				}
			}
			catch (System.Exception e)
			{
				Debug.LogError("Could not read save head: " + e.Message);
				head.error = true;
			}

			// A file named "quicksave_Hero_backup_1" gets its display name extended from
			// "Quicksave" to "Quicksave (1)".
			if (filename.Contains("backup_"))
			{
				Match m = Regex.Match(filename, "backup_(\\d*)");
				if (m.Success)
				{
					head.saveName += " (" + m.Groups[1].Value + ")";
				}
			}

			return head;
		}
		public bool SaveFileExists(string filename)
		{
			return File.Exists(GetSavePath(filename));
		}
		public void DeleteSaveFile(string filename)
		{
			if (SaveFileExists(filename)) File.Delete(GetSavePath(filename));
		}
		public GarratoState ReadSaveFile(string filename)
		{
			SaveHead head = GetSaveHead(filename);

			if (head.error)
			{
				Debug.LogWarning("Could not deserialize save head at " + filename);
				return null;
			}

			// The whole file is read again and the body is copied out after the header's length.
			// This expects the non-JSON layout from WriteSave: header bytes, then gzip data.
			byte[] serializedState = File.ReadAllBytes(GetSavePath(filename));
			Debug.Log("Read " + serializedState.Length + " bytes from " + GetSavePath(filename));
			byte[] serializedWorldState = new byte[serializedState.Length - head.length];
			Array.Copy(serializedState, head.length, serializedWorldState, 0, serializedWorldState.Length);

			try
			{
				serializedWorldState = Decompress(serializedWorldState);
				var context = new DeserializationContext();
				context.Config = new SerializationConfig();
				context.StringReferenceResolver = new LookupTableRefResolver();

				return SerializationUtility.DeserializeValue<GarratoState>(serializedWorldState, DataFormat.Binary, context);
			}
			catch (System.Exception e)
			{
				Debug.LogWarning("Could not deserialize save values at " + filename + ": " + e.Message);
				return null;
			}
		}
		public bool LoadGame(string filename)
		{
			if (SaveFileExists(filename) == false) return false;

			GarratoState state = ReadSaveFile(filename);
			SaveHead head = GetSaveHead(filename);

			if (state == null) return false;

			// The save header records the version, and SavePatcher upgrades the deserialized state
			// in place before it is played.
			if (head.saveVersion < currentSaveVersion)
			{
				SavePatcher.ApplyPatch(state, head.saveVersion, currentSaveVersion);
			}

			// The game is paused, and GPU Instancer Hi-Z occlusion generators are disabled, before
			// control passes to GarratoMaster.PlayGame.
			if (GarratoGame.instance != null && !GarratoGame.instance.isPaused) GarratoGame.instance.PauseGame(true, true);

			foreach (GPUInstancerHiZOcclusionGenerator h in FindObjectsOfType<GPUInstancerHiZOcclusionGenerator>())
			{
				h.enabled = false;
			}

			GarratoMaster.PlayGame(state);
			return true;
		}

		public void SaveGameAsync(string fileName, string saveName, bool hideUI, bool json = false, Action onComplete = null)
		{
			StartCoroutine(SaveGameCoroutine(fileName, saveName, hideUI, json, onComplete));
		}

		Texture2D CreateScreenshot()
		{
			// For a 1920x1080 screen the scale is 300/1920 = 0.15625, which gives a 300x169 render
			// texture once the height 168.75 is rounded up.
			float outputScale = (float)screenshotWidth / Screen.width;

			RenderTexture rt = new RenderTexture(new RenderTextureDescriptor() { graphicsFormat = GraphicsFormat.R8G8B8A8_SRGB, width = Mathf.CeilToInt(Screen.width * outputScale), height = Mathf.CeilToInt(Screen.height * outputScale), volumeDepth = 1000, msaaSamples = 1, dimension = UnityEngine.Rendering.TextureDimension.Tex2D, sRGB = true });

			ScreenCapture.CaptureScreenshotIntoRenderTexture(rt);
			Texture2D screenshot = new Texture2D(rt.width, rt.height, TextureFormat.RGB24, false);
			// The active render texture is swapped in only for ReadPixels and is restored
			// afterwards, so other rendering keeps its target.
			RenderTexture currentRT = RenderTexture.active;
			RenderTexture.active = rt;
			screenshot.ReadPixels(new Rect(0, 0, rt.width, rt.height), 0, 0);
			screenshot.Apply();
			RenderTexture.active = currentRT;
			Destroy(rt);
			return screenshot;
		}
		Texture2D CreateScreenshotSlow()
		{
			// Captures at full screen resolution, then scales the texture in place to 300 pixels
			// wide with the height scaled by the same factor.
			Texture2D screenshot =  ScreenCapture.CaptureScreenshotAsTexture();
			float outputScale = (float)screenshotWidth / screenshot.width;
			Utility.TextureScale.Bilinear(screenshot, Mathf.CeilToInt(screenshot.width * outputScale), Mathf.CeilToInt(screenshot.height * outputScale));
			return screenshot;
		}
		
		IEnumerator SaveGameCoroutine(string fileName, string saveName, bool hideUI, bool json = false, Action onComplete = null)
		{
			// The world state is taken before the first yield, so it reflects the frame in which
			// the save began. Each later yield moves screenshotting, serialization, compression
			// and writing into separate frames.
			if (hideUI) GarratoGame.instance.gameUI.canvasGroup.alpha = 0;
			MessagingSystem.SendLegacyMessage(new SaveStartMessage());
			WorldState state = GarratoGame.instance.worldData.SaveGameState();
			yield return null;
			Texture2D screenshot = CreateScreenshotSlow();
			if (hideUI) GarratoGame.instance.gameUI.canvasGroup.alpha = 1;

			SaveHead head = new SaveHead();
			head.characterName = PlayerCharacter.instance.characterData.CharName;
			head.characterLevel = PlayerCharacter.instance.Stats.Level;

			head.saveTime = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
			head.saveVersion = currentSaveVersion;
			head.saveName = saveName;
			head.screenshot = screenshot;

			// Characters that are invalid in file names become underscores, the same as in
			// ConvertToValidFilename.
			string strippedFileName = fileName;
			foreach (char c in Path.GetInvalidFileNameChars())
			{
				strippedFileName = strippedFileName.Replace(c, '_');
			}
			head.fileName = strippedFileName;

			byte[] serializedWorldState = SerializeSave(state, json);
			yield return null;

			if (!json)
			{
				serializedWorldState = CompressSave(serializedWorldState);
			}
			yield return null;

			WriteSave(head, serializedWorldState, json);
			// The screenshot is destroyed only after WriteSave, because that method serializes the
			// header that holds it.
			Destroy(screenshot);
			MessagingSystem.SendLegacyMessage(new SaveStopMessage());
			if (onComplete != null) onComplete();
		}

		#endregion SAVE/LOAD

		public List<SaveHead> ReadAllSaveHeads()
		{
			DirectoryInfo dirInfo = new DirectoryInfo(GetSavePath());
			// The list is ordered by last write time, newest first. The debug and analyze files
			// are excluded, so listing and bulk deletion never touch them.
			FileInfo[] fileInfo = dirInfo.GetFiles().OrderByDescending(f => f.LastWriteTime).ToArray();

			List<SaveHead> headList = new List<SaveHead>();

			foreach (var file in fileInfo)
			{
				if (file.Name.EndsWith(".sav"))
				{
					string filename = Path.GetFileNameWithoutExtension(file.Name);
					if (filename == jsonDebugFile || filename == analyzeFile) continue;

					headList.Add(GetSaveHead(filename));
				}
			}

			return headList;
		}
		public bool AtLeastOneSave()
		{
			string[] fileNames = Directory.GetFiles(GetSavePath());
			foreach (var file in fileNames)
			{
				if (file.EndsWith(".sav"))
				{
					// Only the JSON debug file is excluded here, so an analyze.sav file alone
					// makes this return true.
					if (Path.GetFileNameWithoutExtension(file) == jsonDebugFile) continue;
					else return true;
				}
			}
			return false;
		}
		public bool IsSavableFilename(string filename)
		{
			// Invalid characters become underscores rather than being removed. A name such as "/"
			// therefore stays savable, and only a name that is empty or all spaces is rejected.
			filename = ConvertToValidFilename(filename);
			filename = filename.Replace(" ", string.Empty);
			if (filename == "") return false;
			return true;
		}

		public void MoveSaveFile(string filename, string moveTo)
		{
			string file = GetSavePath(filename);
			string fileTo = GetSavePath(moveTo);

			if (File.Exists(file))
			{
				// The destination is deleted first so the move overwrites it; a missing source
				// makes this a no-op.
				if (File.Exists(fileTo)) File.Delete(fileTo);

				File.Move(file, fileTo);
			}
		}

		public void AnalyzeDebugSave()
		{
			SaveAnalyzer.AnalyzeSaveGame(GetSavePath(analyzeFile), true);
			MessagingSystem.SendLegacyMessage(new GenericMessage { content = "Analyzed Game" }); 
		}
		public void DebugSave()
		{
			SaveGameAsync(jsonDebugFile, jsonDebugFile, false, true);
			MessagingSystem.SendLegacyMessage(new GenericMessage { content = "Debug Saved Game" }); 
		}
		/// <summary>
		/// Shifts the files before writing: the backup at index i-1 moves to i, and the main save
		/// moves to index 0. The loop runs from the last index down, so each slot is moved on before
		/// it is overwritten.
		/// </summary>
		public void AutoSave()
		{
			MessagingSystem.SendLegacyMessage(new AutoSaveMessage());
			string charName = PlayerCharacter.instance.characterData.CharName;
			// With a count of 3, the moves are backup_1 to backup_2, backup_0 to backup_1, and
			// autosave to backup_0. The old backup_2 is discarded.
			for (int i = autoSaveBackupCount - 1; i >= 0; i--)
			{
				string fromFile;
				if (i == 0) fromFile = string.Format(autosaveFile, charName);
				else fromFile = string.Format(autosaveBackupFile, charName, i - 1);
				string toFile = string.Format(autosaveBackupFile, charName, i);

				MoveSaveFile(ConvertToValidFilename(fromFile), ConvertToValidFilename(toFile));
			}

			SaveGameAsync(string.Format(autosaveFile, charName), autosaveName, false);
		}
		public void QuickSave()
		{
			string charName = PlayerCharacter.instance.characterData.CharName;
			for (int i = quickSaveBackupCount - 1; i >= 0; i--)
			{
				string fromFile;
				if (i == 0) fromFile = string.Format(quicksaveFile, charName);
				else fromFile = string.Format(quicksaveBackupFile, charName, i - 1);
				string toFile = string.Format(quicksaveBackupFile, charName, i);

				MoveSaveFile(ConvertToValidFilename(fromFile), ConvertToValidFilename(toFile));
			}

			// The save runs as a coroutine, so the message below is sent before the file is
			// actually written.
			SaveGameAsync(string.Format(quicksaveFile, charName), quicksaveName, false);
			MessagingSystem.SendLegacyMessage(new GenericMessage { content = "Quicksaved Game" });
		}
		
		public void LoadRecentFile(bool playGameIfNoSave, string playerName = null)
		{
			// Headers are sorted by their stored save time, not by file time. If a file fails to
			// load, the next most recent one is tried, and only when none loads does a new game
			// start.
			List<SaveHead> sortedFiles = ReadAllSaveHeads().OrderByDescending(h => h.SaveDateTimeConverted).ToList();
			foreach (SaveHead head in sortedFiles)
			{
				if (playerName == null || head.characterName == playerName)
				{
					if (LoadGame(head.fileName)) return;
				}
			}
			if (playGameIfNoSave)
			{
				GarratoMaster.PlayGame();
			}
		}
		public bool GetRecentHead(out SaveHead saveHead, string playerName = null)
		{
			List<SaveHead> sortedFiles = ReadAllSaveHeads().OrderByDescending(h => h.SaveDateTimeConverted).ToList();
			foreach (SaveHead head in sortedFiles)
			{
				if (playerName == null || head.characterName == playerName)
				{
					// Headers flagged as errors, including saves below the minimum version, are
					// never returned.
					if (!head.error)
					{
						saveHead = head;
						return true;
					}
				}
			}

			saveHead = null;
			return false;
		}
		public bool HasSaveFile()
		{
			return ReadAllSaveHeads().FirstOrDefault(h => !h.error) != null;
		}
		public void DeleteAllSaves()
		{
			List<SaveHead> saves = ReadAllSaveHeads();
		
			foreach (SaveHead head in saves)
			{
				DeleteSaveFile(head.fileName);
			}
		}

		string GetSavePath(string filename)
		{
			return GetSavePath() + filename + ".sav";
		}
		string GetSavePath()
		{
			// The Saves directory is created on demand; CreateDirectory does nothing when it
			// already exists.
			Directory.CreateDirectory(Application.persistentDataPath + "/Saves/");
			return Application.persistentDataPath + "/Saves/";
		}

		void LoadWorldDataFile(string filename)
		{
			// This applies the world state directly, without the version patching, pausing or
			// PlayGame steps that LoadGame performs.
			GarratoGame.instance.worldData.LoadGameState(ReadSaveFile(filename).worldSave);
		}
		public string ConvertToValidFilename(string filename)
		{
			string invalid = new string(Path.GetInvalidFileNameChars());
			return invalid.Aggregate(filename, (f, c) => f.Replace(c, '_'));
		}
		public bool IsBackup(string filename)
		{
			return false;
		}

		#region COMPRESSION

		public static byte[] Compress(byte[] data)
		{
			using (var compressedStream = new MemoryStream())
			{
				using (var zipStream = new GZipStream(compressedStream, CompressionMode.Compress))
				{
					zipStream.Write(data, 0, data.Length);
					// Closing the gzip stream flushes its final block and footer, so the array
					// returned by ToArray holds a complete gzip stream.
					zipStream.Close();
					return compressedStream.ToArray();
				}
			}
		}
		public static byte[] Decompress(byte[] data)
		{
			using (var compressedStream = new MemoryStream(data))
			{
				using (var zipStream = new GZipStream(compressedStream, CompressionMode.Decompress))
				{
					using (var resultStream = new MemoryStream())
					{
						zipStream.CopyTo(resultStream);
						return resultStream.ToArray();
					}
				}
			}
		}

		#endregion COMPRESSION
		#region SAVE MESSAGES

		/// <summary>
		/// Empty marker messages: the start and stop messages bracket SaveGameCoroutine, and
		/// AutoSaveMessage is sent when AutoSave begins.
		/// </summary>
		public class SaveStartMessage : MessageBase
		{
		}
		public class SaveStopMessage : MessageBase
		{
		}
		public class AutoSaveMessage : MessageBase
		{
		}

		#endregion SAVE MESSAGES
	}
}
