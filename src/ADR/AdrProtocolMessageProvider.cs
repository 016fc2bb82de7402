/*
 * Supplies localized ADR device text for two message keys: bad directory entries and too many bad
 * entries.
 */
using System.Collections.Generic;
using Tormera.Common.Messages;

namespace Tormera.Devices.DataCollection.ADR
{
	internal class AdrProtocolMessageProvider : LocalizedMessageProviderBase
	{
		public AdrProtocolMessageProvider()
		{
			Messages = new Dictionary<string, string>
						{
							{"BadDirectoryEntries", AdrDeviceText.DirectoryListingContainedInvalidEntries},
							{"TooManyBadEntries", AdrDeviceText.TooManyBadDirectoryEntries}
						};

		}
	}
}
