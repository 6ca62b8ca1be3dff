/*
 * Flow node that adds money to or takes money from a character. The amount comes from a blackboard
 * parameter, or from a value port when moneyInput is on. A positive amount calls AddMoney, a
 * negative one calls RemoveMoney with its magnitude, and zero changes nothing. When the character
 * is the player, it can also post an inventory message and play the gold sound.
 */
using Garrato.UI;
using FlowCanvas;
using FlowCanvas.Nodes;
using NodeCanvas.Framework;
using NodeCanvas.Tasks.Actions;
using ParadoxNotion;
using ParadoxNotion.Design;
using UnityEngine;

namespace Garrato.Nodes
{
    [Category("Character")]
    [Name("Modify Money", 0)]
    [ContextDefinedOutputs(typeof(Flow))]
    [ContextDefinedInputs(typeof(Flow))]
    public class ModifyMoneyNode : RaltadexFlowNode
    {
        public CharacterGraphRef character = new CharacterGraphRef();
        [ShowIf("moneyInput")] public BBParameter<int> addAmount;
        public bool showMessage = true;
        public bool invertCost = false;
        public bool moneyInput;

        FlowOutput output;
        ValueInput<int> getMoneyInput;

        protected override void RegisterPorts()
        {
            FlowInput input = AddFlowInput("In", Begin);
            output = AddFlowOutput("Out");
            // The port is always created, but it only gets a row when moneyInput is set, and it is
            // only read in that case.
            getMoneyInput = AddValueInput<int>("Add Money");

            StartPortRows();
            PortRow row = new PortRow(input, output, true, false);
            AddPortRow(row);
            if (moneyInput)
            {
                AddPortRow(new PortRow(getMoneyInput, null));
            }
        }

        private void Begin(Flow f)
        {
            ModifyMoney();
            output.Call(f);
        }


        private void ModifyMoney()
        {
            CharacterBase targetCharacter = character.GetCharacter(this);
            if(targetCharacter == null)
            {
                // Without a character, nothing changes and no message is sent; Begin still
                // continues the flow.
                return;
            }
            int money = moneyInput ? getMoneyInput.value : addAmount.value;
            // invertCost flips the sign: an amount of 10 becomes -10, so 10 is removed.
            if (invertCost)
            {
                money = -money;
            }
            if (money > 0)
            {
                targetCharacter.AddMoney(money);
            }
            else if (money < 0)
            {
                targetCharacter.RemoveMoney(-money);
            }
            // The message carries the signed amount, so a removal posts a negative gold change; it
            // is still sent when the amount is 0.
            if(targetCharacter is PlayerCharacter && showMessage)
            {
                MessagingSystem.SendLegacyMessage(new InventoryChangeMessage().AddGold(money));
                SoundManager.PlayAudio(GarratoMasterData.Instance.goldChangeSound, MixerGroup.ui);
            }
        }
    }
}
