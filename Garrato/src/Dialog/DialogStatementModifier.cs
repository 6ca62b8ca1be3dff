/*
 * Passes a dialog line through a list of modifiers, with separate rules for spoken text and
 * journal text.
 */
using System.Collections.Generic;

namespace Garrato.Dialog
{
    public abstract class DialogStatementModifier
    {
        public abstract string ApplyDialogModification(string statement);
        public abstract string ApplyJournalModification(string statement);

        /// <summary>
        /// Each modifier receives the output of the one before it, so list order matters. An empty
        /// list returns the statement unchanged.
        /// </summary>
        public static string ApplyDialogModifications(List<DialogStatementModifier> mods, string statement)
        {
            for (int i = 0; i < mods.Count; i++)
            {
                statement = mods[i].ApplyDialogModification(statement);
            }
            return statement;
        }

        public static string ApplyJournalModifications(List<DialogStatementModifier> mods, string statement)
        {
            for (int i = 0; i < mods.Count; i++)
            {
                statement = mods[i].ApplyJournalModification(statement);
            }
            return statement;
        }
    }
}
