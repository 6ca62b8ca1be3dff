/*
 * Represents currency as a plain item inheriting everything from BaseItem.
 */
using UnityEngine;

namespace Garrato.Item
{
	public class CurrencyItem : BaseItem
	{
	}
}
