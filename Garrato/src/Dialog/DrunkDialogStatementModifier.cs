/*
 * Makes spoken lines sound slurred: it swaps selected words for slang, then randomly adds "*Hic*",
 * dashes, "uh" or trailing dots between words. Journal text stays unchanged.
 */
using UnityEngine;

namespace Garrato.Dialog
{
    public class DrunkDialogStatementModifier : DialogStatementModifier
    {
        /// <summary>
        /// These are tested in order with fresh random draws, so at the defaults the real odds are
        /// 0.2 for hic, 0.8×0.2=0.16 for dash, 0.128 for uh and 0.1024 for dots.
        /// </summary>
        public float hicChance = .2f;
        public float periodChance = .2f;
        public float uhChance = .2f;
        public float dashChance = .2f;
        /// <summary>
        /// Number of counted words needed before an effect can occur; after any effect the count
        /// starts again.
        /// </summary>
        public int distancePerSpace = 2;

        /// <summary>
        /// Matches only a word with a space on each side, so the first word, the last word and
        /// words followed by punctuation are left unchanged. The uppercase form needs only a
        /// trailing space.
        /// </summary>
        private string ReplaceWord(string statement, string word, string replaceWith, bool doCap = true)
        {
            statement = statement.Replace(" " + word + " ", " " + replaceWith + " ");
            if (doCap)
                statement = statement.Replace(word.ToUpperInvariant() + " ", replaceWith.ToUpperInvariant() + " ");
            return statement;
        }

        public override string ApplyJournalModification(string statement)
        {
            return statement;
        }

        public override string ApplyDialogModification(string statement)
        {
            // Trimming first means the space-bounded matches below never see the outer spaces.
            statement = statement.Trim(' ');
            statement = ReplaceWord(statement, "as", "ash");
            statement = ReplaceWord(statement, "I'm", "'m");
            statement = ReplaceWord(statement, "nothing", "nuffink");
            statement = ReplaceWord(statement, "about", "'bout");
            // Phrases are replaced before the bare "you", so "you are" becomes "yer" and not "yuh
            // are".
            statement = ReplaceWord(statement, "you are", "yer");
            statement = ReplaceWord(statement, "do you", "d'ya");
            statement = ReplaceWord(statement, "going", "goin");
            statement = ReplaceWord(statement, "way", "ay");
            statement = ReplaceWord(statement, "you", "yuh");
            statement = ReplaceWord(statement, "have", "'ave");
            statement = ReplaceWord(statement, "of", "'o");
            statement = ReplaceWord(statement, "the", "der");
            statement = ReplaceWord(statement, "don't", "dun");
            statement = ReplaceWord(statement, "do not", "dun");

            var splitWords = statement.Split(' ');

            statement = "";

            int d = 0;
            for (int i = 0; i < splitWords.Length; i++)
            {
                // The last word is added with no trailing space and no effect.
                if (splitWords.Length <= 1 || i + 1 == splitWords.Length)
                {
                    statement += splitWords[i];
                    continue;
                }

                if (i == 0 || statement.Length == 0)
                {
                    statement += splitWords[i] + " ";
                    continue;
                }

                // Words that follow these marks at the end of the built text are added plainly and
                // do not advance d.
                switch (statement[statement.Length-1])
                {
                    case ',':
                    case '.':
                    case '?':
                    case ':':
                    case '!':
                        statement += splitWords[i] + " ";
                        continue;
                }

                // With distancePerSpace 2, the word at index 1 makes d=1 and is added plainly; the
                // word at index 2 makes d=2 and may get an effect. After an effect the cycle
                // starts again; if no effect occurs, every later word rolls.
                d++;
                if (d < distancePerSpace)
                {
                    statement += splitWords[i] + " ";
                    continue;
                }

                bool didVar = true;

                if (Random.value < hicChance)
                    statement += splitWords[i] + " *Hic* ";
                else if (Random.value < dashChance)
                    statement += splitWords[i] + "-";
                else if (Random.value < uhChance)
                    statement += splitWords[i] + " uh ";
                else if (Random.value < periodChance)
                    statement += splitWords[i] + "... ";
                else
                {
                    didVar = false;
                    statement += splitWords[i] + " ";
                }

                if (didVar)
                    d = 0;
            }

            return statement;
        }
    }
}
