/*
 * Message payload carrying a level value that LevelUpInfoUI formats for display.
 */
namespace Garrato.UI
{
    public class LevelUpMessage : MessageBase
    {
        public int level;
    }
}
