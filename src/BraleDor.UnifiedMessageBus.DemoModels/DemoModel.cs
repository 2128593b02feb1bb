/*
 * Holds a single string of data, carried as the Body of a DemoMessage.
 */
namespace BraleDor.UnifiedMessageBus.DemoModels
{
	public class DemoModel
	{
		public string Data { get; set; }
	}
}
