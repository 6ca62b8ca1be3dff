/*
 * Adds a "General" tab to the debugging screen. Each time its draw callback runs, it prints
 * through ImGui the current state of the player, camera, time, world, weather, audio, music,
 * lights, player factions and pathfinding. Each section checks its own manager singleton and skips
 * itself when that manager is missing; weather prints "None" instead. Only the music section
 * changes anything, through a button that skips to the next song.
 */
using Garrato.Sky;
using UnityEngine;
using System.Linq;
using ImGuiNET;

namespace Garrato.UI.Debugging
{
public class GeneralDebugger : MonoBehaviour
{
    DearDebuggingScreenUI.DearDebuggingTab tab;

    // Start is called before the first frame update
    void Start()
    {
        tab = new DearDebuggingScreenUI.DearDebuggingTab("General", Draw);
        // Registered at -1, a lower priority number than the Factions tab's 10.
        DearDebuggingScreenUI.RegisterTab(tab, -1);
    }

    void Draw(bool lostFocus)
    {
        // Sections appear in the tab in the order of these calls.
        DrawBasicInfo();
        DrawWorldInfo();
        DrawWeatherInfo();
        DrawSoundManagerInfo();
        DrawMusicInfo();
        DrawLightInfo();
        DrawPlayerInfo();
        DrawAIInfo();
    }

    void DrawAIInfo()
    {
        if(AstarPath.active == null) return;
        ImGui.Text("Nav Work Item in Progress: " + AstarPath.active.IsAnyWorkItemInProgress.ToString());
        ImGui.Text("Nav Thread Count: " + AstarPath.active.threadCount.ToString());
    }

    void DrawBasicInfo()
    {
        if(PlayerCharacter.instance != null)
        {
            ImGui.Text("Player Pos: " + PlayerCharacter.instance.Transform.position.ToString());
        }
        

        if(CameraManager.CurrentCamera != null)
        {
            ImGui.Text("Camera Pos: " + CameraManager.CurrentCamera.transform.position.ToString());
            ImGui.Text("Camera Occlusion Culling: " + CameraManager.CurrentCamera.useOcclusionCulling.ToString());
        }

        if(WorldSingleton<CharacterManager>.Instance != null )
        {
            ImGui.Text("# of Characters: " + WorldSingleton<CharacterManager>.Instance.CharacterCount().ToString());
        }
        
        
        

        if(TimeManager.Instance != null)
        {
            ImGui.Text("Time: " + TimeManager.Instance.GetTime().ToString());
            // The same time value, cast to WorldTime and printed through its string conversion.
            ImGui.Text((WorldTime)TimeManager.Instance.GetTime() + "");
        }

        
    }

    void DrawWorldInfo()
    {
        if(WorldManager.instance == null) return;

        // Once the world manager exists, its world data, current map and current cell are read
        // with no null checks of their own.
        ImGui.Text("World: " + WorldManager.instance.worldData.id);
        ImGui.Text("Map: " + WorldManager.instance.currentMap.id);
        ImGui.Text("Cell: " + WorldManager.instance.currentCell.id);
        ImGui.Text("# of Cells:" + WorldManager.instance.loadedCells.Count.ToString());
        ImGui.Text("# of Distant Cells: " + WorldManager.instance.distantCells.Count.ToString());
        // A missing region prints "NULL".
        ImGui.Text("Region: " + (WorldManager.instance.regionManager.currentRegion?.name ?? "NULL"));
    }

    void DrawLightInfo()
    {
        // Scans the scene for Light components on every draw and counts those whose component is
        // enabled.
        int _numOfActiveLights = FindObjectsOfType(typeof(Light)).Where( li => (li as Light).enabled).ToList().Count;
        ImGui.Text("Active Lights: " + _numOfActiveLights.ToString());
    }

    void DrawMusicInfo()
    {
        if(MusicManager.Instance == null) return;

        string songInfo;
        if(MusicManager.Instance.CurrentMusicClip != null)
        {
            songInfo = "Current Song:" + MusicManager.Instance.CurrentMusicClip.name;
        }
        else
        {
            songInfo = "Current Song: Silence";
        }

        // The button exists only while the node is expanded. TreePop runs only when TreeNode
        // returned true, because ImGui needs each opened node to be popped.
        if (ImGui.TreeNode(songInfo))
        {
            if(ImGui.Button("Next Song"))
            {
                MusicManager.Instance.CurrentMusicPlayer.PlayNextSong();
            }
            ImGui.TreePop();
        }
    }

    void DrawWeatherInfo()
    {
        if(WeatherManager.instance == null)
        {
            ImGui.Text("Weather: None");
            // The leading newline puts a blank line between the two placeholder lines.
            ImGui.Text("\nTemperature: None");
            return;
        }
            

        if(WeatherManager.instance.GetCurrentWeather() != null)
        {
            if(WeatherManager.instance.weatherTransitionEnabled)
            {
                // During a transition the line shows the current weather's name, then " to ", then
                // the name of the weather it is moving to.
                ImGui.Text("Weather:" + WeatherManager.instance.GetCurrentWeather().weatherData.name + " to " + WeatherManager.instance.GetTransitioningWeather().weatherData.name);
            }
            else
            {
                ImGui.Text("Weather: " + WeatherManager.instance.GetCurrentWeather().weatherData.name);
            }
        }
        else
        {
            ImGui.Text("Weather: None");
        }

        ImGui.Text("Temperature: " + WeatherManager.instance.temperature.ToString());
    }
    void DrawSoundManagerInfo()
    {
        if(SoundManager.Instance != null )
        {
            ImGui.Text("Active Raltadex Audio: " + SoundManager.Instance.GetActiveCount().ToString());
            ImGui.Text("Pooled Raltadex Audio: " + SoundManager.Instance.GetPooledCount().ToString());
        }
    }
    void DrawPlayerInfo()
    {
        if(PlayerCharacter.instance == null) return;

        PlayerCharacter player = PlayerCharacter.instance;

        string text = "Player Factions: ";
        foreach (Faction faction in player.Relationships.Factions)
        {
            // Every id is followed by ", ", the last one included; with no factions, only the
            // label is printed.
            text += faction.id + ", ";
        }
        
        ImGui.Text(text);
    }
}
}
