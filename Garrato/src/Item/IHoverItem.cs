/*
 * Tells an item when its hover state turns on or off.
 */
namespace Garrato.Item
{
	public interface IHoverItem {
		public void OnHoverStateChange(bool hoverState);
	}
}
