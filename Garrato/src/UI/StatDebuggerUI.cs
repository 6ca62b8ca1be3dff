/*
 * Debug overlay, active only when build settings enable debug tools, that shows one character's
 * stats and a log panel. The toggle key shows or hides it. While it is visible, every frame
 * rebuilds the stats text for the player or a focused NPC and draws that character's runtime
 * gizmos. RPGConsole lines arrive in OnLog and either go to the log at once or are queued in
 * logUpdateString. Update appends the queue once nextUpdateLogTime is positive and past, and
 * SetLogString trims the log to a maximum line count.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Garrato.Utility;
using UnityEngine.UI;
using TMPro;
using Garrato.AI;
using Garrato.Item;

namespace Garrato.UI
{
	public class StatDebuggerUI : MonoBehaviour
	{
		[SerializeField]
		private KeyCode toggleKey = KeyCode.F2;

		[SerializeField]
		private KeyCode toggleFocusKey = KeyCode.F3;

		[SerializeField]
		private Transform container;
		[SerializeField]
		private TMPro.TMP_Text debugText;

		[SerializeField]
		private TMPro.TMP_Text debugRPGLogText;

		[SerializeField]
		private ScrollRect debugRPGLogScrollRect;

		/// <summary>
		/// The normalized vertical scroll position applied after each log change; in a ScrollRect,
		/// 0 is the bottom and 1 is the top.
		/// </summary>
		[SerializeField]
		private float debugRPGLogScrollRectTarget;

		[SerializeField]
		private float debugRPGLogScrollUpdateTime = 0.2f;

		[SerializeField]
		private int maxDebugRPGLogLineCount = 50;

		// Cache for spam update.
		private float lastLogTime = 0;
		private float nextUpdateLogTime = 0;
		private string logUpdateString;
		private int lastLog;

        private bool containerVisible = false;
        private bool playerFocused;
        private NonPlayerCharacter npcFocused;

        private void Start() {
            RPGConsole.OnLog += OnLog;
        }

        private void OnDestroy() {
            RPGConsole.OnLog -= OnLog;
        }

        private void Update() {
            // Returning before the key check means the toggle key does nothing while debug tools
            // are off.
            if (!GarratoMaster.Instance.buildSettings.enableDebugTools){
                return;
            }
            if (Input.GetKeyDown(toggleKey)) {
                containerVisible = !containerVisible;
                container.gameObject.SetActive(containerVisible);
            }
            if(!containerVisible)
            {
                return;
            }
            // Logging handler.
            if (nextUpdateLogTime > 0 && nextUpdateLogTime < Time.time){
                SetLogString(debugRPGLogText.text + logUpdateString);
                logUpdateString = "";
                nextUpdateLogTime = -1;
            }
            // Check if focusing npc or player
            if(!playerFocused)
            {
                // Focus falls back to the player when the focused NPC is missing or dead.
                if(npcFocused == null || npcFocused.Dead)
                {
                    // Revert back to player
                    playerFocused = true;
                }
            }
            if(Input.GetKeyDown(toggleFocusKey))
            {
                // From player focus, the NPC is picked from the player's look-at target first,
                // then the enemy health bar's target, then the nearest character.
                if(playerFocused)
                {
                    // Check player lookat
                    if(PlayerCharacter.instance.PlayerLookat.currentLookAt is NonPlayerCharacter playerLookat)
                    {
                        npcFocused = playerLookat;
                        playerFocused = false;
                    }
                    // Check player enemybar lookat
                    else if(GarratoGame.instance.gameUI.hudLayer.enemyHealthbarUI.TargetDamagable is NonPlayerCharacter healthbarNPC)
                    {
                        npcFocused = healthbarNPC;
                        playerFocused = false;
                    }
                    // Check nearest character
                    else
                    {
                        npcFocused = CharacterManager.Instance.GetNearestCharacter(CameraManager.CurrentCamera.transform.position) as NonPlayerCharacter;
                        // The as cast gives null when the nearest character is not an NPC, such as
                        // the player, so focus stays on the player.
                        playerFocused = npcFocused == null;
                    }
                }
                else
                {
                    // This branch only runs while playerFocused is false, so a press here always
                    // returns focus to the player. npcFocused is kept, but the next press picks an
                    // NPC afresh.
                    playerFocused = !playerFocused;
                }
            }

            CharacterBase character = PlayerCharacter.instance;
            if(!playerFocused)
                character = npcFocused;
            if(character == null)
                return;

            var statList = GetStats(character);

            // The text is rebuilt from scratch every frame by string concatenation.
            debugText.text = $"<b><u>{character.characterData.CharName}</u></b>\n";
            foreach (var stat in statList)
            {
                // A pair with an empty name and value is a section separator and prints as a blank
                // line.
                if (string.IsNullOrEmpty(stat.name) && string.IsNullOrEmpty(stat.value))
                {
                    debugText.text += "\n";
                }
                else
                {
                    debugText.text += $"\n<b>{stat.name}:</b> {stat.value}";
                }
            }
            character.DrawRuntimeGizmos();
        }

        private void OnLog(string log)
        {
            // A line whose hash equals that of the last line appended directly is dropped.
            // Different strings with equal hashes are dropped too. Queued lines do not update
            // lastLog.
            if(lastLog == log.GetHashCode())
            {
                // Prevent double logs.
                return;
            }
            if(lastLogTime + debugRPGLogScrollUpdateTime > Time.time)
            {
                // The queue is scheduled only when nextUpdateLogTime is -1; while it holds any
                // other value, lines just accumulate.
                logUpdateString += log + "\n";
                if(nextUpdateLogTime == -1)
                    nextUpdateLogTime = Time.time + debugRPGLogScrollUpdateTime;
                return;
            }
            lastLog = log.GetHashCode();
            SetLogString(debugRPGLogText.text + log + "\n");
        }

        private void SetLogString(string logString)
        {
            string[] logLines = logString.Split('\n');
            // Keeps the last maxDebugRPGLogLineCount split elements. Text ending in a newline
            // yields an empty final element that counts toward the limit. For example, with a
            // limit of 50, text holding 60 lines ending in a newline splits into 61 elements, and
            // elements 11 to 60 are kept, each followed by a newline.
            if(logLines.Length > maxDebugRPGLogLineCount)
            {
                logString = "";
                for (int i = logLines.Length - maxDebugRPGLogLineCount; i < logLines.Length; i++)
                {
                    logString += logLines[i] + "\n";
                }
            }
            debugRPGLogText.text = logString;
            CoroutineManager.RunFrameCoroutine(() => {
                debugRPGLogScrollRect.verticalNormalizedPosition = debugRPGLogScrollRectTarget;
            });
        }

        /// <summary>
        /// Builds the stat pairs in display order. Percentages are rounded; for example, a
        /// Percentage of 0.456 shows as 46%.
        /// </summary>
        private (string name, string value)[] GetStats(CharacterBase character)
        {
            CharacterStatsController stats = character.Stats;
            PrimaryHandItem rightStats = character.GetPrimaryHandItem();

            List<(string name, string value)> statList = new List<(string name, string value)>();

            // Character Stats
            statList.Add(("Level", $"{stats.Level}"));
            statList.Add(("Health", $"{stats.health.Value} / {stats.health.MaximumValue.Value} ({Mathf.RoundToInt(stats.health.Percentage * 100)}%)"));
            statList.Add(("Stamina", $"{stats.stamina.Value} / {stats.stamina.MaximumValue.Value} ({Mathf.RoundToInt(stats.stamina.Percentage * 100)}%)"));
            statList.Add(("Mana", $"{stats.mana.Value} / {stats.mana.MaximumValue.Value} ({Mathf.RoundToInt(stats.mana.Percentage * 100)}%)"));
            statList.Add(("", ""));
            statList.Add(("Agility", $"{stats.attributes.GetStat(CoreStats.agility).Value}"));
            statList.Add(("Endurance", $"{stats.attributes.GetStat(CoreStats.endurance).Value}"));
            statList.Add(("Intelligence", $"{stats.attributes.GetStat(CoreStats.intelligence).Value}"));
            statList.Add(("Strength", $"{stats.attributes.GetStat(CoreStats.strength).Value}"));
            statList.Add(("Charisma", $"{stats.attributes.GetStat(CoreStats.charisma).Value}"));
            statList.Add(("", ""));
            statList.Add(("Heavy Armor", $"{stats.skills.GetStat(CoreStats.heavyArmor).Value}"));
            statList.Add(("Light Armor", $"{stats.skills.GetStat(CoreStats.lightArmor).Value}"));
            statList.Add(("Heavy Weapon", $"{stats.skills.GetStat(CoreStats.heavyWeapon).Value}"));
            statList.Add(("Light Weapon", $"{stats.skills.GetStat(CoreStats.lightWeapon).Value}"));
            statList.Add(("FineWeapon", $"{stats.skills.GetStat(CoreStats.fineWeapon).Value}"));
            statList.Add(("Stealth", $"{stats.skills.GetStat(CoreStats.stealth).Value}"));
            statList.Add(("Thievery", $"{stats.skills.GetStat(CoreStats.thievery).Value}"));
            statList.Add(("Marksman", $"{stats.skills.GetStat(CoreStats.marksman).Value}"));
            statList.Add(("Speech", $"{stats.skills.GetStat(CoreStats.speech).Value}"));
            statList.Add(("Elemental Magic", $"{stats.skills.GetStat(CoreStats.elementalMagic).Value}"));
            statList.Add(("Alteration Magic", $"{stats.skills.GetStat(CoreStats.alterationMagic).Value}"));
            statList.Add(("Psychic Magic", $"{stats.skills.GetStat(CoreStats.psychicMagic).Value}"));
            statList.Add(("Conjuration Magic", $"{stats.skills.GetStat(CoreStats.conjurationMagic).Value}"));
            statList.Add(("Restoration Magic", $"{stats.skills.GetStat(CoreStats.restorationMagic).Value}"));
            // Right Stats
            if(rightStats is MeleeItem meleeRightStats)
            {
                statList.Add(("", ""));
                statList.Add(("Melee Damage", $"{meleeRightStats.GetDamage()}"));
            }
            if(rightStats is BowItem bowRightStats)
            {
                statList.Add(("", ""));
                statList.Add(("Bow Damage", $"{bowRightStats.GetBasicDamageValue()}"));
            }
            // AI Stats
            if(character is NonPlayerCharacter npcc)
            {
                statList.Add(("", ""));
                statList.Add(("Simple Damage", CharacterAIUtility.CalculateSimpleDamage(npcc).ToString()));
            }
            // General Defensive Stats
            statList.Add(("", ""));
            statList.Add(("Armor Rating", stats.GetArmorRating().ToString()));

            return statList.ToArray();
        }
    }
}
