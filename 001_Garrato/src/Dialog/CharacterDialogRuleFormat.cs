namespace Garrato.Dialog
{
    /// <summary>
    /// How a character's dialog is given: as a flow graph attached to the character, or as a rule
    /// that the dialog system picks up by itself (rule-form dialog is not attached by quests).
    /// </summary>
    public enum CharacterDialogRuleFormat
    {
        Graph,
        Rule
    }
}
