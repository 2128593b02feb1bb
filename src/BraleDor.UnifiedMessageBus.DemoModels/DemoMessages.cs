/*
 * Pairs a DemoModel payload with the name of the machine that constructed it.
 */
using System;

namespace BraleDor.UnifiedMessageBus.DemoModels
{
	public class DemoMessage
	{
			public DemoMessage()
		{
			// Captured once at construction; the public setter can overwrite it later.
			MachineName = Environment.MachineName;
		}

		public string MachineName { get; set; }

		public DemoModel Body { get; set; }
	}
}
