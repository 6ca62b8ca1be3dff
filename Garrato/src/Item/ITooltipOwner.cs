/*
 * Supplies a tooltip name and the tooltip's lines as strings.
 */
using System.Collections.Generic;

namespace Garrato.Item
{
    public interface ITooltipOwner
    {
        List<string> GetTooltipData();
        string GetTooltipName();
    }
}
